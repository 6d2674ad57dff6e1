using UnityEngine;

/// <summary>
/// The main follow camera: rides behind and to one side of its target at the distance and
/// height of the current scale; heat wave and savior light are plain state.
/// </summary>
public class CameraController : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(CameraController));

    public enum CameraScale {
        Undefined = -1,
        Near,
        Medium,
        Far,
        Explosion
    }

    public Transform target;
    public MoveCycleDigitally moveCycleDigitally;

    /// <summary>Distance behind and height above the target, indexed by CameraScale</summary>
    public float[] scaleDistances = new float[] { 6f, 12f, 24f, 40f };
    public float[] scaleHeights = new float[] { 2.5f, 5f, 10f, 25f };
    /// <summary>Sideways offset, to the right or (toggled) to the left</summary>
    public float sideOffset = 3f;
    public float damping = 5f;

    public Light saviorLight;
    private bool isSaviorLightWide = false;

    private CameraScale currentScale = CameraScale.Medium;
    private float side = 1f;

    private float heatWave = 0f;
    private float heatWaveTarget = 0f;
    private float heatWaveFadeTime = 0f;
    private float lastRealTime = 0f;


    public bool IsRightSide {
        get {
            return side > 0;
        }
    }



    public void SetScale(CameraScale scale) {
        if (scale == CameraScale.Undefined) {
            return;
        }
        log.DebugFormat("SetScale({0})", scale);
        currentScale = scale;
    }

    public void NearCameraScale() {
        SetScale(CameraScale.Near);
    }

    public void ExplosionCameraScale() {
        SetScale(CameraScale.Explosion);
    }

    public void ToggleSide() {
        side = -side;
    }

    /// <summary>Switches the light that shines on the followed cycle on, wide for the tutorial</summary>
    public void ActivateSaviorLight(bool wideView) {
        isSaviorLightWide = wideView;
        if (saviorLight != null) {
            saviorLight.enabled = true;
        }
    }

    /// <summary>Fades the heat-wave effect in or out within fadeTime seconds (real time)</summary>
    public void SwitchHeatWave(bool on, float fadeTime) {
        heatWaveTarget = on ? 1f : 0f;
        heatWaveFadeTime = fadeTime;
        lastRealTime = Time.realtimeSinceStartup;
        if (fadeTime <= 0f) {
            heatWave = heatWaveTarget;
        }
    }

    private void Update() {
        // real time, so bullet time does not slow the fade
        float now = Time.realtimeSinceStartup;
        float dt = now - lastRealTime;
        lastRealTime = now;
        if (heatWave != heatWaveTarget) {
            heatWave = Mathf.MoveTowards(heatWave, heatWaveTarget, heatWaveFadeTime > 0f ? dt / heatWaveFadeTime : 1f);
        }
    }

    private void LateUpdate() {
        if (target == null) {
            return;
        }
        int index = Mathf.Clamp((int)currentScale, 0, scaleDistances.Length - 1);
        Vector3 wanted = target.position - target.forward * scaleDistances[index]
            + target.up * scaleHeights[Mathf.Min(index, scaleHeights.Length - 1)]
            + target.right * (sideOffset * side);
        transform.position = Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(Time.deltaTime * damping));
        transform.LookAt(target, target.up);
    }
}
