/*
 * Adds inspector sliders and serializers for the laser's four timing values: idle, warning, firing
 * and cycle delay. Each element snaps its slider value to quarter seconds and passes the property
 * to the matching serializer. The serializer stores the value in a field of the LaserMono
 * component on the placed object. All four values share that one component, so writing any of them
 * creates it for the rest.
 */
using CydaFen.Editor.Properties;
using CydaFen.MapObjects;
using MapsExt.Editor.UI;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    #region Element UI

    [InspectorElement(typeof(LaserOffTimeProperty))]
    public class LaserOffTimeElement : FloatPropertyElement<LaserOffTimeProperty>
    {
        /// <summary>
        /// Accepts 0 to 60 seconds in 0.25 s steps, with 10 passed as the slider maximum. An edit
        /// of 2.6 becomes 10.4, rounds to 10 and is stored as 2.5.
        /// </summary>
        public LaserOffTimeElement() : base("Idle time (s)", 0f, 60f, 10f, 0.25f)
        {
        }

        protected override LaserOffTimeProperty Create(float value)
        {
            return new LaserOffTimeProperty(value);
        }
    }

    [InspectorElement(typeof(LaserWarnTimeProperty))]
    public class LaserWarnTimeElement : FloatPropertyElement<LaserWarnTimeProperty>
    {
        /// <summary>
        /// Runs from 0 to 10 s with 3 as the slider maximum. Zero is allowed, so the warning phase
        /// can be set to nothing.
        /// </summary>
        public LaserWarnTimeElement() : base("Warning time (s)", 0f, 10f, 3f, 0.25f)
        {
        }

        protected override LaserWarnTimeProperty Create(float value)
        {
            return new LaserWarnTimeProperty(value);
        }
    }

    [InspectorElement(typeof(LaserOnTimeProperty))]
    public class LaserOnTimeElement : FloatPropertyElement<LaserOnTimeProperty>
    {
        /// <summary>
        /// Uses the same 0 to 60 range, slider maximum of 10 and 0.25 step as the idle time.
        /// </summary>
        public LaserOnTimeElement() : base("Firing time (s)", 0f, 60f, 10f, 0.25f)
        {
        }

        protected override LaserOnTimeProperty Create(float value)
        {
            return new LaserOnTimeProperty(value);
        }
    }

    [InspectorElement(typeof(LaserDelayProperty))]
    public class LaserDelayElement : FloatPropertyElement<LaserDelayProperty>
    {
        /// <summary>
        /// Also 0 to 60 in quarter seconds: 7.9 gives 31.6, which rounds to 32 and is stored as 8.
        /// </summary>
        public LaserDelayElement() : base("Cycle delay (s)", 0f, 60f, 10f, 0.25f)
        {
        }

        protected override LaserDelayProperty Create(float value)
        {
            return new LaserDelayProperty(value);
        }
    }

    #endregion

    #region Property Serializers

    /// <summary>
    /// Keeps the idle time in LaserMono.offTime.
    /// </summary>
    [EditorPropertySerializer(typeof(LaserOffTimeProperty))]
    public class EditorLaserOffTimeSerializer : ComponentFloatPropertySerializer<LaserOffTimeProperty, LaserMono>
    {
        protected override LaserOffTimeProperty Create(float value)
        {
            return new LaserOffTimeProperty(value);
        }

        protected override float Get(LaserMono laser)
        {
            return laser.offTime;
        }

        protected override void Set(LaserMono laser, float value)
        {
            laser.offTime = value;
        }
    }

    /// <summary>
    /// Keeps the warning time in LaserMono.warnTime.
    /// </summary>
    [EditorPropertySerializer(typeof(LaserWarnTimeProperty))]
    public class EditorLaserWarnTimeSerializer : ComponentFloatPropertySerializer<LaserWarnTimeProperty, LaserMono>
    {
        protected override LaserWarnTimeProperty Create(float value)
        {
            return new LaserWarnTimeProperty(value);
        }

        protected override float Get(LaserMono laser)
        {
            return laser.warnTime;
        }

        protected override void Set(LaserMono laser, float value)
        {
            laser.warnTime = value;
        }
    }

    /// <summary>
    /// Keeps the firing time in LaserMono.onTime.
    /// </summary>
    [EditorPropertySerializer(typeof(LaserOnTimeProperty))]
    public class EditorLaserOnTimeSerializer : ComponentFloatPropertySerializer<LaserOnTimeProperty, LaserMono>
    {
        protected override LaserOnTimeProperty Create(float value)
        {
            return new LaserOnTimeProperty(value);
        }

        protected override float Get(LaserMono laser)
        {
            return laser.onTime;
        }

        protected override void Set(LaserMono laser, float value)
        {
            laser.onTime = value;
        }
    }

    /// <summary>
    /// Keeps the cycle delay in LaserMono.delay.
    /// </summary>
    [EditorPropertySerializer(typeof(LaserDelayProperty))]
    public class EditorLaserDelaySerializer : ComponentFloatPropertySerializer<LaserDelayProperty, LaserMono>
    {
        protected override LaserDelayProperty Create(float value)
        {
            return new LaserDelayProperty(value);
        }

        protected override float Get(LaserMono laser)
        {
            return laser.delay;
        }

        protected override void Set(LaserMono laser, float value)
        {
            laser.delay = value;
        }
    }

    #endregion
}
