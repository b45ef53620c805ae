/*
 * The laser's phases and owner-only damage; the hazards' clock, kept by the map and synced by
 * the master through ChildRPC.
 */
using System.Linq;
using CydaFen.MapObjects;
using MapsExt.Properties;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    /// <summary>
    /// Each case advances simulated time with EngineLoop and reads the phase from which child
    /// sprites are enabled, not from the laser's own state.
    /// </summary>
    public class LaserTests
    {
        /// <summary>
        /// Builds a 10 by 1 laser at the origin with the given phase lengths, so Data(1, 1, 1)
        /// gives a 3-second cycle: off from 0 to 1 s, warning from 1 to 2 s and on from 2 to 3 s.
        /// </summary>
        private static LaserData Data(float off, float warn, float on, float delay = 0f) => new LaserData
        {
            Scale = new ScaleProperty(10f, 1f),
            OffTime = new LaserOffTimeProperty(off),
            WarnTime = new LaserWarnTimeProperty(warn),
            OnTime = new LaserOnTimeProperty(on),
            Delay = new LaserDelayProperty(delay),
        };

        /// <summary>
        /// Returns the enabled flags of the "Beam" and "Core" child sprites: (false, false) while
        /// off, (true, true) while on, and the beam alone flickering while warning.
        /// </summary>
        private static (bool beam, bool core) Layers(GameObject laser) =>
            (World.Child(laser, "Beam").enabled, World.Child(laser, "Core").enabled);

        [Fact]
        public void LaserCyclesOffWarnOnAndBurnsThePlayerInItsBeam()
        {
            Map map = World.NewMap();
            // At (2, 0.3) the player lies inside the box's half-extents of 5 by 0.5, so the player
            // is hit once the beam is live.
            Player player = World.AddPlayer(2f, 0.3f);
            GameObject laser = World.Spawn(Data(1f, 1f, 1f), map);

            // At 0.5 s the laser is still off; the root sprite stays hidden, and its collider is
            // only a trigger, so it never blocks movement.
            EngineLoop.Run(0.5f);
            Assert.Equal((false, false), Layers(laser));
            Assert.False(laser.GetComponent<SpriteRenderer>().enabled);
            Assert.True(laser.GetComponent<BoxCollider2D>().isTrigger);
            // Now at 1.5 s, in the middle of the warning window, the core is still off and the
            // player has taken no damage.
            EngineLoop.Run(1f);
            Assert.False(Layers(laser).core);
            Assert.Equal(100f, player.data.health);
            // At 2.05 s the on phase has begun, so both layers show and the player is losing
            // health.
            EngineLoop.Run(0.55f);
            Assert.Equal((true, true), Layers(laser));
            Assert.True(player.data.health < 100f);
        }

        [Fact]
        public void WarningBeamFlickersInTheFirstHalfOfEachBlink()
        {
            Map map = World.NewMap();
            GameObject laser = World.Spawn(Data(1f, 1f, 1f), map);
            // At 1.02 s the warning is 0.02 s old, which falls in a visible half-blink, while at
            // 1.08 s the beam is expected to be hidden.
            EngineLoop.Run(1.02f);
            Assert.True(Layers(laser).beam);
            EngineLoop.Run(0.06f);
            Assert.False(Layers(laser).beam);
        }

        [Fact]
        public void ZeroWarningGoesStraightFromOffToOn()
        {
            Map map = World.NewMap();
            GameObject laser = World.Spawn(Data(1f, 0f, 1f), map);
            // With no warning phase, the 1 s off phase hands over directly to on, so 0.98 s shows
            // nothing and 1.02 s shows both layers.
            EngineLoop.Run(0.98f);
            Assert.Equal((false, false), Layers(laser));
            EngineLoop.Run(0.04f);
            Assert.Equal((true, true), Layers(laser));
        }

        [Fact]
        public void DamageIsTwentyPercentEveryTenthOfASecondOnlyForOwnedLivingPlayersInTheRotatedBox()
        {
            Map map = World.NewMap();
            Player inside = World.AddPlayer(0f, 3f);
            Player outside = World.AddPlayer(3f, 0f);
            Player remote = World.AddPlayer(0f, -3f, mine: false);
            Player dead = World.AddPlayer(0f, 1f);
            dead.data.dead = true;
            inside.data.maxHealth = inside.data.health = 1000f;
            // Turned 90 degrees, the 10 by 1 box covers x from -0.5 to 0.5 and y from -5 to 5, so
            // the points (0, 3), (0, -3) and (0, 1) lie inside it and (3, 0) does not; the zero
            // off and warning times make it live at once.
            World.Spawn(new LaserData { Scale = new ScaleProperty(10f, 1f), Rotation = new RotationProperty(90f), OffTime = new LaserOffTimeProperty(0f), WarnTime = new LaserWarnTimeProperty(0f) }, map);

            EngineLoop.Run(0.5f);
            // With 1000 max health, 20% is 200 per hit, and 0.5 s at one hit per 0.1 s gives 5
            // hits: 1000 - 1000 = 0.
            Assert.Equal(1000f - 5 * 200f, inside.data.health);
            Assert.Equal(100f, outside.data.health);
            Assert.Equal(100f, remote.data.health);
            Assert.Equal(100f, dead.data.health);
        }

        [Fact]
        public void ClockRunsOnlyWhileTheMapIsEnteredAndRestartsWhenItIsReady()
        {
            // The map has not been entered, so a full second passes with no damage, even though
            // the off phase lasts only 0.5 s.
            Map map = World.NewMap(entered: false);
            Player player = World.AddPlayer(0f, 0f);
            GameObject laser = World.Spawn(Data(0.5f, 0f, 1f), map);
            EngineLoop.Run(1f);
            Assert.Equal(100f, player.data.health);

            // Entering starts the clock from zero, so the beam is still off at 0.46 s and on at
            // 0.52 s.
            map.Enter();
            EngineLoop.Run(0.46f);
            Assert.False(Layers(laser).beam);
            EngineLoop.Run(0.06f);
            Assert.True(Layers(laser).beam);

            // Moving out stops the clock, so the health read here must not change.
            map.MoveOut();
            float health = player.data.health;
            EngineLoop.Run(0.5f);
            Assert.Equal(health, player.data.health);
        }

        [Fact]
        public void DelayShiftsThePhase()
        {
            Map map = World.NewMap();
            GameObject laser = World.Spawn(Data(1f, 0f, 1f, delay: 0.5f), map);
            // A delay of 0.5 s shifts the 1 s off phase so that the beam already shows at 0.54 s,
            // not at 1 s.
            EngineLoop.Run(0.54f);
            Assert.True(Layers(laser).beam);
        }

        [Fact]
        public void MasterSendsItsTimeAtEachWrapAndAClientTakesIt()
        {
            Map map = World.NewMap();
            map.levelID = 7;
            // Leaving offline mode sends the time through ChildRPC; NewMap already made this
            // client the master.
            PhotonNetwork.OfflineMode = false;
            GameObject laser = World.Spawn(Data(0.5f, 0f, 0.5f), map);
            EngineLoop.Frame();
            var rpc = MapManager.instance.GetComponent<ChildRPC>();
            // The handler is keyed by the map's levelID (7 here) and the laser's sibling index,
            // and it exists after the frame above.
            string key = "CydaFen LaserMono 7 " + laser.transform.GetSiblingIndex();
            var handler = rpc.childRPCsVector2[key];
            var sent = new System.Collections.Generic.List<float>();
            // Wraps the registered handler so the x value of every send is recorded and still
            // delivered.
            rpc.childRPCsVector2[key] = v => { sent.Add(v.x); handler(v); };
            // A cycle of 0.5 + 0 + 0.5 = 1 s wraps twice in 2 s, and the first send carries about
            // 1 s.
            EngineLoop.Run(2f);
            Assert.Equal(2, sent.Count);
            Assert.Equal(1f, sent[0], 1);

            // As a client, 0.1 s into the new cycle the laser is off; receiving 0.7 s puts it in
            // the 0.5 to 1 s on phase, so the beam shows after one frame.
            PhotonNetwork.IsMasterClient = false;
            EngineLoop.Run(0.1f);
            Assert.False(Layers(laser).beam);
            handler(new Vector2(0.7f, 0f));
            EngineLoop.Frame();
            Assert.True(Layers(laser).beam);

            // Destroying the laser must remove its handler from the table.
            Object.Destroy(laser);
            EngineLoop.Frame();
            Assert.False(rpc.childRPCsVector2.ContainsKey(key));
        }
    }
}
