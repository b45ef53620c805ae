/*
 * Gives repeating map hazards a shared clock: subclasses supply the loop length and read the phase
 * and loop count, while Update advances time only while the map is live. Start hooks the map's
 * ready and moving-out events and registers a ChildRPC handler. Through that handler the master
 * client overwrites every other machine's elapsed time each time a loop wraps.
 */
using System.Collections.Generic;
using MapsExt;
using MapsExt.MapObjects;
using UnboundLib;
using UnityEngine;
using Photon.Pun;

namespace CydaFen.MapObjects
{
    /// <summary>
    /// Base for map hazards that run on a repeating cycle. The cycle pauses while the map is not live
    /// and is kept on the same clock on every machine.
    /// </summary>
    public abstract class SyncedCycleMono : MonoBehaviour
    {
        /// <summary>Seconds of dead air before the first loop of the cycle begins.</summary>
        public float delay;

        /// <summary>
        /// Seconds counted while running. It is reset to zero when the map becomes ready, and on
        /// other clients it is overwritten by the master's value.
        /// </summary>
        private float _elapsed;
        private int _lastLoop;
        private bool _mapEntered;
        private Map _map;
        private string _rpcKey;

        /// <summary>How long one full loop of the behaviour takes, in seconds.</summary>
        protected abstract float Cycle { get; }

        /// <summary>
        /// Whether the hazard should be animating at all: always outside a map, otherwise only once the map has entered
        /// and until it starts moving out.
        /// </summary>
        protected bool Running => _map == null || _mapEntered;

        /// <summary>Current position inside the loop, already shifted by <see cref="delay"/> and wrapped to the cycle.</summary>
        protected float CycleTime => Mathf.Repeat(_elapsed + delay, Mathf.Max(0.05f, Cycle));

        /// <summary>Number of whole loops elapsed, shifted by <see cref="delay"/>.</summary>
        protected int CycleIndex => Mathf.FloorToInt((_elapsed + delay) / Mathf.Max(0.05f, Cycle));

        protected virtual void Start()
        {
            _map = GetComponentInParent<Map>();
            if (_map == null) return;

            _mapEntered = _map.hasEntered;
            // Restarting at zero on map ready gives every machine the same starting point.
            // _lastLoop is reset with it so the first wrap is detected again.
            _map.mapIsReadyAction += () => { _mapEntered = true; _elapsed = 0f; _lastLoop = 0; };
            _map.mapMovingOutAction += () => { _mapEntered = false; };

            // Keep every machine on the same clock. The key is built from the level ID and the sibling index of the
            // object, which are the same on every machine; the master client sends its elapsed time whenever a loop wraps.
            var childRpc = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (childRpc != null)
            {
                // GetType().Name keeps two different hazard kinds at the same sibling index apart.
                _rpcKey = $"CydaFen {GetType().Name} {_map.GetFieldValue("levelID")} {transform.GetSiblingIndex()}";
                childRpc.childRPCsVector2[_rpcKey] = data => _elapsed = data.x;
            }
        }

        protected virtual void OnDestroy()
        {
            var childRpc = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            // Without removing the handler, the shared ChildRPC table would keep a callback into
            // this destroyed component.
            if (_rpcKey != null && childRpc != null) childRpc.childRPCsVector2.Remove(_rpcKey);
        }

        protected virtual void Update()
        {
            if (!Running) return;
            _elapsed += TimeHandler.deltaTime;

            // When a loop wraps, the master client (online only) re-broadcasts its elapsed time to correct drift.
            var loop = Mathf.FloorToInt(_elapsed / Mathf.Max(0.05f, Cycle));
            // Unlike CycleIndex, this count ignores delay. With Cycle 2 and elapsed 3.7 the loop
            // is 1, and a send happens once, when elapsed first passes 4.
            if (loop != _lastLoop)
            {
                _lastLoop = loop;
                if (_rpcKey != null && PhotonNetwork.IsMasterClient && !PhotonNetwork.OfflineMode)
                    MapManager.instance.GetComponent<ChildRPC>().CallFunction(_rpcKey, new Vector2(_elapsed, 0f));
            }
        }
    }
}
