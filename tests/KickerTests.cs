/*
 * Launchers and flippers kick what is in front of them once per cycle; the settings
 * writers and their rules.
 */
using System.Linq;
using CydaFen.MapObjects;
using MapsExt.Properties;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    public class KickerTests
    {
        /// <summary>
        /// Defaults to a one-second cycle, which the timings below rely on.
        /// </summary>
        private static LauncherData Launcher(float interval = 1f) => new LauncherData { Interval = new KickerIntervalProperty(interval) };

        [Fact]
        public void LauncherChargesItsSkinAndKicksWhatIsInFrontOncePerCycle()
        {
            Map map = World.NewMap();
            // The player and the crate both sit at (0, 2.5), within reach of the launcher's kick.
            Player player = World.AddPlayer(0f, 2.5f);
            GameObject crate = World.Solid(0f, 2.5f, RigidbodyType2D.Dynamic);
            GameObject launcher = World.Spawn(Launcher(), map);

            // After 0.1 s the launcher's own SpriteRenderer is off and a child named Skin is drawn
            // instead; its colour here is taken as the idle colour.
            EngineLoop.Run(0.1f);
            Assert.False(launcher.GetComponent<SpriteRenderer>().enabled);
            Color idle = World.Child(launcher, "Skin").color;
            // At 0.8 s the skin's green has changed while the player has no force yet, so the kick
            // lands later in the cycle.
            EngineLoop.Run(0.7f);
            Assert.NotEqual(idle.g, World.Child(launcher, "Skin").color.g);
            Assert.Empty(player.data.healthHandler.forces);

            // By 1.1 s one kick has landed: the player gets 45 u/s × 100 = 4500 upward, and the
            // crate's y velocity is replaced (-1 becomes 45) while its x of 0.5 is kept.
            crate.GetComponent<Rigidbody2D>().velocity = new Vector2(0.5f, -1f);
            string log = World.Log(() => EngineLoop.Run(0.3f));
            Assert.Equal(new[] { new Vector2(0f, 4500f) }, player.data.healthHandler.forces);
            Assert.Equal(45f, crate.GetComponent<Rigidbody2D>().velocity.y);
            Assert.Equal(0.5f, crate.GetComponent<Rigidbody2D>().velocity.x, 3);
            Assert.Contains("LauncherMono kicked player 0 at 45 u/s", log);
            Assert.Contains("LauncherMono kicked Solid at 45 u/s", log);
        }

        [Fact]
        public void RemotePlayersKinematicBodiesAndOnlyTheMasterMovesBodies()
        {
            Map map = World.NewMap();
            // With this client not the master and the player remote, a full cycle gives the remote
            // player no force and leaves both bodies' velocities at zero.
            PhotonNetwork.IsMasterClient = false;
            Player remote = World.AddPlayer(0f, 2.5f, mine: false);
            GameObject loose = World.Solid(0.3f, 3f, RigidbodyType2D.Dynamic);
            GameObject kinematic = World.Solid(-0.3f, 3f, RigidbodyType2D.Kinematic);
            World.Spawn(Launcher(), map);
            EngineLoop.Run(1.1f);
            Assert.Empty(remote.data.healthHandler.forces);
            Assert.Equal(Vector2.zero, loose.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(Vector2.zero, kinematic.GetComponent<Rigidbody2D>().velocity);
        }

        [Fact]
        public void IntervalUnderHalfASecondRunsAsHalfASecond()
        {
            Map map = World.NewMap();
            Player player = World.AddPlayer(0f, 2.5f);
            // The 0.1 s interval runs as 0.5 s, so 1.05 s brings two kicks rather than the ten or
            // so that 0.1 s would allow.
            World.Spawn(Launcher(0.1f), map);
            EngineLoop.Run(1.05f);
            Assert.Equal(2, player.data.healthHandler.forces.Count);
        }

        [Fact]
        public void WritersSkipAnObjectWithoutAKickerAndTheAngleGoesToFlippersOnly()
        {
            World.NewMap();
            var plain = new GameObject("Plain");
            // The power writer logs a skip for an object without a kicker and does not add one.
            string log = World.Log(() => new KickerPowerPropertySerializer().WriteProperty(new KickerPowerProperty(9f), plain));
            Assert.Contains("No kicker on Plain: setting skipped", log);
            Assert.Null(plain.GetComponent<KickerMono>());

            var launcher = new GameObject("Launcher").AddComponent<LauncherMono>();
            // A flip angle written to a launcher must not fail, and the delay writer that follows
            // still sets delay to 2.
            new FlipAnglePropertySerializer().WriteProperty(new FlipAngleProperty(10f), launcher.gameObject);
            new KickerDelayPropertySerializer().WriteProperty(new KickerDelayProperty(2f), launcher.gameObject);
            Assert.Equal(2f, launcher.delay);
        }

        [Fact]
        public void FlipperSwingsUpByItsAngleAndKicksHarderTowardsTheTip()
        {
            Map map = World.NewMap();
            // The arm is scaled to 4 × 0.5; the player at x 3 sits three quarters of the way along
            // it and the one at x 0.2 a twentieth of the way.
            Player nearTip = World.AddPlayer(3f, 1f);
            Player atPivot = World.AddPlayer(0.2f, 1f);
            GameObject flipper = World.Spawn(new FlipperData { Scale = new ScaleProperty(4f, 0.5f), Interval = new KickerIntervalProperty(1f) }, map);

            // At 0.28 s the arm is still flat and nothing has been kicked.
            EngineLoop.Run(0.28f);
            Assert.Equal(0f, flipper.transform.eulerAngles.z, 2);
            Assert.Empty(nearTip.data.healthHandler.forces);
            // By 0.48 s the arm is up at 55° and each player has been kicked once: 35 × (0.4 + 0.6
            // × 0.75) × 100 = 2975 near the tip and 35 × (0.4 + 0.03) × 100 = 1505 at the pivot.
            EngineLoop.Run(0.2f);
            Assert.Equal(55f, flipper.transform.eulerAngles.z, 2);
            Assert.Equal(35f * (0.4f + 0.6f * 0.75f) * 100f, nearTip.data.healthHandler.forces.Single().y, 1);
            Assert.Equal(35f * (0.4f + 0.6f * 0.05f) * 100f, atPivot.data.healthHandler.forces.Single().y, 1);
            // The tip kick is purely vertical even though the arm is tilted by 55°.
            Assert.Equal(0f, nearTip.data.healthHandler.forces.Single().x, 3);
            // By 1.02 s the arm has swung back to 0°.
            EngineLoop.Run(0.54f);
            Assert.Equal(0f, flipper.transform.eulerAngles.z, 2);
        }

        [Fact]
        public void ACycleShorterThanTheSwingStillKicksOnTheUpswing()
        {
            Map map = World.NewMap();
            Player onArm = World.AddPlayer(3f, 1f);
            GameObject flipper = World.Spawn(new FlipperData { Scale = new ScaleProperty(4f, 0.5f), Interval = new KickerIntervalProperty(0.6f) }, map);
            // With a 0.6 s cycle, at 1.32 s the arm is raised again and the player on it has been
            // kicked three times.
            EngineLoop.Run(1.32f);
            Assert.Equal(55f, flipper.transform.eulerAngles.z, 2);
            Assert.Equal(3, onArm.data.healthHandler.forces.Count);
        }

        [Fact]
        public void NegativeAngleSwingsAndKicksToTheOtherSide()
        {
            Map map = World.NewMap();
            Player above = World.AddPlayer(2f, 1f);
            Player below = World.AddPlayer(2f, -1f);
            // An angle of -30° reads back as 330°; only the player below is kicked, and downward.
            GameObject flipper = World.Spawn(new FlipperData { Scale = new ScaleProperty(4f, 0.5f), Interval = new KickerIntervalProperty(1f), FlipAngle = new FlipAngleProperty(-30f) }, map);
            EngineLoop.Run(0.48f);
            Assert.Equal(330f, flipper.transform.eulerAngles.z, 2);
            Assert.Empty(above.data.healthHandler.forces);
            Assert.True(below.data.healthHandler.forces.Single().y < 0f);
        }
    }
}
