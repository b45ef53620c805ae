/*
 * Base for the mod's float properties. The value is fixed at construction and returned unchanged
 * by Value.
 */
using UnityEngine;
using MapsExt.Properties;

namespace CydaFen.Properties
{
    public abstract class FloatProperty : ValueProperty<float>
    {
        [SerializeField]
        private readonly float _value;

        public override float Value => _value;

        protected FloatProperty(float value)
        {
            _value = value;
        }
    }
}
