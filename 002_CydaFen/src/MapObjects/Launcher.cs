/*
 * Registers the launcher map object. LauncherData stores interval, delay and power as serialized
 * floats and hands each out as a fresh property wrapper. Launcher supplies a prefab carrying
 * LauncherMono and makes sure every placed instance has one.
 */
using CydaFen.Properties;
using MapsExt.MapObjects;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class LauncherData : SpatialMapObjectData
    {
        public const float DefaultPower = 45f;

        /// <summary>
        /// Each getter builds a new property object on every call, so editing the returned object
        /// leaves the stored value unchanged; it must be assigned back through the setter.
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

        [SerializeField] private float _interval = KickerIntervalProperty.Default;
        [SerializeField] private float _delay;
        [SerializeField] private float _power = DefaultPower;
    }

    [MapObject(typeof(LauncherData))]
    public class Launcher : IMapObject
    {
        private static GameObject s_prefab;
        public GameObject Prefab
        {
            get
            {
                // The template is built on first use and then cached for every launcher.
                if (s_prefab == null)
                {
                    s_prefab = Visuals.CreateSolidTemplate("Launcher");
                    s_prefab.AddComponent<LauncherMono>();
                }
                return s_prefab;
            }
        }

        public void OnInstantiate(GameObject instance)
        {
            instance.GetOrAddComponent<LauncherMono>();
        }
    }
}
