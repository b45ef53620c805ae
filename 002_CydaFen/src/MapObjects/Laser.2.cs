/*
 * Registers the laser map object. It reuses the Ground asset as its prefab and makes sure each
 * instance has a LaserMono.
 */
using UnityEngine;
using UnboundLib;
using MapsExt;
using MapsExt.MapObjects;

namespace CydaFen.MapObjects
{
    [MapObject(typeof(LaserData))]
    public class Laser : IMapObject
    {
        public GameObject Prefab => MapObjectManager.LoadCustomAsset<GameObject>("Ground");

        public void OnInstantiate(GameObject instance)
        {
            // GetOrAdd, because the laser property writers may already have added one.
            instance.GetOrAddComponent<LaserMono>();
        }
    }
}
