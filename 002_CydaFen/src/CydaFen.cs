/*
 * Entry point of the plugin. Awake publishes the instance and the logger, then applies every
 * Harmony patch in the assembly. Start registers the credits and starts loading sounds from the
 * plugin's own folder. Update calls PowderKegExplosion.EnsureRpc on every frame.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnboundLib;
using CydaFen.MapObjects;
using System.IO;

namespace CydaFen
{
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("io.olavim.rounds.mapsextended", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(ModId, ModName, Version)]
    [BepInProcess("Rounds.exe")]
    public class CydaFen : BaseUnityPlugin
    {
        public const string ModId = "com.teltelin.rounds.hazards";
        public const string ModName = "CydaFen";
        public const string Version = "1.2.1";

        public static CydaFen Instance { get; private set; }
        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Instance = this;
            // Log is assigned here because Sounds and KickerMono write all their warnings and info
            // through CydaFen.Log.
            Log = Logger;
            new Harmony(ModId).PatchAll();
        }

        private void Start()
        {
            Unbound.RegisterCredits(ModName, new[] { "Teltelin" }, new string[0], new string[0]);
            // The sounds are read from the folder that holds the plugin DLL. Loading runs as a
            // coroutine over several frames, so the Sounds clips stay null until it reaches them.
            StartCoroutine(Sounds.LoadAll(Path.GetDirectoryName(Info.Location)));
        }

        private void Update()
        {
            PowderKegExplosion.EnsureRpc();
        }
    }
}
