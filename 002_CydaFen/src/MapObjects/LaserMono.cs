/*
 * Drives a map laser through a repeating off, warn and on cycle timed by the base class's
 * CycleTime. Start builds three child sprites, and Update hides the template's own renderer and
 * redraws those layers for the current phase. During the on phase only, FixedUpdate damages
 * players inside the object's rotated box, and only on the client that owns each player. The four
 * writers at the end copy map-editor values onto the component's timing fields, adding the
 * component if it is missing.
 */
using CydaFen.Properties;
using MapsExt.Properties;
using System.Collections.Generic;
using UnboundLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    public class LaserMono : SyncedCycleMono
    {
        public float offTime = LaserOffTimeProperty.Default;
        public float warnTime = LaserWarnTimeProperty.Default;
        public float onTime = LaserOnTimeProperty.Default;
        private const float DamageTick = 0.1f;
        private const float MaxHealthPerSecond = 2f;

        /// <summary>
        /// Maps each player to the Time.time before which no further damage is applied, so hits
        /// stay DamageTick apart even though FixedUpdate runs more often than that.
        /// </summary>
        private readonly Dictionary<Player, float> _nextDamageTime = new Dictionary<Player, float>();
        /// <summary>
        /// Reused every physics step so that a player with several colliders inside the box is hurt
        /// once, not once per collider.
        /// </summary>
        private readonly HashSet<Player> _hitThisFrame = new HashSet<Player>();

        /// <summary>
        /// Full cycle length in seconds, which is 3 + 1 + 2 = 6 with the defaults; the DamageTick
        /// floor keeps it positive even when all three times are zero.
        /// </summary>
        protected override float Cycle => Mathf.Max(DamageTick, offTime + warnTime + onTime);

        // Visuals: a faint red rail that's always there, a warning beam that flickers faster toward the
        // fire moment, and during the whole on phase a hot core inside a red beam, pulsing while damage applies.
        private const float RailThickness = 0.12f;
        private const float WarnThickness = 0.30f;

        private SpriteRenderer _rail;
        private SpriteRenderer _beam;
        private SpriteRenderer _core;

        private enum Phase { Off, Warn, On }

        private static readonly Color RailColor = new Color(1f, 0.15f, 0.15f, 0.35f);
        private static readonly Color WarnColor = new Color(1f, 0.30f, 0.20f, 0.60f);
        private static readonly Color FireColor = new Color(1f, 0.10f, 0.10f, 0.90f);
        private static readonly Color CoreColor = new Color(1f, 0.85f, 0.85f, 1f);

        protected override void Start()
        {
            base.Start();
            // The object sits on the background layer with a trigger collider, so players pass
            // through it; damage comes from the overlap query in FixedUpdate, not from trigger
            // events.
            gameObject.layer = LayerMask.NameToLayer("BackgroundObject");
            gameObject.GetOrAddComponent<BoxCollider2D>().isTrigger = true;
            _rail = CreateLayer("Rail", 0);
            _beam = CreateLayer("Beam", 1);
            _core = CreateLayer("Core", 2);
        }

        private SpriteRenderer CreateLayer(string name, int order)
        {
            // Sorting orders 10, 11 and 12 stack the rail, beam and core in that order, and each
            // starts white so that SetLayer's tint alone sets its colour.
            var sr = Visuals.CreateSprite(name, transform, Visuals.Square, Color.white, 10 + order);
            sr.gameObject.layer = gameObject.layer;
            return sr;
        }

        /// <summary>
        /// Splits CycleTime at the phase boundaries and also returns the time spent inside the
        /// current phase; with the defaults, t = 3.5 gives Warn with phaseTime 0.5, and t = 5 gives
        /// On with phaseTime 1.
        /// </summary>
        private Phase CurrentPhase(out float phaseTime)
        {
            float t = CycleTime;
            if (t < offTime) { phaseTime = t; return Phase.Off; }
            if (t < offTime + warnTime) { phaseTime = t - offTime; return Phase.Warn; }
            phaseTime = t - offTime - warnTime; return Phase.On;
        }

        protected override void Update()
        {
            base.Update();
            // Checked every frame rather than once in Start, so the object stays drawn only by its
            // three child layers.
            var mask = GetComponent<SpriteMask>();
            if (mask != null) Destroy(mask);
            var parent = GetComponent<SpriteRenderer>();
            if (parent != null && parent.enabled) parent.enabled = false;
            UpdateVisuals();
        }

        private void UpdateVisuals()
        {
            // The layers exist only after Start, so an Update that runs before it does nothing.
            if (_rail == null) return;
            SetLayer(_rail, RailThickness, RailColor);

            float phaseTime;
            switch (CurrentPhase(out phaseTime))
            {
                case Phase.Off:
                    _beam.enabled = false;
                    _core.enabled = false;
                    break;
                case Phase.Warn:
                    // frac runs from 0 to 1 across the warning; a warnTime of zero counts as fully
                    // elapsed so there is no division by zero.
                    float frac = warnTime > 0f ? phaseTime / warnTime : 1f;
                    // The flicker rate climbs from 6 to 20 blinks per second, and the beam shows
                    // for the first half of each blink; at frac 0.5 the rate is 13, so the beam
                    // toggles about every 0.04 s.
                    float freq = Mathf.Lerp(6f, 20f, frac);
                    bool visible = Mathf.Repeat(phaseTime * freq, 1f) < 0.5f;
                    _beam.enabled = visible;
                    _core.enabled = false;
                    SetLayer(_beam, WarnThickness, WarnColor);
                    break;
                default:
                    // Thickness wobbles by ±6% at about 6.4 Hz (40 rad/s), and the core is always
                    // 35% of the beam's thickness.
                    float pulse = 1f + 0.06f * Mathf.Sin(Time.time * 40f);
                    _beam.enabled = true;
                    _core.enabled = true;
                    SetLayer(_beam, pulse, FireColor);
                    SetLayer(_core, 0.35f * pulse, CoreColor);
                    break;
            }
        }

        private static void SetLayer(SpriteRenderer sr, float thickness, Color color)
        {
            // Only the Y scale changes, so each layer keeps the parent's length and its thickness
            // is a fraction of the parent's height.
            sr.transform.localScale = new Vector3(1f, thickness, 1f);
            sr.color = color;
        }

        private void FixedUpdate()
        {
            // Damage runs only while the base class reports Running and the cycle is in its on
            // phase.
            if (!Running || CurrentPhase(out _) != Phase.On) return;

            Vector2 center = transform.position;
            // The query box takes the object's world scale as its size and its Z rotation as its
            // angle.
            Vector2 size = new Vector2(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
            float angle = transform.eulerAngles.z;

            _hitThisFrame.Clear();
            foreach (var col in Physics2D.OverlapBoxAll(center, size, angle))
            {
                var player = col.GetComponentInParent<Player>();
                if (player != null) _hitThisFrame.Add(player);
            }

            foreach (var player in _hitThisFrame)
            {
                // Only the owning client applies damage to its own player, and dead players are
                // skipped.
                if (player.data.dead || !player.data.view.IsMine) continue;
                // A player still before their next allowed time is skipped; otherwise the next hit
                // is scheduled DamageTick later.
                if (_nextDamageTime.TryGetValue(player, out float nextTime) && Time.time < nextTime) continue;
                _nextDamageTime[player] = Time.time + DamageTick;

                Vector2 hitDir = transform.up;
                // The push uses the laser's up or down axis, whichever side of the centre line the
                // player stands on, so the damage vector points away from the beam.
                if (Vector2.Dot((Vector2)player.transform.position - center, hitDir) < 0f) hitDir = -hitDir;

                // Each tick deals 2 × 0.1 = 20% of max health, so a player with 100 max health
                // takes 20 per hit and 200 per second, and reaches 100 after half a second in the
                // beam.
                float damage = player.data.maxHealth * MaxHealthPerSecond * DamageTick;
                player.data.healthHandler.CallTakeDamage(hitDir * damage, player.transform.position, null, null, true);
            }
        }
    }

    /// <summary>
    /// Editor values for the laser timings; their defaults of 3, 1 and 2 also start LaserMono's
    /// and LaserData's fields.
    /// </summary>
    public class LaserOffTimeProperty : FloatProperty
    {
        public const float Default = 3f;
        public LaserOffTimeProperty() : this(Default) { }
        public LaserOffTimeProperty(float value) : base(value) { }
    }

    public class LaserWarnTimeProperty : FloatProperty
    {
        public const float Default = 1f;
        public LaserWarnTimeProperty() : this(Default) { }
        public LaserWarnTimeProperty(float value) : base(value) { }
    }

    public class LaserOnTimeProperty : FloatProperty
    {
        public const float Default = 2f;
        public LaserOnTimeProperty() : this(Default) { }
        public LaserOnTimeProperty(float value) : base(value) { }
    }

    public class LaserDelayProperty : FloatProperty
    {
        public const float Default = 0f;
        public LaserDelayProperty() : this(Default) { }
        public LaserDelayProperty(float value) : base(value) { }
    }

    /// <summary>
    /// Each writer adds a LaserMono to the target if needed and copies one value, so the four can
    /// apply in any order onto the same component.
    /// </summary>
    [PropertySerializer(typeof(LaserOffTimeProperty))]
    public class LaserOffTimePropertySerializer : IPropertyWriter<LaserOffTimeProperty>
    {
        public void WriteProperty(LaserOffTimeProperty property, GameObject target)
        {
            target.GetOrAddComponent<LaserMono>().offTime = property.Value;
        }
    }

    [PropertySerializer(typeof(LaserWarnTimeProperty))]
    public class LaserWarnTimePropertySerializer : IPropertyWriter<LaserWarnTimeProperty>
    {
        public void WriteProperty(LaserWarnTimeProperty property, GameObject target)
        {
            target.GetOrAddComponent<LaserMono>().warnTime = property.Value;
        }
    }

    [PropertySerializer(typeof(LaserOnTimeProperty))]
    public class LaserOnTimePropertySerializer : IPropertyWriter<LaserOnTimeProperty>
    {
        public void WriteProperty(LaserOnTimeProperty property, GameObject target)
        {
            target.GetOrAddComponent<LaserMono>().onTime = property.Value;
        }
    }

    [PropertySerializer(typeof(LaserDelayProperty))]
    public class LaserDelayPropertySerializer : IPropertyWriter<LaserDelayProperty>
    {
        public void WriteProperty(LaserDelayProperty property, GameObject target)
        {
            target.GetOrAddComponent<LaserMono>().delay = property.Value;
        }
    }
}
