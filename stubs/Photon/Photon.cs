/*
 * Stand-in for the network library (Photon.Pun). There is no network: this machine is the only
 * client, the master unless a caller says otherwise, and each view has a unique id.
 */
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool IsMasterClient { get; set; } = true;
        public static bool OfflineMode { get; set; } = true;
    }

    public class PhotonView : MonoBehaviour
    {
        private static int s_nextViewId = 1000;

        public int ViewID { get; } = ++s_nextViewId;

        // Whether this client owns the view
        public bool IsMine { get; set; } = true;
    }
}
