/*
 * Turns a player's stored power-ups into effects on one vehicle: speed changes, jumps and falls,
 * wall removal, the overview map, smoke, shot walls and bullet time. Each public trigger checks
 * the player's count for its type, then applies the effect locally through an RPC-marked method,
 * or sends a request to the server when networking is active. The local apply methods spend the
 * power-up through UsePowerUp, which also restarts the savior-mode timer. Jump state is shared
 * with the movement component: RPCJump sets upward speed and isJumping, HandleJump applies gravity
 * each step, and RPCJumpLanded ends the jump and undoes the jump's audio changes.
 */
using UnityEngine;
using System.Collections;
using ValnoLor.Unity.Collections;
using System;
using System.Collections.Generic;

public class PowerUpHandler : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(PowerUpHandler));

    public bool immediateTurns = true;
    public float turnDelaySeconds = 0.2f;
    public float maxSpeed = 80;
    public float standardGameVelocity = 40;
    public float speedUpAmount = 8;
    public float speedUpTime = 4;
    public float slowDownAmount = 15;
    public float slowDownTime = 3;
    public float jumpImpulse = 20;
    public float jumpSlowDown = 20;
    public float gravity = 15;
    public float jumpImpulseStartFalling = 5;
    public float speedExplosionVelocity = 100;
    public float jumpManuallyTime = 3;
    public float smokeDuration = 10f;
    /// <summary>
    /// Engine pitches saved by RPCChangeSpeedStart and restored by RPCChangeSpeedEnd, most recent
    /// first.
    /// </summary>
    public JCsStack<float> pitches = new JCsStack<float>(5);

    public bool blockPowerUpsWhileJumping = true;
    public bool blockTurnsWhileJumping = true;
    public bool blockUpTurns = true;
    public bool blockDownTurns = true;
    public bool blockTiltTurns = true;
    /// <summary>
    /// Minimum real-time seconds since the last use or grant before savior mode refills empty
    /// power-up types.
    /// </summary>
    public float saviorModePowerUpTime = 1;
    public float saviorModePowerUpCheckTime = 0.2f;

    public MoveCycleDigitally moveCycleDigitally;
    public CycleParameters cycleParameters;

    public Transform projectile;
    public bool ImmediateTurns { get { return immediateTurns; } }


    public float TurnDelaySeconds { get { return turnDelaySeconds; } }

    public float StandardGameVelocity { get { return standardGameVelocity; } }

    public float Gravity { get { return gravity; } set { gravity = value; } }

    public bool BlockTurnsWhileJumping { get { return blockTurnsWhileJumping; } }

    public bool BlockUpTurns { get { return blockUpTurns; } }

    public bool BlockDownTurns { get { return blockDownTurns; } }

    public bool BlockTiltTurns { get { return blockTiltTurns; } }

    public bool IsMissileTracer { get { return isMissileTracer; } }

    public bool IsSaviorMode { get { return isSaviorMode; } }

    public GameGroupData GameGroup { get { return cycleParameters.PlayerData.GameGroup; } }

    public ParticleEmitter jumpTrail;
    public bool jumpManually = false;
    private bool isJumping;
    private bool isJumpingManually;
    public AudioSource jumpSound;
    public AudioSource smokeSound;
    public ParticleEmitter smokeGenerator;
    public bool allowShootWallAndBulletTime = false;
    public bool allowJumpsWhileJumping = false;
    public bool IsJumping { get { return isJumping; } }
    public bool IsJumpingManually { get { return isJumpingManually; } }

    public bool isMissileTracer;
    public bool isSaviorMode;
    /// <summary>
    /// Real time (Time.realtimeSinceStartup) of the last use or savior grant, so bullet time's time
    /// scale does not stretch the refill wait.
    /// </summary>
    private float lastSaviorPowerUpTime;

    /// <summary>
    /// Engine volume saved when the local player's jump starts and restored on landing.
    /// </summary>
    private float engineSoundVolume;
    private AudioSource engineSound;

    private Transform myTransform;
    private Transform referenceTransform;
    /// <summary>
    /// Inverted layer mask used by every ground raycast in this class.
    /// </summary>
    private int ignoreRaycastMask;

    void Awake() {
        engineSound = (AudioSource)GetComponent(typeof(AudioSource));
        cycleParameters = (CycleParameters)GetComponent(typeof(CycleParameters));
        myTransform = transform;
        // moveCycleDigitally must already be assigned before Awake, since its reference object is
        // read here.
        referenceTransform = moveCycleDigitally.ReferenceObject.transform;
        // Sets one bit for each of the four named layers; the complement taken below makes
        // raycasts hit every layer except these.
        ignoreRaycastMask = (1 <<
                LayerMask.NameToLayer("Vehicles")) |
            (1 << LayerMask.NameToLayer("PlaneTransitions")) |
            (1 << LayerMask.NameToLayer("PowerUps")) |
            (1 << LayerMask.NameToLayer("VehicleWalls"));
        log.DebugFormat("Checking for layer mask: {0} ({1})", ignoreRaycastMask, LayerMask.NameToLayer("MapInvisible"));
        ignoreRaycastMask = ~ignoreRaycastMask;
    }

    void Start() {
        StartCoroutine(SaviorPowerUps());
    }

    /// <summary>
    /// Every saviorModePowerUpCheckTime seconds, grants one of each type whose count is zero, but
    /// only in savior mode and once saviorModePowerUpTime has passed since the last reset. With 0.2
    /// and 1, a power-up used at t=10 is refilled at the first check at or after t=11. The time
    /// test sits before the loop, so one pass refills every empty type even though each grant
    /// resets the timer.
    /// </summary>
    public IEnumerator SaviorPowerUps() {
        PlayerData playerData = cycleParameters.PlayerData;
        while (true) {
            yield return new WaitForSeconds(saviorModePowerUpCheckTime);
            if (!isSaviorMode || Time.realtimeSinceStartup - lastSaviorPowerUpTime < saviorModePowerUpTime) {
                continue;
            }
            foreach (PowerUp.PowerUpType type in Enum.GetValues(typeof(PowerUp.PowerUpType))) {
                if (playerData.PowerUpCount(type) == 0) {
                    playerData.AddPowerUp(type);
                    ResetSaviorPowerUpTime();
                }
            }
        }
    }

    /// <summary>
    /// Spends one power-up and restarts the savior timer, so a refill waits a full interval after
    /// any use.
    /// </summary>
    public void UsePowerUp(PowerUp.PowerUpType type) {
        cycleParameters.PlayerData.UsePowerUp(type);
        ResetSaviorPowerUpTime();
    }

    /// <summary>
    /// Routes a type to its trigger; types not listed do nothing. SpeedUp and SlowDown share
    /// ChangeSpeed, which picks amount and duration from the type.
    /// </summary>
    public void ActivatePowerUp(PowerUp.PowerUpType type) {
        switch (type) {
            case PowerUp.PowerUpType.DropWall:
                DropWall();
                break;
            case PowerUp.PowerUpType.Jump:
                Jump();
                break;
            case PowerUp.PowerUpType.Map:
                ShowMap();
                break;
            case PowerUp.PowerUpType.ShootWall:
                ShootWall();
                break;
            case PowerUp.PowerUpType.SloMo:
                StartBulletTime();
                break;
            case PowerUp.PowerUpType.Smoke:
                StartSmoke();
                break;
            case PowerUp.PowerUpType.SpeedUp:
            case PowerUp.PowerUpType.SlowDown:
                ChangeSpeed(type);
                break;
        }
    }

    public void ResetSaviorPowerUpTime() {
        lastSaviorPowerUpTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Offline, the power-up is spent here and the time manager's coroutine starts bullet time; a
    /// networked client only sends a request, and a standalone server does nothing here.
    /// </summary>
    public void StartBulletTime() {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.SloMo) > 0) {
            if (!NetworkManager.Instance.IsNetworkActive) {
                RPCBulletTimeUsed();
                StartCoroutine(cycleParameters.PlayerData.GameGroup.TimeManager.RPCServerStartBulletTime());
            } else if (!NetworkManager.Instance.IsStandaloneServer) {
                networkView.RPC("RPCStartBulletTimeServer", RPCMode.Server);
            }
        }
    }

    [RPC]
    public void RPCStartBulletTimeServer(NetworkMessageInfo info) {
    }

    [RPC]
    public void RPCBulletTimeUsed() {
        UsePowerUp(PowerUp.PowerUpType.SloMo);
    }

    /// <summary>
    /// Unlike the other triggers, this one also handles a missing NetworkManager, treating it as
    /// offline. The offline path checks the count inside RPCRemoveWalls.
    /// </summary>
    public void DropWall() {
        if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive) {
            if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.DropWall) > 0) {
                networkView.RPC("RPCRemoveWallsServer", RPCMode.Server);
            }
        } else {
            RPCRemoveWalls();
        }
    }

    [RPC]
    public void RPCRemoveWallsServer(NetworkMessageInfo info) {
    }

    [RPC]
    public void RPCRemoveWalls() {
        // The count is checked again because this RPC can be invoked without going through
        // DropWall.
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.DropWall) > 0) {
            UsePowerUp(PowerUp.PowerUpType.DropWall);
            moveCycleDigitally.RemoveWalls(false, true);
        }
    }

    /// <summary>
    /// Offline, the power-up is spent and the map shown at once, as if the server had acknowledged
    /// it.
    /// </summary>
    public void ShowMap() {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.Map) > 0) {
            if (NetworkManager.Instance.IsNetworkActive) {
                networkView.RPC("RPCShowMapUsedServer", RPCMode.Server);
            } else {
                RPCShowMapUsed();
                RPCShowMapServerAcknowledged(true);
            }
        }
    }

    [RPC]
    public void RPCShowMapUsedServer(NetworkMessageInfo info) {
    }

    [RPC]
    public void RPCShowMapServerAcknowledged(bool isAcknowledged) {
        // A false acknowledgement hides the map camera; the target is set in both cases.
        CameraManager.Instance.CameraMap.gameObject.active = isAcknowledged;

        MapCamController mapCamController = (MapCamController) CameraManager.Instance.CameraMap.GetComponent(typeof(MapCamController));
        mapCamController.target = cycleParameters.cameraReference;
    }

    [RPC]
    public void RPCShowMapUsed() {
        UsePowerUp(PowerUp.PowerUpType.Map);
    }

    /// <summary>
    /// The count is checked before the speed limits; a refused change costs nothing.
    /// </summary>
    public void ChangeSpeed(PowerUp.PowerUpType speedChange) {
        if (cycleParameters.PlayerData.PowerUpCount(speedChange) > 0) {
            if (!IsSpeedChangeAllowed(speedChange)) {
                return;
            }
            if (NetworkManager.Instance.IsNetworkActive) {
                networkView.RPC("RPCChangeSpeedServer", RPCMode.Server, (int) speedChange);
            } else {
                RPCUseChangeSpeedPowerUp((int) speedChange);
                StartCoroutine(ChangeSpeedServer(speedChange));
            }
        }
    }

    [RPC]
    public void RPCUseChangeSpeedPowerUp(int speedChangePowerUpType) {
        UsePowerUp((PowerUp.PowerUpType) speedChangePowerUpType);
    }

    [RPC]
    public void RPCChangeSpeedServer(int speedChangePowerUpType, NetworkMessageInfo info) {
    }

    private bool IsSpeedChangeAllowed(PowerUp.PowerUpType speedChange) {
        // Slow down is refused below slowDownAmount + 2, so speed stays at least 2 afterward: with
        // 15, any speed under 17 is refused. Speed up is refused if the result would pass
        // maxSpeed: at 75, 75 + 8 = 83 > 80 is refused, while 40 + 8 = 48 is allowed.
        if (speedChange == PowerUp.PowerUpType.SlowDown && moveCycleDigitally.CurrentVelocity < slowDownAmount + 2) {
            return false;
        }
        if (speedChange == PowerUp.PowerUpType.SpeedUp && moveCycleDigitally.CurrentVelocity + speedUpAmount > maxSpeed) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Applies a signed change, waits speedTime seconds of session time through the time manager,
    /// then subtracts the same amount. Speed up at 40 gives 48 for 4 session seconds, then
    /// subtracts the 8 again.
    /// </summary>
    public IEnumerator ChangeSpeedServer(PowerUp.PowerUpType speedChange) {
        float changeAmount = 0;
        float speedTime = 0;
        switch (speedChange) {
            case PowerUp.PowerUpType.SpeedUp:
                changeAmount = speedUpAmount;
                speedTime = speedUpTime;
                break;
            case PowerUp.PowerUpType.SlowDown:
                changeAmount = -slowDownAmount;
                speedTime = slowDownTime;
                break;
        }
        RPCChangeSpeedStart(changeAmount);
        IEnumerator enumerator = GameGroup.TimeManager.WaitForSecondsSessionTime(speedTime);
        // Forwards each value the inner enumerator yields, so this coroutine waits exactly as long
        // as the session-time wait.
        while (enumerator.MoveNext()) {
            yield return enumerator.Current;
        }
        RPCChangeSpeedEnd(changeAmount);
    }

    [RPC]
    public void RPCChangeSpeedStart(float changeAmount) {
        // Pitch moves by 1% of the change: +8 gives +0.08, a slow down of 15 gives -0.15.
        moveCycleDigitally.CurrentVelocity += changeAmount;
        pitches.Push(engineSound.pitch);
        engineSound.pitch += changeAmount * 0.01f;
    }

    [RPC]
    public void RPCChangeSpeedEnd(float changeAmount) {
        moveCycleDigitally.CurrentVelocity -= changeAmount;
        // Restores the pitch most recently pushed by RPCChangeSpeedStart.
        engineSound.pitch = pitches.Pop();
    }

    /// <summary>
    /// When networked, the jump is applied locally at once and then reported to the server with the
    /// same position. Server motion is ignored meanwhile.
    /// </summary>
    public void Jump() {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.Jump) > 0) {
            if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive) {
                // A counter rather than a flag, so overlapping jumps or falls each hold it for
                // their own second.
                moveCycleDigitally.IgnoreServerMotion += 1;
                StartCoroutine(CountdownServerMotion());
                RPCJump(myTransform.position, 0, false, new NetworkMessageInfo());
                networkView.RPC("RPCJumpServer", RPCMode.Server, myTransform.position, false);
            } else {
                RPCJump(myTransform.position, 0, false, new NetworkMessageInfo());
            }
        }
    }

    /// <summary>
    /// WaitForSeconds runs on scaled game time, so bullet time lengthens this hold.
    /// </summary>
    private IEnumerator CountdownServerMotion() {
        yield return new WaitForSeconds(1.0f);
        moveCycleDigitally.IgnoreServerMotion -= 1;
    }

    /// <summary>
    /// Same path as Jump but with justFall set, so no power-up is needed or spent and the smaller
    /// falling impulse is used.
    /// </summary>
    private void StartFalling() {
        if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive) {
            moveCycleDigitally.IgnoreServerMotion += 1;
            StartCoroutine(CountdownServerMotion());
            RPCJump(myTransform.position, 0, true, new NetworkMessageInfo());
            networkView.RPC("RPCJumpServer", RPCMode.Server, myTransform.position, true);
        } else {
            RPCJump(myTransform.position, 0, true, new NetworkMessageInfo());
        }
    }

    [RPC]
    public void RPCJumpServer(Vector3 positionAtJump, bool justFall, NetworkMessageInfo info) {
    }

    private float jumpManuallyEndsTime;
    /// <summary>
    /// Goes negative once the manual jump has ended.
    /// </summary>
    public float JumpingManuallyRemainingTime { get { return jumpManuallyEndsTime - Time.realtimeSinceStartup; } }

    /// <summary>
    /// A real jump spends one Jump power-up and returns early when none is left; a fall spends
    /// nothing. The vehicle is snapped to the given position before its wall and turn state are
    /// updated, so local and remote copies start from the same point.
    /// </summary>
    [RPC]
    public void RPCJump(Vector3 positionAtJump, float serverTimeDelta, bool justFall, NetworkMessageInfo info) {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.Jump) > 0 && !justFall) {
            UsePowerUp(PowerUp.PowerUpType.Jump);
        } else if (!justFall) {
            return;
        }

        myTransform.position = positionAtJump;
        moveCycleDigitally.UpdateWallSize(true);
        moveCycleDigitally.RPCHandleTurn(referenceTransform.position, referenceTransform.rotation, false);
        log.DebugFormat("RPCJump() - now starting jump jumpManually = {0}, justFall = {1}, position = {2}", jumpManually, justFall, transform.position);
        if (jumpManually && !justFall) {
            // Elapsed time is message latency scaled by the time manager plus the server's delta;
            // anything over 4 seconds is treated as 0. With a delta of 0.5 and jumpManuallyTime 3,
            // the hover ends 2.5 seconds from now.
            double timeDelta = (Network.time - info.timestamp) * GameGroup.TimeManager.TimeScale + serverTimeDelta;
            if (timeDelta > 4) { // clamp unreasonable values
                timeDelta = 0;
            }
            float endsDelta = (float) (jumpManuallyTime - timeDelta);
            jumpManuallyEndsTime = Time.realtimeSinceStartup + endsDelta;

            isJumpingManually = true;
            // A manual jump lifts the vehicle 0.25 units and holds zero vertical speed; HandleJump
            // skips gravity until the countdown ends.
            transform.Translate(0, 0.25f, 0);
            moveCycleDigitally.CurrentVelocityUp = 0;
            log.DebugFormat("Starting manual Jump {0}, {1}", transform.position, moveCycleDigitally.CurrentVelocityUp);
            StartCoroutine(CountDownJumpManuallyTime());
        } else {
            // Full jumps start upward at jumpImpulse (20), falls at jumpImpulseStartFalling (5).
            moveCycleDigitally.CurrentVelocityUp = !justFall ? jumpImpulse : jumpImpulseStartFalling;
        }
        // Forward speed drops by jumpSlowDown: 40 becomes 20. RPCJumpLanded sets it back to
        // standardGameVelocity.
        moveCycleDigitally.CurrentVelocity -= jumpSlowDown;
        isJumping = true;

        // For the local player only, the music volume is saved in SoundManager and lowered to 0.3,
        // and the engine is turned down to 0.01; both are restored on landing.
        if (GameManager.Instance != null && (GameManager.Instance.PlayerSelfData.Equals(cycleParameters.PlayerData))) {
            LevelData levelData = cycleParameters.PlayerData.GameGroup.CurrentLevel;
            LevelStatus levelStatus = LevelStatus.GetLevelByData(levelData);
            AudioSource audioSource = levelStatus.audio;
            if (audioSource == null) {
                audioSource = MusicManager.Instance.CurrentTrackAudioSource;
            }

            SoundManager.Instance.musicVolume = audioSource.volume;
            audioSource.volume = 0.3f;

            engineSoundVolume = engineSound.volume;
            engineSound.volume = 0.01f;
            SoundManager.Instance.PlayEffect(jumpSound);
        } else if (NetworkManager.Instance.IsNetworkActive) {
            // On remote cycles the missed flight is caught up: half the gravity is applied before
            // moving and half after, a midpoint step. With timeDelta 0.2, gravity 15 and upward
            // speed 20: speed 18.5, rise 3.7, then 17. A zero timestamp marks a local call, so only
            // serverTimeDelta counts.
            double timeDelta = (info.timestamp > 0) ? (Network.time - info.timestamp) * GameGroup.TimeManager.TimeScale + serverTimeDelta : serverTimeDelta;
            if (!IsJumpingManually) {
                moveCycleDigitally.CurrentVelocityUp -= gravity * (float) timeDelta * 0.5f;
            }
            double distanceYDelta = (!IsJumpingManually) ? moveCycleDigitally.CurrentVelocityUp * timeDelta : 0;
            // Forward catch-up uses the already reduced speed: 20 units per second over 0.2
            // seconds moves 4 units.
            double distanceXDelta = moveCycleDigitally.CurrentVelocity * timeDelta;
            myTransform.Translate(0, (float) distanceYDelta, (float) distanceXDelta);

            if (!IsJumpingManually) {
                moveCycleDigitally.CurrentVelocityUp -= gravity * (float) timeDelta * 0.5f;
            }
        }
    }

    /// <summary>
    /// Polls each fixed update until the end time in real time, then starts a gentle fall with
    /// upward speed jumpImpulseStartFalling.
    /// </summary>
    public IEnumerator CountDownJumpManuallyTime() {
        log.InfoFormat("Waiting for: {0} ({1}, {2})", jumpManuallyEndsTime - Time.realtimeSinceStartup, jumpManuallyEndsTime, Time.realtimeSinceStartup);
        while (jumpManuallyEndsTime > Time.realtimeSinceStartup) {
            yield return new WaitForFixedUpdate();
        }
        log.InfoFormat("Now falling: {0} ({1}, {2})", jumpManuallyEndsTime - Time.realtimeSinceStartup, jumpManuallyEndsTime, Time.realtimeSinceStartup);
        moveCycleDigitally.CurrentVelocityUp = jumpImpulseStartFalling;
        isJumpingManually = false;
        // An extra 0.3-unit lift before gravity takes over again.
        transform.Translate(0, 0.3f, 0);
    }

    /// <summary>
    /// Only tests while not jumping and not in a plane transition. The ray starts 0.1 above the
    /// pivot and reaches 0.5, so ground up to 0.4 below the pivot counts. Returns true whenever no
    /// ground is found, whether or not a fall was started.
    /// </summary>
    public bool CheckIsFalling(bool startFallingIfHasNoGround) {
        if (!isJumping && !moveCycleDigitally.cycleCollisions.WasInPlaneTransition) {
            log.DebugFormat("CheckIsFalling({0}) ({1})", startFallingIfHasNoGround, gameObject.name);
            float raycastLength = 0.5f;
            if (!Physics.Raycast(transform.position + transform.up * 0.1f, -transform.up, raycastLength, ignoreRaycastMask)) {
                log.DebugFormat("{0} might start to fall: {1}!", gameObject.name, myTransform.position);
                if (startFallingIfHasNoGround) {
                    log.WarnFormat("{0} starts to fall!", gameObject.name);
                    StartFalling();
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Called by the movement code with its vertical speed by reference; does nothing unless a jump
    /// or fall is running.
    /// </summary>
    public void HandleJump(float myDeltaTime, ref float currentVelocityUp) {
        if (!IsJumping) {
            return;
        }
        if (!isJumpingManually) {
            currentVelocityUp -= gravity * myDeltaTime;
            // An exact zero at the apex is nudged negative so the descent branch below runs on
            // that step.
            if (currentVelocityUp == 0) {
                currentVelocityUp = -0.00001f;
            }
        }
        if (currentVelocityUp < 0 && !isJumpingManually) {
            // Falling faster than speedExplosionVelocity crashes the vehicle. From an upward speed
            // of 20 with gravity 15, reaching -100 takes 8 seconds. Only an offline game or a
            // standalone server decides the crash; clients just stop processing the step.
            if (currentVelocityUp < -speedExplosionVelocity) {
                CycleCollisions cycleCollisions = (CycleCollisions) GetComponent(typeof(CycleCollisions));
                if (NetworkManager.Instance == null || !NetworkManager.Instance.IsNetworkActive || NetworkManager.Instance.IsStandaloneServer) {
                    cycleCollisions.CycleCrashed(collider, null, true);
                }
                return;
            }
            RaycastHit hit;
            // Probe length is twice this step's drop: falling at 10 with a step of 0.02 gives 0.4.
            float delta = 2.0f * myDeltaTime * Mathf.Abs(currentVelocityUp);

            // Debug aid only: draws a ray 40 times the probe length, red when it hits.
            if (log.IsDebugEnabled) {
                Color color = Color.white;
                if (Physics.Raycast(transform.position, -transform.up, out hit, 40.0f * delta, ignoreRaycastMask)) {
                    color = new Color(1, 0, 0);
                }
                Debug.DrawRay(transform.position, -(transform.up * 40.0f * delta), color);
            }
            if (Physics.Raycast(transform.position, -transform.up, out hit, delta, ignoreRaycastMask)) {
                // Landing needs the hit within the probe and ground within the same length 3 units
                // ahead, so the front is also over a surface.
                if (hit.distance < delta && Physics.Raycast(transform.position + 3.0f * transform.forward, -transform.up, delta, ignoreRaycastMask)) {
                    log.DebugFormat("Hit {0}, which has layer mask {1} (Default is: {2}, this is: {3})",
                        hit.collider.gameObject.name,
                        hit.collider.gameObject.layer,
                        LayerMask.NameToLayer("Default"),
                        LayerMask.LayerToName(hit.collider.gameObject.layer));
                    // Passing hit.distance lets RPCJumpLanded drop the vehicle onto the surface.
                    RPCJumpLanded(myTransform.position, hit.distance);
                    // Offline only; the turn update needs an existing NetworkManager.
                    if (NetworkManager.Instance != null && !NetworkManager.Instance.IsNetworkActive) {
                        moveCycleDigitally.RPCHandleTurn(referenceTransform.position, referenceTransform.rotation, true);
                    }
                } else if (!CheckSolidGround(collider)) {
                    log.DebugFormat("{0} is not solid ground... {1}, ignoreRaycastMask = {2}; {3}",
                        collider.gameObject.name,
                        LayerMask.LayerToName(collider.gameObject.layer),
                        ignoreRaycastMask,
                        ignoreRaycastMask & (1 << collider.gameObject.layer));
                } else {
                    log.DebugFormat("Hit - but not registering: {0}, which has layer mask {1} (Default is: {2}, this is: {3})",
                        hit.collider.gameObject.name,
                        hit.collider.gameObject.layer,
                        LayerMask.NameToLayer("Default"),
                        LayerMask.LayerToName(hit.collider.gameObject.layer));
                }
            }
        }
    }

    private bool CheckSolidGround(Collider collider) {
        return collider.GetComponent(typeof(PowerUp)) == null
            && collider.GetComponent(typeof(PowerUpCollision)) != null
            && collider.GetComponent(typeof(WallTimer)) != null
            && collider.GetComponent(typeof(MoveCycleDigitally)) != null
            && collider.GetComponent(typeof(PlaneTransition)) != null;
    }

    /// <summary>
    /// Ends a jump: clears isJumping, restores standard speed, zeroes vertical speed and moves down
    /// by the given distance to touch the ground.
    /// </summary>
    [RPC]
    public void RPCJumpLanded(Vector3 lastPosition, float distance) {
        isJumping = false;
        myTransform.position = lastPosition;
        moveCycleDigitally.CurrentVelocity = standardGameVelocity;
        moveCycleDigitally.CurrentVelocityUp = 0;
        myTransform.Translate(0, -distance, 0);
        log.DebugFormat("Landed jump, current position: {0}", myTransform.position);

        // For the local player only, releases the jump camera and restores the music and engine
        // volumes saved in RPCJump.
        if (GameManager.Instance != null && (GameManager.Instance.PlayerSelfData.Equals(cycleParameters.PlayerData))) {
            SmoothJumpCam smoothJumpCam = (SmoothJumpCam) CameraManager.Instance.CameraJump.GetComponent(typeof(SmoothJumpCam));
            smoothJumpCam.Done();

            LevelData levelData = cycleParameters.PlayerData.GameGroup.CurrentLevel;
            LevelStatus levelStatus = LevelStatus.GetLevelByData(levelData);
            AudioSource audioSource = levelStatus.audio;
            if (audioSource == null) {
                audioSource = MusicManager.Instance.CurrentTrackAudioSource;
            }

            audioSource.volume = SoundManager.Instance.musicVolume;

            engineSound.volume = engineSoundVolume;
        }

        jumpTrail.emit = false;
    }

    /// <summary>
    /// Smoke starts locally in every mode; when networked the server is also told.
    /// </summary>
    public void StartSmoke() {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.Smoke) > 0) {
            StartCoroutine(Smoker());
            if (NetworkManager.Instance.IsNetworkActive) {
                networkView.RPC("RPCSmokerServer", RPCMode.Server);
            }
        }
    }

    [RPC]
    public void RPCSmokerServer(NetworkMessageInfo info) {
    }

    [RPC]
    public IEnumerator Smoker() {
        // Smoke emits for smokeDuration seconds of session time (10), then the GUI flag stays set
        // for 5 more scaled seconds. The final frame wait also runs when no smoke was available.
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.Smoke) > 0) {
            UsePowerUp(PowerUp.PowerUpType.Smoke);
            smokeGenerator.emit = true;
            SoundManager.Instance.PlayEffect(smokeSound);
            if (!NetworkManager.Instance.IsStandaloneServer) {
                GUIPerformance.Instance.HasSmokeActivated = true;
            }
            IEnumerator enumerator = GameGroup.TimeManager.WaitForSecondsSessionTime(smokeDuration);
            while (enumerator.MoveNext()) {
                yield return enumerator.Current;
            }
            smokeGenerator.emit = false;
            SoundManager.Instance.Stop(smokeSound);
            yield return new WaitForSeconds(5f);
            if (!NetworkManager.Instance.IsStandaloneServer) {
                GUIPerformance.Instance.HasSmokeActivated = false;
            }
        }
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Needs a CycleAI on the same object for the launch point. The view ID stays default offline
    /// and is allocated when networked. The wall is fired locally first, then sent to the server
    /// with the same position, rotation and ID.
    /// </summary>
    public void ShootWall() {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.ShootWall) > 0) {
            CycleAI cycleAI = (CycleAI) transform.GetComponent(typeof(CycleAI));
            NetworkViewID viewID = new NetworkViewID();
            if (NetworkManager.Instance.IsNetworkActive) {
                viewID = Network.AllocateViewID();
            }
            RPCShootWall(cycleAI.refPointFront2Medium.position, transform.rotation, viewID, 0, new NetworkMessageInfo());
            if (NetworkManager.Instance.IsNetworkActive) {
                networkView.RPC("RPCShootWallServer", RPCMode.Server, cycleAI.refPointFront2Medium.position, transform.rotation, viewID);
            }
        }
    }

    [RPC]
    public void RPCShootWallServer(Vector3 pos, Quaternion rot, NetworkViewID viewID, NetworkMessageInfo info) {
    }

    [RPC]
    public void RPCShootWall(Vector3 pos, Quaternion rot, NetworkViewID viewID, float serverTimeDelta, NetworkMessageInfo info) {
        if (cycleParameters.PlayerData.PowerUpCount(PowerUp.PowerUpType.ShootWall) > 0) {
            UsePowerUp(PowerUp.PowerUpType.ShootWall);
            // A zero timestamp marks a local call, so only serverTimeDelta counts.
            double timeDelta = (info.timestamp > 0) ? (Network.time - info.timestamp) * GameGroup.TimeManager.TimeScale + serverTimeDelta : serverTimeDelta;
            log.DebugFormat("RPCShootWall(pos={0}, rot={1}, ..., serverTimeDelta={2}, timeDelta={3})", pos, rot, serverTimeDelta, timeDelta);

            Transform wall = (Transform) Instantiate(projectile, pos, rot);
            // The rigidbody is put to sleep before the projectile script launches it with the
            // cycle's current speed and the elapsed time.
            wall.rigidbody.Sleep();
            Projectile projectileScript = (Projectile) wall.GetComponent(typeof(Projectile));
            PlayerData playerData = cycleParameters.PlayerData;
            float velocity = moveCycleDigitally.CurrentVelocity;
            projectileScript.ShootProjectile(playerData, velocity, (float) timeDelta);
        }
    }
}
