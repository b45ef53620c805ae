/*
 * Registers the laser hazard under the CydaFen category in the map editor.
 */
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    [EditorMapObject(typeof(LaserData), "Laser", Category = "CydaFen")]
    public sealed class EditorLaser : Laser
    {
    }
}
