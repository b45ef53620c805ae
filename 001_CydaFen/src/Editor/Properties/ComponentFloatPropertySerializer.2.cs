using CydaFen.Properties;
using MapsExt.Properties;
using UnityEngine;
using UnboundLib;

namespace CydaFen.Editor.Properties
{
    /// <summary>
    /// Float serializer that reads and writes the value through a
    /// component of type TComponent on the target object.
    /// </summary>
    public abstract class ComponentFloatPropertySerializer<T, TComponent> :
        IPropertySerializer<T>
        where T : FloatProperty
        where TComponent : Component
    {
        protected abstract T Create(float value);
        protected abstract float Get(TComponent component);
        protected abstract void Set(TComponent component, float value);

        public virtual void WriteProperty(T property, GameObject target)
        {
            // Adds the component when it is absent, so writing works on a freshly placed object.
            Set(target.GetOrAddComponent<TComponent>(), property.Value);
        }

        public virtual T ReadProperty(GameObject instance)
        {
            // Assumes the component exists; GetComponent yields null without it, and Get would
            // then fail.
            return Create(Get(instance.GetComponent<TComponent>()));
        }
    }
}
