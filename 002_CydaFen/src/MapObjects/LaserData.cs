/*
 * Saved timings of a laser in seconds: off, warning, on and a start delay, with defaults of 3, 1,
 * 2 and 0. Each accessor wraps its float in a new property object on get and keeps only Value on
 * set.
 */
using MapsExt.MapObjects;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // Laser cycling off, warning and on
    public class LaserData : SpatialMapObjectData
    {
        [SerializeField]
        private float _offTime = LaserOffTimeProperty.Default;

        [SerializeField]
        private float _warnTime = LaserWarnTimeProperty.Default;

        [SerializeField]
        private float _onTime = LaserOnTimeProperty.Default;

        [SerializeField]
        private float _delay;

        public LaserOffTimeProperty OffTime { get => new LaserOffTimeProperty(_offTime); set => _offTime = value.Value; }
        public LaserWarnTimeProperty WarnTime { get => new LaserWarnTimeProperty(_warnTime); set => _warnTime = value.Value; }
        public LaserOnTimeProperty OnTime { get => new LaserOnTimeProperty(_onTime); set => _onTime = value.Value; }
        public LaserDelayProperty Delay { get => new LaserDelayProperty(_delay); set => _delay = value.Value; }
    }
}
