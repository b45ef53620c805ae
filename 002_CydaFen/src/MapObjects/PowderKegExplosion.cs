/*
 * Carries out a keg explosion on each client that receives it. Call sends the centre, the DPS, the
 * keg id and the packed player ids through the map's ChildRPC, or plays the explosion locally when
 * there is none. Receive, guarded by a per-keg timestamp, creates a short-lived object holding the
 * numbers. On Start that object finds the blast's reach in every direction, damages the players
 * this client owns, draws the effect and plays sound and shake. On the master client it then sets
 * off nearby kegs, damages crates and pushes loose objects. RegisterRpc must have run before a
 * remote Call arrives.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // One explosion, on every client. Called through the map's ChildRPC, the way the
    // game's own map hands actions around to all players.
    public class PowderKegExplosion : MonoBehaviour
    {
        /// <summary>
        /// The name the handler is filed under in ChildRPC; sender and receiver must use the same
        /// key.
        /// </summary>
        private const string RpcKey = "CydaFen PowderKegExplosion";

        public const float DpsMultiplier = 2.5f;
        public const float MaxDamage = 30000f;
        public const float CoverMultiplier = 0.5f;
        public const float BaseRadius = 6f;
        public const float MinRadius = 4f;
        public const float MaxRadius = 12f;

        private const float PlayerForce = 3500f;
        private const float ObjectForce = 2500f;
        private const float CrateDamage = 200f;
        private const float ChainDelay = 0.15f;
        private const float EffectDuration = 0.45f;

        private const int Rays = 120;

        private Vector2 _center;
        private float _dps;
        private float _damage;
        private float _radius;
        private int _immunePlayerId = -1;
        private int _attackerId = -1;
        private Collider2D[] _startInside;
        private float[] _reach;

        /// <summary>
        /// Damage is DPS times 2.5, capped: 4,000 DPS gives 10,000, and 20,000 DPS would give
        /// 50,000 but stops at 30,000.
        /// </summary>
        public static float DamageFor(float dps) => Mathf.Min(dps * DpsMultiplier, MaxDamage);
        /// <summary>
        /// The radius grows with the square root of DPS over PlayerDps.Base. Four times the base
        /// doubles 6 to 12; a quarter of it halves 6 to 3, which is clamped up to 4. Negative DPS
        /// counts as zero.
        /// </summary>
        public static float RadiusFor(float dps) =>
            Mathf.Clamp(BaseRadius * Mathf.Sqrt(Mathf.Max(0f, dps) / PlayerDps.Base), MinRadius, MaxRadius);

        // Kegs whose explosion we have already played, per kegId, so the RPC and the
        // local fallback never both happen. Entries count for a few seconds only.
        private static readonly Dictionary<int, float> s_exploded = new Dictionary<int, float>();

        /// <summary>
        /// Installs the handler under RpcKey, replacing any earlier one; the handler splits the
        /// Vector2 back into the DPS and the two player ids. Does nothing while the map has no
        /// ChildRPC.
        /// </summary>
        public static void RegisterRpc()
        {
            var childRpc = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (childRpc != null)
            {
                childRpc.childRPCsVector2Vector2Int[RpcKey] =
                    (center, data, kegId) =>
                    {
                        var packed = Unpack((int)data.y, out var attacker);
                        Receive(center, data.x, kegId, packed, attacker);
                    };
            }
        }

        /// <summary>
        /// Registers only when the key is missing, so it can be called again and again.
        /// </summary>
        public static void EnsureRpc()
        {
            var childRpc = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            if (childRpc != null && !childRpc.childRPCsVector2Vector2Int.ContainsKey(RpcKey))
                RegisterRpc();
        }

        /// <summary>
        /// A keg counts as exploded for five seconds after Receive ran for it; later, the same id
        /// can explode again.
        /// </summary>
        public static bool HasExploded(int kegId)
        {
            return s_exploded.TryGetValue(kegId, out var started) && Time.time - started < 5f;
        }

        // The RPC carries a Vector2 besides the keg id. The DPS takes one of its numbers,
        // so the two player ids share the other.
        private static int Pack(int immunePlayerId, int attackerId) => (immunePlayerId + 1) + (attackerId + 1) * 64;
        /// <summary>
        /// Reverses Pack. Immune id 2 with attacker 0 packs to 3 + 1*64 = 67, and unpacks as 67/64
        /// - 1 = 0 and 67%64 - 1 = 2. An id of -1 packs as 0. The immune id must lie between -1 and
        /// 62 to fit below 64. The packed int travels as a float, which is exact at these sizes.
        /// </summary>
        private static int Unpack(int packed, out int attackerId)
        {
            attackerId = packed / 64 - 1;
            return packed % 64 - 1;
        }

        /// <summary>
        /// Without a ChildRPC the explosion plays on this client only.
        /// </summary>
        public static void Call(Vector2 center, float dps, int kegId, int immunePlayerId, int attackerId)
        {
            var childRpc = MapManager.instance != null ? MapManager.instance.GetComponent<ChildRPC>() : null;
            CydaFen.Log.LogInfo(
                $"Powder keg {kegId}: sending explosion (DPS {dps:F0}, RPC {(childRpc != null ? "yes" : "no, local only")})");

            if (childRpc != null)
                childRpc.CallFunction(RpcKey, center, new Vector2(dps, Pack(immunePlayerId, attackerId)), kegId);
            else
                Receive(center, dps, kegId, immunePlayerId, attackerId);
        }

        /// <summary>
        /// Overload with no attacker; the default immune id of -1 matches no player.
        /// </summary>
        public static void Call(Vector2 center, float dps, int kegId, int immunePlayerId = -1) =>
            Call(center, dps, kegId, immunePlayerId, -1);

        private static void Receive(Vector2 center, float dps, int kegId, int immunePlayerId, int attackerId)
        {
            // Drops repeats inside the five-second window, such as the RPC arriving after the host
            // fallback or the reverse.
            if (HasExploded(kegId))
                return;
            s_exploded[kegId] = Time.time;

            CydaFen.Log.LogInfo(
                $"Powder keg {kegId} explodes: damage {DamageFor(dps):F0}, radius {RadiusFor(dps):F1}");

            // Only the numbers are stored here; the work runs in the new object's Start.
            var explosion = new GameObject("Powder Keg Explosion") { transform = { position = center } }
                .AddComponent<PowderKegExplosion>();
            explosion._center = center;
            explosion._dps = dps;
            explosion._immunePlayerId = immunePlayerId;
            explosion._attackerId = attackerId;
            explosion._damage = DamageFor(dps);
            explosion._radius = RadiusFor(dps);
        }

        private void Start()
        {
            // Whatever the blast starts inside of never blocks it.
            _startInside = Physics2D.OverlapPointAll(_center);
            // Reach has to be known before the effect draws, since Shape clips every fan to it.
            FindReach();
            DamageLocalPlayers();
            StartCoroutine(Effect());

            // Maps the radius 4–12 to volume 0.7–1. The shake below uses the same fraction.
            var t = (_radius - MinRadius) / (MaxRadius - MinRadius);
            Sounds.Play(Sounds.PowderKegExplosion, _center, Mathf.Lerp(0.7f, 1f, t), 0.06f);

            // A failing shake is logged and swallowed so that the rest of Start still runs.
            try
            {
                var shake = UnityEngine.Random.insideUnitCircle.normalized * Mathf.Lerp(6f, 14f, t);
                GamefeelManager.GameFeel(shake);
            }
            catch (System.Exception e)
            {
                CydaFen.Log.LogWarning($"Screen shake failed: {e.Message}");
            }

            // Only the master client changes the surroundings, so nearby kegs and crates are hit
            // once, not once per client.
            if (PhotonNetwork.IsMasterClient)
                StartCoroutine(AffectSurroundings());
        }

        private void DamageLocalPlayers()
        {
            // The attacker is looked up by id for credit; an id of -1 or one that matches no
            // player leaves it null.
            var attacker = _attackerId >= 0
                ? PlayerManager.instance.players.Find(p => p.playerID == _attackerId)
                : null;

            foreach (var player in PlayerManager.instance.players.ToList())
            {
                // Each client hits only the players whose view it owns; dead players and the
                // immune one are skipped.
                if (player == null || player.data.dead || !player.data.view.IsMine || player.playerID == _immunePlayerId)
                    continue;

                var col = player.GetComponent<Collider2D>();
                // Range is measured to the nearest point of the player's collider, so a player is
                // in reach as soon as its edge is.
                var point = col != null ? (Vector2)col.bounds.ClosestPoint(_center) : (Vector2)player.transform.position;
                var distance = Vector2.Distance(_center, point);

                if (distance > _radius)
                {
                    CydaFen.Log.LogInfo($"  player {player.playerID} out of range ({distance:F1} > {_radius:F1})");
                    continue;
                }

                // Through a crate makes it half; behind a wall, or where the ground runs
                // between the two, nothing at all.
                var cover = CoverTo(player.transform.position);
                if (cover == Cover.Wall)
                {
                    CydaFen.Log.LogInfo($"  player {player.playerID} behind a wall: no damage");
                    continue;
                }

                // Soft cover halves both the damage and the push.
                var damageFraction = cover == Cover.Soft ? CoverMultiplier : 1f;
                CydaFen.Log.LogInfo(
                    $"  player {player.playerID} hit: {_damage * damageFraction:F0} damage" +
                    $"{(cover == Cover.Soft ? " (covered)" : "")}, blocking: {player.data.block.IsBlocking()}");

                // Pushed away from the blast; straight up when standing at its centre.
                var direction = ((Vector2)player.transform.position - _center).normalized;
                if (direction == Vector2.zero)
                    direction = Vector2.up;

                // The damage vector points away from the blast, and its length is the amount
                // dealt.
                player.data.healthHandler.CallTakeDamage(direction * _damage * damageFraction, _center, null, attacker, true);
                player.data.healthHandler.CallTakeForce(direction * PlayerForce * damageFraction,
                    ForceMode2D.Impulse);
            }
        }

        private enum Cover { None, Soft, Wall }

        // The worst of the things between the blast and the target: a wall wins outright,
        // anything movable in the way is soft cover.
        private Cover CoverTo(Vector2 target, Collider2D self = null)
        {
            var cover = Cover.None;
            foreach (var hit in Physics2D.LinecastAll(_center, target))
            {
                // self keeps a target's own collider from counting as cover in front of itself.
                if (hit.collider == self || Ignored(hit.collider))
                    continue;

                // Any collider without a dynamic body is a wall and ends the search at once.
                if (!Movable(hit.collider))
                    return Cover.Wall;

                cover = Cover.Soft;
            }

            return cover;
        }

        // Background scenery, the players themselves and the bullets are never in the
        // way; neither is what the blast starts inside of, nor a keg that has gone off.
        private bool Ignored(Collider2D c) =>
            c.isTrigger ||
            c.gameObject.layer == LayerMask.NameToLayer("BackgroundObject") ||
            c.GetComponentInParent<Player>() != null ||
            c.GetComponentInParent<ProjectileHit>() != null ||
            System.Array.IndexOf(_startInside, c) >= 0 ||
            (c.GetComponentInParent<PowderKegMono>() is { } other && other.Exploded);

        /// <summary>
        /// Only dynamic bodies count; static and kinematic ones block as walls.
        /// </summary>
        private static bool Movable(Collider2D c) =>
            c.attachedRigidbody != null && c.attachedRigidbody.bodyType == RigidbodyType2D.Dynamic;

        // How far each way the blast gets before something that would stop it, not
        // counting what the keg is inside of or what the blast has set off.
        private void FindReach()
        {
            // 120 rays, one every 3 degrees.
            _reach = new float[Rays];
            for (var i = 0; i < Rays; i++)
            {
                _reach[i] = _radius;
                foreach (var hit in Physics2D.RaycastAll(_center, RayDirection(i), _radius))
                {
                    // Movable objects don't end a ray, so crates never shorten the drawn reach,
                    // though CoverTo still counts them as soft cover.
                    if (Ignored(hit.collider) || Movable(hit.collider))
                        continue;

                    // RaycastAll returns hits nearest first, so the first blocking hit sets the
                    // reach.
                    _reach[i] = hit.distance;
                    break;
                }
            }
        }

        // Kegs, crates and loose objects within reach; run on the host only.
        private IEnumerator AffectSurroundings()
        {
            // The short wait spaces out chained kegs so each one goes off after the one that set
            // it off.
            yield return new WaitForSeconds(ChainDelay);

            foreach (var hit in Physics2D.OverlapCircleAll(_center, _radius))
            {
                if (hit == null) continue;
                var target = (Vector2)hit.transform.position;
                // Cover is checked to the collider's centre, leaving the collider itself out; only
                // a wall shields it.
                if (CoverTo(hit.bounds.center, hit) == Cover.Wall)
                    continue;

                var direction = (target - _center).normalized;
                // Closeness runs from 1 at the centre to 0 at the edge: a collider 3 away inside a
                // radius of 6 gets half the push.
                var closeness = Mathf.Clamp01(1f - Vector2.Distance(_center, hit.bounds.ClosestPoint(_center)) / _radius);

                // Another keg goes off in turn: its own sequence runs.
                var otherKeg = hit.GetComponentInParent<PowderKegMono>();
                if (otherKeg != null)
                {
                    // A chained keg inherits this blast's DPS and attacker; it is then skipped for
                    // crate damage and pushing.
                    otherKeg.Detonate(_dps, _attackerId);
                    continue;
                }

                // A crate takes a lump of damage rather than being obliterated.
                var crate = hit.GetComponentInParent<DamagableEvent>();
                if (crate != null && !crate.dead)
                    crate.TakeDamage(direction * CrateDamage, _center);

                // Anything that can move gets the nudge.
                var physicsObject = hit.GetComponent<NetworkPhysicsObject>();
                // Only objects owned by this client are pushed.
                if (physicsObject != null && physicsObject.photonView.IsMine)
                    physicsObject.BulletPush(direction * ObjectForce * closeness, Vector2.zero, null);
            }
        }

        // Three fans that grow and fade, each clipped to the blast's reach.
        private IEnumerator Effect()
        {
            // The sorting orders put the ring at the bottom and the core on top.
            var ring = Fan("Ring", 49);
            var blast = Fan("Blast", 50);
            var core = Fan("Core", 51);

            for (var t = 0f; t < EffectDuration; t += Time.deltaTime)
            {
                var normalized = t / EffectDuration;
                // Cubic ease-out: a third of the way through, the fan is already at about 70% of
                // its full size.
                var eased = 1f - Mathf.Pow(1f - normalized, 3f);

                Shape(blast, _radius * eased, new Color(1f, 0.55f, 0.1f, 0.55f * (1f - normalized)));
                Shape(ring, _radius * Mathf.Min(1f, eased * 1.08f),
                    new Color(1f, 0.3f, 0.1f, 0.8f * (1f - normalized) * (1f - normalized)));
                Shape(core, _radius * 0.45f * (1f - normalized),
                    new Color(1f, 0.95f, 0.6f, 0.95f * (1f - normalized)));

                yield return null;
            }

            // The meshes are destroyed as well, because destroying a GameObject doesn't free a
            // Mesh made with new Mesh.
            yield return new WaitForSeconds(ChainDelay);
            Destroy(ring);
            Destroy(blast);
            Destroy(core);
            Destroy(gameObject);
        }

        /// <summary>
        /// Builds Rays triangles fanned around vertex 0 at the centre; the modulo closes the last
        /// triangle back onto vertex 1. The vertices stay at the origin until Shape fills them.
        /// </summary>
        private Mesh Fan(string name, int sortingOrder)
        {
            var child = new GameObject(name);
            child.transform.SetParent(transform, false);

            var mesh = new Mesh();
            const int vertexCount = Rays + 1;
            var triangles = new int[Rays * 3];
            for (var i = 0; i < Rays; i++)
            {
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = (i + 1) % Rays + 1;
            }

            mesh.vertices = new Vector3[vertexCount];
            mesh.colors = new Color[vertexCount];
            mesh.triangles = triangles;

            child.AddComponent<MeshFilter>().mesh = mesh;
            var renderer = child.AddComponent<MeshRenderer>();
            renderer.material = Visuals.Material;
            renderer.sortingOrder = sortingOrder;

            return mesh;
        }

        private void Shape(Mesh mesh, float size, Color color)
        {
            // Each outer vertex lies on its ray at the smaller of the fan's size and the blast's
            // reach that way, so walls cut into the drawn shape.
            var vertices = new Vector3[Rays + 1];
            var colors = new Color[Rays + 1];
            colors[0] = color;

            for (var i = 0; i < Rays; i++)
            {
                vertices[i + 1] = RayDirection(i) * Mathf.Min(_reach[i], size);
                colors[i + 1] = color;
            }

            mesh.vertices = vertices;
            mesh.colors = colors;
            mesh.RecalculateBounds();
        }

        private static Vector2 RayDirection(int i)
        {
            // Ray i points i times 3 degrees counter-clockwise from the +x axis.
            var angle = i * Mathf.PI * 2f / Rays;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }
    }
}
