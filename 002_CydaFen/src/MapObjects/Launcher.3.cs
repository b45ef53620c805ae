/*
 * Registers a map object whose prefab is a solid template built on first use and cached
 * statically, and adds LauncherMono to each placed instance.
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
