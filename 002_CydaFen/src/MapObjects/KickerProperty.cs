/*
 * Float properties for kickers' interval, delay and power. Each parameterless constructor supplies
 * the default used when a property is built without a value: 3 s, 0 s and 30.
 */
using UnityEngine;
using Photon.Pun;
using HarmonyLib;
using MapsExt;
using MapsExt.Properties;
using UnboundLib;

namespace CydaFen.MapObjects
{
    public class KickerIntervalProperty : global::CydaFen.Properties.FloatProperty
    {
        public const float Default = 3f;

        public KickerIntervalProperty() : this(Default) { }
        public KickerIntervalProperty(float value) : base(value) { }
    }

    public class KickerDelayProperty : global::CydaFen.Properties.FloatProperty
    {
        public const float Default = 0f;

        public KickerDelayProperty() : this(Default) { }
        public KickerDelayProperty(float value) : base(value) { }
    }

    public class KickerPowerProperty : global::CydaFen.Properties.FloatProperty
    {
        /// <summary>
        /// The default power is the literal 30 here, with no Default constant.
        /// </summary>
        public KickerPowerProperty() : this(30f) { }
        public KickerPowerProperty(float value) : base(value) { }
    }
}
