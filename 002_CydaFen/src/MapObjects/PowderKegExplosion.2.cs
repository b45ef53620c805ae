/*
 * Turns a keg crate's death into a networked explosion. A Harmony postfix on
 * DamagableEvent.TakeDamage spots the killing blow and, on the client with authority over it, has
 * PowderKegMono estimate a DPS and pass it to PowderKegExplosion.Call, which sends the RPC or runs
 * Receive locally. Receive drops repeats per keg id through the shared s_exploded timestamps, then
 * spawns an explosion whose Start traces wall reach, hurts locally owned players, draws the effect
 * and, on the master, hits nearby objects and detonates other kegs. The master also schedules a
 * fallback that fires the explosion itself if none has arrived 0.3 seconds after the crate dies.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnboundLib;

namespace CydaFen.MapObjects
{
    /// <summary>
    /// One explosion, started on every client from a position and a DPS sent over RPC.
    /// Each client damages the players it owns; the master client also damages and pushes
    /// nearby objects and sets off other kegs in range.
    /// </summary>
    public class PowderKegExplosion : MonoBehaviour
    {
        /// <summary>
        /// Used by DamageFor: a DPS of 70 gives 175 damage, a DPS of 100 gives 250.
        /// </summary>
        public const float DpsMultiplier = 2.5f;
        /// <summary>
        /// Caps DamageFor, reached from a DPS of 12000 upwards.
        /// </summary>
        public const float MaxDamage = 30000.0f;
        /// <summary>
        /// Scales both damage and push on a player when only dynamic bodies lie between the blast
        /// and that player.
        /// </summary>
        public const float CoverMultiplier = 0.5f;
        /// <summary>
        /// The radius at a DPS of 70, the DPS used for impact detonations and unknown attackers.
        /// </summary>
        public const float BaseRadius = 6.0f;
        public const float MinRadius = 4.0f, MaxRadius = 12.0f;
        /// <summary>
        /// Key of the handler in ChildRPC's Vector2/Vector2/int table; it has to match on every
        /// client for the call to reach them.
        /// </summary>
        private const string RpcKey = "CydaFen PowderKegExplosion";

        private const float PlayerForce = 3500.0f;
        private const float ObjectForce = 2500.0f;
        /// <summary>
        /// Fixed damage dealt by the master to non-keg damagables in range, whatever the DPS.
        /// </summary>
        private const float CrateDamage = 200.0f;
        /// <summary>
        /// Delay before the master affects surroundings, so chained kegs go off one after another,
        /// and how long the finished effect lingers.
        /// </summary>
        private const float ChainDelay = 0.15f;
        private const float EffectDuration = 0.45f;

        /// <summary>
        /// Angular resolution: the reach array and each fan mesh hold one entry per ray, spaced 3
        /// degrees apart.
        /// </summary>
        private const int Rays = 120;
        /// <summary>
        /// Keg id to the Time.time it exploded, shared by all explosions and the keg fallback;
        /// entries are overwritten but not removed.
        /// </summary>
        private static readonly Dictionary<int, float> s_exploded = new();

        private Vector2 _center;
        private float _dps, _damage, _radius;
        /// <summary>
        /// The player skipped by DamageLocalPlayers; -1 when no one is named.
        /// </summary>
        private int _immunePlayerId = -1;
        /// <summary>
        /// Colliders overlapping the blast point, filled in Start; Ignored skips them so the keg's
        /// own crate cannot shield or clip the blast.
        /// </summary>
        private Collider2D[] _startInside;
        /// <summary>
        /// Distance each ray travels before a wall stops it, indexed like RayDirection.
        /// </summary>
        private float[] _reach;

        public static float DamageFor(float dps) => Mathf.Min(dps * DpsMultiplier, MaxDamage);
        /// <summary>
        /// Radius grows with the square root of DPS: 70 gives 6, 280 gives 12, and 20 gives about
        /// 3.2, clamped up to 4. A DPS of zero or below gives 4.
        /// </summary>
        public static float RadiusFor(float dps) => Mathf.Clamp(BaseRadius * Mathf.Sqrt(Mathf.Max(0, dps) / 70.0f), MinRadius, MaxRadius);

        /// <summary>
        /// Registers the explosion RPC if it isn't registered yet.
        /// </summary>
        public static void EnsureRpc()
        {
            // Does nothing when there is no MapManager or no ChildRPC on it; otherwise registers
            // only if the key is missing.
            var chain = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (chain != null && !chain.childRPCsVector2Vector2Int.ContainsKey(RpcKey))
                RegisterRpc();
        }

        /// <summary>
        /// Overwrites any handler under the key, so repeated calls from each keg's Start leave one
        /// handler. The DPS rides in data.x and the immune player id in data.y, cast back to int.
        /// </summary>
        public static void RegisterRpc()
        {
            var chain = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (chain != null)
                chain.childRPCsVector2Vector2Int[RpcKey] = (center, data, kegId) => Receive(center, data.x, kegId, (int)data.y);
        }

        /// <summary>
        /// An id counts as exploded only for 5 seconds after Receive stamps it; after that the same
        /// id can explode again.
        /// </summary>
        public static bool HasExploded(int kegId) =>
            s_exploded.TryGetValue(kegId, out float when) && Time.time - when < 5.0f;

        /// <summary>
        /// Sends the explosion to every client, or runs it locally when there is no RPC channel.
        /// </summary>
        public static void Call(Vector2 center, float dps, int kegId, int immunePlayerId = -1)
        {
            var chain = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            CydaFen.Log.LogInfo($"Powder keg {kegId}: sending explosion (DPS {dps:F0}, RPC {(chain != null ? "yes" : "no, local only")})");
            // The immune player id travels as a float in the y component of the Vector2, beside
            // the DPS.
            if (chain != null)
                chain.CallFunction(RpcKey, center, new Vector2(dps, immunePlayerId), kegId);
            else
                Receive(center, dps, kegId, immunePlayerId);
        }

        /// <summary>
        /// Several paths can reach here for one keg, such as the killing blow and the master's
        /// fallback; the first within 5 seconds wins.
        /// </summary>
        private static void Receive(Vector2 center, float dps, int kegId, int immunePlayerId)
        {
            if (HasExploded(kegId))
                return;

            // Stamped before the explosion object is built, so a second arrival for this keg is
            // dropped.
            s_exploded[kegId] = Time.time;
            CydaFen.Log.LogInfo($"Powder keg {kegId} explodes: damage {DamageFor(dps):F0}, radius {RadiusFor(dps):F1}");

            // Unity runs Start after AddComponent returns, so the fields set below are in place
            // when Start reads them.
            var instance = new GameObject("Powder Keg Explosion") { transform = { position = (Vector3)center } };
            var explosion = instance.AddComponent<PowderKegExplosion>();
            explosion._center = center;
            explosion._dps = dps;
            explosion._immunePlayerId = immunePlayerId;
            explosion._damage = DamageFor(dps);
            explosion._radius = RadiusFor(dps);
        }

        private void Start()
        {
            // Must be filled before FindReach and DamageLocalPlayers, since Ignored reads it
            // through both.
            _startInside = Physics2D.OverlapPointAll(_center);
            // Builds _reach before the Effect coroutine, whose Shape calls clip every fan by it.
            FindReach();
            DamageLocalPlayers();
            StartCoroutine(Effect());

            // Sound volume and screen shake grow with the blast radius.
            float t = (_radius - MinRadius) / (MaxRadius - MinRadius);
            Sounds.Play(Sounds.PowderKegExplosion, _center, Mathf.Lerp(0.7f, 1.0f, t), 0.06f);
            // A failure here is logged and does not stop Start, so the master still affects the
            // surroundings below.
            try { GamefeelManager.GameFeel(Random.insideUnitCircle.normalized * Mathf.Lerp(6.0f, 14.0f, t)); }
            catch (System.Exception e) { CydaFen.Log.LogWarning($"Screen shake failed: {e.Message}"); }

            // Only the master damages and pushes objects and chains kegs, so that happens once per
            // explosion rather than once per client.
            if (PhotonNetwork.IsMasterClient)
                StartCoroutine(AffectSurroundings());
        }

        /// <summary>
        /// Each client damages only the players it owns.
        /// </summary>
        private void DamageLocalPlayers()
        {
            // Iterates a copy of the player list, so changes to the list during the loop do not
            // disturb it.
            foreach (Player player in PlayerManager.instance.players.ToList())
            {
                // Skips missing or dead players, players owned by another client, which damage
                // themselves on their own client, and the immune player.
                if (player == null || player.data.dead || !player.data.view.IsMine || player.playerID == _immunePlayerId)
                    continue;
                var collider = player.GetComponent<Collider2D>();
                // Range is measured to the nearest point of the player's collider bounds, so a
                // player whose edge is inside the radius is hit; without a collider the player's
                // position is used.
                Vector2 point = collider != null ? (Vector2)collider.bounds.ClosestPoint(_center) : (Vector2)player.transform.position;
                float distance = Vector2.Distance(_center, point);
                if (distance > _radius)
                {
                    CydaFen.Log.LogInfo($"  player {player.playerID} out of range ({distance:F1} > {_radius:F1})");
                    continue;
                }

                // Cover is traced to the player's centre, not the nearest point used for range, so
                // a player in range can still be shielded.
                var cover = CoverTo((Vector2)player.transform.position);
                if (cover == Cover.Wall)
                {
                    CydaFen.Log.LogInfo($"  player {player.playerID} behind a wall: no damage");
                    continue;
                }

                // Soft cover halves both: 175 damage becomes 87.5 and a 3500 push becomes 1750.
                float multiplier = cover == Cover.Soft ? CoverMultiplier : 1.0f;
                CydaFen.Log.LogInfo($"  player {player.playerID} hit: {_damage * multiplier:F0} damage{(cover == Cover.Soft ? " (covered)" : "")}, blocking: {player.data.block.IsBlocking()}");
                var direction = ((Vector2)player.transform.position - _center).normalized;
                // A player exactly at the centre has no direction to normalize, so is pushed
                // straight up.
                if (direction == Vector2.zero) direction = Vector2.up;

                // The damage vector's length is the damage; its direction points away from the
                // blast.
                player.data.healthHandler.CallTakeDamage(direction * _damage * multiplier, _center, null, null, true);
                player.data.healthHandler.CallTakeForce(direction * PlayerForce * multiplier, ForceMode2D.Impulse, false, false, 0);
            }
        }

        private enum Cover { None, Soft, Wall }

        /// <summary>
        /// Walks every hit on the line: the first one that is neither ignored nor dynamic returns
        /// Wall at once, any dynamic hit makes the result Soft, and no qualifying hit leaves None.
        /// The target's own collider is passed as self so it cannot cover itself.
        /// </summary>
        private Cover CoverTo(Vector2 target, Collider2D self = null)
        {
            var result = Cover.None;
            foreach (var hit in Physics2D.LinecastAll(_center, target))
            {
                if (hit.collider == self || Ignored(hit.collider))
                    continue;

                if (!Movable(hit.collider))
                    return Cover.Wall;

                result = Cover.Soft;
            }
            return result;
        }

        /// <summary>
        /// Ignores triggers, background objects, players, projectiles, whatever overlapped the
        /// blast point, and the crates of kegs that have already died.
        /// </summary>
        private bool Ignored(Collider2D c) =>
            c.isTrigger ||
            c.gameObject.layer == LayerMask.NameToLayer("BackgroundObject") ||
            c.GetComponentInParent<Player>() != null ||
            c.GetComponentInParent<ProjectileHit>() != null ||
            System.Array.IndexOf(_startInside, c) >= 0 ||
            c.GetComponentInParent<PowderKegMono>() is { Exploded: true };

        /// <summary>
        /// Only dynamic bodies give soft cover; static, kinematic and bodiless colliders count as
        /// walls.
        /// </summary>
        private static bool Movable(Collider2D c) =>
            c.attachedRigidbody != null && c.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic;

        /// <summary>
        /// How far each ray travels before a wall stops it; clips the visual effect.
        /// </summary>
        private void FindReach()
        {
            // Each ray starts at the full radius and is cut to the distance of the first hit, in
            // the returned order, that is neither ignored nor dynamic.
            _reach = new float[Rays];
            for (int i = 0; i < Rays; i++)
            {
                _reach[i] = _radius;
                foreach (var hit in Physics2D.RaycastAll(_center, RayDirection(i), _radius))
                {
                    if (Ignored(hit.collider) || Movable(hit.collider))
                        continue;

                    _reach[i] = hit.distance;
                    break;
                }
            }
        }

        private static Vector2 RayDirection(int i)
        {
            // Ray 0 points right and ray 30 of 120 points straight up.
            float angle = i * Mathf.PI * 2.0f / Rays;
            return new(Mathf.Cos(angle), Mathf.Sin(angle));
        }

        /// <summary>
        /// The master's pass after the chain delay: anything in the circle not walled off from the
        /// blast is handled. Kegs are detonated with this blast's DPS, so a chained keg is as large
        /// as this one.
        /// </summary>
        private IEnumerator AffectSurroundings()
        {
            yield return new WaitForSeconds(ChainDelay);

            foreach (var hit in Physics2D.OverlapCircleAll(_center, _radius))
            {
                // Passes the collider itself as self, so its own shape never counts as a wall
                // between it and the blast.
                if (hit == null || CoverTo(hit.bounds.center, hit) == Cover.Wall)
                    continue;

                var direction = ((Vector2)hit.transform.position - _center).normalized;
                // Falls from 1 at the centre to 0 at the edge: with radius 6 and the nearest point
                // 4.5 away, closeness is 0.25 and the push 625.
                var closeness = Mathf.Clamp01(1.0f - Vector2.Distance(_center, hit.bounds.ClosestPoint(_center)) / _radius);

                var keg = hit.GetComponentInParent<PowderKegMono>();
                // Detonate returns at once for kegs already dead, so a keg with several colliders
                // in range or already chained dies once.
                if (keg != null)
                    keg.Detonate(_dps);
                else
                {
                    var damagable = hit.GetComponentInParent<DamagableEvent>();
                    if (damagable != null && !damagable.dead)
                        damagable.TakeDamage(direction * CrateDamage, _center, null, null, true, false);

                    // Only the owner may push a network object.
                    var physics = hit.GetComponent<NetworkPhysicsObject>();
                    // Objects owned by another client are not pushed here.
                    if (physics != null && physics.photonView.IsMine)
                        physics.BulletPush(direction * ObjectForce * closeness, Vector2.zero, null);
                }
            }
        }

        /// <summary>
        /// A ring, a blast and a shrinking core, each a fan clipped where the walls stop the blast.
        /// </summary>
        private IEnumerator Effect()
        {
            var ring = Fan("Ring", 49);
            var blast = Fan("Blast", 50);
            var core = Fan("Core", 51);

            for (float t = 0.0f; t < EffectDuration; t += Time.deltaTime)
            {
                float progress = t / EffectDuration;
                float speed = 1.0f - Mathf.Pow(1.0f - progress, 3.0f);

                Shape(blast, _radius * speed, new(1.0f, 0.55f, 0.10f, 0.55f * (1.0f - progress)));
                Shape(ring, _radius * Mathf.Min(1.0f, speed * 1.08f), new(1.0f, 0.30f, 0.10f, 0.80f * (1.0f - progress) * (1.0f - progress)));
                Shape(core, _radius * 0.45f * (1.0f - progress), new(1.0f, 0.95f, 0.60f, 0.95f * (1.0f - progress)));
                yield return null;
            }

            yield return new WaitForSeconds(ChainDelay);
            // Meshes built with new Mesh are not freed with their GameObjects, so each is
            // destroyed here; the holders go with the explosion object.
            Destroy(ring);
            Destroy(blast);
            Destroy(core);
            Destroy(gameObject);
        }

        /// <summary>
        /// Vertex 0 is the centre and vertices 1 to Rays lie on the rim. Triangle i joins the
        /// centre, rim vertex i+1 and the next rim vertex, and the modulo wraps the last triangle,
        /// i = 119, back to vertex 1. Vertices start at the origin, so nothing shows until Shape
        /// moves them.
        /// </summary>
        private Mesh Fan(string name, int sortingOrder)
        {
            var holder = new GameObject(name);
            // Parented without keeping world position, so the fan's local origin sits at the blast
            // centre.
            holder.transform.SetParent(transform, false);

            var mesh = new Mesh();
            var triangles = new int[Rays * 3];
            for (int i = 0; i < Rays; i++)
            {
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = (i + 1) % Rays + 1;
            }

            mesh.vertices = new Vector3[Rays + 1];
            mesh.colors = new Color[Rays + 1];
            mesh.triangles = triangles;

            holder.AddComponent<MeshFilter>().mesh = mesh;
            var renderer = holder.AddComponent<MeshRenderer>();
            renderer.material = Visuals.Material;
            renderer.sortingOrder = sortingOrder;
            return mesh;
        }

        /// <summary>
        /// Places each rim vertex at the smaller of that ray's reach and the requested size, so the
        /// fan stops where walls stop the blast; bounds are recalculated because every vertex
        /// moved.
        /// </summary>
        private void Shape(Mesh mesh, float size, Color color)
        {
            var vertices = new Vector3[Rays + 1];
            var colors = new Color[Rays + 1];

            colors[0] = color;
            for (int i = 0; i < Rays; i++)
            {
                vertices[i + 1] = RayDirection(i) * Mathf.Min(_reach[i], size);
                colors[i + 1] = color;
            }

            mesh.vertices = vertices;
            mesh.colors = colors;
            mesh.RecalculateBounds();
        }
    }

    /// <summary>
    /// Added to each keg: dresses the crate as a keg, detonates it on hard impacts and
    /// sets off the explosion when the crate dies.
    /// </summary>
    public class PowderKegMono : MonoBehaviour
    {
        public static readonly Color KegColor = new(0.72f, 0.27f, 0.16f);
        public static readonly Color HoopColor = new(0.15f, 0.1f, 0.08f);

        private DamagableEvent _damagable;
        private Map _map;
        /// <summary>
        /// Seconds since the map became ready, counted in Update; impact detonation waits for it to
        /// reach the grace period.
        /// </summary>
        private float _sinceMapReady;
        private bool _mapReady, _explosionCalled;
        /// <summary>
        /// The DPS given by the last Detonate call, used when the crate dies with no attacking
        /// player.
        /// </summary>
        internal float? PendingDps { get; private set; }
        /// <summary>
        /// How long the master waits after the crate dies before firing the explosion itself.
        /// </summary>
        private const float FallbackDelay = 0.3f;
        private const float ImpactGracePeriod = 1.0f;   // no impact detonation right after the map is ready
        public const float ImpactSpeed = 20.0f;          // minimum speed for an impact to detonate the keg

        /// <summary>
        /// True once the crate's DamagableEvent is dead; false while the keg has none.
        /// </summary>
        public bool Exploded => _damagable != null && _damagable.dead;

        /// <summary>
        /// The crate's photon view id, the same on every client; the instance id otherwise.
        /// </summary>
        public int KegId => GetComponent<Photon.Pun.PhotonView>() is { } view ? view.ViewID : GetInstanceID();

        /// <summary>
        /// Each keg re-registers the explosion RPC, which keeps one handler under the key. A map
        /// already entered counts as ready at once; the ready action marks it ready and restarts
        /// the grace timer.
        /// </summary>
        private void Start()
        {
            _damagable = GetComponentInChildren<DamagableEvent>();
            if (_damagable != null)
                _damagable.DieAction += OnDie;

            PowderKegExplosion.RegisterRpc();
            CydaFen.Log.LogInfo($"Powder keg {KegId} ready (crate HP: {_damagable?.currentHP.ToString() ?? "no DamagableEvent!"})");

            // Impacts only count once the map is ready.
            _map = GetComponentInParent<Map>();
            if (_map != null)
            {
                _mapReady = _map.hasEntered;
                _map.mapIsReadyAction += () => { _mapReady = true; _sinceMapReady = 0f; };
            }

            DecorateAsKeg();
        }

        /// <summary>
        /// Hides the crate's sprites and draws a keg body with two hoops in their place.
        /// </summary>
        private void DecorateAsKeg()
        {
            // Sizes the keg from the first child sprite's bounds; with no sprite the crate is left
            // as it is.
            var boxRenderer = GetComponentInChildren<SpriteRenderer>();
            if (boxRenderer == null || boxRenderer.sprite == null)
                return;

            // Sprites are disabled before the keg sprites are created, so the new ones under the
            // same transform stay enabled.
            foreach (var renderer in GetComponentsInChildren<SpriteRenderer>())
                renderer.enabled = false;

            var bounds = boxRenderer.sprite.bounds;
            var keg = Visuals.CreateSprite("Keg body", boxRenderer.transform, Visuals.Square, KegColor, boxRenderer.sortingOrder);
            keg.sortingLayerID = boxRenderer.sortingLayerID;
            keg.transform.localPosition = bounds.center;
            keg.transform.localScale = new Vector3(bounds.size.x, bounds.size.y, 1.0f);

            // Hoops are placed in the body's scaled space: 0.28 of the body height above and below
            // its centre, a tenth of its height tall.
            foreach (float y in new[] { -0.28f, 0.28f })
            {
                var hoop = Visuals.CreateSprite("Hoop", keg.transform, Visuals.Square, HoopColor, boxRenderer.sortingOrder + 1);
                hoop.sortingLayerID = boxRenderer.sortingLayerID;
                hoop.transform.localPosition = new(0.0f, y, 0.0f);
                hoop.transform.localScale = new(1.0f, 0.1f, 1.0f);
            }
        }

        private void Update()
        {
            if (_mapReady)
                _sinceMapReady += TimeHandler.deltaTime;
        }

        /// <summary>
        /// Only the master detonates on impact, only for a living keg, and only once the map has
        /// been ready for a full second.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (!PhotonNetwork.IsMasterClient || Exploded || !_mapReady || _sinceMapReady < ImpactGracePeriod)
                return;

            var body = collision.rigidbody;
            // Bodies belonging to players never set the keg off by touch.
            if (body == null || body.GetComponentInParent<Player>() != null)
                return;

            var speed = body.velocity.magnitude;
            // Both the body's own speed and the relative speed must reach 20.
            if (speed < ImpactSpeed || collision.relativeVelocity.magnitude < ImpactSpeed)
                return;

            CydaFen.Log.LogInfo($"Powder keg {KegId} hit by {body.name} at {speed:F1} u/s");
            // Impacts use a DPS of 70, giving 175 damage within a radius of 6.
            Detonate(70.0f);
        }

        /// <summary>
        /// Master-only. Kills the crate with lethal damage, remembering the DPS that sizes the blast.
        /// </summary>
        public void Detonate(float dps)
        {
            // Does nothing off the master, on a dead keg, or without a DamagableEvent.
            if (!PhotonNetwork.IsMasterClient || Exploded || _damagable == null)
                return;

            PendingDps = dps;

            // No player is passed, so the TakeDamage postfix sees no attacker and gives authority
            // to the master, where OnKilledHere falls back to PendingDps.
            _damagable.TakeDamage(Vector2.up * 1000000.0f, transform.position, null, null, true, false);
        }

        /// <summary>
        /// Called on the client with authority over the killing blow.
        /// </summary>
        internal void OnKilledHere(Player killer)
        {
            if (_explosionCalled)
                return;

            _explosionCalled = true;
            float dps = killer != null ? PlayerDps.Estimate(killer) : PendingDps ?? 70.0f;
            CydaFen.Log.LogInfo($"Powder keg {KegId} destroyed by {(killer != null ? "player " + killer.playerID : "environment")}, DPS {dps:F0}");
            PowderKegExplosion.Call(transform.position, dps, KegId);
        }

        /// <summary>
        /// The coroutine runs on the mod's instance rather than on the keg, so it continues if the
        /// keg object is disabled or destroyed; position, id, last player and DPS are captured now.
        /// </summary>
        private void OnDie(Vector2 damage)
        {
            CydaFen.Log.LogInfo($"Powder keg {KegId} died");

            // The master makes sure the keg explodes even if no explosion arrives.
            if (PhotonNetwork.IsMasterClient)
                CydaFen.Instance.StartCoroutine(Fallback(transform.position, KegId, _damagable.lastPlayer, PendingDps));
        }

        /// <summary>
        /// Explodes the keg from the host if no explosion has arrived shortly after its death.
        /// </summary>
        private static IEnumerator Fallback(Vector2 center, int kegId, Player lastPlayer, float? pendingDps)
        {
            yield return new WaitForSeconds(FallbackDelay);

            if (PowderKegExplosion.HasExploded(kegId))
                yield break;

            float dps = lastPlayer != null ? PlayerDps.Estimate(lastPlayer) : pendingDps ?? 70.0f;
            CydaFen.Log.LogWarning($"Powder keg {kegId}: no explosion received, host fallback with DPS {dps:F0}");
            PowderKegExplosion.Call(center, dps, kegId);
        }
    }

    /// <summary>
    /// Notices the killing blow on a keg's crate and lets the client with authority over
    /// that blow set off the explosion.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(DamagableEvent), nameof(DamagableEvent.TakeDamage),
        typeof(Vector2), typeof(Vector2), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool))]
    internal static class DamagableEvent_TakeDamage
    {
        /// <summary>
        /// Records whether the target was already dead before this hit.
        /// </summary>
        private static void Prefix(DamagableEvent __instance, out bool __state)
        {
            __state = __instance.dead;
        }

        private static void Postfix(DamagableEvent __instance, Player damagingPlayer, bool __state)
        {
            // Acts only on the hit that takes the target from alive to dead.
            if (__state || !__instance.dead)
                return;

            PowderKegMono keg = null;
            // Walks from the damaged object up through its parents until a keg is found.
            for (var node = __instance.transform; node != null && keg == null; node = node.parent)
                keg = node.GetComponent<PowderKegMono>();
            if (keg == null)
                return;

            // The attacker's owner has authority; without an attacker, the master does.
            bool authoritative = damagingPlayer != null ? damagingPlayer.data.view.IsMine : PhotonNetwork.IsMasterClient;
            CydaFen.Log.LogInfo($"Powder keg {keg.KegId} killing blow seen here (authority: {authoritative})");
            if (authoritative)
                keg.OnKilledHere(damagingPlayer);
        }
    }
}
