/*
 * Saved launcher settings: interval, power and delay are stored as plain floats and handed out
 * wrapped in the kicker property types.
 */
using MapsExt.MapObjects;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class LauncherData : SpatialMapObjectData
    {
        public const float DefaultPower = 45f;

        [SerializeField]
        private float _interval = 3f;

        [SerializeField]
        private float _power = DefaultPower;

        [SerializeField]
        private float _delay;

        /// <summary>
        /// Each get builds a fresh wrapper, so changing the returned object alters nothing until it
        /// is assigned back.
        /// </summary>
        public KickerIntervalProperty Interval
        {
            get => new KickerIntervalProperty(_interval);
            set => _interval = value.Value;
        }

        public KickerDelayProperty Delay
        {
            get => new KickerDelayProperty(_delay);
            set => _delay = value.Value;
        }

        public KickerPowerProperty Power
        {
            get => new KickerPowerProperty(_power);
            set => _power = value.Value;
        }
    }
}
