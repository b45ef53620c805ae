/*
 * Estimates damage per second as one full magazine's damage divided by the time to fire it and
 * reload. Fixed fallbacks apply when there is no gun or no GunAmmo component.
 */
using UnityEngine;

namespace CydaFen
{
    // Projected damage per second of a player's current weapon
    public static class PlayerDps
    {
        public const float BaseBulletDamage = 55f; // vanilla bullet damage
        public const float Base = 70f;             // damage when there is no gun to measure

        public static float Estimate(Player player)
        {
            Gun gun = player != null ? player.data.weaponHandler.gun : null;
            if (gun == null)
            {
                return Base;
            }

            GunAmmo ammo = gun.GetComponentInChildren<GunAmmo>();
            float damagePerShot = BaseBulletDamage * gun.damage * gun.bulletDamageMultiplier
                                  * Mathf.Max(1, gun.numberOfProjectiles) * Mathf.Max(1, gun.bursts);
            float firePeriod = gun.attackSpeed / Mathf.Max(0.01f, gun.attackSpeedMultiplier);
            int mag = ammo != null ? Mathf.Max(1, ammo.maxAmmo) : 3;
            float cycle = ammo != null
                ? (ammo.reloadTime + ammo.reloadTimeAdd) * ammo.reloadTimeMultiplier
                : 1.5f;

            // Example with all multipliers 1, one projectile and one burst, attackSpeed 0.3 and no
            // GunAmmo: each shot deals 55, and 3 shots take 0.9 s plus 1.5 s of reload, so 165 /
            // 2.4 = 68.75. The 0.05 s floor stops a division by zero.
            float magazineTime = Mathf.Max(0.05f, mag * firePeriod + cycle);
            return Mathf.Max(0f, mag * damagePerShot / magazineTime);
        }
    }
}
