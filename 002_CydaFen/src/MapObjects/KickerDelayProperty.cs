/*
 * Delay setting in seconds, default 0. It is written to the delay field that KickerMono inherits
 * from SyncedCycleMono.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class KickerDelayProperty : FloatProperty
    {
        public const float Default = 0f; // seconds

        public KickerDelayProperty() : this(Default) { }

        public KickerDelayProperty(float value) : base(value) { }
    }

    [PropertySerializer(typeof(KickerDelayProperty))]
    public class KickerDelayPropertySerializer : IPropertyWriter<KickerDelayProperty>
    {
        public virtual void WriteProperty(KickerDelayProperty property, GameObject target)
        {
            // A target without a kicker keeps its current delay, and On has already logged a
            // warning.
            KickerMono kicker = KickerMono.On(target);
            if (kicker != null)
            {
                kicker.delay = property.Value;
            }
        }
    }
}
