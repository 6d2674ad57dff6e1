using UnityEngine;

/// <summary>
/// The RPC fan-out of a game group (and of the GameManager): sends an RPC that the caller has
/// already run locally to the other machines. Offline nothing is sent.
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class JCsNetwork : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(JCsNetwork));

    /// <summary>The group this belongs to; null for the GameManager's.</summary>
    public GameGroupData gameGroup;

    /// <summary>
    /// The players of the group; for the GameManager's, all players online.
    /// </summary>
    public int PlayerCount {
        get {
            if (gameGroup != null) {
                return gameGroup.Players.Count;
            }
            return NetworkManager.Instance != null ? NetworkManager.Instance.PlayerCount : 0;
        }
    }

    private static bool IsOnline {
        get { return NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive; }
    }

    public void RPCToAll(NetworkView view, string methodName, params object[] args) {
        if (IsOnline) {
            log.DebugFormat("RPCToAll: {0}", methodName);
            view.RPC(methodName, RPCMode.Others, args);
        }
    }

    /// <summary>
    /// For the level's views, whose network group is the level group, so only the machines in
    /// the level take them.
    /// </summary>
    public void RPCToAllInLevel(NetworkView view, string methodName, params object[] args) {
        RPCToAll(view, methodName, args);
    }
}
