/*
 * Runs one scripted test-play session. RunPlaySession sets quality and game type, starts the game
 * on the configured level, waits for the level to load, initializes all teams, records the start
 * time and starts every PlaySession's action coroutine in parallel. It then idles until
 * StopPlaying is called, for example through PlaySessionManager.EndCurrentPlaySession. Finally it
 * finishes the game and reloads the startup level. CurrentTime is the clock all actions measure
 * against.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlaySessionGameGroup : MonoBehaviour {
	private static readonly JCsLogger log = new JCsLogger(typeof(PlaySessionGameGroup));
	public string sessionName = "CoolSession";
	public LevelData level;
	public PlayAction.SpecialAction startAction = PlayAction.SpecialAction.SpawnAndStartEngine;
	public PlaySessionTeam[] playSessionTeams;
	/// <summary>
	/// Copy of CurrentTime refreshed by the main loop every 0.2 s, so it can lag by up to that
	/// much.
	/// </summary>
	public float currentTimeSinceStart;
	
	#region Computed
	private GameGroupData gameGroup;
	private float timeStarted;
	private bool isStillPlaying = true;
	#endregion
	#region Get/Set
	public GameGroupData GameGroup {
		get {
			return gameGroup;
		}
	}
	
	/// <summary>
	/// Before RunPlaySession sets timeStarted, timeStarted is 0, so this equals Time.time.
	/// </summary>
	public float CurrentTime {
		get {
			return Time.time - timeStarted;
		}
	}
	
	public float StartTime {
		get {
			return timeStarted;
		}
	}
	
	public bool IsStillPlaying {
		get {
			return isStillPlaying;
		}
	}
	#endregion
	
	public void StopPlaying() {
		isStillPlaying = false;
	}
	
	public IEnumerator RunPlaySession(GameGroupData gameGroup) {
		log.DebugFormat("Starting play session for {0}", name);
		yield return new WaitForEndOfFrame();
		this.gameGroup = gameGroup;
		// The teams are rebuilt from playSessionTeams after the level loads.
		gameGroup.ClearTeams();
		isStillPlaying = true;
		QualityManager.Instance.DisableAutoAdaption = true;
		QualitySettings.currentLevel = QualityLevel.Fantastic;
		GUIMainConfig.Instance.selectedGameType = GUIMainConfig.GameType.TestPlay;
		
		gameGroup.CurrentLevel = level;
		gameGroup.StartGame(true);
		WebAccess.Instance.RegisterPlaySession(GUIMainConfig.Instance.selectedGameType);
		
		log.DebugFormat("{0}: Loading level {1} ...", name, level.shortName);
		// Polls every 0.1 s until the level registers for this LevelData.
		while (LevelStatus.GetLevelByData(level) == null) {
			yield return new WaitForSeconds(0.1f); // wait for level to load
		}
		log.DebugFormat("{0}: Level {1} loaded successfully, now initializing teams!", name, level.shortName);
		CameraManager.Instance.CameraMap.gameObject.active = false;
		LevelStatus.GetLevelByData(level).SpawningFinished();
		
		foreach (PlaySessionTeam playSessionTeam in this.playSessionTeams) {
			playSessionTeam.Initialize(gameGroup); // Initialize all teams and their assigned playsessions
		}
		// Set after team initialization, so action times count from here and not from the start of
		// level loading.
		this.timeStarted = Time.time;
		log.DebugFormat("{0}: Now starting play session actions!", name);
		foreach (PlaySessionTeam playSessionTeam in this.playSessionTeams) {
			log.DebugFormat("{0}: Team: {1}", name, playSessionTeam.teamName);
			foreach (PlaySession playSession in playSessionTeam.playSessions) {
				log.DebugFormat("{0}: PlaySession: {1}", name, playSession.playerName);
				StartCoroutine(playSession.PlaySessionActions()); // now run all actions of play sessions
			}
		}
		// With the 0.2 s poll, a StopPlaying call is noticed up to 0.2 s of scaled time later.
		while (this.isStillPlaying) { // main loop of play session manager
			this.currentTimeSinceStart = Time.time - this.timeStarted;
			yield return new WaitForSeconds(0.2f);
		}
		// play test session has finished; reload start scene
		gameGroup.GameFinished();
		Network.SetLevelPrefix(0);
		Application.LoadLevel(GameManager.Instance.StartupLevel);
	}
}
