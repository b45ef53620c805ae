/*
 * Stand-in for the map library's editor (MapsExt.Editor.*): the attributes that put map objects,
 * serializers and inspector elements into the editor, float inspector elements with their
 * context, and the host's editor: its categories, placing an object, a placed object's inspector
 * and its snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapsExt.Editor.MapObjects;
using MapsExt.Editor.Properties;
using MapsExt.Editor.UI;
using MapsExt.MapObjects;
using MapsExt.Properties;
using UnityEngine;

namespace MapsExt.Editor
{
    public class MapEditor
    {
        private readonly Dictionary<GameObject, MapObjectData> _placed = new Dictionary<GameObject, MapObjectData>();

        // Each snapshot holds the properties of every placed object, read when it was taken.
        public List<List<IProperty>> Snapshots { get; } = new List<List<IProperty>>();

        // host: the labels of the editor's objects in a category, in order
        public static List<string> Category(string category) =>
            MapObjectManager.Registered(typeof(EditorMapObjectAttribute)).Select(r => (EditorMapObjectAttribute)r.attribute)
                .Where(a => a.Category == category).Select(a => a.Label).OrderBy(l => l, StringComparer.Ordinal).ToList();

        // host: places an object from its data, through the editor's classes and serializers
        public GameObject Place(MapObjectData data, Transform parent)
        {
            GameObject instance = MapObjectManager.Spawn(data, parent, typeof(EditorMapObjectAttribute), typeof(EditorPropertySerializerAttribute));
            _placed[instance] = data;
            return instance;
        }

        // host: the inspector of a placed object, one element for each property that has one
        public List<FloatElement> Inspect(GameObject placed)
        {
            var context = new InspectorContext(new InspectorTarget(placed), this);
            var elements = new List<FloatElement>();
            foreach (Type propertyType in MapObjectManager.PropertiesOf(_placed[placed].GetType()).Select(p => p.PropertyType))
            {
                foreach (var (type, _) in MapObjectManager.Registered(typeof(InspectorElementAttribute))
                             .Where(r => ((InspectorElementAttribute)r.attribute).PropertyType == propertyType))
                {
                    var element = (FloatElement)Activator.CreateInstance(type);
                    element.Context = context;
                    elements.Add(element);
                }
            }

            return elements;
        }

        public void TakeSnaphot() =>
            Snapshots.Add(_placed.Keys.Where(o => o != null).SelectMany(o => MapObjectManager.PropertiesOf(_placed[o].GetType())
                .Select(p => MapObjectManager.Read(p.PropertyType, o, typeof(EditorPropertySerializerAttribute)))).ToList());
    }
}

namespace MapsExt.Editor.MapObjects
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class EditorMapObjectAttribute : MapObjectAttribute
    {
        public EditorMapObjectAttribute(Type dataType, string label) : base(dataType)
        {
            Label = label;
        }

        public string Label { get; }
        public string Category { get; set; }
    }
}

namespace MapsExt.Editor.Properties
{
    // The placed object an inspector edits, read and written through the editor serializers
    public class InspectorTarget
    {
        public InspectorTarget(GameObject gameObject)
        {
            GameObject = gameObject;
        }

        public GameObject GameObject { get; }

        public T ReadProperty<T>() where T : IProperty => (T)MapObjectManager.Read(typeof(T), GameObject, typeof(EditorPropertySerializerAttribute));

        public void WriteProperty<T>(T property) where T : IProperty => MapObjectManager.Write(property, GameObject, typeof(EditorPropertySerializerAttribute));
    }
}

namespace MapsExt.Editor.UI
{
    public enum ChangeType { Change, ChangeEnd }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InspectorElementAttribute : Attribute
    {
        public InspectorElementAttribute(Type propertyType)
        {
            PropertyType = propertyType;
        }

        public Type PropertyType { get; }
    }

    public class InspectorContext
    {
        public InspectorContext(InspectorTarget inspectorTarget, MapEditor editor)
        {
            InspectorTarget = inspectorTarget;
            Editor = editor;
        }

        public InspectorTarget InspectorTarget { get; }
        public MapEditor Editor { get; }
    }

    // A labelled slider with a text field: typed values are kept within min..max, dragged ones
    // within the slider's range.
    public abstract class FloatElement
    {
        private float _dragged;

        protected FloatElement(string name, float min, float max, float sliderMin, float sliderMax)
        {
            Name = name;
            Min = min;
            Max = max;
            SliderMin = sliderMin;
            SliderMax = sliderMax;
        }

        public string Name { get; }
        public float Min { get; }
        public float Max { get; }
        public float SliderMin { get; }
        public float SliderMax { get; }
        public InspectorContext Context { get; internal set; }

        // host: the value the element shows
        public float Value => GetValue();

        protected abstract float GetValue();

        protected abstract void OnChange(float value, ChangeType changeType);

        // host: the user types a value and confirms it
        public void Type(float value) => OnChange(Mathf.Clamp(value, Min, Max), ChangeType.ChangeEnd);

        // host: the user drags the slider to a value
        public void Drag(float value)
        {
            _dragged = Mathf.Clamp(value, SliderMin, SliderMax);
            OnChange(_dragged, ChangeType.Change);
        }

        // host: the user lets go of the slider
        public void Release() => OnChange(_dragged, ChangeType.ChangeEnd);
    }
}
