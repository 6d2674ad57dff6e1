/*
 * Coordinates a level's cameras: the main follow camera, the cut-scene, black, jump and map
 * cameras, and a rotating set of overview cameras, switching them on and off together with their
 * audio listeners. Each instance chains itself onto the previously awakened manager, so overview
 * cycling can hand control from one manager to the next through the static Instance. A spectator
 * mode tracks whether the local player is watching another player, and registers that relation
 * with the server over RPC as well as locally. Activations are suppressed on a standalone server
 * unless it is configured to have a camera.
 */
using UnityEngine;
using JCsLogging.Logging;

[RequireComponent (typeof (NetworkView))]
public class CameraManager : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger(typeof(LevelStatus));

    public Color backgroundColor;
    
    public Camera cameraMain;
    public Camera cameraMap;
    public Camera cameraCutScene;
    public Camera cameraBlack;
    public Camera cameraJump;
    public Camera[] camerasOverview;
    /// <summary>
    /// Index into camerasOverview of the overview camera last switched on; kept within the array by
    /// the modulo in CameraOverviewActivationNext and the clamp in CameraOverviewActivation.
    /// </summary>
    private int camerasOverviewCurrent;
    /// <summary>
    /// Set by the next CameraManager to run Awake, forming a chain in Awake order that
    /// CameraOverviewActivationNext walks.
    /// </summary>
    public CameraManager nextCameraManager;
    /// <summary>
    /// With isAliveForSpectatorMode this encodes three states: both false after reset, both true
    /// while spectating, and false/true once spectating has ended.
    /// </summary>
    private bool spectatorMode;
    private bool isAliveForSpectatorMode;
    
    public Camera CameraMain {
        get {
            return cameraMain;
        }
    }
    
    public CameraController CameraMainFollowSide {
        get {
            // Looks up the component on every access, so AttachCamerasToPlayer and
            // KeepAliveForViewing each do a fresh GetComponent.
            return (CameraController)cameraMain.GetComponent(typeof(CameraController));
        }
    }
    
    public Camera CameraMap {
        get {
            return cameraMap;
        }
    }
    
    public Camera CameraCutScene {
        get {
            return cameraCutScene;
        }
    }
    
    public Camera CameraBlack {
        get {
            return cameraBlack;
        }
    }
    
    public Camera CameraJump {
        get {
            return cameraJump;
        }
    }
    
    public Camera GetOverviewCamera(int index) {
        return camerasOverview[index];
    }
    
    private static CameraManager firstInstance = null;
    public static CameraManager FirstInstance {
        get {
            return firstInstance;
        }
    }
    
    private static CameraManager instance = null;
    public static CameraManager Instance {
        get {
            return instance;
        }
        set {
            instance = value;
        }
    }

    private void Awake() {
        // firstInstance is only ever set by the first manager to wake, while instance always moves
        // to the newest one.
        if (firstInstance == null) {
            firstInstance = this;	
        }
        if (instance != null) {
            // Links the previous newest manager to this one before taking over the static
            // Instance.
            instance.nextCameraManager = this;
        }
        instance = this;
        
        SetBackgroundColors();
    }

    private void SetBackgroundColors() {
        // The map and black cameras are not given this color.
        cameraMain.backgroundColor = this.backgroundColor;
        cameraCutScene.backgroundColor = this.backgroundColor;
        cameraJump.backgroundColor = this.backgroundColor;
        foreach (Camera cam in this.camerasOverview) {
            cam.backgroundColor = this.backgroundColor;
        }
    }
    
    private void Start() {
        // Without a NetworkManager the cameras keep whatever active state they have in the scene.
        if (NetworkManager.Instance != null) {
            ActivateCamsOnStartup();
        }
        ResetSpectatorMode();
    }
    
    private void ActivateCamsOnStartup() {
        if ((NetworkManager.Instance != null) && NetworkManager.Instance.IsStandaloneServer) {
            // On a standalone server the black camera is not switched on here;
            // CameraBlackActivation would force it off there anyway.
            CameraMainActivation(false);
            CameraOverviewActivation(false);
        }
        else {
            // Main and overview are switched off before black is switched on, so black is the only
            // camera showing.
            CameraOverviewActivation(false);
            CameraMainActivation(false);
            CameraBlackActivation(true);
        }
    }
    
    public bool IsSpectatorMode {
        get {
            return this.spectatorMode && this.isAliveForSpectatorMode;
        }
    }
    
    public bool KeepAliveForViewing {
        get {
            // Also true outside spectator mode while the main camera is following some target.
            return this.spectatorMode || this.CameraMainFollowSide.target != null;
        }
    }
    
    public bool IsSpectatorModeFinished {
        get {
            // True only between EndSpectatorMode and the next ResetSpectatorMode.
            return this.isAliveForSpectatorMode && !this.spectatorMode;
        }
    }
    
    public void ResetSpectatorMode() {
        this.spectatorMode = false;
        this.isAliveForSpectatorMode = false;
    }
    
    public void StartSpectatorMode(PlayerData spectator, PlayerData star) {
        if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive) {
            // A missing star is sent as id 0, which RPCRegisterSpectator turns back into null.
            networkView.RPC("RPCRegisterSpectatorServer", RPCMode.Server, spectator.UniqueID, star == null ? 0 : star.UniqueID);	
        }
        RegisterSpectator(spectator, star);
        
        spectatorMode = true;
        isAliveForSpectatorMode = true;
        if (star == null) return;   // overview: the caller has switched to the overview cameras
        // Main is activated last so that SetCurrentMainCamera leaves every PlayerNameUpdate
        // pointed at the main camera.
        CameraBlackActivation(false);
        CameraJumpActivation(false);
        CameraOverviewActivation(false);
        CameraMainActivation(true);
        AttachCamerasToPlayer(star.CycleParameters);
    }
    
    [RPC]
    public void RPCRegisterSpectatorServer(int spectatorID, int starID, NetworkMessageInfo info) {
    }
    
    [RPC]
    public void RPCRegisterSpectator(int spectatorID, int starID) {
        PlayerData spectator = NetworkManager.Instance.GetPlayer(spectatorID);
        PlayerData star = starID != 0 ? NetworkManager.Instance.GetPlayer(starID) : null;
        RegisterSpectator(spectator, star);
    }
    
    private void RegisterSpectator(PlayerData spectator, PlayerData star) {
        // Detaching from the previous star first keeps the spectator in at most one star's list as
        // far as this method goes; a null star therefore only detaches.
        if (spectator.SpectatorOf != null) {
            spectator.SpectatorOf.RemoveSpectator(spectator);
        }
        if (star != null) {
            star.AddSpectator(spectator);
        }
    }
    
    public void EndSpectatorMode(PlayerData spectator) {
        if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive) {
            networkView.RPC("RPCUnregisterSpectatorServer", RPCMode.Server, spectator.UniqueID);
        }
        UnregisterSpectator(spectator);
        spectatorMode = false;
        // Leaves isAliveForSpectatorMode true so IsSpectatorModeFinished reports true; the cameras
        // are not changed here.
        isAliveForSpectatorMode = true;
    }
    
    [RPC]
    public void RPCUnregisterSpectatorServer(int spectatorID, NetworkMessageInfo info) {
    }
    
    [RPC]
    public void RPCUnregisterSpectator(int spectatorID) {
        PlayerData spectator = NetworkManager.Instance.GetPlayer(spectatorID);
        UnregisterSpectator(spectator);
    }
    
    private void UnregisterSpectator(PlayerData spectator) {
        if (spectator.SpectatorOf != null) {
            spectator.SpectatorOf.RemoveSpectator(spectator);
        }
    }
    
    public void AttachCamerasToPlayer(CycleParameters playerParams) {
        CameraMainFollowSide.target = playerParams.cameraReference;
        CameraMainFollowSide.moveCycleDigitally = playerParams.moveCycleDigitally;
    }
    
    public void CameraMainActivation(bool doActivate) {
        CameraActivation(cameraMain, doActivate);
    }
    
    public void CameraOverviewActivationNext() {
        // With three overview cameras and current index 2, (2 + 1) % 3 gives 0, which is the wrap
        // point that triggers the hand-off below.
        this.camerasOverviewCurrent = (this.camerasOverviewCurrent + 1) % camerasOverview.Length;
        if (nextCameraManager != null && camerasOverviewCurrent == 0) {
            CameraOverviewActivation(false);
            // Moves the static Instance along the chain, so later calls go to the next manager,
            // which starts at its overview camera 0.
            CameraManager.instance = this.nextCameraManager;
            CameraManager.instance.CameraOverviewActivation(true);
        } else {
            // With no next manager the cycle wraps within this manager's own cameras.
            for (int i = 0; i < camerasOverview.Length; i++) {
                CameraActivation(camerasOverview[i], i == camerasOverviewCurrent);
            }
        }
    }
    
    public void CameraOverviewActivation(bool doActivate) {
        CameraOverviewActivation(doActivate, 0);
    }
    
    public void CameraOverviewActivation(bool doActivate, int id) {
        foreach (Camera cam in camerasOverview) {
            // Every overview camera is switched off first, so at most one of them ends up active.
            CameraActivation(cam, false);
        }
        if (doActivate) {
            // Out-of-range ids are clamped: with three cameras, id 5 becomes 2 and id -1 becomes
            // 0.
            this.camerasOverviewCurrent = Mathf.Clamp(id, 0, camerasOverview.Length-1);
            CameraActivation(camerasOverview[camerasOverviewCurrent], true);
        }
    }
    
    public void CameraJumpActivation(bool doActivate) {
        CameraActivation(cameraJump, doActivate);
    }
    
    [RPC]
    public void RPCCameraBlackActivation(bool doActivate) {
        log.DebugFormat("RPC-Call started: RPCCameraBlackActivation(doActivate={0})", doActivate);
        CameraBlackActivation(doActivate);
        log.DebugFormat("RPC-Call finished: RPCCameraBlackActivation(doActivate={0})", doActivate);
    }

    public void CameraBlackActivation(bool doActivate) {
        // Unlike CameraActivation, isServerWithCamera does not matter here: a standalone server
        // never shows the black camera.
        doActivate &= NetworkManager.Instance == null || (!NetworkManager.Instance.IsStandaloneServer);
        log.DebugFormat("CameraBlackActivation({0})", doActivate);
        ((AudioListener)cameraBlack.GetComponent(typeof(AudioListener))).enabled = doActivate;
        cameraBlack.gameObject.active = doActivate;
        if (doActivate) {
            // Activating black also pushes the map camera to its far scale; black does not become
            // the camera for PlayerNameUpdate.
            MapCamController mapCamController = (MapCamController)cameraMap.GetComponent(typeof(MapCamController));
            mapCamController.VeryFarCameraScale();
        }
    }
    
    private void CameraActivation(Camera cam, bool doActivate) {
        // On a standalone server a camera may only be switched on when it is configured as a
        // server with a camera; switching off is always allowed.
        doActivate &= NetworkManager.Instance == null || (!NetworkManager.Instance.IsStandaloneServer ||
                                                          NetworkManager.Instance.isServerWithCamera);

        log.DebugFormat("{0}({1})", cam.name, doActivate);
        ((AudioListener)cam.GetComponent(typeof(AudioListener))).enabled = doActivate;
        cam.gameObject.active = doActivate;
        if (doActivate) {
            SetCurrentMainCamera(cam);
        }
    }
    
    public void SetCurrentMainCamera(Camera cam) {
        // Searches the scene on every activation and hands the camera to each PlayerNameUpdate
        // found.
        Object[] objects = FindObjectsOfType(typeof(PlayerNameUpdate));
        foreach (PlayerNameUpdate playerNameUpdate in objects) {
            playerNameUpdate.CameraMain = cam;
        }
    }
}
