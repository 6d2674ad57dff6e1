using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using JCsUnityCollections;

/// <summary>
/// Keeps the level config data for a single player game...
/// </summary>
public class SinglePlayerStateManager : MonoBehaviour {
	
	// static fields...
	static readonly JCsLogger log = new JCsLogger(typeof(SinglePlayerStateManager));

	static SinglePlayerStateManager instance = null;
	
	// references to scene objects set in editor...
	public GameGroupData gameGroup;
	public LevelData[] levels;
	
	int currentLevelID;
	
	// The time when we start playing the level (after countdown)
	float startTimeCurrentLevel;
	
	float timeLastLevel;
	
	float timeLastLevels;
	
	// How many oponents are still alive on the current level
	int opponents;
	
	int opponentsRiding;
	
	bool isWinner = true;
	
	bool isNextLevel;
	
	bool isGameComplete;

	bool isWaitingForUserAction;
	
	bool hasSavedHiScore;

	bool isSavingHiScore;
	
	bool isSavingHiScoreInProgress;
	
	GUILevelStatus callback;
	
	public float waitTimeGameOver = 5.0f;
	public float waitTimeNextLevel  = 3.0f;
	public float waitTimeWon  = 3.0f;
	

	public GameGroupData GameGroup {
		set { gameGroup = value; }
	}
	
	public string CurrentLevelName {
		get { return levels[currentLevelID].shortName; }
	}
	
	public string CurrentLevelFullName {
		get { return levels[currentLevelID].fullName; }
	}
	
	public int CurrentLevelID {
		get { return currentLevelID; }
	}
	
	/// <summary>
	/// The total playing time for all levels, including breaks
	/// </summary>
	public float SessionTime {
		// Counts from the current level's start, so it is only correct once StartLevel has run;
		// before that startTimeCurrentLevel is zero and the result is time since startup.
		get { return timeLastLevels + Time.realtimeSinceStartup - startTimeCurrentLevel; }   
	}
	
	/// <summary>
	/// The time playing only the current level
	/// </summary>
	public float LevelTime {
		get { return Time.realtimeSinceStartup - startTimeCurrentLevel; } 
	}
	
	/// <summary>
	/// The time playing only the previous (most recento) level
	/// </summary>
	public float LastLevelTime {
		get { return timeLastLevel; }
	}
	
	/// <summary>
	/// The total playing time for all levels, excluding break times
	/// </summary>
	public float LevelsTime {
		get { return timeLastLevels; }   
	}
	
	public float OpponentsCount {
		get { return opponents; }
	}
	
	public float OpponentsRidingCount {
		get { return opponentsRiding; }
	}
	
	public bool IsWinner {
		get { return isWinner; }	
	}
	
	public bool IsNextLevel {
		get { return isNextLevel; }	
	}
	
	public bool IsGameComplete {
		get { return isGameComplete; }	
	}
	
	public bool HasSavedHiScore {
		get { return hasSavedHiScore; }
	}
	
	public bool IsSavingHiScore {
		get { return isSavingHiScore; }
	}
	
	public static SinglePlayerStateManager Instance {
		get { return instance; }
	}

	void Awake() {
		log.DebugFormat("{0}.Awake()", gameObject.name);
		// Only the first instance is kept; any later copy, such as one from a reloaded scene,
		// destroys its own game object.
		if (instance != null && instance != this) {
			Destroy(this.gameObject);
			return;
		} else {
			instance = this;
		}
		DontDestroyOnLoad(gameObject);
	}
	
	// Use this for initialization 
	void Start() {}
	
	public void StartSession() {
		
		timeLastLevel = 0;
		timeLastLevels = 0;
		
		currentLevelID = 0;
		
		isWinner = true;
		
		isNextLevel = false;
		
		isGameComplete = false;

		GameManager.Instance.PlayerSelfData.CurrentVehicleType = PlayerData.VehicleType.TRaceONCycleV10;
	}
	

	public void StartLevel() {
		// Save start time of level
		startTimeCurrentLevel = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Creates the teams and their players for the level
	/// 
	/// Checks if still alive
	/// Checks how many other players are alive
	/// </summary>
	public void CreateGameGroupTeamsAndPlayers(LevelStatus levelStatus, GameGroupData gameGroup) {
		
		this.gameGroup = gameGroup;
		
		PlayerData playerSelf = GameManager.Instance.PlayerSelfData;
		
		// set team name and create it
		gameGroup.CreateTeam(levelStatus.team1Name);
		// The local player joins the first team, so BuildTeam for that team starts at index 1 and
		// skips the first configured name; the other teams start at 0.
		gameGroup.JoinTeam(gameGroup.GetTeamByIndex(0), playerSelf);
		BuildTeam(0, 1, levelStatus.team1Names, levelStatus.team1Colors, levelStatus.team1Difficulties, levelStatus.team1Proactivity);
		
		gameGroup.CreateTeam(levelStatus.team2Name);
		BuildTeam(1, 0, levelStatus.team2Names, levelStatus.team2Colors, levelStatus.team2Difficulties, levelStatus.team2Proactivity);
		
		gameGroup.CreateTeam(levelStatus.team3Name);
		BuildTeam(2, 0, levelStatus.team3Names, levelStatus.team3Colors, levelStatus.team3Difficulties, levelStatus.team3Proactivity);
		
		gameGroup.CreateTeam(levelStatus.team4Name);
		BuildTeam(3, 0, levelStatus.team4Names, levelStatus.team4Colors, levelStatus.team4Difficulties, levelStatus.team4Proactivity);

		// Check if still alive...
		CheckStillPlaying(levelStatus, gameGroup);			
	}
	
	void BuildTeam(int teamIndex, int startIndex, string[] teamNames, Color[] teamColors, 
			int[] teamDifficulties, int[] teamProactivity) {
				
		PlayerData playerCurrent = null;
		
		// The colours, difficulties and proactivity arrays are indexed in parallel with teamNames,
		// so each must be at least as long as teamNames.
		for (int i = startIndex; i < teamNames.Length; i++) {
			playerCurrent = new PlayerData(UniqueIDManager.Instance.NewUniqueID(), teamNames[i], teamColors[i]);
			playerCurrent.DifficultyLevel = teamDifficulties[i];
			playerCurrent.ProactiveLevel = teamProactivity[i];
			
			// No user control in single player!
			playerCurrent.IsUserControlled = false;
			
			gameGroup.JoinTeam(gameGroup.GetTeamByIndex(teamIndex), playerCurrent);
		}
	}
	
	public bool CheckStillPlaying(LevelStatus levelStatus, GameGroupData gameGroup) {
		if (GameManager.Instance.PlayerSelfData.IsAlive) {
			
			int opponentsCount = 0;
			int opponentsRidingCount = 0;
			
			foreach (TeamData team in gameGroup) {
				foreach (PlayerData playerCurrent in team.TeamMembers) {
					// Every member apart from the local player counts as an opponent, whatever
					// team they are on.
					if (!playerCurrent.Equals(GameManager.Instance.PlayerSelfData)) {
						opponentsCount++;
						if (playerCurrent.IsAlive) {
							opponentsRidingCount++;	
						}
					}
				}
			}
			
			opponents = opponentsCount;
			opponentsRiding = opponentsRidingCount;
			
			isWinner = true;
			
			// True while at least one opponent is still alive; when the local player is dead,
			// opponent counts are left unchanged and the result is false.
			return opponentsRidingCount > 0;
			
		} else {
			// A dead local player always marks the level as lost, whatever the opponents' state.
			isWinner = false;
		}
		return false;
	}
	
	/// <summary>
	/// Ends the current level (won or loss) and launches the approriate next operation(s)
	/// </summary>
	public void CompleteLevel(LevelStatus levelStatus, GameGroupData gameGroup) {
		
		// Reports a loss as -1 and a win as +1, together with the level time truncated to whole
		// seconds.
		WebAccess.Instance.RegisterPlaySessionStatus(!isWinner ? -1 : +1, (int)LevelTime);
		
		if (isWinner) {
			// Level time is added to the running totals only on a win; a lost level never adds to
			// LevelsTime.
			if (currentLevelID == levels.Length - 1) { // last level
				timeLastLevel = LevelTime;
				timeLastLevels += timeLastLevel;

				StartCoroutine(GameWon(levelStatus, gameGroup));
			} else {
				timeLastLevel = LevelTime; 
				timeLastLevels += timeLastLevel;

				StartCoroutine(NextLevel(levelStatus, gameGroup));
			}
		} else {
			StartCoroutine(LostGame(levelStatus, gameGroup));
		}
	}
	
	/// <summary>
	/// Wait for some seconds or for user action and return to the startup level
	/// </summary>
	public IEnumerator GameWon(LevelStatus levelStatus, GameGroupData gameGroup) {
		
		isGameComplete = true;

		// Set fade variables
		ExplosionCamera explosion = 
			(ExplosionCamera) (CameraManager.Instance.CameraMainFollowSide.GetComponent(typeof(ExplosionCamera)));
		explosion.FadeToWhite();

		// Freeze game time
		gameGroup.TimeManager.StopTime();
			
		// Wait one or the other to occur...
		isWaitingForUserAction = true;
		isSavingHiScore = false;
		hasSavedHiScore = false;
		
		// Allow for some seconds to see messages on screen
		IEnumerator current = gameGroup.TimeManager.WaitForSecondsRealtime (waitTimeWon);
		// The loop ends on whichever comes first, the timed wait running out or UserActionOccured
		// clearing the flag; the next loop then waits for the user only if the timer ran out
		// first.
		while (current.MoveNext () && isWaitingForUserAction) {
			yield return current.Current;
		}			
		
		// Wait for user action before tidying up (only registered users get the Continue button)...
		while (isWaitingForUserAction && GameManager.Instance.PlayerSelfData.SecurityLevel >= NetworkManager.SecurityLevel.RegisteredUser) {
			yield return new WaitForEndOfFrame();
		}
	
		// tidy up
		gameGroup.GameFinished();		
		gameGroup.TimeManager.StartTime();
		
		//clean up server and app back to loaded login level
		Application.LoadLevel(GameManager.Instance.StartupLevel);

		// Set variables ready for next game
		currentLevelID = 0;
		// Resets to the first level so that a new game starts from the beginning after the startup
		// level has loaded.
		gameGroup.CurrentLevel = gameGroup.Levels [0].MetaData;	
		
		isGameComplete = false;

	}	// end GameWon
	
	
	/// <summary>
	/// Wait for user action if required and proceed to next level
	/// </summary>
	public IEnumerator NextLevel(LevelStatus levelStatus, GameGroupData gameGroup) {
		
		isNextLevel = true;	

		// Set fade variables
		ExplosionCamera explosion = 
			(ExplosionCamera) (CameraManager.Instance.CameraMainFollowSide.GetComponent(typeof(ExplosionCamera)));
		explosion.FadeToWhite();

		// Freeze game time
		gameGroup.TimeManager.StopTime();
		
		// Wait one or the other to occur...
		isWaitingForUserAction = false;
		isSavingHiScore = false;
		hasSavedHiScore = false;
		// Only significant security levels require user action - prevent these when getting to know the app
		if (GameManager.Instance.PlayerSelfData.SecurityLevel >= NetworkManager.SecurityLevel.RegisteredUser) {
			// Only at this security level or above does the next level wait for UserActionOccured;
			// below it the loop is skipped and the next level starts at once.
			isWaitingForUserAction = true;
		}

		// Wait for user action before continuing...
		while (isWaitingForUserAction) {
			yield return new WaitForEndOfFrame();
		}
		
		// Unfreeze time
		gameGroup.TimeManager.StartTime();
		
		// Set variables ready for restart
		currentLevelID++;
		// currentLevelID has just been incremented, so it indexes the level that is about to
		// start; CompleteLevel only calls NextLevel when this is not the last entry in levels.
		gameGroup.CurrentLevel = gameGroup.Levels [currentLevelID].MetaData;

		// Restart
		gameGroup.StartGame(false);
		
		// Register next play session
		WebAccess.Instance.RegisterPlaySession(GUIMainConfig.Instance.selectedGameType);
		
		isNextLevel = false;

	}	// end NextLevel
	

	
	
	
	public void UserActionOccured() {
		isWaitingForUserAction = false;
	}

	
	/// <summary>
	/// Wait for some seconds and restart application...
	/// </summary>
	public IEnumerator LostGame(LevelStatus levelStatus, GameGroupData gameGroup) {
		
		// Freeze time _during_ player destruction to avoid rb complications with paths etc.
		gameGroup.TimeManager.RPCClientStartBulletTime();

		// Allow for some seconds to see messages on screen
		
		IEnumerator current = gameGroup.TimeManager.WaitForSecondsRealtime(waitTimeGameOver);
		while (current.MoveNext ()) {
			yield return current.Current;
		}		

		// Now try to destroy all player-created game objects across the network
		gameGroup.GameFinished();
		gameGroup.TimeManager.RPCClientEndBulletTime();
			
		//clean up server and app back to loaded login level
		Application.LoadLevel(GameManager.Instance.StartupLevel);

		currentLevelID = 0;
		gameGroup.CurrentLevel = gameGroup.Levels [0].MetaData;

	}

	
	/// <summary>
	/// Saves the high score for the current level (and the whole game after the last level) through a web request...
	/// </summary>
	public IEnumerator SaveHiScores(GUILevelStatus callback) {
		
		this.callback =  callback;
		
		hasSavedHiScore = false;
		isSavingHiScore = true;

		string scoreTypeCode = "";
		// Only levels 0 to 2 have a score code; any other ID leaves the code as an empty string.
		switch (currentLevelID) {
		case 0 : 
			scoreTypeCode = "BT_Level_01";
			break;
		case 1 : 
			scoreTypeCode = "BT_Level_02";
			break;
		case 2 : 
			scoreTypeCode = "BT_Level_03";
			break;
		default:
			break;
		}
		
		IEnumerator enumerator = SaveHiScoresWorkWWW(scoreTypeCode, CurrentLevelFullName, "Now saving your level time to database...", LastLevelTime);
		while (enumerator.MoveNext()) {
			yield return enumerator.Current;
		}	  
		
		// After completing game, send scoring for whole game as well (if applicable)
		if (currentLevelID == 2) { // last level
			enumerator = SaveHiScoresWorkWWW("BT_Level_123", "single-player overall", "Now saving your overall time to database...", LevelsTime);
			while (enumerator.MoveNext()) {
				yield return enumerator.Current;
			}	  
			
		}
		isSavingHiScore = false;
		hasSavedHiScore = true;
		callback.ProgressMessage = "High-Score successfully saved - get ready and hit continue!";
	}
	
	
	IEnumerator SaveHiScoresWorkWWW (string scoreTypeCode, string levelName, string msg, float time) {
		
		callback.ProgressMessage = msg;
		
		// Cleared by SavingHiScoreFailed or SetHiScorePosition, which the web request calls back;
		// if neither is called, the loop below never ends.
		isSavingHiScoreInProgress = true;
		
		StartCoroutine (WebAccess.Instance.SaveHiScore (this, scoreTypeCode, levelName, time));

		while (isSavingHiScoreInProgress) {
			yield return new WaitForEndOfFrame();
		}
		
		// Keeps the result message on screen for four seconds of real time before the next save or
		// the final message replaces it.
		IEnumerator current = gameGroup.TimeManager.WaitForSecondsRealtime(4);
		while (current.MoveNext()) {
			yield return current.Current;
		}		
	}


	
	public void SavingHiScoreFailed(string errorMsg) {
		// Failure also ends the wait, so SaveHiScores still goes on to report the save as
		// finished.
		isSavingHiScoreInProgress = false;
		callback.ProgressMessage = String.Format("Problem saving hi-score:\n{0}", errorMsg);
	}
	
	public void SetHiScorePosition(string level, int position) {
		isSavingHiScoreInProgress = false;
		callback.ProgressMessage = String.Format("Congratulations - you're at position {0} for {1}!", position, level);
	}

	
} // end of class
