/*
 * Stores a launcher's interval, delay and power as serialized floats, defaulting to 3, 0 and 45,
 * and exposes each through a property wrapper created anew on every read and unwrapped on every
 * write.
 */
using MapsExt.MapObjects;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class LauncherData : SpatialMapObjectData
    {
        [SerializeField] private float _interval = 3.0f, _delay;
        [SerializeField] private float _power = 45.0f;

        public const float DefaultPower = 45.0f;

        public KickerIntervalProperty Interval { get => new(_interval); set => _interval = value.Value; }
        public KickerDelayProperty Delay { get => new(_delay); set => _delay = value.Value; }
        public KickerPowerProperty Power { get => new(_power); set => _power = value.Value; }
    }
}
