/*
 * Flip angle setting in degrees, defaulting to 55. Its writer copies the value to the FlipperMono
 * on the target.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class FlipAngleProperty : FloatProperty
    {
        public const float Default = 55f; // degrees

        public FlipAngleProperty() : this(Default) { }

        public FlipAngleProperty(float value) : base(value) { }
    }

    [PropertySerializer(typeof(FlipAngleProperty))]
    public class FlipAnglePropertySerializer : IPropertyWriter<FlipAngleProperty>
    {
        public virtual void WriteProperty(FlipAngleProperty property, GameObject target)
        {
            // KickerMono.On warns only when there is no kicker at all. A kicker that is not a
            // flipper is skipped without any message.
            if (KickerMono.On(target) is FlipperMono flipper)
            {
                flipper.flipAngle = property.Value;
            }
        }
    }
}
