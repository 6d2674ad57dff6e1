using UnityEngine;

/// <summary>
/// The main follow camera: rides behind and to one side of its target at the distance and
/// height of the current scale; the savior light is switched on, the heat wave is not drawn.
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

    private CameraScale currentScale = CameraScale.Medium;
    private float side = 1f;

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

    /// <summary>Switches the light that shines on the followed cycle on (a wide view is not drawn here)</summary>
    public void ActivateSaviorLight(bool wideView) {
        if (saviorLight != null) {
            saviorLight.enabled = true;
        }
    }

    /// <summary>The heat-wave screen effect of bullet time: nothing is rendered here</summary>
    public void SwitchHeatWave(bool on, float fadeTime) {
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
