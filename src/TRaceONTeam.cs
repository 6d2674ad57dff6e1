using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Each team has a list of CycleParameters and spawns its Cycles at its spawn points
/// </summary>
[AddComponentMenu("TRaceON Cycles/Team")]
[RequireComponent(typeof(NetworkView))]
public class TRaceONTeam : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(TRaceONTeam));
	
	/// <summary> Blueprint for the Cycle </summary>
	public Transform cyclePrefab;


	/// <summary>Camera for this team</summary>
	[Tooltip("A collection of camera for each team. Which is used is determined by the 'Which Camera?' option on the GameMode in the \"LocalMP_<name>\" level.")]
	public Camera[] teamSpawnCameras;


	/// <summary>
	/// Stores TeamData
	/// </summary>
	private TeamData teamData;
	public TeamData TeamData
	{
		get
		{
			if (teamData == null)
			{
				// Placeholder data until RPCPullTeamInformation assigns the real team.
				teamData = new TeamData("");
			}
			return teamData;
		}
		set
		{
			teamData = value;
		}
	}

	/// <summary> Team members aka. Cycle </summary>
	public List<CycleParameters> teamMembers = new List<CycleParameters>(5);

	public bool isSpawning = true;

	/// <summary> Flag to determine if this team is spawned first </summary>
	public bool isPlayersTeam;

	/// <summary> Spawn order index (smaller ones first) for countdown screen sorting </summary>
	/// <example>1 </example>
	public int spawnOrder = 1;

	/// <summary> Spawn points of the current team </summary>
	public Transform[] teamSpawnPoints;

	private Camera teamSpawnCamera;


	
	private void Awake()
	{
		// Every spawn camera starts off; teamSpawnCamera ends as the last entry, so an empty array
		// leaves it unset.
		foreach (Camera camera in this.teamSpawnCameras)
		{
			this.teamSpawnCamera = camera;
			this.TeamCameraActivation(false);
		}
	}


	private void Start()
	{
		this.networkView.group = NetworkManager.Instance.CurrentLevelGroup;
		
		// The team only acts through RPCs and coroutines, so per-frame updates are switched off.
		if (this.enabled)
		{
			this.enabled = false;
		}
	}


	/// <summary> Spawn effects and instanciate all Cycles on the networks </summary>
	/// <param name="levelStatus"><seealso cref="LevelStatus"/> Data on the current level played </param>
	/// <param name="teamID"><see cref="Integer"/> Team index in <c>gameGroup</c> </param>
	/// <param name="gameGroup"><seealso cref="GameGroupData"/> Current Game Group </param>
	public IEnumerator SpawnCyclesNetwork(LevelStatus levelStatus, int teamID, GameGroupData gameGroup)
	{
		// Sometimes pick a new spawn camera for every Cycle
		bool cameraPerCycle = Random.Range(0f, 10f) > 9f;
		int spawnCameraIndex = 0;

		if (!cameraPerCycle)
		{
			spawnCameraIndex = this.ActivateSomeSpawnCamera(levelStatus, gameGroup);
		}

		log.DebugFormat("Team: {0}, Members: {1}", this.teamData, this.teamData.TeamMembers.Count);

		// Each member uses the spawn point with its index, so teamSpawnPoints needs at least as
		// many entries as members.
		for (int i = 0; i < this.teamData.TeamMembers.Count; i++)
		{
			if (cameraPerCycle)
			{
				spawnCameraIndex = this.ActivateSomeSpawnCamera(levelStatus, gameGroup);
			}

			PlayerData pd = gameGroup.GetTeamByIndex(teamID).TeamMembers[i];

			Transform newTeamMemberCycle = (Transform)Instantiate(pd.VehiclePrefab, this.teamSpawnPoints[i].position, this.teamSpawnPoints[i].rotation);

			CycleParameters cycleInfo = (CycleParameters)newTeamMemberCycle.GetComponent(typeof(CycleParameters));

			cycleInfo.RPCPullCycleInformation(gameGroup.UniqueID, teamID, i); // Relayed through server.

			// Camera explosion effect
			if (!NetworkManager.Instance.IsStandaloneServer)
			{
				// The local call covers this host's own view; the RPC covers the other clients in
				// the level, and a standalone server shows no cameras.
				this.RPCCameraSpawnEffect();
			}
			gameGroup.NetworkAccess.RPCToAllInLevel(this.networkView,
							   "RPCCameraSpawnEffect",
							   new object[0]);

			if (!GameManager.Instance.IsTestPlay)
			{
				// Test play skips the waits so all Cycles appear at once.
				yield return new WaitForSeconds(levelStatus.spawnTimeCycle);
			}

			if (cameraPerCycle)
			{
				this.DeActivateCamera(spawnCameraIndex, gameGroup);
			}
		}

		if (!cameraPerCycle)
		{
			this.DeActivateCamera(spawnCameraIndex, gameGroup);
		}

		// Camera Fade Effects (Black screen)
		if (!NetworkManager.Instance.IsStandaloneServer)
		{
			levelStatus.CameraManager.RPCCameraBlackActivation(true);
		}
		gameGroup.NetworkAccess.RPCToAllInLevel(levelStatus.CameraManager.networkView,
							   "RPCCameraBlackActivation",
							   new object[] { true });

		if (!GameManager.Instance.IsTestPlay)
		{
			yield return new WaitForSeconds(levelStatus.pauseAfterTeamSpawn);
		}

		// Run locally and on all clients: marks spawning done and destroys every spawn camera, so
		// none can be switched later.
		this.RPCFinishSpawning();
			gameGroup.NetworkAccess.RPCToAllInLevel(this.networkView,
							   "RPCFinishSpawning",
							   new object[0]);
	}


	/// <summary> Create the required RPC packages for spawning a Cycle on the network </summary>
	/// <param name="viewID"><seealso cref="NetworkViewID"/> ID of the <code>NetworkView</code> used by this RPC </param>
	/// <param name="position"><seealso cref="Vector3"/> Spawn position </param>
	/// <param name="rotation"><seealso cref="Quaternion"/> Spawn orientation (direction) </param>
	/// <param name="gameGroupID"><see cref="Integer"/> parent Game Group </param>
	/// <param name="teamIndex"><see cref="Integer"/> parent Team index </param>
	/// <param name="cycleIndex"><see cref="Integer"/> Team member index </param>
	[RPC]
	public void RPCSpawnCycle(NetworkViewID viewID, Vector3 position, Quaternion rotation, int gameGroupID, int teamIndex, int cycleIndex)
	{
		GameGroupData gameGroup = GameManager.Instance.GetGameGroup(gameGroupID);
		PlayerData playerData = gameGroup.GetTeamByIndex(teamIndex).TeamMembers[cycleIndex];
		
		Transform myVehicle = (Transform)Instantiate(playerData.VehiclePrefab, position, rotation);
		myVehicle.networkView.viewID = viewID;
	}


	/// <summary> Enable a randomly picked spawn camera on all clients </summary>
	/// <returns>A random selected camera</returns>
	/// <example> 
	/// This sample shows how to call the <see cref="ActivateSomeSpawnCamera"/> method.
	/// <code>
	/// int someCameraIndex = ActivateSomeSpawnCamera(levelStatus, gameGroup);
	/// </code> 
	/// </example> 
	private int ActivateSomeSpawnCamera(LevelStatus levelStatus, GameGroupData gameGroup)
	{
		// Random.Range with int bounds excludes the upper bound, giving a valid index; an empty
		// camera array would yield 0 and fail on use.
		int currentSpawnCameraIndex = Random.Range(0, this.teamSpawnCameras.Length);

		if (!NetworkManager.Instance.IsStandaloneServer)
		{
			// Camera Fade Effects (Black screen)
			levelStatus.CameraManager.RPCCameraBlackActivation(false);

			// camera switch / activation
			this.RPCTeamCameraActivation(true, currentSpawnCameraIndex);
		}

		// Camera Fade Effects (Black screen) -> RPC-call for the head camera of each team
		gameGroup.NetworkAccess.RPCToAllInLevel(levelStatus.CameraManager.networkView,
										        "RPCCameraBlackActivation",
										        new object[] { false });

		// camera switch / activation -> RPC-call for all teams
		gameGroup.NetworkAccess.RPCToAllInLevel(this.networkView,
									 	        "RPCTeamCameraActivation",
									  	        new object[]
									  	        {
										  	        true,
										  	        currentSpawnCameraIndex
									  	        });

		return currentSpawnCameraIndex;
	}


	/// <summary> Disable current camera by index </summary>
	private void DeActivateCamera(int teamSpawnCameraIndex, GameGroupData gameGroup)
	{
		if (!NetworkManager.Instance.IsStandaloneServer)
		{
			RPCTeamCameraActivation(false, teamSpawnCameraIndex);
		}

		gameGroup.NetworkAccess.RPCToAllInLevel(this.networkView,
							 			        "RPCTeamCameraActivation",
										        new object[] { false, teamSpawnCameraIndex });
	}

	#region RPCs


	/// <summary> Finish spawning, remove cameras </summary>
	[RPC]
	public void RPCFinishSpawning()
	{
		log.DebugFormat("RPC-Call started: RPCFinishSpawning()");

		this.isSpawning = false;
		foreach (Camera camera in this.teamSpawnCameras)
		{
			Object.Destroy(camera.gameObject);
		}


		log.DebugFormat("RPC-Call finished: RPCFinishSpawning()");
	}


	/// <summary> Activate a single camera by ID </summary>
	/// <param name="doActivate"> <c>true</c> to enable the team and it's camera on the current client </param>
	/// <param name="cameraIndex"><seealso cref="teamSpawnCameras"/> index</param>
	[RPC]
	public void RPCTeamCameraActivation(bool doActivate, int cameraIndex)
	{
		log.DebugFormat("RPCTeamCameraActivation({0}, {1})", doActivate, cameraIndex);
		log.DebugFormat("RPC-Call started: RPCTeamCameraActivation(doActivate={0}, cameraIndex={1})", doActivate, cameraIndex);


		// cameraIndex must be within teamSpawnCameras; the chosen camera is also the one
		// RPCCameraSpawnEffect later uses.
		this.teamSpawnCamera = this.teamSpawnCameras[cameraIndex];
		
		this.TeamCameraActivation(doActivate);

		log.DebugFormat("RPC-Call finished: RPCTeamCameraActivation(doActivate={0}, cameraIndex={1})", doActivate, cameraIndex);
	}

	/// <summary> Play camera explosion effect </summary>
	[RPC]
	public void RPCCameraSpawnEffect()
	{
		log.DebugFormat("RPC-Call started: RPCCameraSpawnEffect()");

		// Needs an ExplosionCamera on the camera chosen by the last activation.
		ExplosionCamera explosionCamera = (ExplosionCamera)this.teamSpawnCamera.GetComponent(typeof(ExplosionCamera));
		explosionCamera.ExplodeSelf(false);
		
		log.DebugFormat("RPC-Call finished: RPCCameraSpawnEffect()");
	}


	public void TeamCameraActivation(bool doActivate)
	{
		// A standalone server never enables cameras or audio listeners, whatever is asked.
		doActivate &= !NetworkManager.Instance.IsStandaloneServer;
		log.DebugFormat("TeamCameraActivation({0}), {1}", doActivate, this.teamSpawnCamera.gameObject.name);
		
		this.teamSpawnCamera.gameObject.active = doActivate;
		this.teamSpawnCamera.enabled = doActivate;
		AudioListener audioListener = (AudioListener)this.teamSpawnCamera.GetComponent(typeof(AudioListener));
		// The spawn camera carries its own AudioListener, toggled with it so only the active
		// camera listens.
		audioListener.enabled = doActivate;
	}


	/// <summary> Assign a team to it's game group and callback </summary>
	/// <param name="gameGroupID"><see cref="GameGroupData"/>.UniqueID</param>
	/// <param name="teamIndex"><seealso cref="TeamData"/> index</param>
	[RPC]
	public void RPCPullTeamInformation(int gameGroupID, int teamIndex)
	{
		log.DebugFormat("RPC-Call started: RPCPullTeamInformation(teamIndex={0})", teamIndex);

		GameGroupData gameGroup = GameManager.Instance.GetGameGroup(gameGroupID);
		LevelStatus levelStatus = LevelStatus.GetLevelByData(gameGroup.CurrentLevel);
		
		// parent team to level root
		this.transform.parent = levelStatus.teamRoot.transform;
		
		// register map pointer
		MapCamController mapCamController = (MapCamController)levelStatus.CameraManager.CameraMap.GetComponent(typeof(MapCamController));
		// The map camera follows the team that pulled its information most recently.
		mapCamController.target = this.transform;
		mapCamController.CloseCameraScale();
		
		// update team's data and stats
		TeamData td = gameGroup.GetTeamByIndex(teamIndex);
		td.TRaceONTeam = this;
		td.Stats.PlayTimeAdded = false;
		td.Stats.AddSession();
		td.HasAlivePlayers = true; 
		// Set before the team spawns, since SpawnCyclesNetwork reads teamData directly without the
		// placeholder getter.
		this.teamData = td;
		
		// set team name
		this.name = string.Format("Team: {0}", td.TeamName);
		
		
		log.DebugFormat("RPC-Call finished: RPCPullTeamInformation(teamIndex={0})", teamIndex);
	}
	#endregion


	public override string ToString()
	{
		return string.Format("{0} [{1}]", this.TeamData.TeamName, this.TeamData.UniqueID);
	}


	public override bool Equals(object o)
	{
		if (o is TRaceONTeam)
		{
			// Teams count as equal when their TeamData ids match, matching GetHashCode; unassigned
			// teams all share the placeholder's id.
			return ((TRaceONTeam)o).TeamData.UniqueID.Equals(this.TeamData.UniqueID);
		}

		return false;
	}


	public override int GetHashCode()
	{
		return this.TeamData.UniqueID.GetHashCode();
	}
}
