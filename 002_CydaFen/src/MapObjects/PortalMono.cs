/*
 * Runs each warp pad. A static registry of pads lets any pad find its partner, the next active pad
 * on the same map with the same link. FixedUpdate teleports owned players and loose rigidbodies
 * whose centre lies inside the radius, marks them as just arrived on the partner and starts a
 * per-link cooldown, while Update draws four rotating layers tinted by link. A Harmony prefix on
 * PlayerCollision.FixedUpdate spots large jumps between linked pads from the player's last
 * position and plays the flash and sound for them.
 */
using CydaFen.Properties;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // Intra-map warp pad: a body whose centre comes within a pad's radius is moved to the pad's partner
    // (the next pad with the same link), and is exempt there until it leaves that pad again.
    public class PortalMono : MonoBehaviour
    {
        /// <summary>
        /// Holds every live pad from every map, kept up to date by Awake and OnDestroy. Partner,
        /// JumpedFrom and the patch all scan it, so Partner has to filter by map itself.
        /// </summary>
        public static readonly List<PortalMono> All = new List<PortalMono>();

        /// <summary>
        /// Eight link tints chosen by link modulo 8, so links 1 and 9 share a colour.
        /// </summary>
        private static readonly Color[] LinkColors =
        {
            new Color(0.25f, 0.65f, 1f),  new Color(1f, 0.55f, 0.1f),  new Color(0.3f, 1f, 0.35f),
            new Color(0.75f, 0.4f, 1f),   new Color(1f, 0.9f, 0.2f),   new Color(1f, 0.4f, 0.75f),
            new Color(0.2f, 1f, 0.9f),    new Color(1f, 0.25f, 0.25f),
        };

        private static readonly Color Unlinked = new Color(0.55f, 0.55f, 0.6f);

        /// <summary>
        /// Players and rigidbodies that this pad's partner just dropped here. This pad ignores them
        /// until ForgetObjectsThatLeft sees them leave, which stops an instant trip back.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> _justArrived = new HashSet<UnityEngine.Object>();
        /// <summary>
        /// The overlap query returns a body once per collider; this set lets each body be moved at
        /// most once per step.
        /// </summary>
        private readonly HashSet<Rigidbody2D> _seen = new HashSet<Rigidbody2D>();
        private readonly List<UnityEngine.Object> _gone = new List<UnityEngine.Object>();

        // Trip cooldown per (body, link), so a body that just crossed doesn't bounce straight back.
        public const float Cooldown = 1f;
        /// <summary>
        /// Static and keyed by link rather than by pad, so one trip blocks the same object from
        /// every pad of that link until the stored Time.time expiry.
        /// </summary>
        private static readonly Dictionary<(UnityEngine.Object, int), float> s_cooldowns = new Dictionary<(UnityEngine.Object, int), float>();
        private static readonly List<(UnityEngine.Object, int)> s_expired = new List<(UnityEngine.Object, int)>();

        internal static bool OnCooldown(UnityEngine.Object thing, int link)
        {
            return s_cooldowns.TryGetValue((thing, link), out float until) && Time.time < until;
        }

        internal static void StartCooldown(UnityEngine.Object thing, int link)
        {
            // Entries are removed only here: once there are more than 256, those whose object was
            // destroyed or whose time has passed are dropped before the new one is added.
            if (s_cooldowns.Count > 256)
            {
                s_expired.Clear();
                foreach (var kv in s_cooldowns)
                    if (kv.Key.Item1 == null || Time.time >= kv.Value) s_expired.Add(kv.Key);
                foreach (var key in s_expired) s_cooldowns.Remove(key);
            }
            // At Time.time 10, the object may trip on this link again from 11.
            s_cooldowns[(thing, link)] = Time.time + Cooldown;
        }

        public int link;

        // Pads only run once the map they belong to has been entered.
        private Map _map;
        private bool _mapEntered;

        /// <summary>
        /// A pad with no Map above it always runs; a pad on a map runs from the map's ready event
        /// until the map starts moving out.
        /// </summary>
        public bool Running => _map == null || _mapEntered;

        private SpriteRenderer _glow, _swirlA, _swirlB, _core;
        private float _flash;

        // the pad's footprint: a circle fitting inside the object's scale.
        public Vector2 Center => transform.position;
        /// <summary>
        /// A 3 by 2 object gives a radius of 1, so a non-square pad still uses a circle that fits
        /// inside it.
        /// </summary>
        public float Radius => 0.5f * Mathf.Min(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));

        private void Awake()
        {
            All.Add(this);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        private void Start()
        {
            gameObject.layer = LayerMask.NameToLayer("BackgroundObject");
            var col = GetComponent<BoxCollider2D>();
            if (col == null) col = gameObject.AddComponent<BoxCollider2D>();
            col.isTrigger = true;

            _glow = CreateLayer("Glow", Visuals.PortalGlow, 4);
            _swirlA = CreateLayer("Swirl", Visuals.PortalSwirl(1), 5);
            _swirlB = CreateLayer("Swirl 2", Visuals.PortalSwirl(2), 6);
            _core = CreateLayer("Core", Visuals.PortalCore, 7);

            // hasEntered covers a map that was already entered before this pad started; the two
            // events then track later entries and exits.
            _map = GetComponentInParent<Map>();
            if (_map != null)
            {
                _mapEntered = _map.hasEntered;
                _map.mapIsReadyAction += () => _mapEntered = true;
                _map.mapMovingOutAction += () => _mapEntered = false;
            }
        }

        private SpriteRenderer CreateLayer(string name, Sprite sprite, int order)
        {
            var sr = Visuals.CreateSprite(name, transform, sprite, Color.white, order);
            sr.gameObject.layer = gameObject.layer;
            return sr;
        }

        // The next active pad on the same map and link after this one in sibling order, wrapping around to
        // the one with the lowest sibling index.
        public PortalMono Partner()
        {
            // Picks the smallest sibling index above this pad's, or else the smallest overall.
            // With link-2 pads at indexes 1, 4 and 7, pad 4 leads to 7, pad 7 wraps to 1 and pad 1
            // goes to 4, while a lone pad gets null.
            PortalMono next = null, lowest = null;
            int siblingIndex = transform.GetSiblingIndex();
            int bestNext = int.MaxValue, bestLow = int.MaxValue;
            foreach (var other in All)
            {
                if (other == this || other.link != link || other._map != _map || !other.isActiveAndEnabled) continue;
                int otherIndex = other.transform.GetSiblingIndex();
                if (otherIndex < bestLow) { bestLow = otherIndex; lowest = other; }
                if (otherIndex > siblingIndex && otherIndex < bestNext) { bestNext = otherIndex; next = other; }
            }
            return next ?? lowest;
        }

        public void Flash(float amount = 1f)
        {
            _flash = Mathf.Max(_flash, amount);
        }

        private void Update()
        {
            // Drop any sprite mask and hide the template's own renderer; the pad is drawn by its layers.
            var mask = GetComponent<SpriteMask>();
            if (mask != null) Destroy(mask);
            var parent = GetComponent<SpriteRenderer>();
            if (parent != null && parent.enabled) parent.enabled = false;
            if (_glow == null) return;
            // Unpaired pads are grey and spin at a quarter of the normal speed.
            bool paired = Partner() != null;
            // The double modulo keeps negative links in range: link -1 gives ((-1 % 8) + 8) % 8 =
            // 7.
            Color c = paired ? LinkColors[((link % LinkColors.Length) + LinkColors.Length) % LinkColors.Length] : Unlinked;
            float time = Time.time;
            float speed = paired ? 1f : 0.25f;

            // a crossing flares every ring
            _flash = Mathf.Max(0f, _flash - Time.deltaTime / 0.35f);
            // _flash falls from 1 to 0 over 0.35 s and is then squared so the flare fades quickly;
            // halfway through, 0.5 becomes 0.25.
            float flash = _flash * _flash;

            float diameter = 2f * Radius;
            var s = transform.lossyScale;
            // The child scale divides out the object's own scale so every layer is a circle of
            // diameter 2 × Radius; a 3 by 2 pad gives diameter 2 and a child scale of (0.67, 1).
            // The 1e-3 floor avoids dividing by a zero scale.
            var baseScale = new Vector3(diameter / Mathf.Max(1e-3f, Mathf.Abs(s.x)),
                                        diameter / Mathf.Max(1e-3f, Mathf.Abs(s.y)), 1f);
            // Combines a slow ±3% breathing with up to 25% extra growth while flashing.
            float pulse = 1f + 0.03f * Mathf.Sin(time * 3f) + 0.25f * flash;

            _glow.transform.localScale = baseScale * (1.15f * pulse);
            _glow.color = new Color(c.r, c.g, c.b, 0.45f + 0.40f * flash);

            _swirlA.transform.localScale = baseScale * pulse;
            _swirlA.transform.localRotation = Quaternion.Euler(0f, 0f, -time * 110f * speed);
            _swirlA.color = new Color(c.r, c.g, c.b, 0.95f);

            _swirlB.transform.localScale = baseScale * ((0.94f + 0.04f * Mathf.Sin(time * 5f + 1f)) * pulse);
            _swirlB.transform.localRotation = Quaternion.Euler(0f, 0f, -time * 170f * speed + 60f);
            var swirlB = Color.Lerp(c, Color.white, 0.35f);
            _swirlB.color = new Color(swirlB.r, swirlB.g, swirlB.b, 0.8f);

            _core.transform.localScale = baseScale * pulse;
            _core.transform.localRotation = Quaternion.Euler(0f, 0f, -time * 75f * speed + 140f);
            var chromaticCore = Color.Lerp(c, Color.white, 0.75f);
            _core.color = new Color(chromaticCore.r, chromaticCore.g, chromaticCore.b, 0.9f + 0.1f * flash);
        }

        private void FixedUpdate()
        {
            // Arrivals are cleared before the Running and partner checks, so they are still
            // released while the pad is idle.
            ForgetObjectsThatLeft();
            if (!Running) return;
            var partner = Partner();
            if (partner == null) return;

            // players are moved only by the client that owns them
            var players = PlayerManager.instance.players;
            for (int i = 0; i < players.Count; i++)
            {
                var player = players[i];
                if (player == null || player.data.dead || !player.data.view.IsMine || !player.gameObject.activeInHierarchy) continue;
                // just arrived here, or still on cooldown
                if (_justArrived.Contains(player) || OnCooldown(player, link)) continue;
                // Players are tested by their transform position, while the bodies below are
                // tested by their centre of mass.
                if (Vector2.Distance(player.transform.position, Center) >= Radius) continue;

                // The player is marked on the partner before being moved, so the partner does not
                // send them straight back on its next step.
                partner._justArrived.Add(player);
                StartCooldown(player, link);
                player.GetComponent<PlayerCollision>()?.IgnoreWallForFrames(2);
                var p = partner.Center;
                // Only X and Y change, and the player's Z is kept; for players, the flash and
                // sound come from PortalPlayerPatch rather than from here.
                player.transform.position = new Vector3(p.x, p.y, player.transform.position.z);
                CydaFen.Log.LogInfo($"Portal {link}: player {player.playerID} teleported");
            }

            _seen.Clear();
            foreach (var hit in Physics2D.OverlapCircleAll(Center, Radius))
            {
                var body = hit.attachedRigidbody;
                // Kinematic bodies are left alone, and a false result from _seen.Add means this
                // body was already handled this step.
                if (body == null || body.isKinematic || !_seen.Add(body)) continue;
                if (_justArrived.Contains(body) || OnCooldown(body, link)) continue;
                // Player bodies were handled in the loop above, and projectiles are excluded.
                if (body.GetComponentInParent<Player>() != null) continue;
                if (body.GetComponent<ProjectileHit>() != null) continue;
                // gate on the body's centre of mass
                if (Vector2.Distance(body.worldCenterOfMass, Center) >= Radius) continue;

                // Carry the body across so its centre of mass lands on the partner's centre.
                Vector2 off = body.position - body.worldCenterOfMass;
                // With position (5, 2), centre of mass (5, 2.5) and partner centre (20, 0), off is
                // (0, -0.5), so the body goes to (20, -0.5) and its centre of mass lands on (20,
                // 0).
                Vector2 to = partner.Center + off;
                body.position = to;
                body.transform.position = new Vector3(to.x, to.y, body.transform.position.z);
                partner._justArrived.Add(body);
                StartCooldown(body, link);
                // Unlike player trips, body trips flash both pads and play the sound here.
                Flash(); partner.Flash();
                Sounds.Play(Sounds.Portal, partner.Center, 0.5f, 0.08f);
            }
        }

        // Arrivals are forgotten once destroyed, dead, or moved beyond this pad's radius.
        private void ForgetObjectsThatLeft()
        {
            // Removals are collected in _gone and applied after the loop, because a HashSet can't
            // change while it is being enumerated.
            if (_justArrived.Count == 0) return;
            _gone.Clear();
            foreach (var thing in _justArrived)
            {
                // The set is typed as UnityEngine.Object, so this check uses Unity's null
                // comparison and also catches destroyed objects.
                if (thing == null) { _gone.Add(thing); continue; }
                Vector2 thingPosition;
                if (thing is Player player)
                {
                    thingPosition = player.transform.position;
                    if (player.data.dead) { _gone.Add(thing); continue; }
                }
                else if (thing is Rigidbody2D body) thingPosition = body.worldCenterOfMass;
                else { _gone.Add(thing); continue; }
                // Release needs a distance greater than Radius + 0.3, so an arrival has to clearly
                // move away before this pad can take it again; one at 1.2 from a radius-1 pad is
                // still held.
                if (Vector2.Distance(thingPosition, Center) > Radius + 0.3f) _gone.Add(thing);
            }
            foreach (var thing in _gone) _justArrived.Remove(thing);
        }

        // The parameter t in [0,1] where the segment from→to first enters this pad's radius circle,
        // or -1 if it doesn't.
        internal float SegmentEntry(Vector2 from, Vector2 to)
        {
            Vector2 center = Center; float r = Radius;
            Vector2 fromCenter = from - center;
            // Solves |fromCenter + t·delta|² = r² as the quadratic a·t² + b·t + c = 0 and takes
            // the smaller root, which is the first crossing.
            float c = Vector2.Dot(fromCenter, fromCenter) - r * r;
            if (c <= 0f) return -1f;    // already within the pad footprint: not an entry
            Vector2 delta = to - from;
            float a = Vector2.Dot(delta, delta);
            if (a < 1e-8f) return -1f;  // no travel
            float b = 2f * Vector2.Dot(fromCenter, delta);
            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f) return -1f;
            // For a unit pad at the origin and a segment from (-3, 0) to (3, 0): c = 8, a = 36, b
            // = -36 and the discriminant is 144, so t = (36 − 12) / 72 ≈ 0.33, the point (-1, 0).
            float t = (-b - Mathf.Sqrt(discriminant)) / (2f * a);
            return t >= 0f && t <= 1f ? t : -1f;
        }

        // The running pad near `from` whose partner is near `to`, with that partner as `exit`; null if none.
        internal static PortalMono JumpedFrom(Vector2 from, Vector2 to, out PortalMono exit)
        {
            exit = null;
            foreach (var entry in All)
            {
                // Both ends allow 3 units of slack beyond the pad radius, and the first matching
                // pad in All wins.
                if (!entry.isActiveAndEnabled || !entry.Running || Vector2.Distance(from, entry.Center) > entry.Radius + 3f) continue;
                var partner = entry.Partner();
                if (partner == null || Vector2.Distance(to, partner.Center) > partner.Radius + 3f) continue;
                exit = partner;
                return entry;
            }
            return null;
        }
    }

    // Detects a player that jumped between two linked pads since the last collision step, skips wall contact
    // for a frame and flashes both pads.
    [HarmonyLib.HarmonyPatch(typeof(PlayerCollision), "FixedUpdate")]
    static class PortalPlayerPatch
    {
        /// <summary>
        /// Reads PlayerCollision's private lastPos field through a Harmony field reference that is
        /// built once.
        /// </summary>
        private static readonly HarmonyLib.AccessTools.FieldRef<PlayerCollision, Vector2> LastPos =
            HarmonyLib.AccessTools.FieldRefAccess<PlayerCollision, Vector2>("lastPos");

        private static void Prefix(PlayerCollision __instance)
        {
            // Errors are logged and swallowed, so a failure here does not stop the game's own
            // collision step from running.
            try
            {
                // With no pads anywhere, the patch does nothing.
                if (PortalMono.All.Count == 0) return;
                var before = LastPos(__instance);
                var after = (Vector2)__instance.transform.position;
                // A trip needs at least 2 units of travel since lastPos; comparing the squared
                // length avoids a square root.
                if ((after - before).sqrMagnitude < 4f) return;  // short moves can't be a trip
                PortalMono entry = PortalMono.JumpedFrom(before, after, out PortalMono exit);
                if (entry == null) return;
                // The wall skip here lasts one frame, against two in PortalMono's own move; both
                // pads then flash and the sound plays at the exit.
                __instance.IgnoreWallForFrames(1);
                entry.Flash(); exit.Flash();
                Sounds.Play(Sounds.Portal, exit.Center, 0.8f, 0.08f);
            }
            catch (Exception e) { CydaFen.Log.LogError($"Portal player patch: {e}"); }
        }
    }
}
