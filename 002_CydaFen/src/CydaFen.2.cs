/*
 * Plugin entry point, plus a damage-rate estimate. Awake publishes the plugin instance and logger
 * and applies Harmony patches. Start registers credits and starts the coroutine that loads sounds
 * from the plugin's own folder. Update calls PowderKegExplosion.EnsureRpc on every frame.
 * PlayerDps turns a player's gun and ammo stats into damage per second, and falls back to fixed
 * numbers where a part is missing.
 */
using System.IO;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using MapsExt;
using UnboundLib;
using UnityEngine;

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
        public const string Version = "1.1.0";

        public static CydaFen Instance { get; private set; }
        /// <summary>
        /// Shared logger that Sounds and KickerMono use for warnings and kick reports.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // PatchAll applies every Harmony patch class declared in this assembly, under the mod
            // id.
            new Harmony(ModId).PatchAll();
        }

        private void Start()
        {
            Unbound.RegisterCredits(ModName, new[] { "Teltelin" }, new string[0], new string[0]);
            // Info.Location is the plugin DLL's path, so the sound files are looked for beside it.
            StartCoroutine(Sounds.LoadAll(Path.GetDirectoryName(Info.Location)));
        }

        private void Update()
        {
            MapObjects.PowderKegExplosion.EnsureRpc();
        }
    }

    public static class PlayerDps
    {
        public const float BaseBulletDamage = 55f;

        public const float Base = 70f;

        /// <summary>
        /// Damage per magazine divided by the time to empty and reload it. Example: no GunAmmo,
        /// damage and multipliers 1, one projectile, one burst, attackSpeed 0.3. That gives perShot
        /// 55, magazine 3 and cycle 3 × 0.3 + 1.5 = 2.4 s, so the result is 165 / 2.4 ≈ 68.8. A
        /// null player or gun returns Base.
        /// </summary>
        public static float Estimate(Player player)
        {
            var gun = player != null ? player.data.weaponHandler.gun : null;
            if (gun == null) return Base;

            var ammo = gun.GetComponentInChildren<GunAmmo>();
            float perShot = BaseBulletDamage * gun.damage * gun.bulletDamageMultiplier
                * Mathf.Max(1, gun.numberOfProjectiles) * Mathf.Max(1, gun.bursts);
            float shotInterval = gun.attackSpeed / Mathf.Max(0.01f, gun.attackSpeedMultiplier);
            int magazine = ammo != null ? Mathf.Max(1, ammo.maxAmmo) : 3;
            float reload = ammo != null ? (ammo.reloadTime + ammo.reloadTimeAdd) * ammo.reloadTimeMultiplier : 1.5f;
            // The 0.05 s floor keeps a zero or negative cycle from dividing by zero.
            float cycle = Mathf.Max(0.05f, magazine * shotInterval + reload);
            return Mathf.Max(0f, magazine * perShot / cycle);
        }
    }
}
