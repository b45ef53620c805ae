/*
 * MapsExtended writers that copy the kicker's interval, delay and power onto the target's
 * KickerMono. GetComponent<KickerMono> also finds subclasses such as FlipperMono. Values are
 * copied as given; only the Cycle getter later floors the interval.
 */
using UnityEngine;
using UnboundLib;
using MapsExt.Properties;

namespace CydaFen.MapObjects
{
    [PropertySerializer(typeof(KickerIntervalProperty))]
    public class KickerIntervalPropertySerializer : IPropertyWriter<KickerIntervalProperty>
    {
        public void WriteProperty(KickerIntervalProperty property, GameObject target)
        {
            // An interval under 0.5 is stored as is; KickerMono.Cycle reads it as 0.5.
            target.GetComponent<KickerMono>().interval = property.Value;
        }
    }

    [PropertySerializer(typeof(KickerDelayProperty))]
    public class KickerDelayPropertySerializer : IPropertyWriter<KickerDelayProperty>
    {
        public void WriteProperty(KickerDelayProperty property, GameObject target)
        {
            target.GetComponent<KickerMono>().delay = property.Value;
        }
    }

    [PropertySerializer(typeof(KickerPowerProperty))]
    public class KickerPowerPropertySerializer : IPropertyWriter<KickerPowerProperty>
    {
        public void WriteProperty(KickerPowerProperty property, GameObject target)
        {
            target.GetComponent<KickerMono>().power = property.Value;
        }
    }
}
