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
        /// Hides the base ReadProperty, and calls made through
        /// IPropertyReader&lt;PowderKegProperty&gt; land here because the class lists that
        /// interface again. The instance is never inspected.
        /// </summary>
        public new PowderKegProperty ReadProperty(GameObject instance)
        {
            return new PowderKegProperty();
        }

        public override void WriteProperty(PowderKegProperty property, GameObject target)
        {
        }
    }
}
