/*
 * Saved data for a portal: a default 3 by 3 scale and a link number stored as a float, handed out
 * as a fresh PortalLinkProperty on each read.
 */
using CydaFen.Properties;
using MapsExt.MapObjects;
using MapsExt.Properties;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class PortalData : SpatialMapObjectData
    {
        public PortalData()
        {
            Scale = new ScaleProperty(3f, 3f);
        }

        public PortalLinkProperty Link
        {
            get => new PortalLinkProperty(_link);
            set => _link = value.Value;
        }

        [SerializeField] private float _link;
    }
}
