/*
 * Base class for inspector sliders that each edit one float property. The slider reads its value
 * through the inspector target, snaps each edit to a fixed step before writing it back, and
 * records an editor snapshot once a drag ends.
 */
using CydaFen.Properties;
using MapsExt.Editor.UI;
using MapsExt.Properties;
using UnityEngine;

namespace CydaFen.Editor.Properties
{
    public abstract class FloatPropertyElement<T> : FloatElement where T : FloatProperty
    {
        // Step to round the value to
        private readonly float _step;
        protected FloatPropertyElement(string name, float min, float max, float sliderMax, float step) : base(name, min, max, min, sliderMax)
        {
            this._step = step;
        }
        protected abstract T Create(float value);

        protected override float GetValue()
        {
            return this.Context.InspectorTarget.ReadProperty<T>().Value;
        }

        protected override void OnChange(float value, ChangeType changeType)
        {
            if (changeType == ChangeType.Change || changeType == ChangeType.ChangeEnd)
            {
                // Snaps to the nearest multiple of the step: with step 0.25, a value of 1.13 gives
                // 4.52, which rounds to 5 and is written as 1.25.
                this.Context.InspectorTarget.WriteProperty(this.Create(Mathf.Round(value / this._step) * this._step));
            }

            if (changeType == ChangeType.ChangeEnd)
            {
                // Runs after the write, so TakeSnaphot sees the final snapped value.
                this.Context.Editor.TakeSnaphot();
            }
        }
    }
}
