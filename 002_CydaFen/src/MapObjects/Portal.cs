/*
 * Registers the portal map object with a trigger-template prefab that is built once and cached,
 * and makes sure each placed instance runs PortalMono.
 */
using MapsExt.MapObjects;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // A round pad that sends players and loose bodies to the next pad sharing its link — see PortalMono.
    [MapObject(typeof(PortalData))]
    public class Portal : MapsExt.MapObjects.IMapObject
    {
        private static GameObject s_prefab;
        public GameObject Prefab => s_prefab ?? (s_prefab = Visuals.CreateTriggerTemplate("Portal"));

        public void OnInstantiate(GameObject instance)
        {
            instance.GetOrAddComponent<PortalMono>();
        }
    }
}
