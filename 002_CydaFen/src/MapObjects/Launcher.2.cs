/*
 * Map object type for the launcher: one solid template, built on first use and shared, with a
 * LauncherMono added to each instance.
 */
using MapsExt.MapObjects;
using UnityEngine;

namespace CydaFen.MapObjects
{
    [MapObject(typeof(LauncherData))]
    public class Launcher : IMapObject
    {
        private static GameObject s_prefab;

        public virtual GameObject Prefab => s_prefab ??= Visuals.CreateSolidTemplate("Launcher", false);

        public virtual void OnInstantiate(GameObject instance)
        {
            instance.AddComponent<LauncherMono>();
        }
    }
}
