/*
 * Registers the launcher hazard in the map editor under the CydaFen category.
 */
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    [EditorMapObject(typeof(LauncherData), "Launcher", Category = "CydaFen")]
    public sealed class EditorLauncher : Launcher
    {
    }
}
