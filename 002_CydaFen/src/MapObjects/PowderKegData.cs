/*
 * Map object type for the powder keg: it reuses the game's destructible box prefab, and its
 * property writer puts a PowderKegMono on the object. The property holds no data: getting it gives
 * a new empty instance and setting it does nothing, so its only job is to make the writer run.
 */
using MapsExt;
using MapsExt.MapObjects;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;
using UnityEngine.Serialization;

namespace CydaFen.MapObjects
{
    public class PowderKegData : SpatialMapObjectData
    {
        public PowderKegProperty PowderKeg
        {
            get => new PowderKegProperty();
            set {}
        }
    }

    public class PowderKegProperty : IProperty
    {}

    [PropertySerializer(typeof(PowderKegProperty))]
    public class PowderKegPropertySerializer : IPropertyWriter<PowderKegProperty>
    {
        public virtual void WriteProperty(PowderKegProperty property, GameObject target)
        {
            target.GetOrAddComponent<PowderKegMono>();
        }
    }

    [MapObject(typeof(PowderKegData))]
    public class PowderKeg : IMapObject
    {
        // The game's own destructible box; the keg component is added by the property.
        public virtual GameObject Prefab => MapObjectManager.LoadCustomAsset<GameObject>("Box Destructible");

        public virtual void OnInstantiate(GameObject instance) {}
    }
}
