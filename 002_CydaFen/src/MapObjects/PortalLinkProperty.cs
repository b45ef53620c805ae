/*
 * Defines the portal's link as an editor property defaulting to 0, plus its writer, which adds
 * PortalMono if needed and stores the value rounded to a whole link.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class PortalLinkProperty : FloatProperty
    {
        public const float Default = 0f;

        public PortalLinkProperty() : this(Default)
        {
        }

        public PortalLinkProperty(float value) : base(value)
        {
        }
    }

    [PropertySerializer(typeof(PortalLinkProperty))]
    public class PortalLinkPropertySerializer : IPropertyWriter<PortalLinkProperty>
    {
        public void WriteProperty(PortalLinkProperty property, GameObject target)
        {
            // Rounding sends both 1.6 and 2.4 to link 2, so near-equal values still pair.
            target.GetOrAddComponent<PortalMono>().link = Mathf.RoundToInt(property.Value);
        }
    }
}
