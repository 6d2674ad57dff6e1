using UnityEngine;

/// <summary>
/// Camera effects of explosions, spawns and level ends (shake, flash, fade to white): nothing is
/// rendered here, so each call is only logged.
/// </summary>
public class ExplosionCamera : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(ExplosionCamera));

    /// <summary>The camera's own cycle explodes (isCrash) or appears (spawn, cycle switch)</summary>
    public void ExplodeSelf(bool isCrash) {
        log.DebugFormat("ExplodeSelf({0})", isCrash);
    }

    /// <summary>Another cycle explodes; effect grows the nearer it is (0.35 .. 1.5)</summary>
    public void ExplodeOpponent(float effect) {
        log.DebugFormat("ExplodeOpponent({0})", effect);
    }

    public void FadeToWhite() {
        log.Debug("FadeToWhite()");
    }
}
