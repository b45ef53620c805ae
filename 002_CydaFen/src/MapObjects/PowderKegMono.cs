/*
 * Turns one of the map's destructible crates into a powder keg. On Start it hooks the crate's
 * death, registers the explosion RPC, tracks when the map is ready and redraws the crate as a keg.
 * The master client sets the keg off through a hard impact or a Detonate call, and both kill the
 * crate with one huge hit. The patched TakeDamage then calls OnKilledHere on the client with
 * authority, which sends the explosion once. OnDie starts a host fallback that sends the explosion
 * anyway if this client has not received it.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // The keg itself is a crate of the map's own: same frame, same damage, same way it
    // dies. What is ours is the look and the explosion that comes of it.
    public class PowderKegMono : MonoBehaviour
    {
        public static readonly Color KegColor = new Color(0.72f, 0.27f, 0.16f);
        public static readonly Color HoopColor = new Color(0.15f, 0.1f, 0.08f);

        // Speed at which something hitting the keg sets it off.
        public const float ImpactSpeed = 20f;

        /// <summary>
        /// Impacts are ignored for one second after the map becomes ready.
        /// </summary>
        private const float ImpactGracePeriod = 1f;
        private const float FallbackDelay = 0.3f;

        private DamagableEvent _damagable;
        private Map _map;
        private float _sinceMapReady;
        private bool _mapReady;
        private bool _explosionCalled;
        /// <summary>
        /// DPS and attacker stored by Detonate, used when the crate dies with no player behind the
        /// blow.
        /// </summary>
        internal float? PendingDps { get; private set; }
        internal int PendingAttacker { get; private set; } = -1;

        /// <summary>
        /// The keg counts as exploded as soon as its crate is dead, whether or not the blast has
        /// played yet.
        /// </summary>
        public bool Exploded => _damagable != null && _damagable.dead;

        /// <summary>
        /// The network view id gives the keg the same id on every client; without a PhotonView the
        /// id falls back to a local instance id.
        /// </summary>
        public int KegId
        {
            get
            {
                var photonView = GetComponent<PhotonView>();
                return photonView != null ? photonView.ViewID : GetInstanceID();
            }
        }

        private void Start()
        {
            _damagable = GetComponentInChildren<DamagableEvent>();
            if (_damagable != null)
                _damagable.DieAction += OnDie;

            PowderKegExplosion.RegisterRpc();
            CydaFen.Log.LogInfo($"Powder keg {KegId} ready (crate HP: {(_damagable != null ? _damagable.currentHP.ToString() : "no DamagableEvent!")})");

            _map = GetComponentInParent<Map>();
            if (_map != null)
            {
                // A map that has already been entered counts as ready now, so the grace period
                // runs from Start.
                _mapReady = _map.hasEntered;
                _map.mapIsReadyAction += () =>
                {
                    _mapReady = true;
                    _sinceMapReady = 0f;
                };
            }

            DecorateAsKeg();
        }

        // Our keg instead of a crate: the crate's sprites are hidden and a body with two
        // hoops is drawn in their place, sized to match.
        private void DecorateAsKeg()
        {
            var original = GetComponentInChildren<SpriteRenderer>();
            if (original == null || original.sprite == null)
                return;

            foreach (var renderer in GetComponentsInChildren<SpriteRenderer>())
                renderer.enabled = false;

            var bounds = original.sprite.bounds;

            var body = Visuals.CreateSprite("Keg body", original.transform, Visuals.Square, KegColor, original.sortingOrder);
            body.sortingLayerID = original.sortingLayerID;
            body.transform.localPosition = bounds.center;
            // The body takes the centre and size of the crate's sprite.
            body.transform.localScale = new Vector3(bounds.size.x, bounds.size.y, 1f);

            foreach (var y in new float[] { -0.28f, 0.28f })
            {
                // The hoops are children of the scaled body, so their ±0.28 positions and 0.1
                // height are fractions of the body's size.
                var hoop = Visuals.CreateSprite("Hoop", body.transform, Visuals.Square, HoopColor, original.sortingOrder + 1);
                hoop.sortingLayerID = original.sortingLayerID;
                hoop.transform.localPosition = new Vector3(0f, y, 0f);
                hoop.transform.localScale = new Vector3(1f, 0.1f, 1f);
            }
        }

        private void Update()
        {
            if (_mapReady)
                _sinceMapReady += TimeHandler.deltaTime;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Only the master client reacts to impacts, and only once the grace period is over.
            if (!PhotonNetwork.IsMasterClient || Exploded || !_mapReady || _sinceMapReady < ImpactGracePeriod)
                return;

            var other = collision.rigidbody;
            if (other == null || other.GetComponentInParent<Player>() != null)
                return;

            // Both the other body's own speed and the closing speed must reach 20, so a fast keg
            // hitting a still object does nothing, and neither does a slow touch.
            if (other.velocity.magnitude < ImpactSpeed)
                return;

            if (collision.relativeVelocity.magnitude < ImpactSpeed)
                return;

            CydaFen.Log.LogInfo($"Powder keg {KegId} hit by {other.name} at {other.velocity.magnitude:F1} u/s");
            // An impact blast uses the base DPS and credits no attacker.
            Detonate(PlayerDps.Base);
        }

        public void Detonate(float dps)
        {
            Detonate(dps, -1);
        }

        public void Detonate(float dps, int attackerId)
        {
            if (!PhotonNetwork.IsMasterClient || Exploded || _damagable == null)
                return;

            // Stored before the hit, because OnKilledHere and the fallback read them once the
            // crate dies.
            PendingDps = dps;
            PendingAttacker = attackerId;

            // One fatal hit, so the crate dies its own way; the killing blow then calls
            // for the explosion.
            _damagable.TakeDamage(Vector2.up * 1000000f, transform.position, null, null, true, false);
        }

        internal void OnKilledHere(Player killer)
        {
            // Guards against a second killing blow on this client sending a second explosion.
            if (_explosionCalled)
                return;
            _explosionCalled = true;

            // The killer's estimated DPS sizes the blast when there is a killer; otherwise the
            // value from Detonate, or else the base.
            var dps = killer != null ? PlayerDps.Estimate(killer) : (PendingDps ?? PlayerDps.Base);
            CydaFen.Log.LogInfo(
                $"Powder keg {KegId} destroyed by {(killer != null ? "player " + killer.playerID : "environment")}, DPS {dps:F0}");

            // No player is immune; the attacker credited is the killer, or else the one stored by
            // Detonate.
            PowderKegExplosion.Call(transform.position, dps, KegId, -1, killer != null ? killer.playerID : PendingAttacker);
        }

        // Called locally on every client when the crate dies.
        private void OnDie(Vector2 damage)
        {
            CydaFen.Log.LogInfo($"Powder keg {KegId} died");

            // Only the host schedules a fallback. Its values are captured now, and it runs on the
            // plugin's object so that it does not depend on the keg.
            if (PhotonNetwork.IsMasterClient)
                CydaFen.Instance.StartCoroutine(Fallback(transform.position, KegId, _damagable.lastPlayer, PendingDps, PendingAttacker));
        }

        // Always called a moment later and does nothing if the explosion already arrived.
        private static IEnumerator Fallback(Vector2 center, int kegId, Player lastPlayer, float? pendingDps, int pendingAttacker)
        {
            yield return new WaitForSeconds(FallbackDelay);

            // HasExploded reflects only what this client has received in the last five seconds, so
            // the host resends only if its own Receive never ran.
            if (!PowderKegExplosion.HasExploded(kegId))
            {
                var dps = lastPlayer != null ? PlayerDps.Estimate(lastPlayer) : (pendingDps ?? PlayerDps.Base);
                CydaFen.Log.LogWarning($"Powder keg {kegId}: no explosion received, host fallback with DPS {dps:F0}");
                PowderKegExplosion.Call(center, dps, kegId, -1, lastPlayer != null ? lastPlayer.playerID : pendingAttacker);
            }
        }
    }
}
