/*
 * Stand-in for the Unity engine's object model (UnityEngine): objects that compare equal to null
 * once destroyed, game objects with their components and active state, and Instantiate, which
 * copies a hierarchy the way the engine does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private readonly int _instanceId = ++s_nextId;
        private string _name = "";

        internal bool destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => _instanceId;

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => _instanceId;

        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is not null)
            {
                EngineLoop.ScheduleDestroy(obj, Time.time + t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }

        // The components of the type on every active object
        public static T[] FindObjectsOfType<T>() where T : Component =>
            EngineLoop.roots.ToList().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = CopyHierarchy(original, parent);
            copy.name = original.name + "(Clone)";
            copy.Activate();
            return copy;
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name, source.activeSelf) { layer = source.layer };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components.Skip(1))
            {
                copy.Attach(CopyComponent(component));
            }

            foreach (Transform child in source.transform.children)
            {
                CopyHierarchy(child.gameObject, copy.transform);
            }

            return copy;
        }

        // Engine components keep all their values; scripts are fresh instances with their public
        // and [SerializeField] fields copied.
        private static Component CopyComponent(Component source)
        {
            var copy = (Component)Activator.CreateInstance(source.GetType(), true);
            bool script = source is MonoBehaviour;
            for (Type type = source.GetType(); type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!script || field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        field.SetValue(copy, field.GetValue(source));
                    }
                }
            }

            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool _activeSelf = true;

        public GameObject(string name = "New Game Object") : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            Attach(new Transform());
            EngineLoop.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _activeSelf = value;
            Activate();
        }

        // Awake for every script in this hierarchy that is now active and has not had it yet
        internal void Activate()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList())
            {
                script.AwakeOnce();
            }

            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Activate();
            }
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script)
            {
                EngineLoop.Add(script);
                if (activeInHierarchy)
                {
                    script.AwakeOnce();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (c as Object) != null);

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && c != null);

        public T[] GetComponents<T>() => components.OfType<T>().Where(c => (c as Object) != null).ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Only active objects are searched, as the engine does by default.
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(this, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }

            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
            ["Player"] = 8, ["BackgroundObject"] = 9,
        };

        public static int NameToLayer(string layerName) => s_layers.TryGetValue(layerName, out int layer) ? layer : -1;
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception}");
    }
}
