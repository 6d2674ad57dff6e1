using UnityEngine;

/// <summary>
/// Model viewer camera (adapted from Cameras.js of Unity samples).
/// </summary>
[AddComponentMenu("Camera-Control/Model Viewer Camera")]
public class JCsModelViewer : MonoBehaviour {
    public Transform cameraLeftRight;  // used as the left-right rotation camera and is the parent camera
    public Transform cameraUpDown;  // used as the up-down rotation camera and is the child camera
    public float leftRightRotationSpeed = 50f;  // degrees per second
    public float upDownRotationSpeed = 50f;  // degrees per second
    public float leftRightRotationSpeedMouse = 1f;
    public float upDownRotationSpeedMouse = 1f;
    public bool allowMouseRotate = true;  // default, maybe later configurable
    public float upDownMinAngle = 1f;  // protect from gimbal lock if looking straight left or right
    public float upDownMaxAngle = 80f;

    private float leftRightRotation;
    private float upDownRotation;

    private void Awake() {
        if (cameraLeftRight == null)
            Debug.LogError("Camera Left Right must be assigned to the parent object!");
        if (cameraUpDown == null)
            Debug.LogError("Camera Up Down must be assigned to the object between camera and left right camera");
        // Disabling the script stops LateUpdate from ever touching the unassigned transforms.
        if (cameraLeftRight == null || cameraUpDown == null) {
            enabled = false;  // disable our script
            return;
        }
        // remember current viewer rotation
        leftRightRotation = cameraLeftRight.rotation.eulerAngles.y;
        // eulerAngles.x is read in the 0 to 360 range, so an upward tilt such as 350 is taken as -10.
        upDownRotation = cameraUpDown.rotation.eulerAngles.x;
        if (upDownRotation > 180f) upDownRotation -= 360f;
    }

    // called once per frame after all Update calls
    void LateUpdate () {
        // Keyboard input is scaled by deltaTime so the speeds mean degrees per second. Horizontal
        // is subtracted while Mouse X is added, so the two turn in opposite senses.
        leftRightRotation -= Input.GetAxis("Horizontal") * leftRightRotationSpeed * Time.deltaTime;
        upDownRotation += Input.GetAxis("Vertical") * upDownRotationSpeed * Time.deltaTime;

        if (allowMouseRotate && Input.GetMouseButton(0)) {
            // Mouse axes are already a per-frame movement, so they are not scaled by deltaTime.
            leftRightRotation += Input.GetAxis("Mouse X") * leftRightRotationSpeedMouse;
            upDownRotation += Input.GetAxis("Mouse Y") * upDownRotationSpeedMouse;
        }

        // modulo operator for left right rotation, clamping upDownRotation
        leftRightRotation %= 360;
        // The modulo keeps the sign, e.g. 370 becomes 10 and -370 becomes -10. Pitch is held
        // between 1 and 80 degrees by default.
        upDownRotation = Mathf.Clamp(upDownRotation, upDownMinAngle, upDownMaxAngle);

        // set the local rotations of the cameras to the value previously calculated
        cameraLeftRight.localRotation = Quaternion.Euler(0, leftRightRotation, 0);
        // Yaw goes on the parent and pitch on the child, so the pitch is applied inside the yawed
        // frame and no roll builds up.
        cameraUpDown.localRotation = Quaternion.Euler(upDownRotation, 0, 0);
    }
}
