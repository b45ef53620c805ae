/*
 * Adds inspector sliders and serializers for the tesla coil's charge time, range and damage. Each
 * value is stored in a field of the TeslaCoilMono component on the placed object, and writing adds
 * that component if it is missing. Values are snapped to each slider's step before they reach the
 * serializer.
 */
using CydaFen.Editor.Properties;
using CydaFen.MapObjects;
using MapsExt.Editor.UI;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    #region Element UI

    [InspectorElement(typeof(TeslaChargeProperty))]
    public class TeslaChargeElement : FloatPropertyElement<TeslaChargeProperty>
    {
        /// <summary>
        /// Charge time never goes below 0.5 s and rises in 0.25 s steps up to 30, with 15 as the
        /// slider maximum.
        /// </summary>
        public TeslaChargeElement() : base("Charge time (s)", 0.5f, 30f, 15f, 0.25f)
        {
        }

        protected override TeslaChargeProperty Create(float value)
        {
            return new TeslaChargeProperty(value);
        }
    }

    [InspectorElement(typeof(TeslaRadiusProperty))]
    public class TeslaRadiusElement : FloatPropertyElement<TeslaRadiusProperty>
    {
        /// <summary>
        /// Range runs from 1 to 30 in half-unit steps: 7.3 gives 14.6, which rounds to 15 and is
        /// stored as 7.5.
        /// </summary>
        public TeslaRadiusElement() : base("Range", 1f, 30f, 15f, 0.5f)
        {
        }

        protected override TeslaRadiusProperty Create(float value)
        {
            return new TeslaRadiusProperty(value);
        }
    }

    [InspectorElement(typeof(TeslaDamageProperty))]
    public class TeslaDamageElement : FloatPropertyElement<TeslaDamageProperty>
    {
        /// <summary>
        /// Damage runs from 0 to 200 in steps of 5: 13 gives 2.6, which rounds to 3 and is stored
        /// as 15.
        /// </summary>
        public TeslaDamageElement() : base("Damage (% max HP/s)", 0f, 200f, 100f, 5f)
        {
        }

        protected override TeslaDamageProperty Create(float value)
        {
            return new TeslaDamageProperty(value);
        }
    }

    #endregion

    #region Property Serializers

    /// <summary>
    /// Keeps the charge time in TeslaCoilMono.chargeTime.
    /// </summary>
    [EditorPropertySerializer(typeof(TeslaChargeProperty))]
    public class EditorTeslaChargeSerializer : ComponentFloatPropertySerializer<TeslaChargeProperty, TeslaCoilMono>
    {
        protected override TeslaChargeProperty Create(float value)
        {
            return new TeslaChargeProperty(value);
        }

        protected override float Get(TeslaCoilMono coil)
        {
            return coil.chargeTime;
        }

        protected override void Set(TeslaCoilMono coil, float value)
        {
            coil.chargeTime = value;
        }
    }

    /// <summary>
    /// Keeps the range in TeslaCoilMono.radius.
    /// </summary>
    [EditorPropertySerializer(typeof(TeslaRadiusProperty))]
    public class EditorTeslaRadiusSerializer : ComponentFloatPropertySerializer<TeslaRadiusProperty, TeslaCoilMono>
    {
        protected override TeslaRadiusProperty Create(float value)
        {
            return new TeslaRadiusProperty(value);
        }

        protected override float Get(TeslaCoilMono coil)
        {
            return coil.radius;
        }

        protected override void Set(TeslaCoilMono coil, float value)
        {
            coil.radius = value;
        }
    }

    /// <summary>
    /// Keeps the damage in TeslaCoilMono.damagePercent.
    /// </summary>
    [EditorPropertySerializer(typeof(TeslaDamageProperty))]
    public class EditorTeslaDamageSerializer : ComponentFloatPropertySerializer<TeslaDamageProperty, TeslaCoilMono>
    {
        protected override TeslaDamageProperty Create(float value)
        {
            return new TeslaDamageProperty(value);
        }

        protected override float Get(TeslaCoilMono coil)
        {
            return coil.damagePercent;
        }

        protected override void Set(TeslaCoilMono coil, float value)
        {
            coil.damagePercent = value;
        }
    }

    #endregion
}
