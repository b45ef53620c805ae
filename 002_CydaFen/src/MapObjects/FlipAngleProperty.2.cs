/*
 * Holds the angle a flipper swings through, in degrees, since FlipperMono feeds it to
 * Rigidbody2D.MoveRotation. The paired writer copies the value onto the target's FlipperMono when
 * MapsExtended applies the property.
 */
using UnityEngine;
using MapsExt.Properties;

namespace CydaFen.MapObjects
{
    public class FlipAngleProperty : global::CydaFen.Properties.FloatProperty
    {
        /// <summary>
        /// Same 55 as the FlipperMono field and FlipperData's stored default.
        /// </summary>
        public const float Default = 55f;

        public FlipAngleProperty() : this(Default) { }
        public FlipAngleProperty(float value) : base(value) { }
    }

    [PropertySerializer(typeof(FlipAngleProperty))]
    public class FlipAnglePropertySerializer : IPropertyWriter<FlipAngleProperty>
    {
        public void WriteProperty(FlipAngleProperty property, GameObject target)
        {
            target.GetComponent<FlipperMono>().flipAngle = property.Value;
        }
    }
}
