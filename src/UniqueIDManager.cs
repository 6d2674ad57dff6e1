/// <summary>
/// Hands out IDs for players, teams and game groups.
/// </summary>
public class UniqueIDManager {
    private static UniqueIDManager instance = null;

    private int lastID = 0;

    public static UniqueIDManager Instance {
        get {
            if (instance == null) {
                instance = new UniqueIDManager();
            }
            return instance;
        }
    }

    public int NewUniqueID() {
        return NewUniqueID(false);
    }

    /// <summary>
    /// Counts up from 1. While connected, and not forced local, the own player ID (given by the
    /// server) is put in front (player ID * 1000 + count), so IDs made on different clients differ.
    /// </summary>
    public int NewUniqueID(bool forceLocal) {
        lastID++;
        if (!forceLocal && NetworkManager.Instance != null && NetworkManager.Instance.HasConnected) {
            return GameManager.Instance.PlayerSelfData.UniqueID * 1000 + lastID % 1000;
        }
        return lastID;
    }
}
