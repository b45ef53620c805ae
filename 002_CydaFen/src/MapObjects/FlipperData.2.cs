/*
 * Serialized flipper settings. Each property getter wraps its stored field in a new property
 * object, and each setter keeps only the value. Interval, delay and power reuse the kicker
 * property types, so their writers target KickerMono, while the angle uses FlipAngleProperty.
 */
using UnityEngine;
using MapsExt.MapObjects;

namespace CydaFen.MapObjects
{
    public class FlipperData : SpatialMapObjectData
    {
        /// <summary>
        /// This stored default is 35. KickerPowerProperty's parameterless constructor uses 30.
        /// </summary>
        public const float DefaultPower = 35f;

        [SerializeField]
        private float _delay;

        [SerializeField]
        private float _interval = 3f;

        // Kick speed at the flipper's tip, and the angle it swings through.
        [SerializeField]
        private float _power = DefaultPower;

        [SerializeField]
        private float _flipAngle = 55f;

        public KickerIntervalProperty Interval { get => new KickerIntervalProperty(_interval); set => _interval = value.Value; }
        public KickerDelayProperty Delay { get => new KickerDelayProperty(_delay); set => _delay = value.Value; }
        public KickerPowerProperty Power { get => new KickerPowerProperty(_power); set => _power = value.Value; }
        public FlipAngleProperty FlipAngle { get => new FlipAngleProperty(_flipAngle); set => _flipAngle = value.Value; }
    }
}
