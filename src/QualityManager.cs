/*
 * Awake registers the first copy as the shared instance and keeps it across scene loads, and any
 * later copy removes itself, so switches set through the properties outlive level changes. The
 * three explosion minimum levels are read-only through their properties. IsWebPlayer is static and
 * checks the running platform without any instance.
 */
using UnityEngine;

/// <summary>
/// Singleton that survives scene loads and holds the quality switches of the system configuration
/// page, and the minimum quality levels at which the explosion effects are worth offering.
/// </summary>
public class QualityManager : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(QualityManager));

    /// <summary>
    /// Stays null until the first Awake runs, so Instance returns null before that and callers must
    /// check it.
    /// </summary>
    private static QualityManager instance = null;

    public bool disableAllImageEffects = false;
    public bool disableAutoAdaption = false;
    public bool disableExplosionEffects = false;
    public bool disableSelfExplosionEffects = false;

    /// <summary>
    /// The properties only read these, but the public fields can still be set, for example in the
    /// inspector.
    /// </summary>
    public QualityLevel selfExplosionMinBlurQuality = QualityLevel.Good;
    public QualityLevel opponentExplosionMinQuality = QualityLevel.Beautiful;
    public QualityLevel opponentExplosionMinBlurQuality = QualityLevel.Fantastic;

    public static QualityManager Instance {
        get {
            return instance;
        }
    }

    public static bool IsWebPlayer {
        get {
            return Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer;
        }
    }

    void Awake() {
        log.DebugFormat("{0}.Awake()", gameObject.name);
        // A second copy arriving with a reloaded scene destroys itself.
        if (instance != null && instance != this) {
            // Destroys the whole game object, so any other component on the duplicate goes with
            // it; the return skips registering it.
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public bool DisableAllImageEffects {
        get { return disableAllImageEffects; }
        set { disableAllImageEffects = value; }
    }

    public bool DisableAutoAdaption {
        get { return disableAutoAdaption; }
        set { disableAutoAdaption = value; }
    }

    public bool DisableExplosionEffects {
        get { return disableExplosionEffects; }
        set { disableExplosionEffects = value; }
    }

    public bool DisableSelfExplosionEffects {
        get { return disableSelfExplosionEffects; }
        set { disableSelfExplosionEffects = value; }
    }

    public QualityLevel SelfExplosionMinBlurQuality {
        get { return selfExplosionMinBlurQuality; }
    }

    public QualityLevel OpponentExplosionMinQuality {
        get { return opponentExplosionMinQuality; }
    }

    public QualityLevel OpponentExplosionMinBlurQuality {
        get { return opponentExplosionMinBlurQuality; }
    }
}
