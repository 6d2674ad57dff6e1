using UnityEngine;

/// <summary>
/// Camera effects of explosions, spawns and level ends as plain state: a shake that dies down,
/// a white flash and a fade to white. Runs in real time, so a stopped game time does not stop it.
/// </summary>
public class ExplosionCamera : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(ExplosionCamera));

    public float selfExplosionShake = 1.0f;
    public float spawnShake = 0.3f;
    public float opponentShake = 0.5f;
    public float shakeDamping = 3.0f;
    public float flashTime = 0.5f;
    public float fadeToWhiteTime = 1.5f;

    private float shake = 0f;
    private float flash = 0f;
    private float whiteFade = 0f;
    private bool isFadingToWhite = false;
    private float lastRealTime = 0f;




    /// <summary>The camera's own cycle explodes (isCrash) or appears (spawn, cycle switch)</summary>
    public void ExplodeSelf(bool isCrash) {
        log.DebugFormat("ExplodeSelf({0})", isCrash);
        Begin();
        shake = Mathf.Max(shake, isCrash ? selfExplosionShake : spawnShake);
        flash = 1f;
        isFadingToWhite = false;
        whiteFade = 0f;
    }

    /// <summary>Another cycle explodes; effect grows the nearer it is (0.35 .. 1.5)</summary>
    public void ExplodeOpponent(float effect) {
        log.DebugFormat("ExplodeOpponent({0})", effect);
        Begin();
        shake = Mathf.Max(shake, opponentShake * effect);
        flash = Mathf.Max(flash, Mathf.Clamp01(effect * 0.5f));
    }

    public void FadeToWhite() {
        log.Debug("FadeToWhite()");
        Begin();
        isFadingToWhite = true;
    }

    private void Begin() {
        lastRealTime = Time.realtimeSinceStartup;
    }

    private void Update() {
        float now = Time.realtimeSinceStartup;
        float dt = now - lastRealTime;
        lastRealTime = now;
        shake = Mathf.Lerp(shake, 0f, Mathf.Clamp01(dt * shakeDamping));
        if (shake < 0.001f) {
            shake = 0f;
        }
        flash = Mathf.MoveTowards(flash, 0f, flashTime > 0f ? dt / flashTime : 1f);
        if (isFadingToWhite) {
            whiteFade = Mathf.MoveTowards(whiteFade, 1f, fadeToWhiteTime > 0f ? dt / fadeToWhiteTime : 1f);
        }
    }
}
