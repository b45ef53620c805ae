/*
 * Adds a link slider for portals and a serializer that stores the link on the PortalMono
 * component, turning the slider's float into a whole number.
 */
using CydaFen.Editor.Properties;
using CydaFen.MapObjects;
using MapsExt.Editor.UI;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;

namespace CydaFen.Editor.MapObjects
{
    #region Element UI

    [InspectorElement(typeof(PortalLinkProperty))]
    public class PortalLinkElement : FloatPropertyElement<PortalLinkProperty>
    {
        /// <summary>
        /// Link numbers run from 0 to 9 in steps of 1, so the element already writes whole values.
        /// </summary>
        public PortalLinkElement() : base("Link", 0f, 9f, 9f, 1f)
        {
        }

        protected override PortalLinkProperty Create(float value)
        {
            return new PortalLinkProperty(value);
        }
    }

    #endregion

    #region Property Serializers

    [EditorPropertySerializer(typeof(PortalLinkProperty))]
    public class EditorPortalLinkSerializer : ComponentFloatPropertySerializer<PortalLinkProperty, PortalMono>
    {
        protected override PortalLinkProperty Create(float value)
        {
            return new PortalLinkProperty(value);
        }

        protected override float Get(PortalMono portal)
        {
            return portal.link;
        }

        protected override void Set(PortalMono portal, float value)
        {
            // Rounds again when storing, so a 3.6 arriving here is kept as 4. Reads return that
            // whole number as a float.
            portal.link = Mathf.RoundToInt(value);
        }
    }

    #endregion
}
