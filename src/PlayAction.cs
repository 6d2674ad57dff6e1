/*
 * Runs one scripted step of a test play run. Each action waits for its trigger: an elapsed session
 * time, the cycle reaching this object's position, or both. It then applies its effects to the
 * player's cycle and runs an optional special action. PlaySession starts StartAction as a
 * coroutine and polls IsDone before starting the next action, so every exit path must set isDone.
 * Time comes from the caller's PlaySessionGameGroup, and the cycle comes from the caller's
 * PlayerData; when a spawn action finds no cycle, SpawnCycle creates one.
 */
using UnityEngine;
using System.Collections;

public class PlayAction : MonoBehaviour {
	private static readonly JCsLogger log = new JCsLogger(typeof(PlayAction));
	
	/// <summary>
	/// OnlyTime waits for actionLevelTime. OnlyLocation waits for the cycle to reach this
	/// transform. TimeThenLocation waits until timeTolerance before actionLevelTime and then waits
	/// for the location. ForceLocationAtTime waits for the time and then moves the cycle here.
	/// </summary>
	public enum ReferenceType {
		OnlyTime, OnlyLocation, TimeThenLocation, ForceLocationAtTime
	}
	
	/// <summary>
	/// Target time in seconds since the session started, compared with
	/// PlaySessionGameGroup.CurrentTime. Location-triggered actions overwrite it with the time the
	/// location was actually reached.
	/// </summary>
	public float actionLevelTime;
	public MoveCycleDigitally.Direction turnDirection;
	public bool spawnAsAI;
	
	public ReferenceType useReferenceType = ReferenceType.OnlyLocation;
	public float locationTolerance = 0.1f;
	public float timeTolerance = 0.1f;

	public PowerUp.PowerUpType usePowerUp = PowerUp.PowerUpType.None;
	public CameraController.CameraScale switchCameraScale = CameraController.CameraScale.Undefined;
	public enum SpecialAction {
		Undefined = -1,
		Spawn, StartEngine, SpawnAndStartEngine, Crash, Screenshot, ScreenShotHiRes, StartScreenCapture, StopScreenCapture, GetCameraFocus, ActivateOverviewCam, SetTimeScale, EndPlaySession
	}
	public SpecialAction specialAction = SpecialAction.Undefined;
	public int overviewCam = -1;
	public float timeScale = 1.0f;
	
	private bool isDone = false;
	public bool IsDone {
		get {
			return isDone;
		}
	}
	
	/// <summary>
	/// Distance measured on the previous frame; the location loop ends once the distance stops
	/// shrinking.
	/// </summary>
	private float lastDistance = 100000f;
	
	public IEnumerator StartAction(PlaySession caller) {
		// For example, actionLevelTime 12 and CurrentTime 9.5 give a wait of 2.5 s;
		// TimeThenLocation with timeTolerance 0.1 waits 2.4 s.
		float actionTimeLeft = actionLevelTime - caller.PlaySessionGameGroup.CurrentTime;
		log.DebugFormat("Starting action {0}, remaining time {1} ({2})", name, actionTimeLeft.ToString("#.00"), useReferenceType);
		
		bool waitForLocation = false;
		switch (useReferenceType) {
		case ReferenceType.OnlyTime:
		case ReferenceType.ForceLocationAtTime:
			yield return new WaitForSeconds(actionTimeLeft); // wait for given time
			break;
		case ReferenceType.TimeThenLocation:
			yield return new WaitForSeconds(actionTimeLeft-this.timeTolerance); // wait for given time minus tolerance
			waitForLocation = true;
			break;
		case ReferenceType.OnlyLocation:
			waitForLocation = true;
			break;
		}
		PlayerData pData = caller.PlayerData;
		CycleParameters cycle = pData.CycleParameters;
		// Only the two spawn actions create a missing cycle. Any other action without a cycle
		// skips all cycle effects and goes straight to the special-action switch.
		if (cycle == null && (specialAction == SpecialAction.Spawn || specialAction == SpecialAction.SpawnAndStartEngine)) {
			cycle = SpawnCycle(pData, spawnAsAI, specialAction == SpecialAction.SpawnAndStartEngine);
		}
		if (cycle != null) {
			MoveCycleDigitally cycleDrive = cycle.MoveCycleDigitally;
			PowerUpHandler powerUpHandler = cycleDrive.PowerUpHandler;
			Transform playerTransform = cycle.transform;
			Transform transform = this.transform;
			
			
			if (specialAction == SpecialAction.StartEngine) {
				cycleDrive.StartEngine();
			}
			if (waitForLocation) {
				if (playerTransform != null) {
					log.DebugFormat("{0}: Now waiting for location ...", name);
					float dist = Vector3.Distance(playerTransform.position, transform.position);
					// Reset so the first check of "still approaching" passes for any real
					// distance.
					lastDistance = 10000f;
					// Ends when the cycle is within locationTolerance, when the distance stops
					// decreasing, or when the cycle object is destroyed. Example with tolerance
					// 0.1 and distances 3.0, 1.2, 0.4, 0.6: the loop stops at 0.6, because 0.6 is
					// not less than 0.4.
					while (playerTransform != null && (dist > locationTolerance && dist < lastDistance)) {
						lastDistance = dist;
						yield return new WaitForEndOfFrame();
						if (playerTransform != null) {
							dist = Vector3.Distance(playerTransform.position, transform.position); // update distance
						}
					}
					
					// Records when the location was reached.
					actionLevelTime = caller.PlaySessionGameGroup.CurrentTime; // adjust actionTime to seconds since start
				}
				else {
					log.WarnFormat("{0}: Should wait for location, but playerTransform is NULL!", name);
				}
			}
			// If the cycle object was destroyed while waiting, the action is marked done so the
			// player's sequence continues, and every remaining effect, including the special
			// action, is skipped.
			if (playerTransform == null) {
				isDone = true;
				yield break; // stop waiting
			}
			if (useReferenceType == ReferenceType.ForceLocationAtTime) { // cycle should be at next location not matter what (dirty!)
				playerTransform.position = transform.position;
			}
			if (turnDirection != MoveCycleDigitally.Direction.None) {
				// Location-based actions queue the turn at this object's position; OnlyTime queues
				// it without a position.
				if (useReferenceType != ReferenceType.OnlyTime) {
					cycleDrive.QueueTurn(turnDirection, transform.position);
				}
				else {
					cycleDrive.QueueTurn(turnDirection);
				}
			}
			if (usePowerUp != PowerUp.PowerUpType.None) {
				pData.AddPowerUp(usePowerUp);
				powerUpHandler.ActivatePowerUp(usePowerUp);
			}
			if (switchCameraScale != CameraController.CameraScale.Undefined) {
				CameraManager.Instance.CameraMainFollowSide.SetScale(switchCameraScale);
			}
		}
		// Runs whether or not a cycle exists; the cases that need one check for null. Spawn and
		// StartEngine were already handled above.
		switch (specialAction) {
		case SpecialAction.Crash:
			if (cycle != null) {
				cycle.MoveCycleDigitally.CycleCollisions.CycleCrashed(cycle.collider, null);
			}
			break;
		case SpecialAction.Screenshot:
			Application.CaptureScreenshot(HiResScreenShots.ScreenShotName(Screen.width, Screen.height));
			break;
		case SpecialAction.ScreenShotHiRes:
			HiResScreenShots hs = (HiResScreenShots)CameraManager.Instance.CameraMain.GetComponent(typeof(HiResScreenShots));
			hs.TakeHiResShot();
			break;
		case SpecialAction.GetCameraFocus:
			if (cycle != null) {
				CameraManager.Instance.StartSpectatorMode(pData, pData);
			}
			break;
		case SpecialAction.ActivateOverviewCam:
			CameraManager.Instance.CameraOverviewActivation(true, overviewCam);
			break;
		case SpecialAction.SetTimeScale:
			// Changes Unity's global time scale, so every later WaitForSeconds in all sessions
			// runs in scaled time.
			Time.timeScale = timeScale;
			break;
		case SpecialAction.EndPlaySession:
			PlaySessionManager.Instance.EndCurrentPlaySession();
			break;
		case SpecialAction.StartScreenCapture:
			throw new System.NotImplementedException("Please implement: SpecialAction.StartScreenCapture");
		}
		// Set last so PlaySession moves to the next action only after all effects have run.
		isDone = true;
	}
	
	/// <summary>
	/// Instantiates the player's vehicle prefab at this action's position and rotation and links
	/// CycleParameters and PlayerData both ways. It marks the cycle as not user-controlled and,
	/// unless AI is requested, as script-controlled, then readies physics, collisions and power-up
	/// state.
	/// </summary>
	private CycleParameters SpawnCycle(PlayerData playerData, bool useAI, bool startEngine) {
		log.DebugFormat("{0}: Spawning cycle {1}", name, playerData.PlayerName);
		Transform playerCopy = Instantiate(playerData.VehiclePrefab, transform.position, transform.rotation) as Transform;
		CycleParameters cycleParameters = playerCopy.GetComponent(typeof(CycleParameters)) as CycleParameters;
		
		GameGroupData gameGroup = GameManager.Instance.CurrentGameGroup;
		
		// Later actions of this player find the cycle through playerData.CycleParameters.
		playerData.CycleParameters = cycleParameters;
		cycleParameters.PlayerData = playerData;
		cycleParameters.PlayerData.ProactiveLevel = 0;
		cycleParameters.PlayerData.DifficultyLevel = 2;
		cycleParameters.PlayerData.GameGroup = gameGroup;
		cycleParameters.PlayerData.IsUserControlled = false;
		cycleParameters.PlayerData.IsScriptControlled = !useAI;
		
		cycleParameters.PullColorFromPlayer();
		
		playerCopy.name = string.Format("Cycle: {0}", playerData.PlayerName);
		
		cycleParameters.rigidbody.WakeUp();
		cycleParameters.moveCycleDigitally.cycleCollisions.SetReady();
		cycleParameters.MoveCycleDigitally.PowerUpHandler.isSaviorMode = false;
		
		if (startEngine) {
			cycleParameters.StartEngine();
		}
		
		return cycleParameters;
	}
}
