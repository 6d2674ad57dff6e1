using UnityEngine;

/// <summary>
/// The jump camera: while active it follows the main camera's target smoothly from behind and
/// above; Done() ends the jump view when the cycle has landed.
/// </summary>
public class SmoothJumpCam : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(SmoothJumpCam));

    public Transform target;
    public float distance = 15f;
    public float height = 8f;
    public float damping = 2f;

    private bool isDone = false;

    private void OnEnable() {
        isDone = false;
    }

    /// <summary>The cycle has landed: stop following</summary>
    public void Done() {
        log.Debug("Done()");
        isDone = true;
    }

    private void LateUpdate() {
        if (isDone) {
            return;
        }
        Transform followed = target;
        if (followed == null && CameraManager.Instance != null && CameraManager.Instance.CameraMainFollowSide != null) {
            followed = CameraManager.Instance.CameraMainFollowSide.target;
        }
        if (followed == null) {
            return;
        }
        Vector3 wanted = followed.position - followed.forward * distance + Vector3.up * height;
        transform.position = Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(Time.deltaTime * damping));
        transform.LookAt(followed);
    }
}
