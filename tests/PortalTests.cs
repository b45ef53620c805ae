/*
 * Portal pads pair by link in sibling order and carry players and loose bodies to the partner;
 * the player patch notices a jump between linked pads.
 */
using System.Linq;
using CydaFen.MapObjects;
using MapsExt.Properties;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    public class PortalTests
    {
        /// <summary>
        /// Spawns a pad at (x, 0) with the given link number and returns its PortalMono component.
        /// </summary>
        private static PortalMono Pad(Map map, float x, float link = 1f) =>
            World.Spawn(new PortalData { Position = new PositionProperty(x, 0f), Link = new PortalLinkProperty(link) }, map).GetComponent<PortalMono>();

        /// <summary>
        /// Reads the alpha of the "Glow" child; these cases treat a value above 0.7 as a flash and
        /// a value below 0.6 as resting.
        /// </summary>
        private static float Glow(PortalMono pad) => World.Child(pad.gameObject, "Glow").color.a;

        [Fact]
        public void PlayerEnteringAPadComesOutAtItsPartnerAndIsHeldThere()
        {
            Map map = World.NewMap();
            Pad(map, 0f);
            Pad(map, 10f);
            // At (0.5, 0.2) the player overlaps the first pad, so the first frame moves the player
            // onto the pad at (10, 0) and logs the link and player number.
            Player player = World.AddPlayer(0.5f, 0.2f);

            string log = World.Log(() => EngineLoop.Frame());
            Assert.Contains("Portal 1: player 0 teleported", log);
            Assert.Equal(new Vector3(10f, 0f, 0f), player.transform.position);

            // After 1.1 s, longer than the cooldown, the player still stands on the exit pad and
            // is not sent back.
            EngineLoop.Run(1.1f);
            Assert.Equal(new Vector3(10f, 0f, 0f), player.transform.position);
            // Only after stepping off the pad to 11.9 and back on at 10.5 does the player return
            // to the partner at (0, 0).
            player.transform.position = new Vector3(11.9f, 0f, 0f);
            EngineLoop.Frame();
            player.transform.position = new Vector3(10.5f, 0f, 0f);
            EngineLoop.Frame();
            Assert.Equal(new Vector3(0f, 0f, 0f), player.transform.position);
        }

        [Fact]
        public void CooldownKeepsAPlayerFromTheLinkForOneSecond()
        {
            Map map = World.NewMap();
            Pad(map, 0f);
            Pad(map, 10f);
            Player player = World.AddPlayer(0f, 0f);
            EngineLoop.Frame();
            player.transform.position = new Vector3(15f, 0f, 0f);
            EngineLoop.Frame();
            // Within 0.5 s of arriving, stepping off and back on does not move the player, because
            // the cooldown is still running.
            player.transform.position = new Vector3(10f, 0f, 0f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new Vector3(10f, 0f, 0f), player.transform.position);
        }

        [Fact]
        public void PadsChainInSiblingOrderAndALonePadStaysGreyAndStill()
        {
            Map map = World.NewMap();
            // A link of 1.6 reads as 2, so 1.6, 2 and 2.4 all share link 2; the pads form a ring
            // in spawn order (a to b to c to a), and the lone pad with link 5 has no partner.
            PortalMono a = Pad(map, 0f, 1.6f), b = Pad(map, 10f, 2f), c = Pad(map, 20f, 2.4f), lone = Pad(map, 30f, 5f);
            Assert.Equal(2, a.link);
            Assert.Same(b, a.Partner());
            Assert.Same(c, b.Partner());
            Assert.Same(a, c.Partner());
            Assert.Null(lone.Partner());

            Player player = World.AddPlayer(30f, 0f);
            EngineLoop.Frame();
            Assert.Equal(new Vector3(30f, 0f, 0f), player.transform.position);
            // A pad with no partner is not used: the player is not moved, and its swirl has a grey
            // red channel of 0.55.
            Assert.Equal(0.55f, World.Child(lone.gameObject, "Swirl").color.r, 3);
        }

        [Fact]
        public void RemoteAndDeadPlayersAreNotMovedHereAndPadsWaitForTheMap()
        {
            // Until the map is entered, no pad moves anyone, even a local living player standing
            // on one.
            Map map = World.NewMap(entered: false);
            Pad(map, 0f);
            Pad(map, 10f);
            Player mine = World.AddPlayer(0f, 0f);
            Player remote = World.AddPlayer(0.2f, 0f, mine: false);
            Player dead = World.AddPlayer(-0.2f, 0f);
            dead.data.dead = true;
            EngineLoop.Frame();
            Assert.Equal(0f, mine.transform.position.x);

            // Once the map is entered, all three players overlap the pad at 0, but only the local
            // living one is moved.
            map.Enter();
            EngineLoop.Frame();
            Assert.Equal(10f, mine.transform.position.x);
            Assert.Equal(0.2f, remote.transform.position.x);
            Assert.Equal(-0.2f, dead.transform.position.x);
        }

        [Fact]
        public void LooseBodyIsCarriedByItsCentreOfMassAndBothPadsFlash()
        {
            Map map = World.NewMap();
            PortalMono entry = Pad(map, 0f), exit = Pad(map, 10f);
            // The collider offset of -0.5 puts the crate's centre of mass at (0.5, 0.3) on the
            // pad, and it arrives with that centre exactly at (10, 0).
            GameObject crate = World.Solid(0.5f, 0.8f, RigidbodyType2D.Dynamic);
            crate.GetComponent<BoxCollider2D>().offset = new Vector2(0f, -0.5f);
            // A kinematic body and a dynamic body with a ProjectileHit both overlap the pad, and
            // the assertions below require neither to move.
            GameObject kinematic = World.Solid(-0.5f, 0f, RigidbodyType2D.Kinematic);
            GameObject shot = World.Solid(0f, -0.5f, RigidbodyType2D.Dynamic);
            shot.AddComponent<ProjectileHit>();

            EngineLoop.Frame();
            Assert.Equal(new Vector2(10f, 0f), crate.GetComponent<Rigidbody2D>().worldCenterOfMass);
            Assert.Equal(-0.5f, kinematic.transform.position.x);
            Assert.Equal(-0.5f, shot.transform.position.y);
            // A carried body also flashes both pads and plays the portal clip.
            Assert.True(Glow(entry) > 0.7f && Glow(exit) > 0.7f);
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip == Sounds.Portal);
        }

        [Fact]
        public void PatchFlashesBothPadsWhenAPlayerJumpsBetweenThem()
        {
            Map map = World.NewMap();
            PortalMono entry = Pad(map, 0f), exit = Pad(map, 20f);
            Player player = World.AddPlayer(-3f, 0f);
            EngineLoop.Run(0.5f);
            Assert.True(Glow(entry) < 0.6f);

            // A one-unit step near the entry pad must not count as a jump, so the glow stays low.
            player.transform.position = new Vector3(-4f, 1f, 0f);
            EngineLoop.Frame();
            Assert.True(Glow(entry) < 0.6f);

            // Jumping from near the pad at 0 to near its partner at 20 is recognised by the player
            // patch, which flashes both pads.
            player.transform.position = new Vector3(22f, 0f, 0f);
            EngineLoop.Frame();
            Assert.True(Glow(entry) > 0.7f && Glow(exit) > 0.7f);
        }

        [Fact]
        public void PatchLogsAnErrorInsteadOfThrowingIntoTheGame()
        {
            Map map = World.NewMap();
            Pad(map, 0f);
            Player player = World.AddPlayer(-3f, 0f);
            EngineLoop.Frame();
            // All is static, so the null entry is removed in the finally block to keep it out of
            // later cases.
            PortalMono.All.Add(null);
            try
            {
                player.transform.position = new Vector3(5f, 0f, 0f);
                string log = World.Log(() => EngineLoop.Frame());
                Assert.Contains("Portal player patch: System.NullReferenceException", log);
                // lastPos still becomes (5, 0), so the game's FixedUpdate carried on past the
                // logged exception.
                Assert.Equal(new Vector2(5f, 0f), (Vector2)AccessPlayerLastPos(player));
            }
            finally
            {
                PortalMono.All.Remove(null);
            }
        }

        /// <summary>
        /// Reads PlayerCollision's private lastPos field through a Harmony field accessor.
        /// </summary>
        private static Vector2 AccessPlayerLastPos(Player player) =>
            HarmonyLib.AccessTools.FieldRefAccess<PlayerCollision, Vector2>("lastPos")(player.GetComponent<PlayerCollision>());
    }
}
