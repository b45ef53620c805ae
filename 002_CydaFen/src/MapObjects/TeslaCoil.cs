/*
 * Defines a map-editor tesla coil. TeslaCoilData stores charge time, reach and damage; the
 * property writers copy them onto a TeslaCoilMono on the spawned object, and that component runs
 * the hazard each frame. The coil fills a charge meter, then sits primed until a living player
 * appears in range and in line of sight. It then overloads: it damages each targeted player once
 * per tick on that player's own machine, draws a bolt to each and loops a buzz, and recharges from
 * zero once no target remains. Its tower, glow, idle sparks and bolts are rebuilt from child
 * sprites and line renderers every frame.
 */
using System.Collections.Generic;
using MapsExt;
using MapsExt.MapObjects;
using MapsExt.Properties;
using UnityEngine;
using UnboundLib;
using FloatProperty = CydaFen.Properties.FloatProperty;

namespace CydaFen.MapObjects
{
    public class TeslaCoilData : SpatialMapObjectData
    {
        /// <summary>
        /// Kept as plain serialized floats. Each getter below wraps the current value in a new
        /// property object, and each setter copies only its Value back.
        /// </summary>
        [SerializeField] private float _chargeTime = TeslaChargeProperty.Default;
        [SerializeField] private float _radius = TeslaRadiusProperty.Default;
        [SerializeField] private float _damage = TeslaDamageProperty.Default;

        /// <summary>Seconds needed to reload after an overload, before it's primed again.</summary>
        public TeslaChargeProperty ChargeTime { get => new TeslaChargeProperty(_chargeTime); set => _chargeTime = value.Value; }

        public TeslaRadiusProperty Radius { get => new TeslaRadiusProperty(_radius); set => _radius = value.Value; }
        public TeslaDamageProperty Damage { get => new TeslaDamageProperty(_damage); set => _damage = value.Value; }

        /// <summary>
        /// The default scale is 1.6 by 4. With these numbers the emitter sphere is 1.6 across and
        /// sits 1.2 above the centre, as Top computes.
        /// </summary>
        public TeslaCoilData() => Scale = new ScaleProperty(1.6f, 4f);
    }

    [MapObject(typeof(TeslaCoilData))]
    public class TeslaCoil : IMapObject
    {
        /// <summary>
        /// Cached in a static field, so every coil shares one non-solid template.
        /// </summary>
        private static GameObject s_prefab;
        public virtual GameObject Prefab => s_prefab ??= Visuals.CreateSolidTemplate("Tesla Coil", solid: false);

        /// <summary>
        /// This method and each property writer add the behaviour through GetOrAddComponent, so
        /// whichever runs first creates it and the rest reuse it.
        /// </summary>
        public virtual void OnInstantiate(GameObject instance) => instance.GetOrAddComponent<TeslaCoilMono>();
    }

    public class TeslaChargeProperty : FloatProperty
    {
        public const float Default = 6f;
        public TeslaChargeProperty() : this(Default) { }
        public TeslaChargeProperty(float value) : base(value) { }
    }

    public class TeslaRadiusProperty : FloatProperty
    {
        public const float Default = 5f;
        public TeslaRadiusProperty() : this(Default) { }
        public TeslaRadiusProperty(float value) : base(value) { }
    }

    public class TeslaDamageProperty : FloatProperty
    {
        public const float Default = 40f;
        public TeslaDamageProperty() : this(Default) { }
        public TeslaDamageProperty(float value) : base(value) { }
    }

    [PropertySerializer(typeof(TeslaChargeProperty))]
    public class TeslaChargePropertySerializer : IPropertyWriter<TeslaChargeProperty>
    {
        /// <summary>
        /// Writes straight into the component's public field. Charging reads chargeTime every
        /// frame, so a change applies from the next charge step.
        /// </summary>
        public virtual void WriteProperty(TeslaChargeProperty property, GameObject target) =>
            target.GetOrAddComponent<TeslaCoilMono>().chargeTime = property.Value;
    }

    [PropertySerializer(typeof(TeslaRadiusProperty))]
    public class TeslaRadiusPropertySerializer : IPropertyWriter<TeslaRadiusProperty>
    {
        public virtual void WriteProperty(TeslaRadiusProperty property, GameObject target) =>
            target.GetOrAddComponent<TeslaCoilMono>().radius = property.Value;
    }

    [PropertySerializer(typeof(TeslaDamageProperty))]
    public class TeslaDamagePropertySerializer : IPropertyWriter<TeslaDamageProperty>
    {
        /// <summary>
        /// The value is a percent of each victim's max health per second, as DamageOwnPlayer
        /// applies it.
        /// </summary>
        public virtual void WriteProperty(TeslaDamageProperty property, GameObject target) =>
            target.GetOrAddComponent<TeslaCoilMono>().damagePercent = property.Value;
    }

    public class TeslaCoilMono : MonoBehaviour
    {
        /// <summary>
        /// Charging fills _charge from 0 to 1, and Ready waits for a target. Active damages and
        /// draws bolts until every target is gone, then Recharge returns to Charging.
        /// </summary>
        private enum State { Charging, Ready, Active }

        public float chargeTime = TeslaChargeProperty.Default;
        public float radius = TeslaRadiusProperty.Default;
        public float damagePercent = TeslaDamageProperty.Default;

        /// <summary>
        /// Seconds between damage ticks. It is also the floor for chargeTime.
        /// </summary>
        private const float DamageTick = 0.1f;

        private State _state = State.Charging;
        /// <summary>
        /// Charge progress from 0 to 1. It is only meaningful while Charging, since drawing treats
        /// the other states as full.
        /// </summary>
        private float _charge;

        private Map _map;
        private bool _mapEntered;

        private SpriteRenderer _base, _column, _sphere, _shine, _glow;
        private readonly List<SpriteRenderer> _coils = new List<SpriteRenderer>();
        private readonly List<Arc> _sparks = new List<Arc>();
        /// <summary>
        /// One live bolt per targeted player. Each is created on first sight and destroyed as soon
        /// as that player leaves the target list.
        /// </summary>
        private readonly Dictionary<Player, Arc> _bolts = new Dictionary<Player, Arc>();
        private readonly List<Player> _targets = new List<Player>();
        private readonly List<Player> _lost = new List<Player>();
        /// <summary>
        /// Colliders of the coil itself, gathered once in Start so WallBetween doesn't count the
        /// tower as a wall.
        /// </summary>
        private Collider2D[] _ownColliders;

        /// <summary>
        /// _burst is a 0 to 1 flash, set to 1 on overload and fading over 0.35 seconds. _readyGlow
        /// eases toward 1 while fully charged.
        /// </summary>
        private float _nextCrackle, _crackleUntil, _readyGlow, _nextBoltJag, _nextDamage, _burst;
        private AudioSource _buzz;

        private static readonly Color BaseColor = new Color(0.22f, 0.23f, 0.28f);
        private static readonly Color CopperColor = new Color(0.62f, 0.34f, 0.16f);
        private static readonly Color CoilColor = new Color(0.9f, 0.58f, 0.28f);
        private static readonly Color SphereColor = new Color(0.78f, 0.82f, 0.88f);
        private static readonly Color Electric = new Color(0.55f, 0.85f, 1f);

        private bool Running => _map == null || _mapEntered;

        private float Width => Mathf.Abs(transform.lossyScale.x);
        private float Height => Mathf.Abs(transform.lossyScale.y);
        /// <summary>The emitter sits at the top of the tower, where the arcs strike from.</summary>
        public Vector2 Top => (Vector2)transform.position + (Vector2)transform.up * (Height / 2f - Mathf.Min(Width, Height) / 2f);

        private void Start()
        {
            _ownColliders = GetComponentsInChildren<Collider2D>();

            var host = GetComponent<SpriteRenderer>();
            // The object's own sprite is hidden and the coil is drawn from the child parts created
            // next. Sorting orders 4 to 8 put the glow behind and the shine in front.
            if (host != null) host.enabled = false;

            _glow   = Part("Glow",   Visuals.SoftGlow, 4);
            _base   = Part("Base",   Visuals.Square,   5);
            _column = Part("Column", Visuals.Square,   5);
            _sphere = Part("Sphere", Visuals.Circle,   7);
            _shine  = Part("Shine",  Visuals.Circle,   8);

            // The first idle crackle comes 1.5 to 3 seconds after the coil spawns.
            _nextCrackle = Time.time + Random.Range(1.5f, 3f);
            // Spark arcs are children of the coil. Bolt arcs are created without a parent, which
            // is why OnDestroy must clear them.
            for (int i = 0; i < 3; i++) _sparks.Add(new Arc(transform, 0.45f, impact: false));

            _map = GetComponentInParent<Map>();
            if (_map != null)
            {
                _mapEntered = _map.hasEntered;
                // A map becoming ready restarts the coil from an empty charge.
                _map.mapIsReadyAction += () => { _mapEntered = true; Recharge(); };
                _map.mapMovingOutAction += () => { _mapEntered = false; };
            }
        }

        /// <summary>
        /// Bolt arcs live at the scene root, so they outlive the coil unless destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var s in _sparks) s.Destroy();
            ClearBolts();
        }

        private SpriteRenderer Part(string name, Sprite sprite, int order)
        {
            var sr = Visuals.CreateSprite(name, transform, sprite, Color.white, order);
            // Parts go on the BackgroundObject layer, which WallBetween ignores.
            sr.gameObject.layer = LayerMask.NameToLayer("BackgroundObject");
            return sr;
        }

        /// <summary>
        /// Returns to an empty charge: removes bolts, silences the loop and schedules the next
        /// crackle. It runs when the map becomes ready and when an overload ends.
        /// </summary>
        private void Recharge()
        {
            _state = State.Charging;
            _charge = 0f;
            ClearBolts();
            StopBuzz();
            _nextCrackle = Time.time + Random.Range(1.5f, 3f);
        }

        private void Update()
        {
            var mask = GetComponent<SpriteMask>();
            // Any SpriteMask on the object is removed as soon as it appears; this is checked every
            // frame.
            if (mask != null) Object.Destroy(mask);

            // The coil draws itself from child parts, so the object's own renderer stays hidden
            var defRenderer = GetComponent<SpriteRenderer>();
            if (defRenderer != null && defRenderer.enabled) defRenderer.enabled = false;

            // Parts are created in Start, and until then there is nothing to draw.
            if (_base == null) return;

            // While the map isn't live the coil is held empty, so it always restarts by charging.
            if (!Running)
            {
                _state = State.Charging;
                _charge = 0f;
                ClearBolts();
                StopBuzz();
            }
            else if (_state == State.Charging)
            {
                // Each second adds 1/chargeTime. With the default 6 seconds at 60 frames a second,
                // each frame adds about 0.0028 and Ready comes after 360 frames. The 0.1 floor
                // keeps zero or negative values from dividing by zero or running backwards.
                _charge += TimeHandler.deltaTime / Mathf.Max(DamageTick, chargeTime);
                if (_charge >= 1f) { _charge = 1f; _state = State.Ready; }
            }

            if (Running && _state != State.Charging)
            {
                // Targets are searched in both Ready and Active, so the list both triggers the
                // overload and keeps it going.
                FindTargets();

                if (_targets.Count > 0)
                {
                    // The moment a victim appears while primed, it overloads
                    if (_state == State.Ready)
                    {
                        _state = State.Active;
                        _burst = 1f;
                        _nextDamage = 0f;
                        StartBuzz();
                    }

                    // Runs every frame while targets remain. The first call damages at once
                    // because _nextDamage was just zeroed.
                    DamageOwnPlayer();
                }
                else if (_state == State.Active)
                {
                    // An overload ends as soon as no target is left, and the coil must then charge
                    // fully before it can fire again.
                    Recharge();
                }
            }

            // Fades from 1 to 0 in 0.35 seconds of Unity frame time, not TimeHandler time.
            _burst = Mathf.Max(0f, _burst - Time.deltaTime / 0.35f);

            // Primed and overloaded coils both draw as fully charged.
            var charge = _state == State.Charging ? _charge : 1f;
            DrawTower(charge, _state == State.Active);
            // Sparks show only while primed; they are hidden during charging and during an
            // overload.
            DrawSparks(charge, Running && _state == State.Ready);
            DrawBolts();
        }

        private void FindTargets()
        {
            _targets.Clear();
            var top = Top;

            foreach (var p in PlayerManager.instance.players)
            {
                if (p == null || p.data.dead || !p.gameObject.activeInHierarchy) continue;

                var col = p.GetComponent<Collider2D>();
                // Range is measured to the nearest point of the player's collider bounds, so a
                // player counts once any edge is within radius.
                var point = col != null ? (Vector2)col.bounds.ClosestPoint(top) : (Vector2)p.transform.position;

                // The wall check, unlike the range check, uses the player's centre.
                if (Vector2.Distance(top, point) <= radius && !WallBetween(top, p.transform.position))
                    _targets.Add(p);
            }
        }

        /// <summary>
        /// Damages only the players this machine owns, once per tick; every client handles its own player.
        /// </summary>
        private void DamageOwnPlayer()
        {
            // Throttled to one hit per DamageTick regardless of frame rate.
            if (Time.time < _nextDamage) return;
            _nextDamage = Time.time + DamageTick;

            // Per tick a player loses maxHealth × damagePercent / 100 × 0.1. With the default 40
            // and 100 max health, that is 4 per tick and 40 per second.
            foreach (var p in _targets)
            {
                // Each client damages only the player it owns, so every machine detects targets
                // but each hit is applied by one.
                if (!p.data.view.IsMine) continue;

                // The direction points away from the emitter. A player exactly at Top gets
                // straight up instead of a zero vector.
                var dir = ((Vector2)p.transform.position - Top).normalized;
                if (dir == Vector2.zero) dir = Vector2.up;

                p.data.healthHandler.CallTakeDamage(dir * (p.data.maxHealth * damagePercent / 100f * DamageTick),
                    Top, null, null, true);
            }
        }

        /// <summary>A straight line from the emitter to a player; anything solid in between blocks it.</summary>
        private bool WallBetween(Vector2 from, Vector2 to)
        {
            var background = LayerMask.NameToLayer("BackgroundObject");
            // LinecastAll returns every collider on the line, so ignorable ones can be skipped and
            // the first remaining one decides.
            foreach (var hit in Physics2D.LinecastAll(from, to))
            {
                var col = hit.collider;
                // Triggers, background decor, the coil's own colliders, players, projectiles and
                // dynamic bodies never block. Anything else, such as static or kinematic solids,
                // counts as a wall.
                if (col == null || col.isTrigger || col.gameObject.layer == background) continue;
                if (System.Array.IndexOf(_ownColliders, col) >= 0) continue;
                if (col.GetComponentInParent<Player>() != null || col.GetComponentInParent<ProjectileHit>() != null) continue;
                if (col.attachedRigidbody != null && col.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic) continue;

                return true;
            }

            return false;
        }

        /// <summary>Lays a sprite out across the coil's root, which is already rotated, scaled and flipped to suit it.</summary>
        private void Place(SpriteRenderer sr, float y, float width, float height)
        {
            // Children inherit the root's scale, so world sizes are divided by it, and the 0.001
            // floor avoids dividing by zero on a flattened object. For example, a 0.72-tall base
            // on a 1.6 by 4 coil gets a local y scale of 0.18.
            var w = Mathf.Max(0.001f, Width);
            var h = Mathf.Max(0.001f, Height);
            sr.transform.localPosition = new Vector3(0f, y / h, 0f);
            sr.transform.localScale = new Vector3(width / w, height / h, 1f);
        }

        private void DrawTower(float charge, bool active)
        {
            // Layout is in world units about the centre. With a 1.6 by 4 coil, the sphere is 1.6
            // wide at y 1.2 and the base fills y -2 to -1.28. The column runs from there to the
            // sphere centre, 2.48 tall.
            float w = Width, h = Height;
            float sphere = Mathf.Min(w, h);
            float emitterY = h / 2f - sphere / 2f;
            float baseH = 0.18f * h, baseY = -h / 2f;

            // Flickers between 0.7 and 1.0 at high speed, and is applied only while active.
            float pulse = 0.85f + 0.15f * Mathf.Sin(Time.time * 37f);

            Place(_base, baseY + baseH / 2f, w, baseH);
            _base.color = BaseColor;

            float stackBottom = baseY + baseH, stackH = Mathf.Max(0f, emitterY - stackBottom);
            Place(_column, stackBottom + stackH / 2f, 0.45f * w, stackH);
            _column.color = CopperColor;

            // One coil ring every 0.4 units of column, capped at 30, so a 2.48 column gives 6
            // rings.
            int n = Mathf.Clamp(Mathf.FloorToInt(stackH / 0.4f), 0, 30);
            while (_coils.Count < n) _coils.Add(Part("Coil", Visuals.Square, 6));

            // Rings are pooled: extras left from a taller scale are disabled, not destroyed. With
            // n of 0 every ring is hidden before stackH / n is ever computed.
            for (int i = 0; i < _coils.Count; i++)
            {
                bool used = i < n;
                _coils[i].enabled = used;
                if (!used) continue;

                // Ring centres sit at the middle of n equal slices of the column.
                float py = stackBottom + (i + 0.5f) * stackH / n;
                Place(_coils[i], py, 0.68f * w, 0.14f);
                _coils[i].color = Color.Lerp(CoilColor, Electric, active ? 0.7f * pulse : 0f);
            }

            Place(_sphere, emitterY, sphere, sphere);
            // Eases toward full glow over 0.4 seconds when primed or active, and back down while
            // charging.
            _readyGlow = Mathf.MoveTowards(_readyGlow, charge >= 1f ? 1f : 0f, Time.deltaTime / 0.4f);
            var ripple = 0.5f + 0.5f * Mathf.Sin(Time.time * 5f);
            // When primed but idle, the tint ripples between 75% and 100% of _readyGlow; while
            // active it is held at full.
            _sphere.color = Color.Lerp(SphereColor, new Color(0.85f, 0.97f, 1f), _readyGlow * (active ? 1f : 0.75f + 0.25f * ripple));

            // A fixed highlight up and to the left on the sphere.
            Place(_shine, emitterY + sphere * 0.18f, sphere * 0.3f, sphere * 0.3f);
            // Shifts the shine left by 18% of the sphere, divided by the width to convert to local
            // units.
            _shine.transform.localPosition += new Vector3(-0.18f * sphere / Mathf.Max(0.001f, w), 0f, 0f);
            _shine.color = new Color(1f, 1f, 1f, 0.7f);

            var glow = _readyGlow * (active ? 1f : 0.8f + 0.2f * ripple);
            // The glow widens with readiness and grows by twice the sphere size on an overload
            // flash, then shrinks as _burst fades. While active it also flickers with pulse.
            var reach = sphere * (1.2f + 1.3f * glow + 2f * _burst) * (active ? pulse : 1f);
            Place(_glow, emitterY, reach, reach);
            // Disabled when both the glow and the flash are under 0.01.
            _glow.enabled = glow > 0.01f || _burst > 0.01f;
            _glow.color = new Color(Electric.r, Electric.g, Electric.b, 0.6f * glow + 0.4f * _burst);
        }

        /// <summary>Brief crackles around the emitter while primed.</summary>
        private void DrawSparks(float charge, bool show)
        {
            if (!show) { HideSparks(); return; }

            float size = Mathf.Min(Width, Height);
            if (Time.time >= _nextCrackle)
            {
                // Crackles come every 3 to 6 seconds and stay visible for 0.08 to 0.16 seconds.
                _nextCrackle = Time.time + Random.Range(3f, 6f);
                _crackleUntil = Time.time + Random.Range(0.08f, 0.16f);
                // Integer Random.Range excludes its upper bound, so 1 to 3 of the three sparks
                // fire and the rest are hidden.
                int count = Random.Range(1, _sparks.Count + 1);
                for (int i = 0; i < _sparks.Count; i++)
                {
                    if (i >= count) { _sparks[i].Hide(); continue; }

                    float a = Random.Range(0f, Mathf.PI * 2f);
                    var dir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    // Each spark starts just inside the sphere's edge, at 0.45 of its size from
                    // Top. It reaches out 1 to 1.8 sizes, plus up to 0.3 of jitter.
                    var start = Top + dir * size * 0.45f;
                    var end = Top + dir * size * Random.Range(1f, 1.8f) + Random.insideUnitCircle * 0.3f;
                    _sparks[i].Draw(start, end, 1f);
                }

                var clips = Sounds.TeslaIdle;
                // A random idle clip plays at the emitter with each crackle, but only when clips
                // exist.
                if (clips.Count > 0) Sounds.Play(clips[Random.Range(0, clips.Count)], Top, 0.5f, 0.1f);
            }
            else if (Time.time >= _crackleUntil)
            {
                HideSparks();
            }
        }

        private void HideSparks()
        {
            foreach (var s in _sparks) s.Hide();
        }

        /// <summary>One jagged discharge per victim while overloaded, gone the instant they leave.</summary>
        private void DrawBolts()
        {
            _lost.Clear();
            // Stale bolts are collected first and removed afterwards, since the dictionary can't
            // change while its keys are enumerated.
            foreach (var key in _bolts.Keys)
                if (_state != State.Active || !_targets.Contains(key)) _lost.Add(key);
            foreach (var key in _lost) { _bolts[key].Destroy(); _bolts.Remove(key); }

            if (_state != State.Active) return;

            // Bolts take a new shape every 0.04 seconds and keep it in between.
            bool jag = Time.time >= _nextBoltJag;
            if (jag) _nextBoltJag = Time.time + 0.04f;

            foreach (var p in _targets)
            {
                if (!_bolts.TryGetValue(p, out var bolt))
                {
                    bolt = new Arc(null, 1f, impact: true);
                    _bolts[p] = bolt;
                    // A new bolt forces a draw. Because jag stays true, any targets after it in
                    // the list are also redrawn this frame.
                    jag = true;
                }

                // Only re-draw on a new tick, and reuse its shape in between, so it snaps instead of flickering every frame.
                if (jag) bolt.Draw(Top, p.transform.position, 0.75f + 0.25f * Random.value);
            }
        }

        private void StartBuzz()
        {
            if (Sounds.TeslaElectrocute == null) return;
            // The audio source is created once and reused. It loops the electrocute clip as 2D
            // sound, so distance doesn't change its volume.
            if (_buzz == null)
            {
                _buzz = gameObject.AddComponent<AudioSource>();
                _buzz.clip = Sounds.TeslaElectrocute;
                _buzz.loop = true;
                _buzz.spatialBlend = 0f;
            }
            // Volume is recomputed from the master and effects sliders each time the loop starts,
            // at 80% of their product.
            _buzz.volume = Mathf.Clamp01(0.8f * Optionshandler.vol_Master * Optionshandler.vol_Sfx);
            if (!_buzz.isPlaying) _buzz.Play();
        }

        private void StopBuzz()
        {
            if (_buzz != null && _buzz.isPlaying) _buzz.Stop();
        }

        private void ClearBolts()
        {
            foreach (var b in _bolts.Values) b.Destroy();
            _bolts.Clear();
        }

        /// <summary>
        /// A lightning stroke made of three stacked lines of decreasing width (glow, body and white
        /// core), up to two side branches and, for bolts, a glow sprite at the struck point. _size
        /// scales the widths and the jaggedness.
        /// </summary>
        private sealed class Arc
        {
            private static readonly Color GlowColor = new Color(0.2f, 0.55f, 1f);
            private static readonly Color BodyColor = new Color(0.55f, 0.88f, 1f);

            private readonly GameObject _go;
            private readonly float _size;
            private readonly LineRenderer _glow, _body, _core;
            private readonly LineRenderer[] _branches = new LineRenderer[2];
            private readonly SpriteRenderer _impact;

            public Arc(Transform parent, float size, bool impact)
            {
                _go = new GameObject("Tesla arc");
                _go.layer = LayerMask.NameToLayer("BackgroundObject");
                // Without a parent the arc lives at the scene root and must be destroyed by its
                // owner.
                if (parent != null) _go.transform.SetParent(parent, false);
                _size = size;

                _glow = Line("Glow", 20);
                _body = Line("Body", 21);
                _core = Line("Core", 22);
                for (int i = 0; i < _branches.Length; i++) _branches[i] = Line("Branch", 21);

                if (impact)
                {
                    _impact = Visuals.CreateSprite("Impact", _go.transform, Visuals.SoftGlow, Color.white, 19);
                    _impact.gameObject.layer = _go.layer;
                }

                // Starts hidden, so nothing shows until the first Draw.
                Hide();
            }

            private LineRenderer Line(string name, int order)
            {
                var go = new GameObject(name) { layer = _go.layer };
                go.transform.SetParent(_go.transform, false);
                var lr = go.AddComponent<LineRenderer>();
                // Points are world positions, so the arc's parent transform doesn't move or scale
                // the line.
                lr.useWorldSpace = true;
                lr.material = Visuals.Material;
                lr.sortingOrder = order;
                lr.numCapVertices = 3;
                lr.numCornerVertices = 2;
                // Width tapers from full at the start to half at the end, and widthMultiplier sets
                // the actual size.
                lr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.5f));
                return lr;
            }

            public void Draw(Vector2 from, Vector2 to, float alpha)
            {
                float distance = Vector2.Distance(from, to);
                // Displacement is 18% of the length, capped at 1.2 × size + 0.4. Strokes over 3
                // units get 5 passes (33 points) and shorter ones get 3 passes (9 points).
                var points = Jagged(from, to, Mathf.Min(0.18f * distance, 1.2f * _size + 0.4f), distance > 3f ? 5 : 3);

                Set(_glow, points, 0.6f * _size, new Color(GlowColor.r, GlowColor.g, GlowColor.b, 0.3f * alpha));
                Set(_body, points, 0.22f * _size, new Color(BodyColor.r, BodyColor.g, BodyColor.b, 0.9f * alpha));
                Set(_core, points, 0.08f * _size, new Color(1f, 1f, 1f, alpha));

                var dir = distance > 0.001f ? (to - from) / distance : Vector2.up;
                for (int i = 0; i < _branches.Length; i++)
                {
                    // Branches need a stroke at least 1.5 long, and each shows with a 65% chance
                    // per draw.
                    bool on = distance >= 1.5f && Random.value >= 0.35f;
                    _branches[i].enabled = on;
                    if (!on) continue;

                    // Forks come from the middle half of the points; with 9 points the index is 2
                    // to 5.
                    var fork = points[Random.Range(points.Length / 4, points.Length * 3 / 4)];
                    float angle = Random.Range(25f, 55f) * (Random.value < 0.5f ? -1f : 1f);
                    var bd = Quaternion.Euler(0f, 0f, angle) * dir;
                    // A branch leaves 25 to 55 degrees to either side and is 15 to 30% of the
                    // stroke's length.
                    var end = (Vector2)fork + (Vector2)bd * distance * Random.Range(0.15f, 0.3f);

                    Set(_branches[i], Jagged(fork, end, 0.25f * _size + 0.1f, 3),
                        0.12f * _size, new Color(BodyColor.r, BodyColor.g, BodyColor.b, 0.75f * alpha));
                }

                if (_impact != null)
                {
                    _impact.enabled = true;
                    // A z of -1 matches the line points.
                    _impact.transform.position = new Vector3(to.x, to.y, -1f);
                    _impact.transform.localScale = Vector3.one * (2.2f * _size) * Random.Range(0.85f, 1.15f);
                    _impact.color = new Color(BodyColor.r, BodyColor.g, BodyColor.b, 0.65f * alpha);
                }
            }

            private static void Set(LineRenderer line, Vector3[] points, float width, Color color)
            {
                line.positionCount = points.Length;
                line.SetPositions(points);
                line.widthMultiplier = width;
                line.startColor = line.endColor = color;
                line.enabled = true;
            }

            /// <summary>Midpoint displacement: each pass splits every segment and nudges the new point off the line.</summary>
            private static Vector3[] Jagged(Vector2 from, Vector2 to, float offset, int levels)
            {
                // Each pass doubles the segments and halves the offset, so levels passes give
                // 2^levels + 1 points. The two endpoints never move.
                var pts = new List<Vector2> { from, to };
                for (int level = 0; level < levels; level++)
                {
                    var next = new List<Vector2>(pts.Count * 2);
                    for (int i = 0; i < pts.Count - 1; i++)
                    {
                        var a = pts[i];
                        var b = pts[i + 1];
                        // Vector2.Perpendicular turns the direction a quarter turn. A zero-length
                        // segment gives a zero normal, so its midpoint stays on the line.
                        var n = Vector2.Perpendicular((b - a).normalized);
                        next.Add(a);
                        next.Add((a + b) / 2f + n * Random.Range(-offset, offset));
                    }
                    next.Add(pts[pts.Count - 1]);
                    pts = next;
                    offset *= 0.5f;
                }

                var arr = new Vector3[pts.Count];
                for (int i = 0; i < pts.Count; i++) arr[i] = new Vector3(pts[i].x, pts[i].y, -1f);
                return arr;
            }

            public void Hide()
            {
                _glow.enabled = _body.enabled = _core.enabled = false;
                foreach (var b in _branches) b.enabled = false;
                if (_impact != null) _impact.enabled = false;
            }

            /// <summary>
            /// Destroying the root also destroys its child line and impact objects.
            /// </summary>
            public void Destroy() { if (_go != null) Object.Destroy(_go); }
        }
    }
}
