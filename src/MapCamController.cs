using UnityEngine;

/// <summary>
/// The map camera: looks straight down on its target from the height of the current scale.
/// </summary>
public class MapCamController : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(MapCamController));

    public Transform target;

    public float closeHeight = 60f;
    public float farHeight = 150f;
    public float veryFarHeight = 300f;
    public float damping = 3f;

    private float height = 150f;


    public void CloseCameraScale() {
        height = closeHeight;
    }

    public void FarCameraScale() {
        height = farHeight;
    }

    public void VeryFarCameraScale() {
        height = veryFarHeight;
    }

    private void LateUpdate() {
        if (target == null) {
            return;
        }
        Vector3 wanted = target.position + Vector3.up * height;
        transform.position = Vector3.Lerp(transform.position, wanted, Mathf.Clamp01(Time.deltaTime * damping));
        // look down, the target's heading up on the map
        Vector3 heading = target.forward;
        heading.y = 0f;
        if (heading.sqrMagnitude < 0.0001f) {
            heading = Vector3.forward;
        }
        transform.rotation = Quaternion.LookRotation(Vector3.down, heading);
    }
}
