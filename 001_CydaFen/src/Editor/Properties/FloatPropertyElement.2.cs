/*
 * Generic inspector element for a float property. It reads the property from the inspected object,
 * and on a drop or commit it rounds the value to the nearest multiple of the step and writes it
 * back.
 */
using CydaFen.Properties;
using MapsExt;
using MapsExt.Editor.UI;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.Editor.Properties
{
    public abstract class FloatPropertyElement<T> : FloatElement where T : FloatProperty
    {
        private readonly float _step;

        protected abstract T Create(float value);

        protected FloatPropertyElement(string name, float min, float max, float sliderMax, float step)
            : base(name, min, max, min, sliderMax) { _step = step; }

        protected override float GetValue()
            => Context.InspectorTarget.ReadProperty<T>().Value;

        protected override void OnChange(float value, ChangeType changeType)
        {
            // A drop writes the value without a snapshot, while a commit writes it and then takes
            // a snapshot. For example, 3.3 with a step of 0.25 gives 13.2, which rounds to 13 and
            // is written as 3.25.
            if (changeType == ChangeType.Drop || changeType == ChangeType.Commit)
                Context.InspectorTarget.WriteProperty(Create(Mathf.Round(value / _step) * _step));
            if (changeType == ChangeType.Commit)
                Context.Editor.TakeSnaphot();
        }
    }
}
