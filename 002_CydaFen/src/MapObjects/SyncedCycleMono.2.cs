using Photon.Pun;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    /// <summary>
    /// Shared timing for map objects that cycle through states: time only runs while the map
    /// is entered, restarts when the map becomes ready, and the master sends its elapsed time
    /// to the other clients at the start of every new cycle.
    /// </summary>
    public abstract class SyncedCycleMono : MonoBehaviour
    {
        public float delay;                                   // a start-phase offset, in seconds

        private float _elapsed;
        private int _lastLoop;
        private bool _mapEntered;
        private Map _map;
        private string _rpcKey;

        protected abstract float Cycle { get; }

        /// <summary>
        /// Objects outside a map always run.
        /// </summary>
        protected bool Running => _map == null || _mapEntered;

        /// <summary>Seconds into the current cycle, shifted by <see cref="delay"/>.</summary>
        protected float CycleTime => Mathf.Repeat(_elapsed + delay, Mathf.Max(0.05f, Cycle));
        protected int CycleIndex => Mathf.FloorToInt((_elapsed + delay) / Mathf.Max(0.05f, Cycle));

        protected virtual void Start()
        {
            _map = GetComponentInParent<Map>();
            if (_map == null)
                return;

            _mapEntered = _map.hasEntered;
            // Every client restarts the cycle at zero when the map becomes ready, so all clients
            // begin together.
            _map.mapIsReadyAction += () => { _mapEntered = true; _elapsed = 0f; _lastLoop = 0; };
            _map.mapMovingOutAction += () => _mapEntered = false;

            var chain = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (chain != null)
            {
                // The key combines type, level and sibling index, so it only matches the same
                // object on every client.
                _rpcKey = $"CydaFen {GetType().Name} {_map.GetFieldValue("levelID")} {transform.GetSiblingIndex()}";
                chain.childRPCsVector2[_rpcKey] = data => _elapsed = data.x;
            }
        }

        protected virtual void OnDestroy()
        {
            var chain = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (_rpcKey != null && chain != null)
                chain.childRPCsVector2.Remove(_rpcKey);
        }

        protected virtual void Update()
        {
            if (!Running)
                return;

            _elapsed += TimeHandler.deltaTime;

            // A new cycle is counted from raw elapsed time, without the delay.
            int loop = Mathf.FloorToInt(_elapsed / Mathf.Max(0.05f, Cycle));
            if (loop != _lastLoop)
            {
                _lastLoop = loop;
                // The master sends its elapsed time once per cycle, pulling the other clients back
                // in line; nothing is sent offline.
                if (_rpcKey != null && PhotonNetwork.IsMasterClient && !PhotonNetwork.OfflineMode)
                    MapManager.instance.GetComponent<ChildRPC>().CallFunction(_rpcKey, new Vector2(_elapsed, 0));
            }
        }
    }
}
