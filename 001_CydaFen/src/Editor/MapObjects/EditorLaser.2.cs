/*
 * Registers the laser and powder keg hazards as editor map objects and hooks the laser's four
 * timing values into the map editor's inspector. Each timing value has an inspector element, which
 * rounds the entered number and writes it to the selected object, and a serializer, which copies
 * it to and from a field on that object's LaserMono component. The powder keg gets an
 * instantiation hook and a serializer that does not look at the instance.
 */
using UnityEngine;
using CydaFen.MapObjects;
using MapsExt.Editor.MapObjects;
using MapsExt.Editor.UI;
using MapsExt.Editor.Properties;
using MapsExt.Properties;
using CydaFen.Editor.Properties;

namespace CydaFen.Editor.MapObjects
{
    /// <summary>
    /// Registers the runtime Laser under LaserData as "Laser" in the "CydaFen" category, with no
    /// overrides, so it keeps all of its base behaviour.
    /// </summary>
    [EditorMapObject(typeof(LaserData), "Laser", Category = "CydaFen")]
    public sealed class EditorLaser : Laser
    {
    }

    [EditorMapObject(typeof(PowderKegData), "Powder Keg", Category = "CydaFen")]
    public sealed class EditorPowderKeg : PowderKeg
    {
        /// <summary>
        /// Runs the base setup first, then disables the instance's rigidbody and removes its
        /// Damagable component, so an editor keg is handled differently from a keg in play.
        /// </summary>
        public override void OnInstantiate(GameObject instance)
        {
            base.OnInstantiate(instance);
            MapsExt.Utils.GameObjectUtils.DisableRigidbody(instance);
            Object.Destroy(instance.GetComponent<Damagable>());
        }
    }

    [EditorPropertySerializer(typeof(PowderKegProperty))]
    public class EditorPowderKegPropertySerializer : PowderKegPropertySerializer, IPropertyReader<PowderKegProperty>
    {
        /// <summary>
        /// Always returns a fresh default property, so nothing is read from the editor instance.
        /// </summary>
        public PowderKegProperty ReadProperty(GameObject instance)
        {
            return new PowderKegProperty();
        }

        /// <summary>
        /// The empty override means writing this property never changes the target object.
        /// </summary>
        public override void WriteProperty(PowderKegProperty property, GameObject target)
        {
        }
    }

    [InspectorElement(typeof(LaserOffTimeProperty))]
    public class LaserOffTimeElement : FloatPropertyElement<LaserOffTimeProperty>
    {
        /// <summary>
        /// Range is 0 to 60 seconds with a slider maximum of 10, and every write is rounded to 0.25
        /// s; for example, 7.1 becomes 7.0.
        /// </summary>
        public LaserOffTimeElement()
            : base("Idle time (s)", 0f, 60f, 10f, 0.25f) { }
        protected override LaserOffTimeProperty Create(float value) => new LaserOffTimeProperty(value);
    }

    [InspectorElement(typeof(LaserWarnTimeProperty))]
    public class LaserWarnTimeElement : FloatPropertyElement<LaserWarnTimeProperty>
    {
        /// <summary>
        /// Range is 0 to 10 seconds, with a slider maximum of 3 and a step of 0.25 s.
        /// </summary>
        public LaserWarnTimeElement()
            : base("Warning time (s)", 0f, 10f, 3f, 0.25f) { }
        protected override LaserWarnTimeProperty Create(float value) => new LaserWarnTimeProperty(value);
    }

    [InspectorElement(typeof(LaserOnTimeProperty))]
    public class LaserOnTimeElement : FloatPropertyElement<LaserOnTimeProperty>
    {
        public LaserOnTimeElement()
            : base("Firing time (s)", 0f, 60f, 10f, 0.25f) { }
        protected override LaserOnTimeProperty Create(float value) => new LaserOnTimeProperty(value);
    }

    [InspectorElement(typeof(LaserDelayProperty))]
    public class LaserDelayElement : FloatPropertyElement<LaserDelayProperty>
    {
        public LaserDelayElement()
            : base("Cycle delay (s)", 0f, 60f, 10f, 0.25f) { }
        protected override LaserDelayProperty Create(float value) => new LaserDelayProperty(value);
    }


    /// <summary>
    /// Writing adds a LaserMono to the target if it has none, then sets offTime. Reading only looks
    /// up an existing LaserMono. The warn, on and delay serializers below follow the same pattern
    /// for their own fields.
    /// </summary>
    [EditorPropertySerializer(typeof(LaserOffTimeProperty))]
    public class EditorLaserOffTimeSerializer : ComponentFloatPropertySerializer<LaserOffTimeProperty, LaserMono>
    {
        protected override LaserOffTimeProperty Create(float value) => new LaserOffTimeProperty(value);
        protected override float Get(LaserMono laser) => laser.offTime;
        protected override void Set(LaserMono laser, float value) => laser.offTime = value;
    }

    [EditorPropertySerializer(typeof(LaserWarnTimeProperty))]
    public class EditorLaserWarnTimeSerializer : ComponentFloatPropertySerializer<LaserWarnTimeProperty, LaserMono>
    {
        protected override LaserWarnTimeProperty Create(float value) => new LaserWarnTimeProperty(value);
        protected override float Get(LaserMono laser) => laser.warnTime;
        protected override void Set(LaserMono laser, float value) => laser.warnTime = value;
    }

    [EditorPropertySerializer(typeof(LaserOnTimeProperty))]
    public class EditorLaserOnTimeSerializer : ComponentFloatPropertySerializer<LaserOnTimeProperty, LaserMono>
    {
        protected override LaserOnTimeProperty Create(float value) => new LaserOnTimeProperty(value);
        protected override float Get(LaserMono laser) => laser.onTime;
        protected override void Set(LaserMono laser, float value) => laser.onTime = value;
    }

    [EditorPropertySerializer(typeof(LaserDelayProperty))]
    public class EditorLaserDelaySerializer : ComponentFloatPropertySerializer<LaserDelayProperty, LaserMono>
    {
        protected override LaserDelayProperty Create(float value) => new LaserDelayProperty(value);
        protected override float Get(LaserMono laser) => laser.delay;
        protected override void Set(LaserMono laser, float value) => laser.delay = value;
    }
}
