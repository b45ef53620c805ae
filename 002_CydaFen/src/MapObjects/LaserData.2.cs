/*
 * Serialized laser timings and start delay. Property getters wrap each field in a new property
 * object. With the defaults 3 s off, 1 s warning and 2 s on, one cycle lasts 6 s.
 */
using UnityEngine;
using MapsExt.MapObjects;

namespace CydaFen.MapObjects
{
    public class LaserData : SpatialMapObjectData
    {
        [SerializeField]
        private float _delay;

        [SerializeField]
        private float _offTime = 3f;

        [SerializeField]
        private float _warnTime = 1f;

        [SerializeField]
        private float _onTime = 2f;

        public LaserOffTimeProperty OffTime { get => new LaserOffTimeProperty(_offTime); set => _offTime = value.Value; }
        public LaserWarnTimeProperty WarnTime { get => new LaserWarnTimeProperty(_warnTime); set => _warnTime = value.Value; }
        public LaserOnTimeProperty OnTime { get => new LaserOnTimeProperty(_onTime); set => _onTime = value.Value; }
        public LaserDelayProperty Delay { get => new LaserDelayProperty(_delay); set => _delay = value.Value; }
    }
}
