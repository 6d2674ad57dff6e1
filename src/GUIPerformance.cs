using UnityEngine;

/// <summary>
/// Singleton that survives scene loads and collects what currently weighs on the frame rate, as
/// its callers report it: running explosions, the own cycle's explosion, the spawn sequence and
/// active smoke.
/// </summary>
public class GUIPerformance : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(GUIPerformance));

    private static GUIPerformance instance = null;

    private int explosionCount = 0;
    private bool isSelfExplosion = false;
    private bool isSpawnSequence = false;
    private bool hasSmokeActivated = false;

    public static GUIPerformance Instance {
        get {
            return instance;
        }
    }

    void Awake() {
        log.DebugFormat("{0}.Awake()", gameObject.name);
        // A second copy arriving with a reloaded scene destroys itself.
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Counts an explosion that starts (true) or ends (false).
    /// </summary>
    public void ChangeExplosionCount(bool isStarting) {
        explosionCount += isStarting ? 1 : -1;
        log.DebugFormat("Running explosions: {0}", explosionCount);
    }

    public bool IsSelfExplosion {
        get { return isSelfExplosion; }
        set { isSelfExplosion = value; }
    }

    public bool IsSpawnSequence {
        get { return isSpawnSequence; }
        set { isSpawnSequence = value; }
    }

    public bool HasSmokeActivated {
        get { return hasSmokeActivated; }
        set { hasSmokeActivated = value; }
    }
}
