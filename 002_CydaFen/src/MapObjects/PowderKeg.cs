using MapsExt.MapObjects;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    /// <summary>
    /// A crate that explodes when destroyed. The blast is sized by the DPS of whoever
    /// destroyed it: DPS × 2.5 damage, within a radius of 4–12 units, blocked by walls.
    /// </summary>
    [MapObject(typeof(PowderKegData))]
    public class PowderKeg : IMapObject
    {
        /// <summary>
        /// A keg is the stock destructible box; its keg behaviour comes from the property
        /// serializer, not from this hook.
        /// </summary>
        public virtual GameObject Prefab => MapsExt.MapObjectManager.LoadCustomAsset<GameObject>("Box Destructible");

        public virtual void OnInstantiate(GameObject instance)
        {
        }
    }

    public class PowderKegData : SpatialMapObjectData
    {
        // There's nothing to configure; the property only marks the object as a keg.
        public PowderKegProperty PowderKeg { get => new(); set { } }
    }

    /// <summary>A flag property: its presence on a map object is all that matters.</summary>
    public class PowderKegProperty : IProperty
    {
    }

    /// <summary>
    /// Adds the keg behaviour to objects carrying a <see cref="PowderKegProperty"/>.
    /// </summary>
    [PropertySerializer(typeof(PowderKegProperty))]
    public class PowderKegPropertySerializer : IPropertyWriter<PowderKegProperty>
    {
        /// <summary>
        /// GetOrAddComponent keeps a repeated write from stacking a second keg behaviour on the
        /// same object.
        /// </summary>
        public virtual void WriteProperty(PowderKegProperty property, GameObject target)
        {
            target.GetOrAddComponent<PowderKegMono>();
        }
    }
}
