/*
 * Registers the laser map object. Its prefab is the Ground asset, loaded through MapObjectManager
 * on every access, and each instance gets a LaserMono.
 */
using MapsExt;
using MapsExt.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // Laser map object; its behaviour lives in LaserMono
    [MapObject(typeof(LaserData))]
    public class Laser : IMapObject
    {
        // The ground tile serves as the prefab
        public virtual GameObject Prefab => MapObjectManager.LoadCustomAsset<GameObject>("Ground");

        public virtual void OnInstantiate(GameObject instance)
        {
            instance.GetOrAddComponent<LaserMono>();
        }
    }
}
