using System.Collections.Generic;
using UnityEngine;
using UnboundLib;

namespace CydaFen.MapObjects
{
    /// <summary>
    /// Laser hazard that cycles through off, warning and firing phases. Update hides the Ground
    /// template's own visuals and redraws three child sprites: a faint rail shown in every phase, a
    /// beam that blinks while warning, and a flickering beam with a bright core while firing.
    /// FixedUpdate, only during the firing phase, damages every overlapping player this client
    /// owns. Each player is hit at most once per DamageTick.
    /// </summary>
    public class LaserMono : SyncedCycleMono
    {
        public float offTime = 3f;
        public float warnTime = 1f;
        public float onTime = 2f;

        private SpriteRenderer _rail;
        private SpriteRenderer _beam;
        private SpriteRenderer _core;

        /// <summary>
        /// Minimum time between hits on one player. It is also the floor for Cycle.
        /// </summary>
        private const float DamageTick = 0.1f;

        // Twice the player's max health per second of exposure.
        private const float MaxHealthPerSecond = 2f;

        /// <summary>
        /// Earliest time each player may be hit again, kept across cycles.
        /// </summary>
        private readonly Dictionary<Player, float> _nextDamageTime = new Dictionary<Player, float>();
        /// <summary>
        /// Reused each fixed update. It holds each player once, however many of their colliders
        /// overlap.
        /// </summary>
        private readonly HashSet<Player> _hitThisFrame = new HashSet<Player>();

        private const float RailThickness = 0.12f;
        private const float WarnThickness = 0.3f;
        private static readonly Color RailColor = new Color(1f, 0.15f, 0.15f, 0.35f);
        private static readonly Color WarnColor = new Color(1f, 0.3f, 0.2f, 0.6f);
        private static readonly Color FireColor = new Color(1f, 0.1f, 0.1f, 0.9f);
        private static readonly Color CoreColor = new Color(1f, 0.85f, 0.85f, 1f);

        /// <summary>
        /// Default times give 3 + 1 + 2 = 6 s. If all three are zero, the cycle is 0.1 s.
        /// </summary>
        protected override float Cycle => Mathf.Max(DamageTick, offTime + warnTime + onTime);

        protected override void Start()
        {
            base.Start();
            // Made a trigger so the beam never blocks movement. Damage comes from the overlap test
            // in FixedUpdate instead.
            gameObject.layer = LayerMask.NameToLayer("BackgroundObject");
            gameObject.GetOrAddComponent<BoxCollider2D>().isTrigger = true;
            // Sorting orders 10, 11 and 12 draw the core over the beam, and the beam over the
            // rail.
            _rail = CreateLayer("Rail", 0);
            _beam = CreateLayer("Beam", 1);
            _core = CreateLayer("Core", 2);
        }

        /// <summary>
        /// The child shares the parent's layer and the unit-sized Square. Its local scale is
        /// therefore a fraction of the laser's own width and height.
        /// </summary>
        private SpriteRenderer CreateLayer(string name, int order)
        {
            var sr = Visuals.CreateSprite(name, transform, Visuals.Square, Color.white, 10 + order);
            sr.gameObject.layer = gameObject.layer;
            return sr;
        }

        private enum Phase { Off, Warn, On }

        /// <summary>
        /// Maps the cycle time to a phase and the time spent in it. With default times, t = 3.5
        /// gives Warn at 0.5, and t = 4.2 gives On at 0.2.
        /// </summary>
        private Phase CurrentPhase(out float phaseTime)
        {
            float t = CycleTime;
            if (t < offTime) { phaseTime = t; return Phase.Off; }
            if (t < offTime + warnTime) { phaseTime = t - offTime; return Phase.Warn; }
            phaseTime = t - offTime - warnTime;
            return Phase.On;
        }

        protected override void Update()
        {
            base.Update();

            // The Ground template's own sprite mask goes and its renderer stays hidden;
            // the laser draws only its own layers.
            var mask = GetComponent<SpriteMask>();
            if (mask != null) Destroy(mask);
            var parent = GetComponent<SpriteRenderer>();
            // Only disables the renderer when it is still on, so an already hidden renderer is
            // left alone.
            if (parent != null && parent.enabled) parent.enabled = false;

            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            // Nothing to draw until Start has created the layers.
            if (_rail == null) return;

            SetLayer(_rail, RailThickness, RailColor);

            var phase = CurrentPhase(out float t);
            switch (phase)
            {
                case Phase.Off:
                    _beam.enabled = false;
                    _core.enabled = false;
                    break;
                case Phase.Warn:
                {
                    // Blinks, speeding up as it nears firing.
                    float progress = warnTime > 0f ? t / warnTime : 1f;
                    float rate = Mathf.Lerp(6f, 20f, progress);
                    // The beam is lit during the first half of each blink period. With warnTime 1
                    // and t = 0.05, the rate is 6.7 and t × rate is 0.335, so the beam is lit.
                    bool lit = Mathf.Repeat(t * rate, 1f) < 0.5f;
                    _beam.enabled = lit;
                    _core.enabled = false;
                    SetLayer(_beam, WarnThickness, WarnColor);
                    break;
                }
                case Phase.On:
                {
                    // A sine of the clock makes the firing beam flicker.
                    float width = 1f + 0.06f * Mathf.Sin(Time.time * 40f);
                    _beam.enabled = true;
                    _core.enabled = true;
                    SetLayer(_beam, width, FireColor);
                    SetLayer(_core, 0.35f * width, CoreColor);
                    break;
                }
            }
        }

        private static void SetLayer(SpriteRenderer sr, float thickness, Color color)
        {
            // An x scale of 1 keeps every layer at the laser's full length; only the thickness
            // changes.
            sr.transform.localScale = new Vector3(1f, thickness, 1f);
            sr.color = color;
        }

        private void FixedUpdate()
        {
            // Damage is applied only while the cycle runs and only in the firing phase.
            if (!Running || CurrentPhase(out _) != Phase.On) return;

            var center = (Vector2)transform.position;
            // The box covers the object's world scale and turns with its z rotation.
            var size = new Vector2(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
            float angle = transform.eulerAngles.z;

            // OverlapBox rather than the trigger callbacks: every player inside the beam is
            // hit, so one can't block the beam for players behind them.
            _hitThisFrame.Clear();
            foreach (var hit in Physics2D.OverlapBoxAll(center, size, angle))
            {
                var player = hit.GetComponentInParent<Player>();
                if (player != null) _hitThisFrame.Add(player);
            }

            foreach (var player in _hitThisFrame)
            {
                // Each client damages only its own player, so every hit is applied once.
                if (player.data.dead || !player.data.view.IsMine) continue;
                // Skips a player hit less than DamageTick ago; their next allowed time is then
                // moved forward.
                if (_nextDamageTime.TryGetValue(player, out float next) && Time.time < next) continue;
                _nextDamageTime[player] = Time.time + DamageTick;

                var away = (Vector2)transform.up;
                // Flips the push direction so it points from the beam toward the player's side.
                if (Vector2.Dot((Vector2)player.transform.position - center, away) < 0f) away = -away;
                // Example: maxHealth 100 gives 100 × 2 × 0.1 = 20 per tick, so up to ten ticks a
                // second.
                float damage = player.data.maxHealth * MaxHealthPerSecond * DamageTick;
                player.data.healthHandler.CallTakeDamage(away * damage, player.transform.position);
            }
        }

    }
}
