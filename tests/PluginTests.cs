/*
 * The runtime plugin's start (patches, credits, sounds, explosion handler) and the sound rules.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using UnboundLib;
using UnityEngine;
using Xunit;

namespace CydaFen.Tests
{
    /// <summary>
    /// All cases here depend on both plugins having been loaded once by World's static constructor.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The key under which the explosion handler sits in ChildRPC's Vector2, Vector2, int
        /// handler table.
        /// </summary>
        private const string ExplosionKey = "CydaFen PowderKegExplosion";

        [Fact]
        public void LoadedPluginPatchesRegistersCreditsLoadsSoundsAndKeepsTheExplosionHandler()
        {
            World.NewMap();
            Assert.NotNull(CydaFen.Instance);
            // Harmony reports the mod id as an owner of patches on DamagableEvent.TakeDamage and
            // on PlayerCollision.FixedUpdate.
            Assert.Contains(CydaFen.ModId, Harmony.GetPatchInfo(AccessTools.Method(typeof(DamagableEvent), "TakeDamage")).Owners);
            Assert.Contains(CydaFen.ModId, Harmony.GetPatchInfo(AccessTools.Method(typeof(PlayerCollision), "FixedUpdate")).Owners);
            Assert.Contains(Unbound.Credits, c => c.modName == "CydaFen" && c.credits.SequenceEqual(new[] { "Teltelin" }));
            // The portal clip lasts about 0.5 s; the Play case below times the removal of its
            // source against this length.
            Assert.Equal(0.5f, Sounds.Portal.length, 2);
            Assert.Equal(new[] { "PowderKegExplosion", "Portal", "Tesla_Electrocute" },
                new[] { Sounds.PowderKegExplosion.name, Sounds.Portal.name, Sounds.TeslaElectrocute.name });
            Assert.Equal(new[] { "Tesla_Idle", "Tesla_Idle_2" }, Sounds.TeslaIdle.Take(2).Select(c => c.name));

            // The handler appears only after a frame has run in the fresh scene.
            EngineLoop.Frame();
            Assert.True(MapManager.instance.GetComponent<ChildRPC>().childRPCsVector2Vector2Int.ContainsKey(ExplosionKey));
        }

        [Fact]
        public void EnsureRpcLeavesAnExistingHandler()
        {
            World.NewMap();
            var rpc = MapManager.instance.GetComponent<ChildRPC>();
            System.Action<Vector2, Vector2, int> mine = (a, b, c) => { };
            // Placing a handler before the frame checks that registration does not overwrite an
            // existing entry.
            rpc.childRPCsVector2Vector2Int[ExplosionKey] = mine;
            EngineLoop.Frame();
            Assert.Same(mine, rpc.childRPCsVector2Vector2Int[ExplosionKey]);
        }

        [Fact]
        public void MissingClipIsLoggedAndTheRestStillLoad()
        {
            World.NewMap();
            // The temporary folder holds only the electrocute clip, so loading Portal.ogg from it
            // must fail.
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(CydaFen).Assembly.Location), "Tesla_Electrocute.ogg"), Path.Combine(folder, "Tesla_Electrocute.ogg"));
            AudioClip before = Sounds.TeslaElectrocute;

            string log = World.Log(() =>
            {
                CydaFen.Instance.StartCoroutine(Sounds.LoadAll(folder));
                // LoadAll runs as a coroutine, so 0.2 s of frames gives it time to finish.
                EngineLoop.Run(0.2f);
            });

            Assert.Contains($"Sound not found: {Path.Combine(folder, "Portal.ogg")}", log);
            // The clip that was found replaces the old one and keeps its name, even though the
            // portal clip was missing.
            Assert.NotSame(before, Sounds.TeslaElectrocute);
            Assert.Equal("Tesla_Electrocute", Sounds.TeslaElectrocute.name);
        }

        [Fact]
        public void PlayScalesVolumeByOptionsAndRemovesItsSourceAfterTheClip()
        {
            World.NewMap();
            // Master volume is global and is not reset by NewMap, so the finally block restores it
            // for later cases.
            Optionshandler.vol_Master = 0.5f;
            try
            {
                // A null clip must create no source, as the Single call below requires.
                Sounds.Play(null, Vector2.zero);
                Sounds.Play(Sounds.Portal, new Vector2(3f, 4f), 0.6f, 0f);
                AudioSource source = Object.FindObjectsOfType<AudioSource>().Single();
                Assert.True(source.isPlaying);
                // The requested 0.6 scaled by the 0.5 master volume gives 0.3.
                Assert.Equal(0.3f, source.volume, 4);
                Assert.Equal(new Vector3(3f, 4f, 0f), source.transform.position);
                // The source survives for the clip's 0.5 s length and is gone by 0.62 s.
                EngineLoop.Run(0.5f);
                Assert.Single(Object.FindObjectsOfType<AudioSource>());
                EngineLoop.Run(0.12f);
                Assert.Empty(Object.FindObjectsOfType<AudioSource>());
            }
            finally
            {
                Optionshandler.vol_Master = 1f;
            }
        }
    }
}
