/*
 * Base for map objects that kick on a timed cycle. Subclasses work out a sweep box during their
 * cycle and call KickOnce, which fires at most once per cycle index. It gathers the players and
 * dynamic bodies that overlap the box, pushes each living player this client owns with an impulse,
 * sets body velocities on the master client only, and logs what it hit. SyncedCycleMono supplies
 * CycleIndex; this class sets the period from interval.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnboundLib;

namespace CydaFen.MapObjects
{
    // Shared logic: the kick cycle and the dynamic bodies a kick throws around.
    public abstract class KickerMono : SyncedCycleMono
    {
        public float interval = 3f;
        public float power;

        protected Rigidbody2D Body { get; private set; }

        /// <summary>
        /// Floors the period at half a second: an interval of 0.2 gives 0.5.
        /// </summary>
        protected override float Cycle => Mathf.Max(0.5f, interval);

        protected override void Start()
        {
            base.Start();
            // Stays null if the object has no Rigidbody2D; FlipperMono checks this before moving.
            Body = GetComponent<Rigidbody2D>();
        }

        /// <summary>
        /// Starts at int.MinValue so the first cycle index seen is always new and kicks.
        /// </summary>
        private int _lastKickCycle = int.MinValue;

        /// <summary>
        /// Reused on every kick. Sets merge several colliders belonging to one player or body into
        /// a single entry.
        /// </summary>
        private readonly HashSet<Player> _players = new HashSet<Player>();
        private readonly HashSet<Rigidbody2D> _bodies = new HashSet<Rigidbody2D>();

        protected void KickOnce(Vector2 center, Vector2 size, float angle, Vector2 direction, Func<Vector2, float> speedAt)
        {
            // Subclasses may call this on several fixed updates within one cycle; only the first
            // call in that cycle acts.
            if (CycleIndex == _lastKickCycle) return;
            _lastKickCycle = CycleIndex;

            _players.Clear();
            _bodies.Clear();
            foreach (var hit in Physics2D.OverlapBoxAll(center, size, angle))
            {
                // Skips the kicker's own colliders.
                if (hit.attachedRigidbody == Body) continue;
                // Looks for Player on the parents, so any child collider counts. A player is never
                // also treated as a plain body.
                var player = hit.GetComponentInParent<Player>();
                if (player != null) _players.Add(player);
                else if (hit.attachedRigidbody != null && !hit.attachedRigidbody.isKinematic) _bodies.Add(hit.attachedRigidbody);
            }

            foreach (var player in _players)
            {
                // Each client pushes only the player it owns, so a player gets one kick in total
                // and not one from every client.
                if (player.data.dead || !player.data.view.IsMine) continue;
                float speed = speedAt(player.transform.position);
                player.data.healthHandler.CallTakeForce(direction * speed * 100f, ForceMode2D.Impulse, false, true);
            }

            // Bodies only change on the master, which owns the physics of every object
            // in the scene. The share along the kick is set rather than added, the
            // share across it is kept.
            if (PhotonNetwork.IsMasterClient)
                foreach (var body in _bodies)
                {
                    var across = Vector2.Perpendicular(direction);
                    // Example: direction (0, 1), so across is (-1, 0). With velocity (3, -10) and
                    // speed 20, the across part stays (3, 0) and the result is (3, 20).
                    body.velocity = across * Vector2.Dot(body.velocity, across) + direction * speedAt(body.position);
                }

            // Logs on every client that found hits, whether or not this client changed any body.
            if (_players.Count > 0 || _bodies.Count > 0)
            {
                foreach (var body in _bodies)
                    CydaFen.Log.LogInfo($"{GetType().Name} kicked {body.name} at {speedAt(body.position):F0} u/s "
                        + $"(gravity {Physics2D.gravity.y:F1} x scale {body.gravityScale:F1}, mass {body.mass:F0})");
                foreach (var player in _players)
                    CydaFen.Log.LogInfo($"{GetType().Name} kicked player {player.playerID} at {speedAt(player.transform.position):F0} u/s");
            }
        }

    }
}
