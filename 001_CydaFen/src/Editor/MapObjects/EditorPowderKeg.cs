/*
 * Registers the powder keg in the editor and removes physics and damage handling from each placed
 * instance. Its serializer reads back a fresh default property and leaves the object unchanged on
 * writes.
 */
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using MapsExt.Editor.Properties;
using MapsExt.Properties;
using MapsExt.Utils;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    [EditorMapObject(typeof(PowderKegData), "Powder Keg", Category = "CydaFen")]
    public sealed class EditorPowderKeg : PowderKeg
    {
        public override void OnInstantiate(GameObject instance)
        {
            base.OnInstantiate(instance);
            instance.DisableRigidbody();
            // Editor instances keep no Damagable component.
            Object.Destroy(instance.GetComponent<Damagable>());
        }
    }

    [EditorPropertySerializer(typeof(PowderKegProperty))]
    public class EditorPowderKegPropertySerializer : PowderKegPropertySerializer, IPropertyReader<PowderKegProperty>
    {
        /// <summary>
        /// Reads for IPropertyReader&lt;PowderKegProperty&gt;, which the runtime serializer does not
        /// implement. The instance is never inspected.
        /// </summary>
        public PowderKegProperty ReadProperty(GameObject instance)
        {
            return new PowderKegProperty();
        }

        public override void WriteProperty(PowderKegProperty property, GameObject target)
        {
        }
    }
}
