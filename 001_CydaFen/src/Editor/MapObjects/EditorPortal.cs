/*
 * Registers the portal hazard in the map editor under the CydaFen category.
 */
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    [EditorMapObject(typeof(PortalData), "Portal", Category = "CydaFen")]
    public sealed class EditorPortal : Portal
    {
    }
}
