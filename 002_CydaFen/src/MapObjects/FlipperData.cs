/*
 * Saved settings of a flipper: interval, delay, power and flip angle. They are stored as plain
 * floats and exposed as the property types whose serializers write them onto the object. The
 * defaults are 3 s, 0 s, 35 and 55 degrees.
 */
using MapsExt.MapObjects;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class FlipperData : SpatialMapObjectData
    {
        public const float DefaultPower = 35f;

        [SerializeField]
        private float _interval = KickerIntervalProperty.Default;

        [SerializeField]
        private float _delay;

        [SerializeField]
        private float _power = DefaultPower;

        [SerializeField]
        private float _flipAngle = FlipAngleProperty.Default;

        /// <summary>
        /// Each get wraps the current float in a new property object, and each set keeps only its
        /// Value.
        /// </summary>
        public KickerIntervalProperty Interval { get => new KickerIntervalProperty(_interval); set => _interval = value.Value; }
        public KickerDelayProperty Delay { get => new KickerDelayProperty(_delay); set => _delay = value.Value; }
        public KickerPowerProperty Power { get => new KickerPowerProperty(_power); set => _power = value.Value; }
        public FlipAngleProperty FlipAngle { get => new FlipAngleProperty(_flipAngle); set => _flipAngle = value.Value; }
    }
}
