/*
 * Harmony patch on a crate's TakeDamage that catches the blow which kills it and, when the crate
 * belongs to a powder keg, asks that keg for its explosion. The prefix records whether the crate
 * was already dead, and the postfix acts only on the change to dead. It acts on the client owning
 * the damaging player or, with no player, on the master client.
 */
using HarmonyLib;
using UnityEngine;

namespace CydaFen.MapObjects
{
    // A keg's crate dying asks for the explosion from the client that dealt the blow.
    [HarmonyPatch(typeof(DamagableEvent), "TakeDamage",
        new[] { typeof(Vector2), typeof(Vector2), typeof(GameObject), typeof(Player), typeof(bool), typeof(bool) })]
    internal static class DamagableEvent_TakeDamage
    {
        private static void Prefix(DamagableEvent __instance, out bool __state)
            => __state = __instance.dead;

        private static void Postfix(DamagableEvent __instance, Player damagingPlayer, bool __state)
        {
            if (__state || !__instance.dead)
                return;

            PowderKegMono keg = null;
            // Walks up through the parents, since the keg component can sit above the crate's own
            // object.
            for (var t = __instance.transform; t != null && keg == null; t = t.parent)
                keg = t.GetComponent<PowderKegMono>();

            if (keg == null)
                return;

            var authority = damagingPlayer != null
                ? damagingPlayer.data.view.IsMine
                : Photon.Pun.PhotonNetwork.IsMasterClient;

            CydaFen.Log.LogInfo($"Powder keg {keg.KegId} killing blow seen here (authority: {authority})");

            if (authority)
                keg.OnKilledHere(damagingPlayer);
        }
    }
}
