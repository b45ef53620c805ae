/*
 * MapsExtended writers that copy each laser timing onto the target's LaserMono. They use
 * GetOrAddComponent, so a writer that runs on an object without a LaserMono adds one instead of
 * failing. Values are copied as given. LaserMono only floors the total cycle, at DamageTick, and
 * it reads the phases from these fields each frame.
 */
using UnityEngine;
using UnboundLib;
using MapsExt.Properties;

namespace CydaFen.MapObjects
{
    [PropertySerializer(typeof(LaserOffTimeProperty))]
    public class LaserOffTimePropertySerializer : IPropertyWriter<LaserOffTimeProperty>
    {
        public void WriteProperty(LaserOffTimeProperty property, GameObject target)
        {
            // A zero off time means the cycle starts straight in the warning phase.
            target.GetOrAddComponent<LaserMono>().offTime = property.Value;
        }
    }

    [PropertySerializer(typeof(LaserWarnTimeProperty))]
    public class LaserWarnTimePropertySerializer : IPropertyWriter<LaserWarnTimeProperty>
    {
        public void WriteProperty(LaserWarnTimeProperty property, GameObject target)
        {
            // A zero warning time skips blinking; UpdateVisuals then treats the warning as already
            // complete.
            target.GetOrAddComponent<LaserMono>().warnTime = property.Value;
        }
    }

    [PropertySerializer(typeof(LaserOnTimeProperty))]
    public class LaserOnTimePropertySerializer : IPropertyWriter<LaserOnTimeProperty>
    {
        public void WriteProperty(LaserOnTimeProperty property, GameObject target)
        {
            // The on time is the only phase in which FixedUpdate deals damage.
            target.GetOrAddComponent<LaserMono>().onTime = property.Value;
        }
    }

    [PropertySerializer(typeof(LaserDelayProperty))]
    public class LaserDelayPropertySerializer : IPropertyWriter<LaserDelayProperty>
    {
        public void WriteProperty(LaserDelayProperty property, GameObject target)
        {
            // Stored on LaserMono through its base-class delay field.
            target.GetOrAddComponent<LaserMono>().delay = property.Value;
        }
    }
}
