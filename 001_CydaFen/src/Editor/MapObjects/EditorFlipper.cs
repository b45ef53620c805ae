/*
 * Registers the flipper hazard in the map editor under the CydaFen category.
 */
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    [EditorMapObject(typeof(FlipperData), "Flipper", Category = "CydaFen")]
    public sealed class EditorFlipper : Flipper
    {
    }
}
