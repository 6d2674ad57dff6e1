using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ValnoLor.Unity.Collections;
using UnityEngine;

[RequireComponent(typeof(CycleParameters))]
[RequireComponent(typeof(NetworkView))]
[AddComponentMenu("TRaceON Cycles/MoveCycleDigitally")]
public class MoveCycleDigitally : MonoBehaviour
{
	
	[Serializable]
	public enum Direction
	{
		None 	= 0,
		Right 	= -1,
		Left 	= 1,
		Up 		= 2,
		Down 	= 3,
		TiltRight = 4,
		TiltLeft = 5
	};
	
	public enum ScriptAction
	{
		TurnLeft = 0,
		TurnRight = 1,
		Jump = 2,
		Shoot = 3,
		BulletTime = 4
	};
	
	public Transform referenceObject;
	public Transform wallObject;
	public Transform wallJointObject;
	public Transform turnIndicator;
	public float turnIndicatorDamping = 1;

	public bool needsInitialization = true;
	
	public PowerUpHandler powerUpHandler;
	public CycleCollisions cycleCollisions;
	
	public Transform ReferenceObject
	{
		get
		{
			return this.referenceObject;
		}
	}
	
	public PowerUpHandler PowerUpHandler
	{
		get
		{
			return this.powerUpHandler;
		}
	}
	
	public CycleCollisions CycleCollisions
	{
		get
		{
			return this.cycleCollisions;
		}
	}
	
	private double lastTimeDelta;
	
	public double LastTimeDelta
	{
		get
		{
			return this.lastTimeDelta;
		}
	}

    public AudioSource spawnSound;
	
	private float currentVelocity;

    public float CurrentVelocity
    {
        get
        {
            return this.currentVelocity;
        }
        set
        {
            this.currentVelocity = value;
        }
    }
	
	private float currentVelocityUp;
	
	public float CurrentVelocityUp
	{
		get
		{
			return this.currentVelocityUp;
		}
		set
		{
			this.currentVelocityUp = value;
		}
	}
	
	private float dirX;
	private float dirY;
	private float dirZ = 0.5f;
	
	private bool forceAITurn = false;
	
	private Direction rotationDirection = Direction.None;
	
    private bool needsTurnUpdate = false;
    private bool hasJustTurned = false;
	
	private CycleParameters cycleParameters;

	
	private AudioSource engineSound;
	
	private CycleAI myCycleAI;

	private Transform currentWallObject;
	private Transform currentWallJointObject;
	
	private WallTimer previousWallTimer;
	private WallTimer currentWallTimer;
	private WallTimer currentWallJointTimer;

	
	private JCsQueue<TracerTurnCommand> pendingTurnCommands = new JCsQueue<TracerTurnCommand>();
	
	private Transform myTransform;

    private Transform myNetworkPosition;
	
	private Transform wallTransform;
	
	private Transform referenceTransform;
	
	private Quaternion modelLocalRotationBeforeTurn = Quaternion.identity;
	
	private Vector3 lastPosition = Vector3.zero;

    private int wallSegmentID = 0;
	
	private int ignoreServerMessages = 0;

	private int ignoreLocalMotion = 0;
	
	private int ignoreServerMotion = 0;
	
	public int IgnoreServerMessages
	{
		get
		{
			return this.ignoreServerMessages;
		}
		set 
		{
			if (value >= 0)
			{
				log.DebugFormat("{0}: IgnoreServerMessages = {1} -> {2}", name, this.ignoreServerMessages, value);
				this.ignoreServerMessages = value;
			}
			else
			{
				log.WarnFormat("{0}: Keeping IgnoreServerMessages = {1} | {2}", name, this.ignoreServerMessages, value);
				this.ignoreServerMessages = 0;
			}
		}
	}
	
	public int IgnoreLocalMotion
	{
		get
		{
			return this.ignoreLocalMotion;
		}
		set 
		{
			if (value >= 0)
			{
				log.DebugFormat("{0}: IgnoreLocalMotion = {1} -> {2}", name, this.ignoreLocalMotion, value);
				this.ignoreLocalMotion = value;
			}
			else
			{
				log.WarnFormat("{0}: Keeping IgnoreLocalMotion = {1} | {2}", name, this.ignoreLocalMotion, value);
				this.ignoreLocalMotion = 0;
			}
		}
	}
	
	public int IgnoreServerMotion
	{
		get
		{
			return this.ignoreServerMotion;
		}
		set 
		{
			if (value >= 0)
			{
				log.DebugFormat("{0}: IgnoreServerMotion = {1} -> {2}", name, this.ignoreServerMotion, value);
				this.ignoreServerMotion = value;
			}
			else
			{
				log.WarnFormat("{0}: Keeping IgnoreServerMotion = {1} | {2}", name, this.ignoreServerMotion, value);
				this.ignoreServerMotion = 0;
			}
		}
	}
	
	public GameGroupData GameGroup
	{
		get
		{
			return this.cycleParameters.PlayerData.GameGroup;
		}
	}
	
	public CycleAI CycleAI
	{
		get
		{
			return this.myCycleAI;
		}
	}

	private float pivotReferenceDistance;

    public float lightWallReferenceDistance;
	
	private bool wasdMouse = false;
	
	public bool WasdMouse
	{
		get
		{
			return this.wasdMouse;
		}
	}
	
	public WallTimer PreviousWallTimer
	{
		get
		{
			return this.previousWallTimer;
		}
	}
	
	public WallTimer CurrentWallTimer
	{
		get
		{
			return this.currentWallTimer;
		}
	}
	
	public List<WallTimer> ActiveWalls
	{
		get
		{
			return this.myWalls;
		}
	}
	
	private List<WallTimer> myWalls = new List<WallTimer>(10);
	
	private List<WallTimer> myWallJoints = new List<WallTimer>(10);
	
	private Direction lastTurnDirection = Direction.None;
	private Direction queuedTurn = Direction.None;
	private Vector3 queuedTurnPosition = Vector3.zero;
	
	public Quaternion ModelLocalRotationBeforeTurn
	{
		get
		{
			return this.modelLocalRotationBeforeTurn;
		}
		set
		{
			this.modelLocalRotationBeforeTurn = value;
		}
	}
	
	public Direction RotationDirection
	{
		get
		{
			return this.rotationDirection;
		}
	}
	

	
	// Use this for initialization
	void Awake () 
	{
		this.engineSound = this.GetComponent(typeof(AudioSource)) as AudioSource;
		this.myCycleAI = this.GetComponent(typeof(CycleAI)) as CycleAI;

		this.cycleParameters = this.GetComponent(typeof(CycleParameters)) as CycleParameters;
		this.myTransform = this.transform;
		this.referenceTransform = this.referenceObject.transform;

        this.pivotReferenceDistance = (this.collider as BoxCollider).size.x - 0.05f;
		this.lightWallReferenceDistance = Mathf.Abs(this.myTransform.position.z - this.referenceObject.transform.position.z);
		log.DebugFormat("Pivot-WallReferenceDistance = {0}", this.pivotReferenceDistance);


        if (this.spawnSound != null && SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayEffect(this.spawnSound);
        }

		if (this.cycleParameters.startImmediately)
		{
			base.enabled = true;
		}
	}

    private static readonly JCsLogger log = new JCsLogger(typeof(MoveCycleDigitally));
	
	// Use this for initialization
	void Start ()
    {
		if(NetworkManager.Instance != null)
		{
			this.networkView.group = NetworkManager.Instance.CurrentLevelGroup;
		}
		
		if (this.cycleParameters.startImmediately)
		{
			this.StartEngine();
		}
		
		if (this.cycleParameters.PlayerData.IsUserControlled == false)
		{
			this.engineSound.pitch = UnityEngine.Random.Range(0.97f, 1.03f);
		}
		
		this.modelLocalRotationBeforeTurn = this.cycleParameters.cycleModelHi.transform.localRotation;
	}
	
	public void StartEngine ()
    {
		this.cycleParameters.PlayerData.IsAlive = true;
		this.cycleParameters.PlayerData.Stats.PlayTimeAdded = false;
		this.cycleParameters.ToggleSaviorParticles (this.powerUpHandler.IsSaviorMode);
        this.currentVelocity = this.powerUpHandler.StandardGameVelocity;
		

        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.PlayEffect(this.engineSound);
        }
		
		base.enabled = true;
		bool wideView = GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.Tutorial;
		CameraManager.Instance.CameraMainFollowSide.ActivateSaviorLight(wideView);
		
		this.StartCoroutine(this.CheckIsFalling());
	}
	
	public void MakeInactive ()
	{
		this.currentVelocity = 0;
		if (SoundManager.Instance != null)
		{
			SoundManager.Instance.Stop(this.engineSound);
		}
		
		this.enabled = false;
	}
	
	[RPC]
	public void RPCMakeInactive ()
	{
		this.MakeInactive();
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		if (this.cycleParameters.PlayerData.IsUserControlled && this.forceAITurn == false)
		{
			this.CheckControlKeys();
		}
		
		if (Time.timeScale < 1)
		{
			this.UpdateRoutine(false);
		}
	}	
	
	// Physics Step
	void FixedUpdate()
	{
		if (Time.timeScale >= 1)
		{
			this.UpdateRoutine(true);
		}
	}
	
	private void UpdateRoutine (bool isFixedUpdate)
	{		
		if (this.powerUpHandler.IsSaviorMode)
		{
			if (NetworkManager.Instance == null || NetworkManager.Instance.IsStandaloneServer == false)
			{
				this.cycleParameters.CycleSaviorColors();
			}
		}
		
		if (this.IgnoreLocalMotion > 0)
		{
			MoveCycleDigitally.log.Debug("Ignoring local motion!");
			return;
		}

		if (this.HandlePendingTurnCommand())
		{
			return;
		}
		
		
		float deltaTime = 0f;
		if (this.cycleParameters.PlayerData != null && this.cycleParameters.PlayerData.GameGroup != null)
		{
			deltaTime = this.cycleParameters.PlayerData.GameGroup.TimeManager.DeltaTime;
		}
		else
		{
			deltaTime = Time.deltaTime;
		}
		
		// set this to override forward motion in this frame
		this.needsTurnUpdate = this.needsInitialization;

		
		float forwardMotionThisFrame = (this.currentVelocity * deltaTime);
		float upwardMotionThisFrame = (this.currentVelocityUp * deltaTime);
		if (this.powerUpHandler.IsJumpingManually)
		{
			upwardMotionThisFrame = 0;
			this.currentVelocityUp = 0;
		}
		
		myTransform.Translate(0, upwardMotionThisFrame, forwardMotionThisFrame);
		
		// offline damping
		if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive && !NetworkManager.Instance.IsStandaloneServer && myNetworkPosition != null)
		{

			// offline simulation of this frames motion as if the server had received it too:
			this.myNetworkPosition.Translate(0, upwardMotionThisFrame, forwardMotionThisFrame);
			
			this.myTransform.position = Vector3.Lerp(myTransform.position, myNetworkPosition.position, NetworkManager.Instance.NetworkDamping * deltaTime);
		}
		

        this.powerUpHandler.HandleJump(deltaTime, ref this.currentVelocityUp);
		
		if (this.turnIndicator != null)
		{
			if (NetworkManager.Instance == null || NetworkManager.Instance.IsStandaloneServer == false)
			{
				this.HandleTurnIndicatorPositionUpdate(deltaTime);
			}
		}

		if (this.cycleParameters.PlayerData.IsUserControlled && this.forceAITurn == false)
		{
			// user input is handled in Update()
		}
		else if (this.cycleParameters.PlayerData.IsNetworkControlled || this.cycleParameters.PlayerData.IsScriptControlled)
		{
			// controlled remotely or by script
		}
		else
		{
			this.HandleAI();
		}

		if (this.queuedTurn != Direction.None)
		{
			if (queuedTurnPosition != Vector3.zero)
			{
				myTransform.position = queuedTurnPosition;
				queuedTurnPosition = Vector3.zero;
				UpdateWallSize(true);
			}
			
			this.Turn(this.queuedTurn);
			this.queuedTurn = Direction.None;
		}

	
		
		if (!this.needsTurnUpdate)
		{
			this.UpdateWallSize(false);
		}
		
		if (this.needsTurnUpdate)
		{
            if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive) //server handles this on turn start message
            {
				
				return;
			}
			
            this.RPCHandleTurn(this.referenceTransform.position, this.referenceTransform.rotation, true);
		}
		else 
		{
			this.UpdateWallSize(false);
		}
	}

    private void HandleTurnIndicatorPositionUpdate(float deltaTime)
    {
        float turnDelaySeconds = this.powerUpHandler.TurnDelaySeconds;
        float approxDistance = this.currentVelocity * turnDelaySeconds;
        float approxUpDistance = 0;

        if (this.powerUpHandler.IsJumping && this.powerUpHandler.IsJumpingManually == false)
        {
            // Sn = Vo * t + 1/2 * a * Sq(t)
            approxUpDistance = (float)((this.currentVelocityUp - (this.PowerUpHandler.Gravity * (turnDelaySeconds * 0.5))) * turnDelaySeconds);
        }

        
        Vector3 localPos = this.turnIndicator.localPosition;
        Vector3 idealTurnPos = new Vector3(0, approxUpDistance, approxDistance);

        localPos = Vector3.Lerp(localPos, idealTurnPos, deltaTime * this.turnIndicatorDamping);
        this.turnIndicator.localPosition = localPos;
    }
	
	private bool HandlePendingTurnCommand()
	{
		if (this.pendingTurnCommands.Count == 0)
		{
			return false;
		}
		
		TracerTurnCommand turn = this.pendingTurnCommands.Peek();
		float dt = Time.time - turn.StartTime;
		
		if (dt < 0)
		{
			return false;
		}
		else if (dt > turn.TurnDelaySeconds)
		{
			this.myTransform.position = turn.TurnPosition;
            if (!this.PowerUpHandler.IsJumping)
            {
			    this.UpdateWallSize(true);
            }

			this.cycleParameters.cycleModelHi.transform.localRotation = this.modelLocalRotationBeforeTurn;
			this.cycleParameters.cycleModelLo.transform.localRotation = this.modelLocalRotationBeforeTurn;
			
			this.ApplyTurn(turn.Direction);

            this.RPCHandleTurn(this.referenceTransform.position, this.referenceTransform.rotation, true);
			
			Vector3 correctedPosition = this.GetPositionByTimeDiff(Time.time - turn.EndTime);
			myTransform.position = correctedPosition;
			
			this.pendingTurnCommands.Dequeue();
			
			return true;
		}
		else
		{
			if (! turn.IsActive)
			{
				turn.IsActive = true;
				
				turn.ModelRotationBeforeTurn = this.cycleParameters.cycleModelHi.transform.rotation;
				
				Quaternion tmpRot = this.myTransform.rotation;
				Direction tmpDir = this.rotationDirection;
				
				this.ApplyTurn(turn.Direction);
				turn.ModelRotationAfterTurn = this.cycleParameters.cycleModelHi.transform.rotation;
				
				this.myTransform.rotation = tmpRot;
				this.rotationDirection = tmpDir;

			}

			Quaternion rot = Quaternion.Lerp(turn.ModelRotationBeforeTurn, turn.ModelRotationAfterTurn, dt/turn.TurnDelaySeconds); 
			
			cycleParameters.cycleModelHi.transform.rotation = rot; 
			cycleParameters.cycleModelLo.transform.rotation = rot; 
						
			
			myTransform.position = Vector3.Lerp(turn.StartPosition, turn.TurnPosition, dt/turn.TurnDelaySeconds);
			
			this.UpdateWallSize(false);
			
			if (this.turnIndicator != null)
			{
				this.turnIndicator.position = turn.TurnPosition;
			}
			
			
			
			return true;
		}
			
	}
	
	private void HandleAI ()
	{
		// proceed with AI computation
		if (this.myCycleAI != null)
		{
			if (this.forceAITurn)
			{
				this.myCycleAI.ForceAITurn(this);
			}
			else
			{
				this.myCycleAI.HandleAI(this);
			}
		}     
		
		this.forceAITurn = false;
	}
	
	private void CheckControlKeys()
	{
		// An immediate turn waits in the queue for the next motion step: Turn() called from here
		// (as TurnLeft()/TurnRight() do) rotates the cycle, but the motion step then resets
		// needsTurnUpdate before it lays the new wall, so the old wall would run on round the corner.
		Direction keyTurn = Direction.None;
		if (Input.GetKeyDown(this.wasdMouse ? "a" : "left"))
		{
			keyTurn = Direction.Left;
		}
		else if (Input.GetKeyDown(this.wasdMouse ? "d" : "right"))
		{
			keyTurn = Direction.Right;
		}
		
		if (keyTurn != Direction.None)
		{
			if (this.PowerUpHandler.immediateTurns)
			{
				this.QueueTurn(keyTurn);
			}
			else
			{
				this.ScheduleDelayedTurn(keyTurn);
			}
		}
		
		if (Input.GetKeyDown("c"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.DropWall);
		}
		
		if (Input.GetKeyDown("space"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.Jump);
		}
		
		if (Input.GetKeyDown("m"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.Map);
		}
		
		if (Input.GetKeyDown("x"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.ShootWall);
		}
		
		if (Input.GetKeyDown("b"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.SloMo);
		}
		
		if (Input.GetKeyDown("down"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.SlowDown);
		}
		
		if (Input.GetKeyDown("v"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.Smoke);
		}
		
		if (Input.GetKeyDown("up"))
		{
			this.powerUpHandler.ActivatePowerUp(PowerUp.PowerUpType.SpeedUp);
		}
		
		if(Input.GetKeyDown ("y") || Input.GetKeyDown ("z"))
		{
				CameraManager.Instance.CameraMainFollowSide.ToggleSide();
		}
		
		if(JCsInputManager.InputCtrlKey && Input.GetKeyDown("."))
		{
			if (this.wasdMouse)
			{
				this.wasdMouse = false;
				if (GUISystemMessages.Instance != null)
				{
					GUISystemMessages.Instance.ShowGameMessage("Activated cursor keys");
				}
			}
			else
			{
				this.wasdMouse = true;
				if (GUISystemMessages.Instance != null)
				{
					GUISystemMessages.Instance.ShowGameMessage("Activated WASD-keys with mouse-cam");
				}
			}
		}
	}
	

	public IEnumerator CheckIsFalling ()
	{
		while (this.enabled)
		{
			yield return new WaitForSeconds (0.2f);
			
			if (this.powerUpHandler.CheckIsFalling (false))
			{
				bool isFalling = true;
				for (int i = 0; i < 3; i++)
				{
					yield return new WaitForEndOfFrame ();
					isFalling &= this.powerUpHandler.CheckIsFalling (false);
				}
				
				if (isFalling)
				{
					this.powerUpHandler.CheckIsFalling (true);
				}
			}
		}
	}
	
	[RPC]
	public void RPCHandlePosUpdate (Vector3 pos, bool isJumping, NetworkMessageInfo info)
	{
		if (this.IgnoreServerMessages == 0 && this.IgnoreLocalMotion == 0 && this.IgnoreServerMotion == 0 && !this.cycleCollisions.WasInPlaneTransition)
        {            
            if (this.powerUpHandler.IsJumping && isJumping == false)
            {
                // still jumping locally, but the server says the cycle already landed
                this.powerUpHandler.RPCJumpLanded(pos, 0f);
            }
        
			double timeDelta = (Network.time - info.timestamp) * this.GameGroup.TimeManager.TimeScale;
			
			this.lastTimeDelta = timeDelta;

			this.myTransform.position = pos;
				
			this.myTransform.position = this.GetPositionByTimeDiff(timeDelta);
			
			this.UpdateWallSize(false);
		
			log.DebugFormat ("RPCHandlePosUpdate(): Received position {0} of {1} after {2}, interpolated with to {3}", pos, name, timeDelta.ToString("0.###"), myTransform.position);

			}
		else
		{
			log.DebugFormat ("RPCHandlePosUpdate(): IGNORED position {0} for {1}", pos, name);

		}
	}
	
	[RPC]
	public void RPCHandlePosUpdateJump (Vector3 pos, float networkCurrentVelocity, float networkCurrentVelocityUp, float networkGravity, NetworkMessageInfo info)
	{
        if (this.IgnoreServerMessages == 0 && this.IgnoreLocalMotion == 0 && this.IgnoreServerMotion == 0 && !this.cycleCollisions.WasInPlaneTransition)
		{
			double timeDelta = (Network.time - info.timestamp) * this.GameGroup.TimeManager.TimeScale;
			
			this.lastTimeDelta = timeDelta;

            this.currentVelocity = networkCurrentVelocity;
			if (this.powerUpHandler.IsJumpingManually == false)
			{
				this.currentVelocityUp = networkCurrentVelocityUp;
				this.powerUpHandler.Gravity = networkGravity;
			}
			
			this.myTransform.position = pos;
				
			this.myTransform.position = this.GetPositionByTimeDiff(timeDelta);
			
			if (this.powerUpHandler.IsJumpingManually == false)
			{
				this.currentVelocityUp -= (float)(this.powerUpHandler.Gravity * timeDelta);
			}
		
			log.DebugFormat ("RPCHandlePosUpdateJump(): Received position {0} of {1} after {2}, interpolated with to {3}", pos, name, timeDelta.ToString("0.###"), myTransform.position);


		}
		else
		{
			log.DebugFormat ("RPCHandlePosUpdateJump(): IGNORED position {0} for {1}", pos, name);

		}
	}
	
	public void QueueTurn (Direction direction)
	{
		this.queuedTurn = direction;
	}
	
	public void QueueTurn (Direction direction, Vector3 position)
	{
		this.QueueTurn(direction);
		this.queuedTurnPosition = position;
	}
	
	// initiate a delayed turn unless immediate turns are enabled
	public void TurnRight()
	{
        if (this.PowerUpHandler.immediateTurns)
        {
            this.Turn(Direction.Right);
        }
        else
        {
		    this.ScheduleDelayedTurn(Direction.Right);
        }
	}

	public void TurnLeft()
	{
        if (this.PowerUpHandler.immediateTurns)
        {
            this.Turn(Direction.Left);
        }
        else
        {
		    this.ScheduleDelayedTurn(Direction.Left);
        }
	}

	private void TiltRight()
	{
        if (this.PowerUpHandler.immediateTurns)
        {
            this.Turn(Direction.TiltRight);
        }
        else
        {
		    this.ScheduleDelayedTurn(Direction.TiltRight);
        }
	}

	private void TiltLeft()
	{
        if (this.PowerUpHandler.immediateTurns)
        {
            this.Turn(Direction.TiltLeft);
        }
        else
        {
		    this.ScheduleDelayedTurn(Direction.TiltLeft);
        }
	}

	private void TurnUp()
	{
        if (this.PowerUpHandler.immediateTurns)
        {
            this.Turn(Direction.Up);
        }
        else
        {
		    this.ScheduleDelayedTurn(Direction.Up);
        }
	}

	private void TurnDown()
	{
        if (this.PowerUpHandler.immediateTurns)
        {
            this.Turn(Direction.Down);
        }
        else
        {
		    this.ScheduleDelayedTurn(Direction.Down);
        }
	}
	
	public void ScheduleDelayedTurn(Direction direction)
	{
        float delay = this.PowerUpHandler.TurnDelaySeconds;
		TracerTurnCommand lastCommand = null;
		if (this.pendingTurnCommands.Count == 0)
		{
			Vector3 turnPosition = GetPositionByTimeDiff(delay); // velocity may be modified afterwards
			lastCommand = new TracerTurnCommand(base.transform.position, turnPosition, Time.time, Time.time + delay, delay, direction);
		}
        else
        {
            Vector3 origPosition = myTransform.position;
            Quaternion origRotation = myTransform.rotation;

            Direction origDir = this.rotationDirection;

            // apply all turns until now
            foreach(TracerTurnCommand ttc in this.pendingTurnCommands.QueueOrderedList)
            {
                this.ApplyTurn(ttc.Direction);
            }
            
            TracerTurnCommand lastTurn = this.pendingTurnCommands.PeekLastInLine();

            myTransform.position = lastTurn.TurnPosition;

			Vector3 turningPosition = myTransform.position; // where the next turn occurs
			
			// estimate future position when this turn is played
			Vector3 turnPosition = GetPositionByTimeDiff(Time.time + delay - lastTurn.EndTime); // velocity may be modified afterwards
			
			lastCommand = new TracerTurnCommand(turningPosition, turnPosition, Time.time, Time.time + delay, delay, direction);

            this.rotationDirection = origDir;

            myTransform.position = origPosition;
			myTransform.rotation = origRotation;
        }
		
		this.pendingTurnCommands.Enqueue(lastCommand);
		
		if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive)
		{
			networkView.RPC("RPCReceiveDelayedTurnServer", RPCMode.Server, 
				lastCommand.SequenceNumber, 
				lastCommand.StartPosition, 
				lastCommand.TurnPosition, 
				lastCommand.StartTime, 
				lastCommand.EndTime, 
				lastCommand.TurnDelaySeconds, 
				((int)lastCommand.Direction));
		}
	}
	
	[RPC]
	public void RPCReceiveDelayedTurnServer (int sequenceNumber, Vector3 startPosition, Vector3 turnPosition, float startTime, float endTime, float turnDelaySeconds, int directionInt, NetworkMessageInfo info)
	{
	}	

	[RPC]
	public void RPCReceiveDelayedTurn (int sequenceNumber, Vector3 startPosition, Vector3 turnPosition, float startTime, float endTime, float turnDelaySeconds, int directionInt, float serverTimeDelta, NetworkMessageInfo info)
	{
		double networkTimeDiff = Network.time - info.timestamp + serverTimeDelta;
		
		Direction direction = (Direction) directionInt;
		
		// use the local turnDelaySeconds and shift the start time by the lag
		turnDelaySeconds = this.powerUpHandler.TurnDelaySeconds;
		startTime = (float)(Time.time - networkTimeDiff);
		endTime = startTime + turnDelaySeconds;
				
		TracerTurnCommand lastCommand = new TracerTurnCommand(sequenceNumber, startPosition, turnPosition, startTime, endTime, turnDelaySeconds, direction);
		
		
		this.pendingTurnCommands.Enqueue(lastCommand);
	}
	
	public Vector3 GetPositionByTimeDiff (double timeDiff)
	{
        float approxDistance = (float)(this.currentVelocity * timeDiff);
		float approxUpDistance = 0;
		if (this.powerUpHandler.IsJumping && this.powerUpHandler.IsJumpingManually == false)
		{
			// Sn = Vo * t + 1/2 * a * Sq(t)
			approxUpDistance = (float)((this.currentVelocityUp - (this.PowerUpHandler.Gravity * (timeDiff * 0.5))) * timeDiff);
		}
				
		return base.transform.position + base.transform.up*approxUpDistance + base.transform.forward*approxDistance;
	}

	public void TurnAway()
	{
		this.forceAITurn = true;
	}
	
	public void Turn (Direction direction)
	{		
		if (!CheckTurnAllowed(direction))
		{
			return;
		}
		
		if (Mathf.Abs ((int)direction) < 2) // left or right
		{
			this.StartTurn(direction);
			this.rotationDirection = direction;
			myTransform.Rotate (0, -(int)direction*90, 0);
		}
		else if (direction == Direction.TiltLeft || direction ==  Direction.TiltRight)
		{
			this.StartTurn(direction);
			this.rotationDirection = direction == Direction.TiltLeft ? 
				Direction.Left : 
				Direction.Right;
			
			myTransform.Rotate (0, 0, (direction == Direction.TiltLeft ? 90 : -90));
		}
		else if (direction == Direction.Down)
		{
			this.StartTurn(direction);
			myTransform.Rotate (90, 0, 0);
			
			this.myTransform.Translate (0, 0, 1);
		}
		else if (direction == Direction.Up)
		{
			if (this.HandleUpTurn(true) == false)
			{
				return;
			}
		}

		if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive)
		{
			this.needsTurnUpdate = false;
			this.SendTurnToNetwork(direction);
		}
		else
		{
			this.needsTurnUpdate = true;
		}
	}
	
	// ISPOWERUP
	public void HandleFullUpTurn ()
	{		
		if (!this.PowerUpHandler.IsJumping)
		{
			this.transform.Translate (0, 0, 2);
			this.UpdateWallSize(true);
			this.transform.Translate (0, 0, -2);
		}
		
		bool isServer = NetworkManager.Instance == null || NetworkManager.Instance.IsStandaloneServer;
		
		if (this.HandleUpTurn(isServer))
		{
			RPCHandleTurn (this.referenceTransform.position, this.referenceTransform.rotation, true);
			if (!this.PowerUpHandler.IsJumping)
			{
				if (NetworkManager.Instance == null || NetworkManager.Instance.IsStandaloneServer || !NetworkManager.Instance.IsNetworkActive)
				{
					AfterWallInstantiation();
				}
			}
		}
	}
	
	// ISPOWERUP
	// managed the turn itself 
	// manageTurn: true:  called from centralized methods
	//			   false: called from custom powerup code
	private bool HandleUpTurn (bool manageTurn)
	{
		if (!this.powerUpHandler.IsJumping)
		{
			myTransform.Rotate (-90, 0, 0);
			myTransform.Translate (0, 0, 3);
			
			RaycastHit hit;
			if (Physics.Raycast(this.myTransform.position, - this.myTransform.up, out hit) && hit.distance < 4)
			{
				myTransform.Translate (0, -hit.distance, 0);
				
				log.DebugFormat("Translated down: {0}, hitting: {1}", hit.distance, hit.collider.gameObject.name);
			}
			else
			{
				string message = string.Format("Problem with {0} ({2}), {1} - ignoring turn starting AI control", this.gameObject.name, this.myTransform.position, this.cycleParameters.PlayerData);				
				#if UNITY_IPHONE
					Debug.LogError (message);
				#else
					log.Fatal(message);
				#endif
				
				// ISPOWERUP
				myTransform.Translate (0, 0, -3);
				myTransform.Rotate (90, 0, 0);
				
				Direction dir = this.CycleAI.GetRequiredUpTurnDirection();
				if (dir == Direction.None)
				{
					log.FatalFormat("DAMN! Can't figure out where to turn, this will result in a bug :-( ({0}, {1})", gameObject.name, cycleParameters.PlayerData);
				}
				
				this.cycleCollisions.IsInPlaneTransition = false;
				this.UpdateWallSize(false);
				this.ApplyTurn(dir);
				
				myTransform.Rotate (-90, 0, 0);				
				myTransform.Translate (0, 0, 3);							
				Physics.Raycast(this.myTransform.position, - this.myTransform.up, out hit);
				myTransform.Translate (0, -hit.distance, 0);		
			}
			myTransform.Translate (0, 0, -3);
			myTransform.Rotate (90, 0, 0);
			
			if (manageTurn)
			{
				this.StartTurn(Direction.Up);
			}
		}
		
		myTransform.Rotate (-90, 0, 0);
		myTransform.Translate (0, 0, 1);
		
		return true;
	}
	
	public void StartTurn (Direction direction)
	{
		// update the wall right *here* to keep the start wall in sync
		this.UpdateWallSize(true);
		
		if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive && !NetworkManager.Instance.IsStandaloneServer) 
		{
			this.IgnoreServerMessages += 1;
			
			Vector3 posAbs = myTransform.position;
			
			log.DebugFormat("StartTurn(): Sending absolut position {0} of {1}", posAbs, name);
			networkView.RPC ("RPCStartNetworkTurnServer", RPCMode.Server, posAbs, (int)direction);
		}
	}
	
	public void SendTurnToNetwork (Direction direction)
	{
		RPCHandleTurn(this.referenceTransform.position, this.referenceTransform.rotation, true);
		
		networkView.RPC ("RPCTurnServer", RPCMode.Server, ((int)direction), base.transform.rotation);
		
		this.AfterWallInstantiation();
		
		networkView.RPC ("RPCFinishTurnServer", RPCMode.Server, (int)direction, this.myTransform.position, this.myTransform.rotation);

		if (this.myNetworkPosition != null)
		{
			this.myNetworkPosition.rotation = this.myTransform.rotation;
		}
	}
	
	public bool CheckTurnAllowed (Direction direction)
	{
		if (this.powerUpHandler.IsJumping)
		{
			if (this.powerUpHandler.BlockTurnsWhileJumping)
			{
				return false;
			}
			return (direction ==  Direction.Left || 
				direction == Direction.Right || 
				((direction == Direction.TiltLeft || direction == Direction.TiltRight) && this.powerUpHandler.BlockTiltTurns == false) ||
				(direction == Direction.Up && this.powerUpHandler.BlockUpTurns == false) ||
				(direction == Direction.Down && this.powerUpHandler.BlockDownTurns == false));
			
		}
		
		return direction == Direction.Left || direction == Direction.Right;
	}
	
	[RPC]
	public void RPCStartNetworkTurnServer (Vector3 posAbs, int direction, NetworkMessageInfo info)
	{
	}	

	[RPC]
	public void RPCStartNetworkTurn (Vector3 posAbs)
	{
		if (this.IgnoreServerMessages == 0)
		{
			this.IgnoreLocalMotion += 1;
		
			this.myTransform.position = posAbs;
		
			log.DebugFormat("Received absolute position {0} of {1}", posAbs, name);
		
			this.UpdateWallSize(true);
		}
        else
        {
            log.WarnFormat("Ignoring RPCStartNetworkTurn({0})", posAbs);
        }
	}
	
	public void AfterWallInstantiation ()
	{
		if (this.currentWallObject == null)
		{
			log.WarnFormat("Had called AfterWallInstantiation with currentWall being null ({0})", gameObject.name);
			return;
		}
		
		if (NetworkManager.Instance != null && NetworkManager.Instance.IsNetworkActive)
		{
			this.networkView.RPC("RPCAfterWallInstantiationServer", RPCMode.Server);
		}
	}
	
	[RPC]
	public void RPCAfterWallInstantiationServer (NetworkMessageInfo info)
	{
	}
	
	[RPC]
	public void RPCAfterWallInstantiation (NetworkViewID wallViewID, NetworkViewID wallJointViewID)
	{
		this.currentWallObject.networkView.viewID = wallViewID;
		this.currentWallJointObject.networkView.viewID = wallJointViewID;
	}
	
	[RPC]
	public void RPCTurnServer (int direction, Quaternion rotation, NetworkMessageInfo info)
	{
	}	
	
	[RPC]
	public void RPCTurn (int directionInt, Quaternion rotation, NetworkMessageInfo info)
	{
		if (this.IgnoreServerMessages == 0)
		{
			Direction direction = (Direction) directionInt;
			this.ApplyTurn(direction);
			if (this.myNetworkPosition != null)
			{
				this.myNetworkPosition.rotation = rotation;
			}
			
			RPCHandleTurn (this.referenceTransform.position, this.referenceTransform.rotation, true);
		}
	}
	
	private void ApplyTurn(Direction direction)
	{
		if (Mathf.Abs ((int)direction) < 2) // left or right
		{
			myTransform.Rotate (0, -(int)direction*90, 0);
			this.rotationDirection = direction;
		}
		else if (direction == Direction.TiltLeft || direction ==  Direction.TiltRight)
		{
			myTransform.Rotate (0, 0, (direction == Direction.TiltLeft ? 90 : -90));
			this.rotationDirection = direction == Direction.TiltLeft ? 
				Direction.Left : 
				Direction.Right;
		}
		else if (direction == Direction.Down)
		{
			myTransform.Rotate (90, 0, 0);
		}
		else if (direction == Direction.Up)
		{
			myTransform.Rotate (-90, 0, 0);
		}
	}
	
	[RPC]
	public void RPCSetPositionAndTurn (Vector3 posReference, Quaternion rotReference, bool createNewWall, Vector3 posAbs)
	{
		if (this.IgnoreServerMessages == 0 && !cycleCollisions.WasInPlaneTransition)
		{
			this.myTransform.position = posAbs;
			this.RPCHandleTurn(posReference, rotReference, createNewWall);
		}
	}
	
	
	[RPC]
	public void RPCHandleTurn (Vector3 posReference, Quaternion rotReference, bool createNewWall)
	{
		log.DebugFormat("RPCHandleTurn(pos={0}, rot={1}, createNewWall={2})", posReference, rotReference.eulerAngles, createNewWall);
			
		if (NetworkManager.Instance != null && !NetworkManager.Instance.IsStandaloneServer && SoundManager.Instance != null)
		{
			AudioSource sound = referenceObject.GetComponent(typeof(AudioSource)) as AudioSource;
			
			sound.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
			SoundManager.Instance.PlayEffect(sound);
        }

        if (this.currentWallTimer != null)
        {
            this.currentWallTimer.StartTimer();
            this.previousWallTimer = this.currentWallTimer;
            this.currentWallTimer = null;
		}
		
		if (this.currentWallJointTimer != null)
		{
			this.currentWallJointTimer.StartTimer();
		}
		
		this.currentWallObject = null;
		
		this.hasJustTurned = true;
		this.cycleParameters.ShowWallTransition(false);

		if (createNewWall && !this.powerUpHandler.IsJumping)
		{
			currentWallObject = Instantiate (wallObject, posReference, rotReference) as Transform;

			ConfigureCreatedWallObject();
			UpdateWallSize(false);
		}
	}
	
	[RPC]
	public void RPCFinishTurnServer (int direction, Vector3 position, Quaternion rotation, NetworkMessageInfo info)
	{
	}
	
	[RPC]
	public void RPCFinishTurn (float serverTimeDelta, Vector3 position, Quaternion rotation, NetworkMessageInfo info)
	{
		double timeDelta = (Network.time - info.timestamp) * this.GameGroup.TimeManager.TimeScale + serverTimeDelta;
		
		this.lastTimeDelta = timeDelta;
		
		double upwardMotionThisFrame = this.currentVelocityUp * timeDelta;
		if (this.powerUpHandler.IsJumpingManually)
		{
			upwardMotionThisFrame = 0;
		}
		
		double forwardMotionThisFrame = this.currentVelocity * timeDelta;
		
		this.myTransform.rotation = rotation;
		this.myTransform.position = position;
		myTransform.Translate(0, (float)upwardMotionThisFrame, (float)forwardMotionThisFrame);
		
		// offline damping
		if (this.myNetworkPosition != null)
		{
			this.myNetworkPosition.rotation = this.myTransform.rotation;
			this.myNetworkPosition.position = position;
			this.myNetworkPosition.Translate(0, (float)upwardMotionThisFrame, (float)forwardMotionThisFrame);
		}
		
		this.IgnoreLocalMotion -= 1;

		this.UpdateWallSize(false);
	}
	
	[RPC]
	public void RPCServerHasFinishedTurn ()
	{
		log.Debug("Received RPCServerHasFinishedTurn() - no longer ignoring local motion and server messages");
		this.IgnoreServerMessages -= 1;
	}

	[RPC]
	public void RPCServerHasDeniedCrash ()
	{
		log.Debug("Received RPCServerHasDeniedCrash() - no longer ignoring local motion");
		this.IgnoreLocalMotion -= 1;
		this.IgnoreServerMotion -= 1;
	}
	
	private void ConfigureCreatedWallObject ()
	{		
		RootGODelegator rootDelegate = currentWallObject.GetComponent(typeof(RootGODelegator)) as RootGODelegator;
		rootDelegate.ColorMaterial.color = this.cycleParameters.PlayerData.WallColor;
		
		currentWallObject.name = string.Format("{1}s_LightWall_{0}", this.wallSegmentID++, cycleParameters.PlayerData.PlayerName);

		LevelStatus level = null;
		if (cycleParameters.PlayerData != null && cycleParameters.PlayerData.GameGroup != null)
		{
			level = LevelStatus.GetLevelByData(cycleParameters.PlayerData.GameGroup.CurrentLevel);
			currentWallObject.parent = level.wallRoot.transform;
		}
		
		if (currentWallTimer != null)
		{
			previousWallTimer = currentWallTimer;
		}
		
		currentWallTimer = currentWallObject.GetComponent(typeof(WallTimer)) as WallTimer;
		currentWallTimer.owner = this;
        currentWallTimer.OwnerPlayer = this.cycleParameters.PlayerData;
		this.myWalls.Add(this.currentWallTimer);
		
		log.DebugFormat("Adding {0} to myWalls ({1})", this.currentWallTimer.name, this.myWalls.Count);

        this.currentWallJointObject = Instantiate(this.wallJointObject, this.myTransform.position, this.myTransform.rotation) as Transform;
        rootDelegate = currentWallJointObject.GetComponent(typeof(RootGODelegator)) as RootGODelegator;
        rootDelegate.ColorMaterial.color = this.cycleParameters.PlayerData.WallColor;
        this.currentWallJointObject.name = string.Format("{1}s_LightWall_{0}_Joint", this.wallSegmentID, cycleParameters.PlayerData.PlayerName);

		if (level != null)
		{
			this.currentWallJointObject.parent = level.wallRoot.transform;
		}
		
		currentWallJointTimer = this.currentWallJointObject.GetComponent(typeof(WallTimer)) as WallTimer;
		
		if (this.currentWallJointTimer == null)
		{
			log.WarnFormat("{0} has no WallTimer attached to it!", this.currentWallJointObject.name);
		}
		else
		{
			
			currentWallJointTimer.owner = this;
			currentWallJointTimer.OwnerPlayer = this.cycleParameters.PlayerData;
			myWallJoints.Add (currentWallJointTimer);
		}
		
		wallTransform = currentWallObject.transform;
		
		lastPosition = this.myTransform.position;
		log.DebugFormat("ConfigureCreatedWallObject(): Set lastPosition = {0} for {1}", lastPosition, this.name);
		

		if (Mathf.Round(myTransform.eulerAngles.y) == 0)
		{
			this.dirZ = 0.5f;
			this.dirX = 0;
		}
		else if (Mathf.Round(myTransform.eulerAngles.y) == 90)
		{
			this.dirZ = 0;
			this.dirX = 0.5f;
		}
		else if (Mathf.Round(myTransform.eulerAngles.y) == 180)
		{
			this.dirZ = -0.5f;
			this.dirX = 0;
		}
		else if (Mathf.Round(myTransform.eulerAngles.y) == 270)
		{
			this.dirZ = 0;
			this.dirX = -0.5f;
		}
		
		if (Mathf.Round(myTransform.eulerAngles.x) == 0)
		{
			this.dirY = 0;
		}
		else if (Mathf.Round(myTransform.eulerAngles.x) == 90)
		{
			this.dirY = -0.5f;
		}
		else if (Mathf.Round(myTransform.eulerAngles.x) == 180)
		{
			this.dirY = 0;
		}
		else if (Mathf.Round(myTransform.eulerAngles.x) == 270)
		{
			this.dirY = 0.5f;
		}

        myTransform.Translate(0, 0, this.pivotReferenceDistance);
		
		this.needsInitialization = false;
	}
	
	public void UpdateWallSize (bool force)
	{
		if (this.IgnoreLocalMotion > 0 && !force)
		{
			log.DebugFormat("Ignored UpdateWallSize() for {0}", this.name);
			
			return;
		}
		if (this.currentWallObject != null)
		{
			if (force)
			{
				log.DebugFormat("Forcing UpdateWallSize() for {0}", this.name);
			}
			
			Vector3 scale = this.wallTransform.localScale;
			Vector3 pos = this.wallTransform.position;
			
			float diff = 0f;
			float newSize = 0f;
			
			if(dirY != 0)
			{
				diff = ((force ? this.myTransform.position.y : this.referenceTransform.position.y) - this.lastPosition.y);
				newSize = 2 * this.dirY * diff;
			}
			else if(dirZ == 0)
			{
				diff = ((force ? this.myTransform.position.x : this.referenceTransform.position.x) - this.lastPosition.x);
				newSize = 2 * this.dirX * diff;
			}
			else
			{
				diff = ((force ? this.myTransform.position.z : this.referenceTransform.position.z) - this.lastPosition.z);
				newSize = 2 * this.dirZ * diff;
			}
			
			if (hasJustTurned && !force)
			{
				if (newSize < 0)
				{
					scale.z = 0;
					pos.z = this.lastPosition.z;
					pos.x = this.lastPosition.x;
					this.wallTransform.gameObject.active = false;
					this.cycleParameters.SetWallTransitionFade ((this.lightWallReferenceDistance + newSize)/this.lightWallReferenceDistance);
					this.cycleParameters.ShowWallTransition(true);
				} 
				else 
				{
					this.wallTransform.gameObject.active = true;
					hasJustTurned = false;
					this.cycleParameters.SetWallTransitionFade (1f);
					this.cycleParameters.ShowWallTransition(true);
				}
			} 
			else 
			{
				if (force)
				{
					this.wallTransform.gameObject.active = true;
				}
				scale.z = newSize;
				if (this.dirY == 0)
				{
					pos.z = this.lastPosition.z + (scale.z * this.dirZ);
				}
				if (this.dirY == 0)
				{
					pos.x = this.lastPosition.x + (scale.z * this.dirX);
				}
				if (this.dirY != 0)
				{
					pos.y = this.lastPosition.y + (scale.z * this.dirY);
				}
			}
			
			this.wallTransform.localScale = scale;
			this.wallTransform.position = pos;
		}
	}
	
	public void RemoveWalls (bool tint, bool removeImmediately)
	{
		this.RemoveWalls(tint, removeImmediately, true);
	}
	public void RemoveWalls (bool tint, bool removeImmediately, bool includingCurrent)
	{
		cycleParameters.ShowWallTransition(!includingCurrent);
		
		if (this.currentWallObject != null)
		{
			this.currentWallObject.gameObject.active = true;
		}
		
		int i = 0;
		foreach (WallTimer wall in myWalls)
		{
			if (wall != null && (includingCurrent || i < myWalls.Count - 1))
			{
				if (tint == true)
				{
					RootGODelegator rootDelegate = wall.GetComponent(typeof(RootGODelegator)) as RootGODelegator;
					rootDelegate.ColorMaterial.color = Color.white;
				}

				if (removeImmediately)
				{
					log.DebugFormat("Removing {0} immediately", wall.name);

					wall.RemoveImmediately();
				}
				else
				{
					wall.StartTimerAfterExplosion();
				}
			}	
			else
			{
				log.WarnFormat("There was a null-wall in myWalls of {0}", this.gameObject);
			}
			i++;
		}
		
		i = 0;
		foreach (WallTimer wallJoint in myWallJoints)
		{
			if (wallJoint != null && (includingCurrent || i < myWallJoints.Count - 1))
			{
				if (tint == true)
				{
					RootGODelegator rootDelegate = wallJoint.GetComponent(typeof(RootGODelegator)) as RootGODelegator;
					rootDelegate.ColorMaterial.color = Color.white;
				}
				
				if (removeImmediately)
				{
					wallJoint.RemoveImmediately();
				}
				else
				{
					wallJoint.StartTimerAfterExplosion();
				}
			}	
			else
			{
				log.WarnFormat("There was a null-wall in myWallJoints of {0}", this.gameObject);
			}
			i++;
		}
	}
	
	public void RemoveWallObject (WallTimer wallTimer)
	{
		this.myWalls.Remove (wallTimer);
		this.myWallJoints.Remove (wallTimer);
	}
}
