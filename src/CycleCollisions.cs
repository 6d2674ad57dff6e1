/*
 * Handles a cycle's trigger contacts: power-ups, plane transitions and crashes. Offline, a crash
 * is resolved at once through CycleCrashed. With an active network, the local player freezes its
 * cycle and asks the server through RPCCycleCrashed. A remote player's collision only freezes that
 * cycle for one motion delta. Both cases mark a pending crash that raises MoveCycleDigitally's
 * IgnoreLocalMotion and IgnoreServerMotion counters, which CancelPendingCrash lowers again.
 * CycleCrashed chooses a message and stat from the obstacle's components, spawns the explosion
 * with its camera and sound effects, then disables the cycle or hands the crash to the tutorial.
 * SetReady must be called before triggers or crashes have any effect.
 */
using UnityEngine;
using System.Collections;
using System.Threading;
using JCsUnityCollections;
using GameType = GUIMainConfig.GameType;

[RequireComponent (typeof (MoveCycleDigitally))]
[RequireComponent (typeof (CycleParameters))]
[RequireComponent (typeof (NetworkView))]
[AddComponentMenu("TRaceON Cycles/Cycle Collisions")]
public class CycleCollisions : MonoBehaviour {

	/// <summary>
	/// Prefab spawned at the cycle's pose when it crashes; CycleCrashed expects it to carry an
	/// AudioSource for opponent crashes.
	/// </summary>
	public Transform explosion;

	/// <summary>
	/// Replaced with the main camera's transform on each crash before it is used, so an inspector
	/// value is not kept past a crash.
	/// </summary>
	public Transform activeCamera;

	/// <summary>
	/// Gate for OnTriggerEnter and CycleCrashed, which both return early while it is false; cleared
	/// again when a crash disables the cycle.
	/// </summary>
	public bool isReady;

	MoveCycleDigitally moveCycleDigitally;

	CycleParameters cycleParameters;

	/// <summary>
	/// While true, this component holds exactly one increment on each of the two motion-ignore
	/// counters; the flag keeps CancelPendingCrash from releasing them twice.
	/// </summary>
	bool isCrashPending = false;

	bool isInPlaneTransition;

	/// <summary>
	/// Latched when a transition starts and cleared only after EndIsInPlaneTransition sees no
	/// transition through a full 0.5 s wait, giving readers a grace period after the cycle leaves a
	/// transition.
	/// </summary>
	bool wasInPlaneTransition = false;

	private static readonly JCsLogger log = new JCsLogger(typeof(CycleCollisions));


	/// <summary>
	/// Each false assignment starts a new EndIsInPlaneTransition coroutine, so several may run at
	/// once; every one of them ends by clearing the latch.
	/// </summary>
	public bool IsInPlaneTransition {
		get { return isInPlaneTransition; }
		set {
			isInPlaneTransition = value;
			if (value) {
				wasInPlaneTransition = true;
				log.DebugFormat ("Set isInPlaneTransition/wasInPlaneTransition = true ({0})", gameObject.name);
			} else {
				log.DebugFormat ("Set isInPlaneTransition = false, starting coroutine ({0})", gameObject.name);
				StartCoroutine (EndIsInPlaneTransition ());
			}
		}
	}

	public bool WasInPlaneTransition {
		get { return wasInPlaneTransition; }
	}

	public enum ExitReason {
		GameOver, CrashedOwnWall, CrashedTeamMateWall, CrashedOtherPlayerWall,
		CrashedLevelWall, CrashedOtherPlayer, ShotSelf, FellToNothing};

	/// <summary>
	/// Polls every 0.1 s until the transition ends, then waits 0.5 s and repeats if another
	/// transition began meanwhile. Example: leave at 0 s, re-enter at 0.3 s, leave at 1.0 s: the
	/// check at 0.5 s finds a transition, polling ends near 1.0 s, and the latch clears near 1.5 s.
	/// </summary>
	IEnumerator EndIsInPlaneTransition() {
		while (isInPlaneTransition) {
			yield return new WaitForSeconds (0.1f);
		}
		log.DebugFormat ("Now waiting 0.5s, isInPlaneTransition = {0}, wasInPlaneTransition = {1} ({2})", isInPlaneTransition, wasInPlaneTransition, gameObject.name);
		yield return new WaitForSeconds (0.5f);
		log.DebugFormat ("Waited 0.5s, isInPlaneTransition = {0}, wasInPlaneTransition = {1} ({2})", isInPlaneTransition, wasInPlaneTransition, gameObject.name);
		// if a plane transition has begun again after 0.5 s, loop again for
		// another 0.5, and so on
		while (isInPlaneTransition) {
			while (isInPlaneTransition) {
				yield return new WaitForSeconds (0.1f);
			}
			log.DebugFormat ("Now waiting 0.5s, isInPlaneTransition = {0}, wasInPlaneTransition = {1} ({2})", isInPlaneTransition, wasInPlaneTransition, gameObject.name);
			yield return new WaitForSeconds (0.5f);
			log.DebugFormat ("Waited 0.5s, isInPlaneTransition = {0}, wasInPlaneTransition = {1} ({2})", isInPlaneTransition, wasInPlaneTransition, gameObject.name);
		}
		log.DebugFormat ("Out of loop - isInPlaneTransition = {0}, wasInPlaneTransition = {1} ({2})", isInPlaneTransition, wasInPlaneTransition, gameObject.name);
		wasInPlaneTransition = false;
	}

	public void SetReady() {
		isReady = true;
	}

	/// <summary>
	/// Safe to cast without null checks because RequireComponent keeps both components on this
	/// GameObject.
	/// </summary>
	void Awake() {
		moveCycleDigitally = (MoveCycleDigitally)GetComponent (typeof(MoveCycleDigitally));
		cycleParameters = (CycleParameters)GetComponent (typeof(CycleParameters));
	}

	void Start () {
		// Moves this cycle's NetworkView into the current level's group, so its RPCs are grouped
		// with that level.
		if (NetworkManager.Instance != null) {
			networkView.group = NetworkManager.Instance.CurrentLevelGroup;
		}
	}

	/// <summary>
	/// Not gated by isReady, so leaving a transition or a power-up area is recorded even before the
	/// cycle is ready.
	/// </summary>
	void OnTriggerExit (Collider otherCollider) {
		if ((PlaneTransition)otherCollider.GetComponent(typeof(PlaneTransition)) != null) {
			IsInPlaneTransition = false;
		}
		// Only power-up areas need an exit notice; single power-ups are consumed when entered.
		if   ((PowerUp)otherCollider.GetComponent (typeof(PowerUp)) != null) {
			PowerUp powerUp = (PowerUp)otherCollider.GetComponent (typeof(PowerUp));
			if (powerUp.IsPowerUpArea) {
				cycleParameters.PlayerData.PowerUpAreaLeft (powerUp.powerUpType);
				powerUp.OnPowerUpAreaLeft (cycleParameters.PlayerData.IsUserControlled);
			}
		}
	}

	void OnTriggerStay (Collider otherCollider) {
		if (!isReady) {
			return;
		}
	}

	void OnTriggerEnter (Collider otherCollider) {

		if (!isReady) {
			return;
		}

			log.DebugFormat("{0}: {1} ({2}) triggered on {3} ({4})",
		                (cycleParameters.PlayerData.GameGroup == null ? "No Game Group" :
			             cycleParameters.PlayerData.GameGroup.GameGroupName), otherCollider.name,
		                otherCollider.GetInstanceID(), name, collider.GetInstanceID());

		// Picked up locally only offline; with an active network this path does nothing and
		// RPCPowerUpCollected is the way in.
		if   ((PowerUp)otherCollider.GetComponent (typeof(PowerUp)) != null) {
			if (NetworkManager.Instance == null || !NetworkManager.Instance.IsNetworkActive) {
				PowerUpCollected (otherCollider);
			}
		} else
		if ((PlaneTransition)otherCollider.GetComponent(typeof(PlaneTransition)) != null) {
			// let cycle turn around when hitting a plane transition
			log.DebugFormat("Recognized PlaneTransition");
			// Withdraws a crash reported just before the transition, so its freeze does not block
			// the turn that follows.
			CancelPendingCrash ();
			IsInPlaneTransition = true;
			moveCycleDigitally.HandleFullUpTurn();
		} else
		if (!IsInPlaneTransition && (PowerUpCollision)otherCollider.GetComponent(typeof(PowerUpCollision)) == null) {
			// Only projectiles owned by this player get past here; CycleCrashed then also requires
			// that the projectile has bounced off someone.
			if ((Projectile)otherCollider.GetComponent (typeof(Projectile)) != null) {
				Projectile projectile = (Projectile)otherCollider.GetComponent (typeof(Projectile));
				if (projectile.Owner != cycleParameters.PlayerData) {
					return;
				}
			}
			// Clears an older pending crash first so the increments below never stack.
			CancelPendingCrash ();
			if (NetworkManager.Instance == null || !NetworkManager.Instance.IsNetworkActive) {
				CycleCrashed (otherCollider, null);
			} else {
				// Local player: freeze motion and let the server decide; RPCCycleCrashed on the
				// server cancels the pending state before resolving the crash.
				if (!cycleParameters.PlayerData.IsNetworkControlled) {
					isCrashPending = true;
					moveCycleDigitally.IgnoreLocalMotion += 1;
					moveCycleDigitally.IgnoreServerMotion += 1;
					log.Debug ("Sending local crash to server");
					// The obstacle is named by its NetworkViewID, so the other collider must carry
					// a NetworkView.
					networkView.RPC("RPCCycleCrashed", RPCMode.Server, otherCollider.networkView.viewID);
				} else if (cycleParameters.PlayerData.IsNetworkControlled) {
					// delay crash for remote players: the collision caused by roll-back
					// might think a cycle has crashed into right before you even know there 
					// was such a motion coming in
					isCrashPending = true;
					moveCycleDigitally.IgnoreLocalMotion += 1;
					moveCycleDigitally.IgnoreServerMotion += 1;
					// A remote cycle's crash is never resolved here; the freeze is lifted after
					// one motion delta unless an authoritative crash arrives first.
					StartCoroutine (DelayedCancelCrash ());
				}
			}
		}
	}

	/// <summary>
	/// Waits LastTimeDelta seconds (for example 0.05 s) and then releases the freeze set in
	/// OnTriggerEnter.
	/// </summary>
	public IEnumerator DelayedCancelCrash () {
		yield return new WaitForSeconds ((float)moveCycleDigitally.LastTimeDelta);
		CancelPendingCrash ();
	}

	/// <summary>
	/// Undoes the two increments from OnTriggerEnter; on a standalone server IgnoreServerMotion
	/// stays raised.
	/// </summary>
	public void CancelPendingCrash () {
		if (isCrashPending) {
			log.DebugFormat ("Cancelled pending crash for {0}", name);
			isCrashPending = false;
			moveCycleDigitally.IgnoreLocalMotion -= 1;
			if (!NetworkManager.Instance.IsStandaloneServer) {
				moveCycleDigitally.IgnoreServerMotion -= 1;
			}
		}
	}

	[RPC]
	public void RPCPowerUpCollected (NetworkViewID viewID) {
		// Resolves the view to its collider and then follows the offline pick-up path.
		PowerUpCollected (NetworkView.Find (viewID).collider);
	}

	/// <summary>
	/// An area switches an effect on while the cycle is inside it, and OnTriggerExit switches it
	/// off. Any other power-up is added to the player, reported to the game group by instance id,
	/// announced in chat by a server or offline game outside the tutorial, and then consumed.
	/// </summary>
	public void PowerUpCollected (Collider otherCollider) {
		PowerUp powerUp = (PowerUp)otherCollider.GetComponent (typeof(PowerUp));
		if (powerUp.isPowerUpArea) {
			cycleParameters.PlayerData.PowerUpAreaEntered (powerUp.powerUpType);
			powerUp.OnPowerUpAreaEntered (cycleParameters.PlayerData.IsUserControlled);
		} else {
			cycleParameters.PlayerData.AddPowerUp (powerUp.powerUpType);
			if (cycleParameters.PlayerData.GameGroup != null) {
				cycleParameters.PlayerData.GameGroup.PowerUpCollected (otherCollider.gameObject.GetInstanceID (), otherCollider.gameObject);
			}
			log.DebugFormat ("{0} collected {1}", cycleParameters.PlayerData.PlayerName, powerUp.powerUpType.ToString ());
			if (GUIMainConfig.Instance != null && GUIMainConfig.Instance.selectedGameType != GameType.Tutorial &&
		    	NetworkManager.Instance != null && GUIChatManager.Instance != null) {
				if (NetworkManager.Instance.IsStandaloneServer || !NetworkManager.Instance.IsNetworkActive) {
					string msg = string.Format ("{0} collected {1}", 
					                    cycleParameters.PlayerData.PlayerName, 
					                    powerUp.PowerUpName);
					GUIChatManager.Instance.SendGameMessage (cycleParameters.PlayerData.GameGroup, msg);
				}
			}
			powerUp.OnPowerUpCollected ();
		}
	}
	
	[RPC]
	public void RPCCycleCrashed (NetworkViewID viewID, NetworkMessageInfo info) {
		CancelPendingCrash ();

		// CycleCrashed never reads the sender argument, so null changes nothing.
		CycleCrashed (NetworkView.Find (viewID).collider, null /* sender PlayerData */);
	}

	/// <summary>
	/// Used for obstacle collisions; falling off the level calls the three-argument form with
	/// fellIntoNothing set.
	/// </summary>
	public void CycleCrashed (Collider otherCollider, PlayerData playerSender) {
		CycleCrashed (otherCollider, playerSender, false);
	}

	public void CycleCrashed (Collider otherCollider, PlayerData playerSender, bool fellIntoNothing) {

		if (!isReady) {
			return;
		}

		CancelPendingCrash ();

		log.DebugFormat ("CycleCollisions: Collision detected {0}, {1}, {2}, {3}",
		                 transform.position, moveCycleDigitally.CurrentVelocityUp, otherCollider.gameObject.name,
		                 fellIntoNothing);

		string exitMsg = null;
		// The obstacle's type is inferred from its components, checked in order as wall, cycle and
		// projectile, with anything else counted as an arena wall.
		WallTimer wallTimer = (WallTimer)otherCollider.GetComponent (typeof(WallTimer));
		MoveCycleDigitally cycle = (MoveCycleDigitally)otherCollider.GetComponent (typeof(MoveCycleDigitally));
		Projectile projectile = (Projectile)otherCollider.GetComponent (typeof(Projectile));

		// The cycle keeps touching its own current or previous wall segment, so such a contact is
		// only logged and announced, never fatal.
		if (wallTimer != null && wallTimer.OwnerPlayer.Equals(cycleParameters.PlayerData)) {
			if (wallTimer.Equals(wallTimer.owner.CurrentWallTimer) || wallTimer.Equals(wallTimer.owner.PreviousWallTimer)) {
				exitMsg = string.Format ("Ignoring {0} colliding with current trace-wall after {1} seconds", wallTimer.OwnerPlayer.PlayerName,
				                 		cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString ("0"));
				log.Warn (exitMsg);
				if (isReady && NetworkManager.Instance != null) {
					if (NetworkManager.Instance.IsStandaloneServer || !NetworkManager.Instance.IsNetworkActive) {
						GUIChatManager.Instance.SendGameMessage (cycleParameters.PlayerData.GameGroup, exitMsg);
					}
				}
				return;
			}
		}

		// A projectile that has not yet bounced off another player is harmless to its owner.
		if (projectile != null) {
			if (projectile.LastBouncedPlayer == null) {
				return;
			}
		}

		if (isReady && GUIMainConfig.Instance.selectedGameType == GameType.Tutorial && projectile != null &&
		    projectile.LastBouncedPlayer != null) {
			TutorialStateManager.Instance.InstantKarma();
		}

		string killerName;
		PlayerData cyclePlayerData;

		// In the tutorial, messages and stats are produced only for a fall.
		if (GUIMainConfig.Instance.selectedGameType != GameType.Tutorial || fellIntoNothing) {

			if (fellIntoNothing) {
				if (GUIMainConfig.Instance.selectedGameType != GameType.Tutorial) {
					exitMsg = string.Format ("{0} fell to Nirvana after {1} seconds", cycleParameters.PlayerData.PlayerName,
						                 cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString ("0"));
					cycleParameters.PlayerData.Stats.AddSuicide ();
				} else {
					exitMsg = string.Format ("Ooops - that should never happen. {0}, please exit the tutorial and file a bug report!", 
					                         cycleParameters.PlayerData.PlayerName);
				}
			} else if (wallTimer != null) {
				killerName = wallTimer.OwnerPlayer.PlayerName;
				if (wallTimer.OwnerPlayer.Equals (cycleParameters.PlayerData)) {
					exitMsg = string.Format ("{0} crashed into his own trace-wall after riding for {1} seconds", cycleParameters.PlayerData.PlayerName,
				                         	cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString ("0"));
					cycleParameters.PlayerData.Stats.AddSuicide ();
				} else {
					// Credit for a wall kill goes only to a wall owner who is still alive.
					if (wallTimer.OwnerPlayer.IsAlive) {
						wallTimer.OwnerPlayer.Stats.AddWallVictim ();
					}
					exitMsg = string.Format ("{0} crashed into trace-wall of {1} after riding for {2} seconds", cycleParameters.PlayerData.PlayerName,
					                     killerName, cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString ("0"));
				}
			} else if (cycle != null) {
				cycleParameters.PlayerData.Stats.AddKamikazeCrash ();
				cyclePlayerData = cycle.CycleCollisions.cycleParameters.PlayerData;
				exitMsg = string.Format ("{0} crashed right into {1} after riding for {2} seconds", cycleParameters.PlayerData.PlayerName, 
				                         cyclePlayerData.PlayerName, cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString ("0"));
			} else if (projectile != null) {
				if (projectile.LastBouncedPlayer != null) {
					cycleParameters.PlayerData.Stats.AddShotSelf ();
					exitMsg = string.Format ("{0} had a taste of instant Karma trying to shoot {1} and has his/her cycle explode running into his hown projectile after {2} seconds", 
		                        		cycleParameters.PlayerData.PlayerName, projectile.LastBouncedPlayer.PlayerName,
					    				cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString("0"));
				} else {
					log.ErrorFormat ("{0} collided with his own projectile before it hit another tracer (should not happen!)", 
			                 cycleParameters.PlayerData.PlayerName);
				}
			} else {
				cycleParameters.PlayerData.Stats.AddNoRespectCrash ();
				exitMsg = string.Format ("Poor {0} did not respect the arena walls after riding for {1} seconds", cycleParameters.PlayerData.PlayerName, 
				                         cycleParameters.PlayerData.GameGroup.TimePlayingInGame.ToString ("0"));
			}

			log.Info (exitMsg);

			if (isReady && NetworkManager.Instance != null && GUIChatManager.Instance != null) {
				if (NetworkManager.Instance.IsStandaloneServer || !NetworkManager.Instance.IsNetworkActive) {
					GUIChatManager.Instance.SendGameMessage (cycleParameters.PlayerData.GameGroup, exitMsg);	
				}
			}
		}

		// A user's tutorial crash into a wall or cycle is handed to TutorialStateManager instead
		// of disabling the cycle; falls and projectiles end the normal way.
		bool restartTutorial = GUIMainConfig.Instance.selectedGameType == GameType.Tutorial &&
			cycleParameters.PlayerData.IsUserControlled && !fellIntoNothing && projectile == null;

		if (GUIMainConfig.Instance.selectedGameType != GameType.Tutorial) {
			cycleParameters.PlayerData.IsAlive = false;
			if (cycleParameters.PlayerData.GameGroup != null) {
				cycleParameters.PlayerData.Stats.AddPlayTime (cycleParameters.PlayerData.GameGroup.TimePlayingInGame);
			}
		}

		// Effects run only on instances that render, not on a standalone server.
		if (isReady && NetworkManager.Instance != null && !NetworkManager.Instance.IsStandaloneServer) {
			activeCamera = CameraManager.Instance.CameraMain.transform;
			Transform explosionObject = 
				(Transform)Instantiate (explosion, transform.position, transform.rotation);
			StartCoroutine (CheckExplosionActive (explosionObject, cycleParameters.PlayerData.IsUserControlled, restartTutorial));	
			
			ExplosionCamera explosionCamera = (ExplosionCamera)activeCamera.GetComponent(typeof(ExplosionCamera));
			
			if (!cycleParameters.PlayerData.IsUserControlled) {
				CameraController cc = CameraManager.Instance.CameraMainFollowSide;
				if (cc.target == null) {
					log.InfoFormat("Ignoring effects, because camera is not active!");
				} else {
					float dist = Vector3.Distance(cc.target.transform.position, explosionObject.transform.position);
					// Volume falls with distance from the followed target: 40 units gives 20/40.1,
					// about 0.5; 10 units gives about 1.98, clamped to 0.8; 3000 units is clamped
					// up to 0.01.
					float volume = Mathf.Clamp((20.0f / (dist+0.1f)), 0.01f, 0.8f);
					AudioSource audioSource = (AudioSource)explosionObject.GetComponent(typeof(AudioSource));
					audioSource.volume = volume;
					audioSource.pitch = Random.Range(0.8f, 1.2f);
					
					float effect;
					// The shake strength is continuous at 50 units. Beyond it the range is 0.35 to
					// 1.0: 100 units gives about 2.0, clamped to 1.0, and 800 units gives 0.25,
					// raised to 0.35. Nearer, the range is 1.0 to 1.5: 20 units gives about 1.99,
					// clamped to 1.5.
					if (dist > 50.0f) {
						effect = Mathf.Clamp((200.0f / (dist+0.1f)), 0.35f, 1.0f);
					} else {
						effect = Mathf.Clamp((40.0f / (dist+0.1f)), 1.0f, 1.5f);
					}
					explosionCamera.ExplodeOpponent(effect);
					log.DebugFormat("Distance to explosion {0}, using sound factor {1}, effect factor {2}",
					                dist, volume, effect);
				}
			} else {
				// For the player's own crash, the follow camera is retargeted to the explosion
				// outside the tutorial.
				explosionCamera.ExplodeSelf(true);
				if (GUIMainConfig.Instance.selectedGameType != GameType.Tutorial) {
					CameraController cc = CameraManager.Instance.CameraMainFollowSide;
					cc.target = explosionObject;
					cc.moveCycleDigitally = null;  // don't follow a dieing cycle in case of network play
					cc.ExplosionCameraScale();
				}
			}
		} else if (!isReady) {
			log.WarnFormat ("Entered CycleCollisions with isReady = false, {0}!", gameObject.name);
		}
		// Walls are removed in every case; the second flag is true only for the user's cycle in
		// the tutorial.
		moveCycleDigitally.RemoveWalls (true, GUIMainConfig.Instance.selectedGameType == GameType.Tutorial
			&& cycleParameters.PlayerData.IsUserControlled);


	
		if (restartTutorial) {
			// Now handled by the Game State Engine
			TutorialStateManager.Instance.RegisterCrash();
		} else {
			// These counters are never lowered here, and clearing isReady makes any later
			// CycleCrashed call return at once.
			moveCycleDigitally.IgnoreLocalMotion += 1;	// don't let the user move anymore
			moveCycleDigitally.IgnoreServerMessages += 1;	// ignore server motions after crashing
			moveCycleDigitally.enabled = false;
			isReady = false;
			this.enabled = false;	// disable collision detection
			cycleParameters.cycleModelHi.SetActiveRecursively (false);
			cycleParameters.cycleModelLo.SetActiveRecursively (false);
		}
	}

	/// <summary>
	/// Blocks the calling thread for one second before destroying this cycle's GameObject.
	/// </summary>
	public void DestroyCycleAfterDelay () {
		// moved into a function to have this code on the same
		// thread as TcpClient...send() for network play
		// TcpClient.send() looks like an infinite loop for the client
		// who sended the collsion, not for the others
		Thread.Sleep (1000);
		Destroy (this.gameObject);
	}

	/// <summary>
	/// Counts the explosion in GUIPerformance while it lasts. Polls every 0.2 s until the explosion
	/// object is gone or 4 s of unscaled time have passed, then uncounts it and destroys the cycle
	/// unless dontDestroy is set for a tutorial restart. Disabling this component at the end of
	/// CycleCrashed does not stop the coroutine, so the destroy still happens.
	/// </summary>
	public IEnumerator CheckExplosionActive (Transform explosionObject, bool isSelfExplosion, bool dontDestroy) {
		GUIPerformance.Instance.ChangeExplosionCount (true);
		if (isSelfExplosion) {
			GUIPerformance.Instance.IsSelfExplosion = true;
		}
		float timeStartExplosion = Time.realtimeSinceStartup;
		while (explosionObject != null && Time.realtimeSinceStartup - timeStartExplosion < 4.0f) {	// #max explosion time
			yield return new WaitForSeconds(0.2f);
		}
		GUIPerformance.Instance.ChangeExplosionCount (false);
		if (isSelfExplosion) {
			GUIPerformance.Instance.IsSelfExplosion = false;
		}
		if (!dontDestroy && gameObject != null) {
			Destroy (gameObject);
		}
	}

}
