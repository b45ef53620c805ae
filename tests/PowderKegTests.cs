/*
 * The powder keg, from a killing shot through the patch and ChildRPC to the explosion, its
 * range, cover, chain, impacts and the master's fallback; PlayerDps.
 */
using CydaFen.MapObjects;
using MapsExt;
using MapsExt.Properties;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    public class PowderKegTests
    {
        /// <summary>
        /// The frame after spawning lets the keg finish its setup and write its "ready" line before
        /// it is returned.
        /// </summary>
        private static GameObject Keg(Map map, float x = 0f, float y = 0f)
        {
            GameObject keg = World.Spawn(new PowderKegData { Position = new PositionProperty(x, y) }, map);
            EngineLoop.Frame();
            return keg;
        }

        /// <summary>
        /// 1000 health keeps the players alive, so exact damage and forces can be read back.
        /// </summary>
        private static Player Tough(float x, float y, bool mine = true)
        {
            Player player = World.AddPlayer(x, y, mine);
            player.data.maxHealth = player.data.health = 1000f;
            return player;
        }

        [Fact]
        public void KillingShotExplodesTheKegAndHurtsAndPushesPlayersInRange()
        {
            Map map = World.NewMap();
            Player killer = Tough(2f, 0f);
            GameObject keg = null;
            string ready = World.Log(() => keg = Keg(map));
            int id = keg.GetComponent<PowderKegMono>().KegId;
            Assert.Contains($"Powder keg {id} ready (crate HP: 100)", ready);
            Assert.False(keg.GetComponent<SpriteRenderer>().enabled);
            Assert.True(World.Child(keg, "Keg body").enabled);

            string log = World.Log(() =>
            {
                // 150 damage exceeds the keg's 100 HP; the killer is owned here, so this client
                // sets off the explosion.
                keg.GetComponent<DamagableEvent>().TakeDamage(Vector2.right * 150f, Vector2.zero, null, killer);
                EngineLoop.Frame();
            });
            // Damage is 2.5 times the killer's 68.75 DPS, which is 171.875 and is logged as 172;
            // the killer, 2 units away, takes the full amount and is pushed along +x with a force
            // of 3500.
            Assert.Contains($"Powder keg {id} explodes: damage 172, radius 5.9", log);
            Assert.Equal(1000f - 2.5f * 68.75f, killer.data.health, 3);
            Assert.Same(killer, killer.data.healthHandler.lastDamagingPlayer);
            Assert.Equal(new Vector2(3500f, 0f), killer.data.healthHandler.forces[0]);
        }

        [Fact]
        public void EachKegExplodesOncePerIdWithinFiveSeconds()
        {
            World.NewMap();
            Player player = Tough(1f, 0f);
            // A second call with the same id is ignored, so the player loses only 2.5 × 70 = 175
            // once.
            PowderKegExplosion.Call(Vector2.zero, 70f, 424242);
            PowderKegExplosion.Call(Vector2.zero, 70f, 424242);
            EngineLoop.Frame();
            Assert.Equal(1000f - 175f, player.data.health);
        }

        [Fact]
        public void RangeIsMeasuredToTheColliderAndCoverHalvesOrBlocks()
        {
            World.NewMap();
            // With a radius of 6.0 measured to the collider, the player at 6.4 is reached and the
            // one at 6.6 is not.
            Player edge = Tough(6.4f, 0f);
            Player beyond = Tough(6.6f, 0f);
            // A player at the blast centre is pushed straight up.
            Player centre = Tough(0f, 0f);
            Player behindCrate = Tough(0f, 3f);
            // A dynamic crate in the way halves both the damage (87.5) and the force (1750), while
            // the kinematic and static solids below block both completely.
            World.Solid(0f, 1.5f, RigidbodyType2D.Dynamic);
            Player behindWall = Tough(0f, -3f);
            World.Solid(0f, -1.5f, RigidbodyType2D.Kinematic);
            Player behindGround = Tough(-3f, 0f);
            World.Solid(-1.5f, 0f);

            PowderKegExplosion.Call(Vector2.zero, 70f, 515151);
            EngineLoop.Frame();
            Assert.Equal(825f, edge.data.health);
            Assert.Equal(1000f, beyond.data.health);
            Assert.Equal(new Vector2(0f, 3500f), centre.data.healthHandler.forces[0]);
            Assert.Equal(1000f - 87.5f, behindCrate.data.health);
            Assert.Equal(new Vector2(0f, 1750f), behindCrate.data.healthHandler.forces[0]);
            Assert.Equal(1000f, behindWall.data.health);
            Assert.Equal(1000f, behindGround.data.health);
        }

        [Fact]
        public void MasterSetsOffOtherKegsDamagesCratesAndPushesObjectsUnlessAWallShieldsThem()
        {
            Map map = World.NewMap();
            // The second keg, 3 units away, is in range; the shielded keg at -4 has a static solid
            // at -2 between it and the first.
            GameObject first = Keg(map), second = Keg(map, 3f, 0f), shielded = Keg(map, -4f, 0f);
            World.Solid(-2f, 0f);
            // A destructible box from the map assets, given 1000 HP so the damage can be measured.
            GameObject crate = Object.Instantiate(MapObjectManager.LoadCustomAsset<GameObject>("Box Destructible"), map.transform);
            crate.transform.position = new Vector3(0f, 3f, 0f);
            crate.GetComponent<DamagableEvent>().currentHP = 1000f;
            crate.SetActive(true);

            string log = World.Log(() =>
            {
                first.GetComponent<PowderKegMono>().Detonate(100f, 3);
                EngineLoop.Run(0.2f);
            });
            // The chained keg's damage of 250 is 2.5 times the 100 passed to Detonate.
            Assert.Contains($"Powder keg {second.GetComponent<PowderKegMono>().KegId} explodes: damage 250", log);
            Assert.True(second.GetComponent<DamagableEvent>().dead);
            Assert.False(shielded.GetComponent<DamagableEvent>().dead);
            // The box loses 200 HP and is pushed upward, away from the blast.
            Assert.Equal(800f, crate.GetComponent<DamagableEvent>().currentHP);
            Assert.True(crate.GetComponent<Rigidbody2D>().velocity.y > 0f);
        }

        [Fact]
        public void RemoteKillersBlowIsLeftToTheMastersFallbackOnce()
        {
            Map map = World.NewMap();
            // The remote killer, at 10, is outside the blast, so only the log lines matter here.
            Player remote = World.AddPlayer(10f, 0f, mine: false);
            GameObject keg = Keg(map);
            int id = keg.GetComponent<PowderKegMono>().KegId;

            string log = World.Log(() =>
            {
                keg.GetComponent<DamagableEvent>().TakeDamage(Vector2.up * 500f, Vector2.zero, null, remote);
                EngineLoop.Run(0.2f);
            });
            // The killing blow is seen here without authority, so no explosion happens within 0.2
            // s.
            Assert.Contains("killing blow seen here (authority: False)", log);
            Assert.DoesNotContain("explodes", log);

            log = World.Log(() => EngineLoop.Run(0.5f));
            // After 0.5 s more, the master falls back to exploding once itself, using the remote
            // player's 68.75 DPS, logged as 69.
            Assert.Contains($"Powder keg {id}: no explosion received, host fallback with DPS 69", log);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "explodes: "));
        }

        [Fact]
        public void FastBodyAfterTheFirstSecondSetsTheKegOffAndSlowOrEarlyOnesDoNot()
        {
            Map map = World.NewMap();
            GameObject early = Keg(map, 0f, 10f), slow = Keg(map, 0f, 20f), struck = Keg(map, 0f, 30f);
            // A body moving at 25 units per second reaches the keg at y 10 during its first
            // second, which does not set it off.
            World.Solid(-2f, 10f, RigidbodyType2D.Dynamic).GetComponent<Rigidbody2D>().velocity = new Vector2(25f, 0f);
            EngineLoop.Run(1f);
            // After that second, a body at 15 units per second is too slow, while one at 25 sets
            // off its keg with the default 70 DPS: 2.5 × 70 = 175, radius 6.0.
            World.Solid(-2f, 20f, RigidbodyType2D.Dynamic).GetComponent<Rigidbody2D>().velocity = new Vector2(15f, 0f);
            World.Solid(-2f, 30f, RigidbodyType2D.Dynamic).GetComponent<Rigidbody2D>().velocity = new Vector2(25f, 0f);

            string log = World.Log(() => EngineLoop.Run(0.2f));
            Assert.False(early.GetComponent<DamagableEvent>().dead);
            Assert.False(slow.GetComponent<DamagableEvent>().dead);
            Assert.Contains($"Powder keg {struck.GetComponent<PowderKegMono>().KegId} explodes: damage 175, radius 6.0", log);
        }

        [Fact]
        public void DpsIsOneMagazineOverTheTimeToFireAndReloadIt()
        {
            World.NewMap();
            Player player = World.AddPlayer(0f, 0f);
            // Without a player the estimate falls back to 70, as it does below when the gun is
            // null.
            Assert.Equal(70f, PlayerDps.Estimate(null));
            Assert.Equal(68.75f, PlayerDps.Estimate(player), 3);
            GunAmmo ammo = player.data.weaponHandler.gun.gameObject.AddComponent<GunAmmo>();
            ammo.maxAmmo = 6;
            ammo.reloadTime = 1f;
            // A 6-round magazine with a 1 s reload gives 6 × 55 / (6 × 0.3 + 1) = 330 / 2.8, about
            // 117.86, in this formula's terms.
            Assert.Equal(6 * 55f / (6 * 0.3f + 1f), PlayerDps.Estimate(player), 3);
            player.data.weaponHandler.gun = null;
            Assert.Equal(70f, PlayerDps.Estimate(player));
        }
    }
}
