using UnityEngine;

/// <summary>
/// The name label of a cycle: shows its player's name in the wall colour and faces the camera
/// that CameraManager made the current main camera.
/// </summary>
public class PlayerNameUpdate : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(PlayerNameUpdate));

    /// <summary>The labelled cycle; found among the parents when not set</summary>
    public CycleParameters cycleParameters;

    private Camera cameraMain;
    private string playerName = "";

    public Camera CameraMain {
        get {
            return cameraMain;
        }
        set {
            cameraMain = value;
        }
    }


    private void Awake() {
        Transform t = transform;
        while (cycleParameters == null && t != null) {
            cycleParameters = t.GetComponent(typeof(CycleParameters)) as CycleParameters;
            t = t.parent;
        }
    }

    private void Start() {
        if (cameraMain == null && CameraManager.Instance != null) {
            cameraMain = CameraManager.Instance.CameraMain;
        }
    }

    private void LateUpdate() {
        if (cycleParameters != null && cycleParameters.PlayerData != null) {
            PlayerData playerData = cycleParameters.PlayerData;
            if (playerName != playerData.PlayerName) {
                playerName = playerData.PlayerName;
                if (renderer != null) {
                    renderer.material.color = playerData.WallColor;
                }
            }
        }
        if (cameraMain != null) {
            // billboard: same orientation as the camera
            transform.rotation = cameraMain.transform.rotation;
        }
    }
}
