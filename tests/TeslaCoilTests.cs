/*
 * The tesla coil charges, waits primed and overloads on living players in range with no wall
 * between, damaging the ones owned here, drawing bolts and looping its buzz.
 */
using System.Linq;
using CydaFen.MapObjects;
using MapsExt.Properties;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    public class TeslaCoilTests
    {
        /// <summary>
        /// Spawns a coil at the origin with the given charge time, 1 s by default.
        /// </summary>
        private static GameObject Coil(Map map, float chargeTime = 1f) =>
            World.Spawn(new TeslaCoilData { ChargeTime = new TeslaChargeProperty(chargeTime) }, map);

        /// <summary>
        /// Counts bolts as the distinct root-level parents of enabled line renderers, so a bolt
        /// made of several segments counts once.
        /// </summary>
        private static int Bolts() =>
            Object.FindObjectsOfType<LineRenderer>().Where(l => l.enabled && l.transform.parent.parent == null).Select(l => l.transform.parent).Distinct().Count();

        private static AudioSource Buzz(GameObject coil) => coil.GetComponent<AudioSource>();

        [Fact]
        public void ChargedCoilOverloadsOnAPlayerInRangeThenRechargesWhenNoneIsLeft()
        {
            Map map = World.NewMap();
            GameObject coil = Coil(map);
            EngineLoop.Frame();
            // The root sprite is hidden and the collider is only a trigger; the visible body is
            // the "Sphere" child.
            Assert.False(coil.GetComponent<SpriteRenderer>().enabled);
            Assert.True(coil.GetComponent<BoxCollider2D>().isTrigger);
            Assert.True(World.Child(coil, "Sphere").enabled);
            Player player = World.AddPlayer(20f, 1.2f);
            // After 1.2 s the coil is charged, but the player 20 units away is out of range, so
            // the coil stays primed and does no damage.
            EngineLoop.Run(1.2f);
            Assert.Equal(100f, player.data.health);

            player.transform.position = new Vector3(4f, 1.2f, 0f);
            // The first frame in range costs 4 HP, draws one bolt and starts a looping electrocute
            // buzz.
            EngineLoop.Frame();
            Assert.Equal(96f, player.data.health, 3);
            Assert.Equal(1, Bolts());
            Assert.True(Buzz(coil).isPlaying && Buzz(coil).loop);
            Assert.Same(Sounds.TeslaElectrocute, Buzz(coil).clip);
            EngineLoop.Run(0.5f);
            // Another 0.5 s brings health to between about 76 and 80.
            Assert.InRange(player.data.health, 75.9f, 80.1f);
            float health = player.data.health;

            // Leaving range ends the overload, so the bolt and the buzz stop and the coil starts
            // charging again.
            player.transform.position = new Vector3(20f, 1.2f, 0f);
            EngineLoop.Frame();
            Assert.Equal(0, Bolts());
            Assert.False(Buzz(coil).isPlaying);
            player.transform.position = new Vector3(4f, 1.2f, 0f);
            // Back in range, nothing happens for 0.8 s, but damage returns by 1.1 s, after the 1 s
            // charge.
            EngineLoop.Run(0.8f);
            Assert.Equal(health, player.data.health);
            EngineLoop.Run(0.3f);
            Assert.True(player.data.health < health);
        }

        [Fact]
        public void RemotePlayersGetABoltButNoDamageFromThisClient()
        {
            Map map = World.NewMap();
            // A charge time of zero makes the coil act at once; a remote player still gets a bolt
            // but loses no health on this client.
            Coil(map, 0f);
            Player remote = World.AddPlayer(2f, 1.2f, mine: false);
            EngineLoop.Run(0.3f);
            Assert.Equal(1, Bolts());
            Assert.Equal(100f, remote.data.health);
        }

        [Fact]
        public void StaticAndKinematicSolidsShieldWhileTriggersAndDynamicBodiesDoNot()
        {
            Map map = World.NewMap();
            Coil(map, 0f);
            Player behindWall = World.AddPlayer(4f, 1.2f);
            // Static and kinematic solids block, while the dynamic crate and the trigger collider
            // do not.
            World.Solid(2f, 1.2f);
            Player behindKinematic = World.AddPlayer(-4f, 1.2f);
            World.Solid(-2f, 1.2f, RigidbodyType2D.Kinematic);
            Player behindCrate = World.AddPlayer(0f, 5f);
            World.Solid(0f, 3f, RigidbodyType2D.Dynamic);
            Player behindTrigger = World.AddPlayer(3f, 4f);
            World.Solid(1.5f, 2.6f).GetComponent<BoxCollider2D>().isTrigger = true;
            EngineLoop.Run(0.3f);
            Assert.Equal(100f, behindWall.data.health);
            Assert.Equal(100f, behindKinematic.data.health);
            Assert.True(behindCrate.data.health < 100f);
            Assert.True(behindTrigger.data.health < 100f);
        }

        [Fact]
        public void CoilIsHeldEmptyUntilTheMapIsReadyAndItsBoltsGoWithIt()
        {
            Map map = World.NewMap(entered: false);
            GameObject coil = Coil(map);
            Player player = World.AddPlayer(2f, 1.2f);
            // With the map not entered, 1.5 s passes with no damage.
            EngineLoop.Run(1.5f);
            Assert.Equal(100f, player.data.health);

            map.Enter();
            // Charging starts at the Enter call, so there is no bolt at 0.9 s and there is one at
            // 1.1 s.
            EngineLoop.Run(0.9f);
            Assert.Equal(100f, player.data.health);
            EngineLoop.Run(0.2f);
            Assert.Equal(1, Bolts());

            // Destroying the coil removes its bolts too.
            Object.Destroy(coil);
            EngineLoop.Run(0.1f);
            Assert.Equal(0, Bolts());
        }
    }
}
