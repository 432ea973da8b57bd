// Stand-in for the network lobby asset's LobbyManager: the match's network manager, with the
// project's class request (CustomNetworkManager) and the singleton the game reads.
namespace Prototype.NetworkLobby
{
    public class LobbyManager : CustomNetworkManager
    {
        public static LobbyManager s_Singleton;

        protected override void Awake()
        {
            s_Singleton = this;
            base.Awake();
        }
    }
}
