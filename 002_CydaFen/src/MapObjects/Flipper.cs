/*
 * Flipper map object. It builds one shared, inactive prefab with a left-pivoted solid body and a
 * FlipperMono, and makes sure every instance carries a FlipperMono.
 */
using MapsExt.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // Arm pivoted at its left end that swings up periodically and launches
    // whatever rests on it.
    [MapObject(typeof(FlipperData))]
    public class Flipper : IMapObject
    {
        private static GameObject s_prefab;

        public virtual GameObject Prefab
        {
            get
            {
                if (s_prefab == null)
                {
                    s_prefab = Visuals.CreateSolidTemplate("Flipper", true);
                    s_prefab.AddComponent<FlipperMono>();
                }

                return s_prefab;
            }
        }

        public virtual void OnInstantiate(GameObject instance)
        {
            // GetOrAdd avoids a second FlipperMono on instances copied from the prefab, which
            // already has one.
            instance.GetOrAddComponent<FlipperMono>();
        }
    }
}
