/*
 * Adds inspector sliders and serializers for the flipper's firing interval, cycle delay, launch
 * speed and flip angle. Each slider snaps its value to a step and passes the property to a
 * serializer that stores it on a component of the placed object. The first three values go to
 * KickerMono fields and the angle goes to a FlipperMono field. Once each has been written, a
 * flipper carries both components.
 */
using CydaFen.Editor.Properties;
using CydaFen.MapObjects;
using MapsExt.Editor.UI;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    #region Element UI

    [InspectorElement(typeof(KickerIntervalProperty))]
    public class KickerIntervalElement : FloatPropertyElement<KickerIntervalProperty>
    {
        /// <summary>
        /// The interval starts at 0.5 s rather than 0, so the shortest period this slider can write
        /// is half a second. The range ends at 60, with 10 as the slider maximum.
        /// </summary>
        public KickerIntervalElement() : base("Fires every (s)", 0.5f, 60f, 10f, 0.25f)
        {
        }

        protected override KickerIntervalProperty Create(float value)
        {
            return new KickerIntervalProperty(value);
        }
    }

    [InspectorElement(typeof(KickerDelayProperty))]
    public class KickerDelayElement : FloatPropertyElement<KickerDelayProperty>
    {
        /// <summary>
        /// The cycle delay may be 0 and goes up to 60 in 0.25 s steps.
        /// </summary>
        public KickerDelayElement() : base("Cycle delay (s)", 0f, 60f, 10f, 0.25f)
        {
        }

        protected override KickerDelayProperty Create(float value)
        {
            return new KickerDelayProperty(value);
        }
    }

    [InspectorElement(typeof(KickerPowerProperty))]
    public class KickerPowerElement : FloatPropertyElement<KickerPowerProperty>
    {
        /// <summary>
        /// Speed is set in whole units from 0 to 200, with 100 as the slider maximum. An edit of
        /// 42.4 is stored as 42.
        /// </summary>
        public KickerPowerElement() : base("Launch speed", 0f, 200f, 100f, 1f)
        {
        }

        protected override KickerPowerProperty Create(float value)
        {
            return new KickerPowerProperty(value);
        }
    }

    [InspectorElement(typeof(FlipAngleProperty))]
    public class FlipAngleElement : FloatPropertyElement<FlipAngleProperty>
    {
        /// <summary>
        /// The angle may be negative, from -180 to 180 in 5-degree steps: -47 gives -9.4, which
        /// rounds to -9 and is stored as -45.
        /// </summary>
        public FlipAngleElement() : base("Flip angle", -180f, 180f, 90f, 5f)
        {
        }

        protected override FlipAngleProperty Create(float value)
        {
            return new FlipAngleProperty(value);
        }
    }

    #endregion

    #region Property Serializers

    /// <summary>
    /// Keeps the interval in KickerMono.interval.
    /// </summary>
    [EditorPropertySerializer(typeof(KickerIntervalProperty))]
    public class EditorKickerIntervalSerializer : ComponentFloatPropertySerializer<KickerIntervalProperty, KickerMono>
    {
        protected override KickerIntervalProperty Create(float value)
        {
            return new KickerIntervalProperty(value);
        }

        protected override float Get(KickerMono kicker)
        {
            return kicker.interval;
        }

        protected override void Set(KickerMono kicker, float value)
        {
            kicker.interval = value;
        }
    }

    /// <summary>
    /// Keeps the cycle delay in KickerMono.delay.
    /// </summary>
    [EditorPropertySerializer(typeof(KickerDelayProperty))]
    public class EditorKickerDelaySerializer : ComponentFloatPropertySerializer<KickerDelayProperty, KickerMono>
    {
        protected override KickerDelayProperty Create(float value)
        {
            return new KickerDelayProperty(value);
        }

        protected override float Get(KickerMono kicker)
        {
            return kicker.delay;
        }

        protected override void Set(KickerMono kicker, float value)
        {
            kicker.delay = value;
        }
    }

    /// <summary>
    /// Keeps the launch speed in KickerMono.power.
    /// </summary>
    [EditorPropertySerializer(typeof(KickerPowerProperty))]
    public class EditorKickerPowerSerializer : ComponentFloatPropertySerializer<KickerPowerProperty, KickerMono>
    {
        protected override KickerPowerProperty Create(float value)
        {
            return new KickerPowerProperty(value);
        }

        protected override float Get(KickerMono kicker)
        {
            return kicker.power;
        }

        protected override void Set(KickerMono kicker, float value)
        {
            kicker.power = value;
        }
    }

    /// <summary>
    /// The angle is the only value here kept on FlipperMono rather than KickerMono.
    /// </summary>
    [EditorPropertySerializer(typeof(FlipAngleProperty))]
    public class EditorFlipAngleSerializer : ComponentFloatPropertySerializer<FlipAngleProperty, FlipperMono>
    {
        protected override FlipAngleProperty Create(float value)
        {
            return new FlipAngleProperty(value);
        }

        protected override float Get(FlipperMono flipper)
        {
            return flipper.flipAngle;
        }

        protected override void Set(FlipperMono flipper, float value)
        {
            flipper.flipAngle = value;
        }
    }

    #endregion
}
