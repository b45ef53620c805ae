/*
 * Shared base for kickers. It finds the kinematic body, adds a child skin sprite and keeps the
 * root's own renderer hidden. It also sets a minimum cycle length and provides KickOnce, which
 * launches players and loose rigidbodies in a box at most once per cycle index. A player is pushed
 * only by the client that owns it, and loose bodies only by the master client. The setting writers
 * use On to reach the component.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // Base for timed kickers running on a synced cycle. Visuals live in a child
    // sprite; the root's own sprite is hidden.
    public abstract class KickerMono : SyncedCycleMono
    {
        public float interval = KickerIntervalProperty.Default;
        public float power;

        /// <summary>
        /// int.MinValue matches no cycle index reached in play, so the first call kicks.
        /// </summary>
        private int _lastKickCycle = int.MinValue;
        /// <summary>
        /// These sets are reused between calls, and a player or body with several colliders in the
        /// box is collected only once.
        /// </summary>
        private readonly HashSet<Player> _players = new HashSet<Player>();
        private readonly HashSet<Rigidbody2D> _bodies = new HashSet<Rigidbody2D>();

        protected Rigidbody2D Body { get; private set; }
        protected SpriteRenderer Skin { get; private set; }

        protected virtual Sprite SkinSprite => Visuals.Square;

        /// <summary>
        /// Intervals under 0.5 s, including zero or negative ones, are raised to 0.5 s.
        /// </summary>
        protected override float Cycle => Mathf.Max(0.5f, interval);

        protected override void Start()
        {
            base.Start();
            Body = GetComponent<Rigidbody2D>();
            Skin = Visuals.CreateSprite("Skin", transform, SkinSprite, Color.white, 5);
            Skin.gameObject.layer = LayerMask.NameToLayer("BackgroundObject");
            HideRoot();
        }

        protected override void Update()
        {
            base.Update();
            // This repeats every frame, so a mask or renderer that appears or is re-enabled after
            // Start is cleared again.
            HideRoot();
        }

        // Removes a sprite mask from the root and hides its own renderer, so only
        // the skin shows
        private void HideRoot()
        {
            SpriteMask mask = GetComponent<SpriteMask>();
            if (mask != null)
            {
                Destroy(mask);
            }

            SpriteRenderer root = GetComponent<SpriteRenderer>();
            if (root != null && root.enabled)
            {
                root.enabled = false;
            }
        }

        // Setting handlers share this: null means the target isn't a kicker
        internal static KickerMono On(GameObject target)
        {
            KickerMono kicker = target.GetComponent<KickerMono>();
            if (kicker == null)
            {
                CydaFen.Log.LogWarning($"No kicker on {target.name}: setting skipped");
            }

            return kicker;
        }

        // Kicks every player and loose rigidbody caught in the box, once per cycle.
        // speedAt gives the target speed in units per second at a world position.
        protected void KickOnce(Vector2 center, Vector2 size, float angle, Vector2 direction, System.Func<Vector2, float> speedAt)
        {
            if (CycleIndex == _lastKickCycle)
            {
                return;
            }

            // The cycle is marked before scanning, so a call that finds nothing still uses up that
            // cycle's kick. In FlipperMono only the first physics step of the rise scans; anything
            // that arrives later in that window is not kicked.
            _lastKickCycle = CycleIndex;

            _players.Clear();
            _bodies.Clear();
            foreach (Collider2D hit in Physics2D.OverlapBoxAll(center, size, angle))
            {
                // Skips the kicker's own colliders.
                if (hit.attachedRigidbody == Body)
                {
                    continue;
                }

                Player player = hit.GetComponentInParent<Player>();
                if (player != null)
                {
                    _players.Add(player);
                }
                else if (hit.attachedRigidbody != null && !hit.attachedRigidbody.isKinematic)
                {
                    _bodies.Add(hit.attachedRigidbody);
                }
            }

            foreach (Player player in _players)
            {
                // Only the client that owns a living player applies its force, and the speed is
                // multiplied by 100 before going to CallTakeForce.
                if (!player.data.dead && player.data.view.IsMine)
                {
                    float speed = speedAt(player.transform.position);
                    player.data.healthHandler.CallTakeForce(direction * speed * 100f, ForceMode2D.Impulse, false, true, 0);
                }
            }

            // Only the master client sets the velocity of loose rigidbodies
            if (PhotonNetwork.IsMasterClient)
            {
                foreach (Rigidbody2D body in _bodies)
                {
                    // keep the speed across the kick direction and replace the speed along it
                    Vector2 perpendicular = Vector2.Perpendicular(direction);
                    // Example: for direction (0, 1) the perpendicular is (-1, 0), so a velocity of
                    // (3, -5) with speed 20 becomes (3, 20).
                    body.velocity = perpendicular * Vector2.Dot(body.velocity, perpendicular) + direction * speedAt(body.position);
                }
            }

            // Logging runs on every client, including bodies that only the master client actually
            // moved.
            if (_players.Count + _bodies.Count > 0)
            {
                foreach (Rigidbody2D body in _bodies)
                {
                    CydaFen.Log.LogInfo($"{GetType().Name} kicked {body.name} at {speedAt(body.position):F0} u/s " +
                        $"(gravity {Physics2D.gravity.y:F1} x scale {body.gravityScale:F1}, mass {body.mass:F0})");
                }

                foreach (Player player in _players)
                {
                    CydaFen.Log.LogInfo($"{GetType().Name} kicked player {player.playerID} at {speedAt(player.transform.position):F0} u/s");
                }
            }
        }

    }
}
