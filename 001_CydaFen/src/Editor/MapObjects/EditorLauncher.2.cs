/*
 * Registers the launcher and flipper as editor map objects and exposes their float settings in the
 * map editor's inspector. Three values (interval, delay and power) belong to KickerMono and one
 * (flip angle) to FlipperMono. Each value has an inspector element that rounds input to its step
 * and writes it, and a serializer that maps the property to the matching component field.
 */
using UnityEngine;
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using MapsExt.Editor.UI;
using MapsExt.Editor.Properties;
using MapsExt.Properties;
using CydaFen.Editor.Properties;

namespace CydaFen.Editor.MapObjects
{
    /// <summary>
    /// Launcher and Flipper are registered with no overrides, so their runtime behaviour is used
    /// unchanged in the editor.
    /// </summary>
    [EditorMapObject(typeof(LauncherData), "Launcher", Category = "CydaFen")]
    public sealed class EditorLauncher : Launcher
    {
    }

    [EditorMapObject(typeof(FlipperData), "Flipper", Category = "CydaFen")]
    public sealed class EditorFlipper : Flipper
    {
    }

    [InspectorElement(typeof(KickerIntervalProperty))]
    public class KickerIntervalElement : FloatPropertyElement<KickerIntervalProperty>
    {
        /// <summary>
        /// The minimum is 0.5 s rather than 0, so an interval below half a second cannot be written
        /// from the inspector.
        /// </summary>
        public KickerIntervalElement()
            : base("Fires every (s)", 0.5f, 60f, 10f, 0.25f) { }
        protected override KickerIntervalProperty Create(float value) => new KickerIntervalProperty(value);
    }

    [InspectorElement(typeof(KickerDelayProperty))]
    public class KickerDelayElement : FloatPropertyElement<KickerDelayProperty>
    {
        public KickerDelayElement()
            : base("Cycle delay (s)", 0f, 60f, 10f, 0.25f) { }
        protected override KickerDelayProperty Create(float value) => new KickerDelayProperty(value);
    }

    [InspectorElement(typeof(KickerPowerProperty))]
    public class KickerPowerElement : FloatPropertyElement<KickerPowerProperty>
    {
        /// <summary>
        /// Launch speed runs from 0 to 200 with a slider maximum of 100, and writes are rounded to
        /// whole numbers.
        /// </summary>
        public KickerPowerElement()
            : base("Launch speed", 0f, 200f, 100f, 1f) { }
        protected override KickerPowerProperty Create(float value) => new KickerPowerProperty(value);
    }

    [InspectorElement(typeof(FlipAngleProperty))]
    public class FlipAngleElement : FloatPropertyElement<FlipAngleProperty>
    {
        /// <summary>
        /// Values are rounded to multiples of 5 degrees; for example, 47 gives 47/5 = 9.4, which
        /// rounds to 9 and is written as 45.
        /// </summary>
        public FlipAngleElement()
            : base("Flip angle", -180f, 180f, 90f, 5f) { }
        protected override FlipAngleProperty Create(float value) => new FlipAngleProperty(value);
    }


    /// <summary>
    /// Writing adds a KickerMono if it is missing and sets interval. The delay and power
    /// serializers do the same with their own fields on the same component.
    /// </summary>
    [EditorPropertySerializer(typeof(KickerIntervalProperty))]
    public class EditorKickerIntervalSerializer : ComponentFloatPropertySerializer<KickerIntervalProperty, KickerMono>
    {
        protected override KickerIntervalProperty Create(float value) => new KickerIntervalProperty(value);
        protected override float Get(KickerMono kicker) => kicker.interval;
        protected override void Set(KickerMono kicker, float value) => kicker.interval = value;
    }

    [EditorPropertySerializer(typeof(KickerDelayProperty))]
    public class EditorKickerDelaySerializer : ComponentFloatPropertySerializer<KickerDelayProperty, KickerMono>
    {
        protected override KickerDelayProperty Create(float value) => new KickerDelayProperty(value);
        protected override float Get(KickerMono kicker) => kicker.delay;
        protected override void Set(KickerMono kicker, float value) => kicker.delay = value;
    }

    [EditorPropertySerializer(typeof(KickerPowerProperty))]
    public class EditorKickerPowerSerializer : ComponentFloatPropertySerializer<KickerPowerProperty, KickerMono>
    {
        protected override KickerPowerProperty Create(float value) => new KickerPowerProperty(value);
        protected override float Get(KickerMono kicker) => kicker.power;
        protected override void Set(KickerMono kicker, float value) => kicker.power = value;
    }

    /// <summary>
    /// Same pattern as the kicker serializers, but it targets FlipperMono.flipAngle.
    /// </summary>
    [EditorPropertySerializer(typeof(FlipAngleProperty))]
    public class EditorFlipAngleSerializer : ComponentFloatPropertySerializer<FlipAngleProperty, FlipperMono>
    {
        protected override FlipAngleProperty Create(float value) => new FlipAngleProperty(value);
        protected override float Get(FlipperMono flipper) => flipper.flipAngle;
        protected override void Set(FlipperMono flipper, float value) => flipper.flipAngle = value;
    }
}
