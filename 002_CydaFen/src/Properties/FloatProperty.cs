/*
 * Base for the mod's float settings. It holds one value, fixed at construction, and each subclass
 * supplies its own default through its constructors.
 */
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.Properties
{
    // serializable holder for float map object properties
    public abstract class FloatProperty : ValueProperty<float>
    {
        [SerializeField]
        private readonly float _value;

        public override float Value => _value;

        protected FloatProperty(float value) => _value = value;
    }
}
