/*
 * Interval setting in seconds between kicks, default 3. It is written to any KickerMono on the
 * target, whose Cycle raises values under 0.5 s to 0.5 s.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class KickerIntervalProperty : FloatProperty
    {
        public const float Default = 3f; // seconds between kicks

        public KickerIntervalProperty() : this(Default) { }

        public KickerIntervalProperty(float value) : base(value) { }
    }

    [PropertySerializer(typeof(KickerIntervalProperty))]
    public class KickerIntervalPropertySerializer : IPropertyWriter<KickerIntervalProperty>
    {
        public virtual void WriteProperty(KickerIntervalProperty property, GameObject target)
        {
            // When On returns null, the setting is dropped after its warning.
            KickerMono kicker = KickerMono.On(target);
            if (kicker != null)
            {
                kicker.interval = property.Value;
            }
        }
    }
}
