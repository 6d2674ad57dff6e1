/*
 * Runs bullet time for a game group: it ramps the time scale down to bulletTimeScale, holds it,
 * then ramps back, and it can also ramp time to a stop. RPCServerStartBulletTime sets the pace in
 * real seconds, applying each client step locally, broadcasting it to the group and posting chat
 * messages. The client steps set the flags and start time that Update reads each frame to compute
 * TimeScale. The TimeScale setter changes Unity's global time scale everywhere except on a
 * standalone server.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(NetworkView))]
public class TimeManager : MonoBehaviour {

  private static readonly JCsLogger log = new JCsLogger(typeof(TimeManager));

  public GameGroupData gameGroup;

  /// <summary>
  /// bulletTimeStartedTime is the real-time origin of the current ramp, reset at the start of the
  /// fade in, the fade out and StopTime.
  /// </summary>
  private bool bulletTimeFadeOut = false;
  private float bulletTimeStartedTime = 0.0f;
  private bool bulletTime = false;
  private bool stopTime = false;

  /// <summary>
  /// The scale to reach, the hold length, and the ramp length, all in real seconds.
  /// </summary>
  public float bulletTimeScale = 0.2f;
  public float bulletTimeDurationSeconds = 3.0f;
  public float bulletTimeFadeInOutTime = 0.3f;

  public float BulletTimeScale {
    get { 
      return bulletTimeScale; 
    }
  }
  
  public bool IsBulletTime {
    get { 
      return bulletTime;
    }
    set {
      bulletTime = value;
    }
  }

  // Update is called once per frame
  void Update () {
    // Each ramp is computed from the elapsed time, not from the current value. With scale 0.2 and
    // a 0.3 s ramp, 0.15 s in gives 1 - 0.15 × 0.8 / 0.3 = 0.6 going down, and 0.2 + 0.4 = 0.6
    // coming back.
    if (bulletTime && !stopTime) {
      if (!bulletTimeFadeOut) {
        if (TimeScale > bulletTimeScale) {
          float runningTime = UnityEngine.Time.realtimeSinceStartup - bulletTimeStartedTime;
          TimeScale = Mathf.Max(bulletTimeScale, 1.0f - runningTime * (1.0f - bulletTimeScale) / bulletTimeFadeInOutTime);
        }
      } 
      else {
        if (TimeScale < 1.0f) {
          float runningTime = UnityEngine.Time.realtimeSinceStartup - bulletTimeStartedTime;
          TimeScale = Mathf.Min(1.0f, bulletTimeScale + runningTime * (1.0f - bulletTimeScale) / bulletTimeFadeInOutTime);
        }
      }
    }
    // Only the stop ramp runs while stopTime is set. It uses the same slope over three times the
    // ramp length, so with the defaults time reaches 0 after 1.125 s.
    if (stopTime && TimeScale > (0.0f)) {
            float runningTime = UnityEngine.Time.realtimeSinceStartup - bulletTimeStartedTime;
            TimeScale = Mathf.Max(0.0f, 1.0f -  runningTime * (1.0f - bulletTimeScale) / (bulletTimeFadeInOutTime*3.0f));
    }
  }
    /// <summary>
    /// Also sets bulletTime so the pitch code treats the stop as bullet time.
    /// </summary>
    public void StopTime() {
        bulletTime = true;
        stopTime = true;
        bulletTimeStartedTime = UnityEngine.Time.realtimeSinceStartup;
    }
    /// <summary>
    /// Restores full speed at once, with no ramp.
    /// </summary>
    public void StartTime() {
        bulletTime = false;
        stopTime = false;
        TimeScale = 1.0f;
    }

  public void StartBulletTime() {

    // Offline the sequence runs locally as a coroutine. On a networked client it is requested from
    // the server, which runs each client step itself and sends it to the clients. A standalone
    // server never starts it here.
    if (!NetworkManager.Instance.IsNetworkActive) {
      StartCoroutine(RPCServerStartBulletTime());
    }
    else if (!NetworkManager.Instance.IsStandaloneServer) {
      networkView.RPC("RPCServerStartBulletTime", RPCMode.Server);
    }
  }

  /// <summary>
  /// Total real length is ramp + (duration - 5) + 4 + 1 + ramp. Each step is applied here first and
  /// then sent to the group's clients.
  /// </summary>
  [RPC]
  public IEnumerator RPCServerStartBulletTime() {

    RPCClientStartBulletTime();
    gameGroup.NetworkAccess.RPCToAll(networkView, "RPCClientStartBulletTime");
    GUIChatManager.Instance.SendGameMessage(gameGroup, "Entering Bullet Time!!!");

    // Stepping the inner enumerator by hand forwards each of its yields, so this coroutine waits
    // as if the wait were written inline.
    IEnumerator wait = WaitForSecondsRealtime(bulletTimeFadeInOutTime);
    while (wait.MoveNext()) {
      yield return wait.Current;
    }

    GUIChatManager.Instance.SendGameMessage(gameGroup, string.Format("Bullet Time established - will last {0} seconds!!!", bulletTimeDurationSeconds.ToString("0")));
    RPCClientStartBulletTimeActive();
    gameGroup.NetworkAccess.RPCToAll(networkView, "RPCClientStartBulletTimeActive");
      
    // With bulletTimeDurationSeconds below 5, as with the default 3, this argument is negative and
    // the wait ends without yielding.
    wait = WaitForSecondsRealtime(bulletTimeDurationSeconds - 5.0f);
    while (wait.MoveNext()) {
      yield return wait.Current;
    }
    
    GUIChatManager.Instance.SendGameMessage(gameGroup, "5 Seconds of Bullet Time left...");

    wait = WaitForSecondsRealtime(4.0f);
    while (wait.MoveNext()) {
      yield return wait.Current;
    }

    GUIChatManager.Instance.SendGameMessage(gameGroup, "Last Second of Bullet Time!");
    
    wait = WaitForSecondsRealtime(1.0f);
    while (wait.MoveNext()) {
      yield return wait.Current;
    }
    
    RPCClientStartBulletTimeEnd();
    gameGroup.NetworkAccess.RPCToAll(networkView, "RPCClientStartBulletTimeEnd");
      
    wait = WaitForSecondsRealtime(bulletTimeFadeInOutTime);
    while (wait.MoveNext()) {
      yield return wait.Current;
    }
      
    GUIChatManager.Instance.SendGameMessage(gameGroup, "Time/Space Continuum Re-Established!!!");
    RPCClientEndBulletTime();
    gameGroup.NetworkAccess.RPCToAll(networkView, "RPCClientEndBulletTime");
  }

  [RPC]
  public void RPCClientStartBulletTime() {
    log.Info("Starting bullet time");

    // A fresh start time with fade-out off begins Update's downward ramp.
    bulletTime = true;
    bulletTimeFadeOut = false;
    bulletTimeStartedTime = UnityEngine.Time.realtimeSinceStartup;

    // No camera on a standalone server; the heat wave switches over the same ramp length.
    if (CameraManager.Instance != null && CameraManager.Instance.CameraMainFollowSide != null && !NetworkManager.Instance.IsStandaloneServer) {
      CameraController camera = CameraManager.Instance.CameraMainFollowSide;
      camera.SwitchHeatWave(true, bulletTimeFadeInOutTime);
    }
  }

  [RPC]
  public void RPCClientStartBulletTimeActive() {
    log.Debug("Now bullet time is active");

    TimeScale = bulletTimeScale;
  }

  [RPC]
  public void RPCClientStartBulletTimeEnd() {
    log.Debug("Starting bullet time fade out");

    bulletTimeFadeOut = true;
    bulletTimeStartedTime = UnityEngine.Time.realtimeSinceStartup;

    if (CameraManager.Instance != null && CameraManager.Instance.CameraMainFollowSide != null && !NetworkManager.Instance.IsStandaloneServer) {
      CameraController camera = CameraManager.Instance.CameraMainFollowSide;
      camera.SwitchHeatWave(false, bulletTimeFadeInOutTime);
    }
  }

  [RPC]
  public void RPCClientEndBulletTime() {
    log.Info("Now bullet time is over");
    
    // Clearing the flag stops Update's ramps, and the scale is set to exactly 1.
    bulletTime = false;
    TimeScale = 1.0f;
  }

  /// <summary>
  /// This is Unity's scaled frame time, so it is not slowed on a standalone server, where Unity's
  /// time scale is never changed.
  /// </summary>
  public float DeltaTime {
    get {
      return UnityEngine.Time.deltaTime;
    }
  }

  /// <summary>
  /// Tracks the scale even where Unity's value stays unchanged, so server-side code can read the
  /// bullet-time scale.
  /// </summary>
  private float timeScale = UnityEngine.Time.timeScale;
  public float TimeScale {
    get {
      return timeScale;
    }
    set {
      if (!NetworkManager.Instance.IsStandaloneServer) {
        UnityEngine.Time.timeScale = value;
      }

      timeScale = value;
    }
  }
  
  /// <summary>
  /// Counts real seconds and checks once per frame at end of frame; zero or negative seconds finish
  /// without yielding.
  /// </summary>
  public IEnumerator WaitForSecondsRealtime(float seconds) {
    float started = UnityEngine.Time.realtimeSinceStartup;
    if (log.IsDebugEnabled) {
      log.DebugFormat("WaitForSecondsRealtime({0}): Time.realtimeSinceStartup = {1} < started = {2} + seconds = {3}", seconds, UnityEngine.Time.realtimeSinceStartup, started, seconds);
    }

    while (UnityEngine.Time.realtimeSinceStartup < started + seconds) {
      if (log.IsDebugEnabled) {
        log.DebugFormat("WaitForSecondsRealtime({0}): Time.realtimeSinceStartup = {1} < started = {2} + seconds = {3}", seconds, UnityEngine.Time.realtimeSinceStartup, started, seconds);
      }

      yield return new WaitForEndOfFrame();
    }
  }

  public IEnumerator WaitForSecondsSessionTime(float seconds) {
    float started = UnityEngine.Time.realtimeSinceStartup;
    if (log.IsDebugEnabled) {
      log.DebugFormat("WaitForSecondsSessionTime({0}): Time.realtimeSinceStartup = {1} < started = {2} + seconds = {3} * TimeScale = {4}", seconds, UnityEngine.Time.realtimeSinceStartup, started, seconds, TimeScale);
    }

    // Game seconds are converted to real seconds with the scale current at each check, measured
    // from the fixed start: at 0.2, one second needs five real seconds. A scale of 0 keeps
    // waiting.
    while (TimeScale == 0 || UnityEngine.Time.realtimeSinceStartup < started + seconds / TimeScale) {
      if (log.IsDebugEnabled) {
        log.DebugFormat("WaitForSecondsSessionTime({0}): Time.realtimeSinceStartup = {1} < started = {2} + seconds = {3} * TimeScale = {4}", seconds, UnityEngine.Time.realtimeSinceStartup, started, seconds, TimeScale);
      }

      yield return new WaitForEndOfFrame();
    }
  }

}
