/*
 * Stand-in for the map library (MapsExt, MapsExt.MapObjects, MapsExt.Properties, MapsExt.Utils):
 * map object data and properties, the attributes that register map objects and serializers, the
 * game's custom assets, and the host's spawning of a map object from its data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MapsExt.MapObjects;
using MapsExt.Properties;
using Photon.Pun;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MapsExt
{
    public static class MapObjectManager
    {
        private static readonly Dictionary<string, GameObject> s_assets = new Dictionary<string, GameObject>();
        private static readonly Dictionary<Type, (int assemblies, List<(Type type, Attribute attribute)> classes)> s_registered =
            new Dictionary<Type, (int, List<(Type, Attribute)>)>();

        // The game's "Ground" and "Box Destructible" prefabs, kept inactive like templates; other
        // names give null.
        public static T LoadCustomAsset<T>(string name) where T : Object
        {
            if (!s_assets.TryGetValue(name, out GameObject asset))
            {
                asset = name == "Ground" || name == "Box Destructible" ? new GameObject(name, false) : null;
                if (asset != null)
                {
                    Object.DontDestroyOnLoad(asset);
                    Texture2D white = Texture2D.whiteTexture;
                    asset.AddComponent<SpriteRenderer>().sprite = Sprite.Create(white, new Rect(0, 0, white.width, white.height), new Vector2(0.5f, 0.5f), white.width);
                    asset.AddComponent<BoxCollider2D>();
                    if (name == "Box Destructible")
                    {
                        asset.AddComponent<Rigidbody2D>();
                        asset.AddComponent<DamagableEvent>();
                        asset.AddComponent<PhotonView>();
                        asset.AddComponent<NetworkPhysicsObject>();
                    }
                }

                s_assets[name] = asset;
            }

            return asset as T;
        }

        // host: spawns a map object from its data under a parent, as a map loads it
        public static GameObject Spawn(MapObjectData data, Transform parent) =>
            Spawn(data, parent, typeof(MapObjectAttribute), typeof(PropertySerializerAttribute));

        // The [MapObject] class's prefab, its OnInstantiate, each property through the serializer
        // registered for its type, then activated.
        internal static GameObject Spawn(MapObjectData data, Transform parent, Type objectAttribute, Type serializerAttribute)
        {
            Type objectType = Registered(objectAttribute).Single(r => ((MapObjectAttribute)r.attribute).DataType == data.GetType()).type;
            var mapObject = (IMapObject)Activator.CreateInstance(objectType);
            GameObject instance = Object.Instantiate(mapObject.Prefab, parent);
            mapObject.OnInstantiate(instance);
            foreach (IProperty property in Properties(data))
            {
                Write(property, instance, serializerAttribute);
            }

            instance.SetActive(true);
            return instance;
        }

        internal static IEnumerable<IProperty> Properties(MapObjectData data) =>
            PropertiesOf(data.GetType()).Select(p => (IProperty)p.GetValue(data));

        internal static IEnumerable<PropertyInfo> PropertiesOf(Type dataType) =>
            dataType.BaseType == null ? Enumerable.Empty<PropertyInfo>() : PropertiesOf(dataType.BaseType).Concat(
                dataType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .Where(p => typeof(IProperty).IsAssignableFrom(p.PropertyType)));

        // Classes of the loaded assemblies that carry exactly this attribute, found again only
        // once another assembly has loaded
        internal static List<(Type type, Attribute attribute)> Registered(Type attributeType)
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (!s_registered.TryGetValue(attributeType, out var known) || known.assemblies != loaded.Length)
            {
                known = (loaded.Length, loaded
                    .Where(a => a == typeof(MapObjectManager).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(MapObjectManager).Assembly.GetName().Name))
                    .SelectMany(a => a.GetTypes())
                    .SelectMany(t => t.GetCustomAttributes(false).OfType<Attribute>().Where(a => a.GetType() == attributeType).Select(a => (t, a)))
                    .ToList());
                s_registered[attributeType] = known;
            }

            return known.classes;
        }

        private static object Serializer(Type propertyType, Type attributeType) =>
            Activator.CreateInstance(Registered(attributeType).First(r => ((PropertySerializerAttribute)r.attribute).PropertyType == propertyType).type);

        internal static void Write(IProperty property, GameObject target, Type attributeType)
        {
            Type writer = typeof(IPropertyWriter<>).MakeGenericType(property.GetType());
            Call(writer, "WriteProperty", Serializer(property.GetType(), attributeType), property, target);
        }

        internal static IProperty Read(Type propertyType, GameObject instance, Type attributeType) =>
            (IProperty)Call(typeof(IPropertyReader<>).MakeGenericType(propertyType), "ReadProperty", Serializer(propertyType, attributeType), instance);

        private static object Call(Type contract, string method, object target, params object[] args)
        {
            try
            {
                return contract.GetMethod(method).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}

namespace MapsExt.MapObjects
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MapObjectAttribute : Attribute
    {
        public MapObjectAttribute(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; }
    }

    public interface IMapObject
    {
        GameObject Prefab { get; }

        void OnInstantiate(GameObject instance);
    }

    public abstract class MapObjectData
    {
    }

    public abstract class SpatialMapObjectData : MapObjectData
    {
        public PositionProperty Position { get; set; } = new PositionProperty(0f, 0f);
        public ScaleProperty Scale { get; set; } = new ScaleProperty(1f, 1f);
        public RotationProperty Rotation { get; set; } = new RotationProperty(0f);
    }
}

namespace MapsExt.Properties
{
    public interface IProperty
    {
    }

    public abstract class ValueProperty<T> : IProperty
    {
        public abstract T Value { get; }
    }

    public class PositionProperty : ValueProperty<Vector2>
    {
        public PositionProperty(float x, float y)
        {
            Value = new Vector2(x, y);
        }

        public override Vector2 Value { get; }
    }

    public class ScaleProperty : ValueProperty<Vector2>
    {
        public ScaleProperty(float x, float y)
        {
            Value = new Vector2(x, y);
        }

        public override Vector2 Value { get; }
    }

    public class RotationProperty : ValueProperty<float>
    {
        public RotationProperty(float angle)
        {
            Value = angle;
        }

        public override float Value { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PropertySerializerAttribute : Attribute
    {
        public PropertySerializerAttribute(Type propertyType)
        {
            PropertyType = propertyType;
        }

        public Type PropertyType { get; }
    }

    // Serializers that the editor uses in place of the runtime ones
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EditorPropertySerializerAttribute : PropertySerializerAttribute
    {
        public EditorPropertySerializerAttribute(Type propertyType) : base(propertyType)
        {
        }
    }

    public interface IPropertyWriter<T> where T : IProperty
    {
        void WriteProperty(T property, GameObject target);
    }

    public interface IPropertyReader<T> where T : IProperty
    {
        T ReadProperty(GameObject instance);
    }

    public interface IPropertySerializer<T> : IPropertyReader<T>, IPropertyWriter<T> where T : IProperty
    {
    }

    [PropertySerializer(typeof(PositionProperty))]
    [EditorPropertySerializer(typeof(PositionProperty))]
    public class PositionPropertySerializer : IPropertySerializer<PositionProperty>
    {
        public void WriteProperty(PositionProperty property, GameObject target) => target.transform.localPosition = property.Value;

        public PositionProperty ReadProperty(GameObject instance) => new PositionProperty(instance.transform.localPosition.x, instance.transform.localPosition.y);
    }

    [PropertySerializer(typeof(ScaleProperty))]
    [EditorPropertySerializer(typeof(ScaleProperty))]
    public class ScalePropertySerializer : IPropertySerializer<ScaleProperty>
    {
        public void WriteProperty(ScaleProperty property, GameObject target) => target.transform.localScale = new Vector3(property.Value.x, property.Value.y, 1f);

        public ScaleProperty ReadProperty(GameObject instance) => new ScaleProperty(instance.transform.localScale.x, instance.transform.localScale.y);
    }

    [PropertySerializer(typeof(RotationProperty))]
    [EditorPropertySerializer(typeof(RotationProperty))]
    public class RotationPropertySerializer : IPropertySerializer<RotationProperty>
    {
        public void WriteProperty(RotationProperty property, GameObject target) => target.transform.localRotation = Quaternion.Euler(0f, 0f, property.Value);

        public RotationProperty ReadProperty(GameObject instance) => new RotationProperty(instance.transform.localRotation.eulerAngles.z);
    }
}

namespace MapsExt.Utils
{
    public static class GameObjectUtils
    {
        // The object's bodies stop taking part in physics.
        public static void DisableRigidbody(this GameObject gameObject)
        {
            foreach (Rigidbody2D body in gameObject.GetComponents<Rigidbody2D>())
            {
                body.simulated = false;
            }
        }
    }
}
