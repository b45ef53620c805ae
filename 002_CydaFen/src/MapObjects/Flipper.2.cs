/*
 * Registers the flipper map object: one shared left-pivot solid template, built lazily on first
 * access, and a FlipperMono added to each instance.
 */
using UnityEngine;
using MapsExt.MapObjects;

namespace CydaFen.MapObjects
{
    [MapObject(typeof(FlipperData))]
    public class Flipper : IMapObject
    {
        private static GameObject s_prefab;

        /// <summary>
        /// The left pivot makes the flipper turn about its end instead of its middle.
        /// </summary>
        public GameObject Prefab => s_prefab ?? (s_prefab = Visuals.CreateSolidTemplate("Flipper", true));

        public void OnInstantiate(GameObject instance)
        {
            instance.AddComponent<FlipperMono>();
        }
    }
}
