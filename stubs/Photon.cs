// Stand-in for Photon (PUN), the game's networking; not rebuilt here. Plain: who owns a view and
// whether the game is offline are held in fields; nothing goes over a network.
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode;
    }

    public class PhotonView : MonoBehaviour
    {
        public bool IsMine { get; set; }
        public Realtime.Player Owner { get; set; }
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public string NickName { get; set; }
    }
}
