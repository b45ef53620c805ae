/*
 * Float properties for the laser's off, warning and on times and its start delay. The
 * parameterless defaults of 3, 1, 2 and 0 match LaserData's stored defaults and LaserMono's field
 * defaults. A map object that leaves a value unset therefore keeps a 6 s cycle that starts with no
 * delay.
 */
using UnityEngine;
using MapsExt.Properties;

namespace CydaFen.MapObjects
{
    public class LaserOffTimeProperty : global::CydaFen.Properties.FloatProperty
    {
        /// <summary>
        /// Seconds the beam stays dark at the start of each cycle.
        /// </summary>
        public const float Default = 3f;

        public LaserOffTimeProperty() : this(Default) { }
        public LaserOffTimeProperty(float value) : base(value) { }
    }

    public class LaserWarnTimeProperty : global::CydaFen.Properties.FloatProperty
    {
        /// <summary>
        /// Seconds of blinking before the beam fires.
        /// </summary>
        public const float Default = 1f;

        public LaserWarnTimeProperty() : this(Default) { }
        public LaserWarnTimeProperty(float value) : base(value) { }
    }

    public class LaserOnTimeProperty : global::CydaFen.Properties.FloatProperty
    {
        /// <summary>
        /// Seconds the beam fires and deals damage.
        /// </summary>
        public const float Default = 2f;

        public LaserOnTimeProperty() : this(Default) { }
        public LaserOnTimeProperty(float value) : base(value) { }
    }

    public class LaserDelayProperty : global::CydaFen.Properties.FloatProperty
    {
        public const float Default = 0f;

        public LaserDelayProperty() : this(Default) { }
        public LaserDelayProperty(float value) : base(value) { }
    }
}
