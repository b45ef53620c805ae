/*
 * Registers the tesla coil hazard in the map editor under the CydaFen category.
 */
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    [EditorMapObject(typeof(TeslaCoilData), "Tesla Coil", Category = "CydaFen")]
    public sealed class EditorTeslaCoil : TeslaCoil
    {
    }
}
