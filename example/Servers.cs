using UnityEngine;

/// <summary>
/// Starts the stand-in servers as the settings say: the master server and (when on) the game server in process
/// (NetworkHost, at the loopback address of the settings) and the web service on 127.0.0.1.
/// </summary>
public static class Servers
{
    public static GameServerStandIn GameServer;
    public static WebServiceStandIn WebService;

    /// <summary>Call after Engine.Reset() and before the scenes are built (the startup scene hands WebAccess the web service URL).</summary>
    public static void Start(Settings settings)
    {
        Stop();
        NetworkHost.Reset();
        if (settings.GameServer) {
            // the server lists itself with what the client's NetworkManager expects (its defaults)
            GameObject probe = Engine.CreateAsset("NetworkManagerDefaults");
            NetworkManager defaults = (NetworkManager)probe.AddComponent(typeof(NetworkManager));
            GameServer = new GameServerStandIn(defaults.mpGameTypeName, defaults.mpGameName, defaults.mpGameComment, defaults.mpMaxPlayerCount);
            Object.DestroyImmediate(probe);
            NetworkHost.RegisterGameServer(settings.GameServerAddress, settings.GameServerPort, GameServer);
        }
        // the master server on this machine lists the game servers registered (none when off)
        NetworkHost.MasterServerAddress = string.Format("{0}:{1}", settings.GameServerAddress, settings.MasterServerPort);
        if (settings.WebService) {
            WebService = new WebServiceStandIn(settings.WebServicePort);
            settings.WebServiceURL = WebService.BaseUrl;
        } else {
            // nothing answers here: requests fail as with a service that is down
            settings.WebServiceURL = string.Format("http://127.0.0.1:{0}/", settings.WebServicePort > 0 ? settings.WebServicePort : 9);
        }
    }

    public static void Stop()
    {
        if (WebService != null) {
            WebService.Dispose();
            WebService = null;
        }
        GameServer = null;
    }
}
