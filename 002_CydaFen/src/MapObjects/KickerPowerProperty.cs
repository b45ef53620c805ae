/*
 * Power setting for kickers, default 30 when built without a value. It is written to
 * KickerMono.power, which FlipperMono scales into a launch speed in units per second.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class KickerPowerProperty : FloatProperty
    {
        public KickerPowerProperty() : this(30f) { }

        public KickerPowerProperty(float value) : base(value) { }
    }

    [PropertySerializer(typeof(KickerPowerProperty))]
    public class KickerPowerPropertySerializer : IPropertyWriter<KickerPowerProperty>
    {
        public virtual void WriteProperty(KickerPowerProperty property, GameObject target)
        {
            KickerMono kicker = KickerMono.On(target);
            if (kicker != null)
            {
                kicker.power = property.Value;
            }
        }
    }
}
