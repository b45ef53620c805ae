/*
 * Generic serializer that keeps a float property in a field of one component on the map object.
 * Subclasses supply only the property constructor and the field getter and setter.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.Properties
{
    public abstract class ComponentFloatPropertySerializer<T, TComponent> : IPropertySerializer<T> where T : FloatProperty where TComponent : Component
    {
        protected abstract T Create(float value);
        protected abstract float Get(TComponent component);
        protected abstract void Set(TComponent component, float value);

        public virtual void WriteProperty(T property, GameObject target)
        {
            // Adds the component first if the object does not have it.
            this.Set(target.GetOrAddComponent<TComponent>(), property.Value);
        }

        public virtual T ReadProperty(GameObject instance)
        {
            // Reading never adds the component, so it must already be on the instance.
            return this.Create(this.Get(instance.GetComponent<TComponent>()));
        }
    }
}
