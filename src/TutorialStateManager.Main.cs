using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Runs the tutorial: a singleton kept across level loads. Each tutorial level is a list of
/// named steps; a step's coroutine runs its sub-steps through ExecuteSteps. A step (re)start ends
/// every coroutine of the step before, crashes the cycles it spawned and stops its spawning.
/// </summary>
public partial class TutorialStateManager : AnimEffectBox
{
	private static readonly JCsLogger log = new JCsLogger(typeof(TutorialStateManager));

	static TutorialStateManager instance = null;

	public float waitTimeQuick = 2f;
	public float waitTimeUsual = 4f;
	public float waitTimeLong = 6f;

	/// <summary> Power-up prefab the tutorial spawns copies of </summary>
	public Transform powerUpPrefab;

	// Offsets local to the player: x is right, y is up, z is forward.
	public Vector3[] powerUpSpeedUpCycle = { new Vector3(-5f, 0f, 20f), new Vector3(5f, 0f, 20f) };
	public Vector3[] powerUpPositionsShootWall = { new Vector3(-4f, 2f, 30f), new Vector3(0f, 2f, 40f), new Vector3(4f, 2f, 50f), new Vector3(0f, 2f, 60f), new Vector3(-4f, 2f, 70f) };
	public Vector3[] powerUpInitVelocityShootWall = { new Vector3(0f, 12f, 20f), new Vector3(0f, 12f, 20f), new Vector3(0f, 12f, 20f), new Vector3(0f, 12f, 20f), new Vector3(0f, 12f, 20f) };
	// The shoot-wall cycles start left (heading right) or right (heading left) of the player's
	// path, so their trace-walls cross it; they are crashed when the challenge time is over.
	public Vector3[] cyclePositionsShootWall = { new Vector3(-20f, 0f, 30f), new Vector3(20f, 0f, 60f) };
	public float shootWallChallengeTime = 30f;
	public float powerUpGravity = 20f;
	public float powerUpFallingSpeed = 100f;

	TutorialLevel currentTutorialLevel = TutorialLevel.Newbie;
	List<NamedStep>[] levels;
	int currentStep;
	int currentSubStep;
	int currentSubStepCount;
	// Bumped on every step (re)start and stop; coroutines of an older run end at their next yield.
	int stepRun;
	string currentMessage;
	// where the user's cycle started riding; a crash puts it back there
	Vector3 startPosition;
	Quaternion startRotation;
	float lastCrashTime = -100f;
	bool isExited;
	bool isFinished;

	bool cyclesSpawned;
	bool keepSpawning;
	List<CycleParameters> spawnedCycles = new List<CycleParameters>();
	List<PowerUp> jumpingPowerups = new List<PowerUp>();
	List<Vector3> jumpingPowerupsVelocities = new List<Vector3>();
	List<PowerUp> fallingPowerups = new List<PowerUp>();

	class NamedStep
	{
		public string name;
		public TutorialStep.TutorialStepInitMethod enter;

		public NamedStep(string name, TutorialStep.TutorialStepInitMethod enter)
		{
			this.name = name;
			this.enter = enter;
		}
	}

	public static TutorialStateManager Instance
	{
		get { return instance; }
	}

	public TutorialLevel CurrentTutorialLevel
	{
		get { return currentTutorialLevel; }
		set { currentTutorialLevel = value; }
	}

	public string CurrentTutorialName
	{
		get { return string.Format("Tutorial Part {0}: {1}", (int)currentTutorialLevel + 1, currentTutorialLevel); }
	}

	public int CurrentStep
	{
		get { return currentStep; }
	}

	public int CurrentStepHuman
	{
		get { return currentStep + 1; }
	}

	public int CurrentStepCount
	{
		get { return CurrentSteps.Count; }
	}

	public string CurrentStepName
	{
		get { return CurrentSteps[currentStep].name; }
	}

	public int CurrentSubStepCount
	{
		get { return currentSubStepCount; }
	}

	public int CurrentSubStepHuman
	{
		get { return currentSubStep + 1; }
	}

	/// <summary> The message of the running sub-step, null when there is none </summary>
	public string CurrentMessage
	{
		get { return currentMessage; }
	}

	/// <summary> The highest Pro step that ">" may reach; stored in the preferences </summary>
	public int MaxAllowedProStep
	{
		get { return GamePreferences.Instance.GetInt("MaxAllowedProStep", 0); }
		set { GamePreferences.Instance.SetInt("MaxAllowedProStep", value); }
	}

	string PlayerName
	{
		get { return GameManager.Instance.PlayerSelfData.PlayerName; }
	}

	List<NamedStep> CurrentSteps
	{
		get { return levels[(int)currentTutorialLevel]; }
	}

	void Awake()
	{
		// Only the first instance is kept; a later copy from a reloaded scene destroys itself.
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);

		levels = new List<NamedStep>[] {
			// Newbie: turning left and right, the impact of walls
			new List<NamedStep> {
				new NamedStep("Welcome", () => Steps(
					new TutorialStep(waitTimeUsual, "Welcome to the tutorial, {0}! Your cycle rides on its own - you steer it.", PlayerName))),
				new NamedStep("Turning Left", () => Steps(
					new TutorialStep(waitTimeLong, KeyCode.LeftArrow, "Press the LEFT cursor key to turn left!"),
					new TutorialStep(waitTimeUsual, "Well done - every turn is a sharp 90 degrees."))),
				new NamedStep("Turning Right", () => Steps(
					new TutorialStep(waitTimeLong, KeyCode.RightArrow, "Now press the RIGHT cursor key to turn right!"),
					new TutorialStep(waitTimeUsual, "Perfect, {0}!", PlayerName))),
				new NamedStep("The Impact of Walls", () => Steps(
					new TutorialStep(waitTimeUsual, "Your cycle leaves a trace-wall behind it, in your color."),
					new TutorialStep(waitTimeUsual, "Riding into a wall crashes your cycle - your own trace-wall as well as any other."),
					new TutorialStep(waitTimeUsual, "Here a crash only restarts the step - in a game it ends your round!"),
					new TutorialStep(waitTimeUsual, "So keep clear of walls, and let the others crash into yours."),
					new TutorialStep(waitTimeLong, "Use < and > at the top left to repeat a step. Next: Part 2, Amateur!")))
			},
			// Amateur: the camera
			new List<NamedStep> {
				new NamedStep("The Camera", () => Steps(
					new TutorialStep(waitTimeUsual, "Welcome, {0} - this part is about the camera that follows your cycle.", PlayerName))),
				new NamedStep("Switching Sides", () => Steps(
					new TutorialStep(waitTimeLong, KeyCode.Y, KeyCode.Z, "Press Y (or Z) to move the camera to the other side of your cycle!"),
					new TutorialStep(waitTimeUsual, "Good - always look from the side where the action is."))),
				new NamedStep("Watching Others", () => Steps(
					new TutorialStep(waitTimeUsual, "After a crash in a game, the player list lets you watch the others:"),
					new TutorialStep(waitTimeUsual, "View follows a rider, Overview shows the whole arena, > switches between its cameras."),
					new TutorialStep(waitTimeLong, "That's all about the camera. Next: Part 3, Pro - the power-ups!")))
			},
			// Pro: the power-ups; step 6 and the shoot-wall step are the coroutines in TutorialStateManager.cs
			new List<NamedStep> {
				new NamedStep("Collecting Power-Ups", () => Steps(
					new TutorialStep(waitTimeUsual, "Welcome to the Pro part, {0} - it's all about power-ups.", PlayerName),
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.SpeedUp), null, false, "You collect power-ups by riding through them - here come some!"))),
				new NamedStep("Speed-Up and Slow-Down", () => Steps(
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.SlowDown), null, false, "Speed-Up makes your cycle faster, Slow-Down makes it slower."),
					new TutorialStep(waitTimeLong, KeyCode.UpArrow, "Press UP to use a Speed-Up!"),
					new TutorialStep(waitTimeLong, KeyCode.DownArrow, "Press DOWN to use a Slow-Down!"),
					new TutorialStep(waitTimeUsual, "Use them to time your moves against the others."))),
				new NamedStep("Jump", () => Steps(
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.Jump), null, false, "Jump lifts your cycle over trace-walls."),
					new TutorialStep(waitTimeLong, KeyCode.Space, "Collect one and press SPACE to jump!"),
					new TutorialStep(waitTimeUsual, "While you fly, the fly-time shows next to your velocity."))),
				new NamedStep("Drop Trace-Wall", () => Steps(
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.DropWall), null, false, "Drop My Trace-Wall removes your trace-walls - your way out when you're boxed in."),
					new TutorialStep(waitTimeLong, KeyCode.C, "Collect one and press C to drop your trace-walls!"))),
				new NamedStep("Smoke", () => Steps(
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.Smoke), null, false, "Smoke leaves a cloud behind your cycle - whoever follows can't see where you went."),
					new TutorialStep(waitTimeLong, KeyCode.V, "Collect one and press V for smoke!"))),
				new NamedStep("Map", () => Steps(
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.Map), null, false, "Map shows you the arena from above - see where everybody is."),
					new TutorialStep(waitTimeLong, KeyCode.M, "Collect one and press M for the map!"))),
				new NamedStep("Speed-Up Riders", () => Steps(
					new TutorialStep(waitTimeUsual, InitSpawnSpeedUpCycles, null, false, "Meet Mr. Mean and Dr. Evil - they just took two Speed-Ups each!"),
					new TutorialStep(waitTimeLong, "Watch them weave to the music - and keep clear of their trace-walls!"),
					new TutorialStep(waitTimeLong, "Fast riders leave long walls - give them room."),
					new TutorialStep(waitTimeUsual, "Well done, {0}!", PlayerName))),
				new NamedStep("Shooting Trace-Walls", EnterShootWallIntroStep),
				new NamedStep("Bullet-Time", () => Steps(
					new TutorialStep(waitTimeUsual, () => InitSpawnPowerUps(PowerUp.PowerUpType.SloMo), null, false, "Bullet-Time slows down time for everybody - it gives you time to think."),
					new TutorialStep(waitTimeLong, KeyCode.B, "Collect one and press B for Bullet-Time!"),
					new TutorialStep(waitTimeLong, "That's it, {0} - you are a Pro now! Exit the tutorial and ride!", PlayerName)))
			}
		};
	}

	/// <summary> Called when Play starts a tutorial, before its level is loaded </summary>
	public void StartSession()
	{
		currentStep = 0;
		currentSubStep = 0;
		currentSubStepCount = 0;
		currentMessage = null;
		isExited = false;
		isFinished = false;
		jumpingPowerups.Clear();
		jumpingPowerupsVelocities.Clear();
		fallingPowerups.Clear();
		// the user steers in the tutorial, even after the test client's login made the player computer-controlled
		GameManager.Instance.PlayerSelfData.IsUserControlled = true;
	}

	/// <summary> Called once the tutorial level has spawned the user's cycle </summary>
	public void StartLevel()
	{
		Transform player = GameManager.Instance.PlayerSelfData.CycleParameters.transform;
		startPosition = player.position;
		startRotation = player.rotation;
		AEBInstance.StartAnimation(AnimType.FadeIn);
		StartCoroutine(ShowSpecialEffect());
		if (!isExited)
		{
			StartStep();
		}
	}

	public bool CheckStillPlaying(LevelStatus levelStatus, GameGroupData gameGroup)
	{
		return !isExited && !isFinished;
	}

	/// <summary>
	/// The user's cycle crashed: it is put back to its start and the current step starts again. A
	/// crash within 2 s of the last one (into walls still sinking) or after the exit only explodes.
	/// </summary>
	public void RegisterCrash()
	{
		if (isExited || Time.time < lastCrashTime + 2f)
		{
			return;
		}
		lastCrashTime = Time.time;
		log.InfoFormat("{0} crashed - restarting step {1}: {2}", PlayerName, CurrentStepHuman, CurrentStepName);
		MoveCycleDigitally moveCycle = GameManager.Instance.PlayerSelfData.CycleParameters.MoveCycleDigitally;
		Transform player = moveCycle.transform;
		player.position = startPosition;
		player.rotation = startRotation;
		// a new trace-wall from the start, as a turn lays one
		moveCycle.RPCHandleTurn(moveCycle.ReferenceObject.position, moveCycle.ReferenceObject.rotation, true);
		StartStep();
	}

	/// <summary> The user's own shot bounced back and destroyed the cycle: the tutorial ends </summary>
	public void InstantKarma()
	{
		StopStep();
		StartCoroutine(ShowInstantKarma());
	}

	IEnumerator ShowInstantKarma()
	{
		ShowMessage(string.Format("Instant Karma, {0}: your shot bounced off another cycle and came right back!", PlayerName));
		yield return new WaitForSeconds(waitTimeLong);
		ShowMessage("Only shoot trace-walls - never other players! Start the tutorial again to go on.");
		yield return new WaitForSeconds(waitTimeLong);
		isExited = true;
	}

	public void NextStep()
	{
		if (currentStep < CurrentStepCount - 1 &&
			(currentTutorialLevel != TutorialLevel.Pro || currentStep < MaxAllowedProStep))
		{
			currentStep++;
			StartStep();
		}
	}

	public void PreviousStep()
	{
		if (currentStep > 0)
		{
			currentStep--;
			StartStep();
		}
	}

	/// <summary> Ends the tutorial; LevelStatus.CheckGameOver then returns to the startup scene </summary>
	public void ExitTutorial()
	{
		log.InfoFormat("{0} exits {1}", PlayerName, CurrentTutorialName);
		StopStep();
		isExited = true;
	}

	void StartStep()
	{
		StopStep();
		currentSubStep = 0;
		currentSubStepCount = 0;
		log.InfoFormat("{0} - step {1}/{2}: {3}", CurrentTutorialName, CurrentStepHuman, CurrentStepCount, CurrentStepName);
		StartCoroutine(WhileStepRuns(CurrentSteps[currentStep].enter(), stepRun));
	}

	void StopStep()
	{
		stepRun++;
		keepSpawning = false;
		currentMessage = null;
		CrashSpawnedCycles();
		ResetCyclesSpawned();
	}

	/// <summary> Passed steps count towards MaxAllowedProStep; the last one finishes the tutorial </summary>
	void StepPassed()
	{
		if (currentTutorialLevel == TutorialLevel.Pro && MaxAllowedProStep < currentStep + 1)
		{
			MaxAllowedProStep = currentStep + 1;
		}
		if (currentStep < CurrentStepCount - 1)
		{
			NextStep();
		}
		else
		{
			log.InfoFormat("{0} finished {1}", PlayerName, CurrentTutorialName);
			isFinished = true;
		}
	}

	/// <summary> Runs routine while the step run it was started in lasts </summary>
	IEnumerator WhileStepRuns(IEnumerator routine, int run)
	{
		while (run == stepRun && routine.MoveNext())
		{
			yield return routine.Current;
		}
	}

	IEnumerator Steps(params TutorialStep[] steps)
	{
		return ExecuteSteps(new List<TutorialStep>(steps), 0, true);
	}

	void ShowMessage(string message)
	{
		currentMessage = message;
		log.Info(message);
	}

	IEnumerator FadeEffectsBackUpAfter(AudioSource voice)
	{
		while (voice != null && voice.isPlaying)
		{
			yield return null;
		}
		SoundManager.Instance.FadeEffectsBackUp();
	}

	/// <summary>
	/// Runs the sub-steps from start: shows each message, plays its voice, starts its init once,
	/// then waits its time (RETURN skips the wait), ending early when its key is pressed. A step
	/// that asks to repeat runs again while its key was not pressed, or while its check returns
	/// true. With nextStepWhenDone the step counts as passed at the end.
	/// </summary>
	public IEnumerator ExecuteSteps(List<TutorialStep> steps, int start, bool nextStepWhenDone)
	{
		currentSubStepCount = steps.Count;
		for (int i = start; i < steps.Count; i++)
		{
			currentSubStep = i;
			TutorialStep step = steps[i];
			bool repeat = true;
			bool first = true;
			while (repeat)
			{
				if (step.Message != null)
				{
					ShowMessage(step.Message);
				}
				if (step.AudioSource != null)
				{
					SoundManager.Instance.PlayVoice(step.AudioSource);
					SoundManager.Instance.FadeEffectsToLow();
					StartCoroutine(FadeEffectsBackUpAfter(step.AudioSource));
				}
				if (first && step.InitMethod != null)
				{
					StartCoroutine(WhileStepRuns(step.InitMethod(), stepRun));
				}
				first = false;
				bool keyPressed = false;
				float endTime = Time.realtimeSinceStartup + step.WaitTime;
				while (!keyPressed && Time.realtimeSinceStartup < endTime)
				{
					yield return null;
					keyPressed = (step.KeyCode.HasValue && Input.GetKeyDown(step.KeyCode.Value)) ||
						(step.AlternativeKeyCode.HasValue && Input.GetKeyDown(step.AlternativeKeyCode.Value));
					if (Input.GetKeyDown(KeyCode.Return))
					{
						break;
					}
				}
				repeat = step.DoRepeat && (step.KeyCode.HasValue ? !keyPressed : step.CheckRoutine != null && step.CheckRoutine());
			}
		}
		if (nextStepWhenDone)
		{
			StepPassed();
		}
	}

	/// <summary> Spawns a script-controlled cycle (it rides straight unless told to turn) </summary>
	public CycleParameters SpawnCycle(string name, Color color, Vector3 position, Quaternion rotation)
	{
		PlayerData playerData = new PlayerData(UniqueIDManager.Instance.NewUniqueID(), name, color);
		playerData.IsUserControlled = false;
		playerData.IsScriptControlled = true;
		playerData.GameGroup = GameManager.Instance.CurrentGameGroup;

		Transform cycle = (Transform)Instantiate(playerData.VehiclePrefab, position, rotation);
		cycle.name = string.Format("Cycle: {0}", name);
		CycleParameters cycleParameters = (CycleParameters)cycle.GetComponent(typeof(CycleParameters));
		playerData.CycleParameters = cycleParameters;
		cycleParameters.PlayerData = playerData;
		cycleParameters.PullColorFromPlayer();
		cycleParameters.rigidbody.WakeUp();
		cycleParameters.moveCycleDigitally.cycleCollisions.SetReady();
		cycleParameters.StartEngine();

		spawnedCycles.Add(cycleParameters);
		return cycleParameters;
	}

	public void SpawnPowerUp(PowerUp.PowerUpType type, Vector3 position, List<PowerUp> list)
	{
		Transform copy = (Transform)Instantiate(powerUpPrefab, position, Quaternion.identity);
		PowerUp powerUp = (PowerUp)copy.GetComponent(typeof(PowerUp));
		powerUp.powerUpType = type;
		powerUp.Activate();
		list.Add(powerUp);
	}

	/// <summary> Drops power-ups of one type from above onto the player's way ahead, one a beat </summary>
	IEnumerator InitSpawnPowerUps(PowerUp.PowerUpType type)
	{
		CycleParameters player = GameManager.Instance.PlayerSelfData.CycleParameters;
		for (int i = 0; i < powerUpPositionsShootWall.Length; i++)
		{
			Vector3 pos = player.transform.position + player.transform.forward * powerUpPositionsShootWall[i].z + player.transform.up * 50f + player.transform.right * powerUpPositionsShootWall[i].x;
			SpawnPowerUp(type, pos, fallingPowerups);
			yield return new WaitForSeconds(MusicManager.Instance.TimeToNextBeat);
		}
	}

	IEnumerator InitSpawnCyclesForShootWall()
	{
		CycleParameters player = GameManager.Instance.PlayerSelfData.CycleParameters;
		cyclesSpawned = true;
		for (int i = 0; i < cyclePositionsShootWall.Length; i++)
		{
			Vector3 offset = cyclePositionsShootWall[i];
			Vector3 pos = player.transform.position + player.transform.right * offset.x + player.transform.up * offset.y + player.transform.forward * offset.z;
			Quaternion rot = player.transform.rotation * Quaternion.Euler(0f, offset.x < 0f ? 90f : -90f, 0f);
			SpawnCycle(i % 2 == 0 ? "Mr. Wall" : "Ms. Trace", new Color(0.2f, 0.2f, 0.2f + 0.2f * i, 1), pos, rot);
		}
		yield return new WaitForSeconds(shootWallChallengeTime);
		// time is up for the ones still riding
		CrashSpawnedCycles();
	}

	/// <summary> True while a cycle the tutorial spawned is still riding </summary>
	bool AreCyclesStillSpawned()
	{
		if (cyclesSpawned)
		{
			foreach (CycleParameters cycle in spawnedCycles)
			{
				if (cycle != null && cycle.moveCycleDigitally.enabled)
				{
					return true;
				}
			}
		}
		return false;
	}

	void CrashSpawnedCycles()
	{
		foreach (CycleParameters cycle in spawnedCycles)
		{
			if (cycle != null)
			{
				cycle.MoveCycleDigitally.CycleCollisions.CycleCrashed(cycle.collider, null);
			}
		}
	}

	void ResetCyclesSpawned()
	{
		cyclesSpawned = false;
		spawnedCycles.Clear();
	}

	IEnumerator InitHarshFadeOutWithFadeToWhite()
	{
		ExplosionCamera explosion = (ExplosionCamera)CameraManager.Instance.CameraMainFollowSide.GetComponent(typeof(ExplosionCamera));
		explosion.FadeToWhite();
		AEBInstance.StartAnimation(AnimType.FadeOutIn);
		yield break;
	}

	/// <summary>
	/// Moves the spawned power-ups: jumping ones by their velocity under gravity, falling ones
	/// straight down, until they land on the plane the player rides on.
	/// </summary>
	void Update()
	{
		CycleParameters player = GameManager.Instance.PlayerSelfData.CycleParameters;
		if (player == null)
		{
			return;
		}
		Vector3 up = player.transform.up;
		float ground = Vector3.Dot(player.transform.position, up);
		for (int i = jumpingPowerups.Count - 1; i >= 0; i--)
		{
			jumpingPowerupsVelocities[i] -= up * (powerUpGravity * Time.deltaTime);
			if (MovePowerUp(jumpingPowerups[i], jumpingPowerupsVelocities[i], up, ground))
			{
				jumpingPowerups.RemoveAt(i);
				jumpingPowerupsVelocities.RemoveAt(i);
			}
		}
		for (int i = fallingPowerups.Count - 1; i >= 0; i--)
		{
			if (MovePowerUp(fallingPowerups[i], -up * powerUpFallingSpeed, up, ground))
			{
				fallingPowerups.RemoveAt(i);
			}
		}
	}

	/// <summary> True once the power-up has landed (or is gone) </summary>
	bool MovePowerUp(PowerUp powerUp, Vector3 velocity, Vector3 up, float ground)
	{
		if (powerUp == null)
		{
			return true;
		}
		Vector3 pos = powerUp.transform.position + velocity * Time.deltaTime;
		float height = Vector3.Dot(pos, up) - ground;
		bool landed = height <= 0f && Vector3.Dot(velocity, up) <= 0f;
		powerUp.transform.position = landed ? pos - up * height : pos;
		if (landed)
		{
			powerUp.BumpOnLand();
		}
		return landed;
	}
}
