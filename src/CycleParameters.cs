using UnityEngine;

/// <summary>
/// The cycle's hub: links the cycle and its PlayerData both ways, colours the models and the
/// wall transition from the player's wall colour and starts the engine.
/// </summary>
[RequireComponent(typeof(NetworkView))]
[AddComponentMenu("TRaceON Cycles/CycleParameters")]
public class CycleParameters : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(CycleParameters));

	/// <summary>What the cameras follow</summary>
	public Transform cameraReference;

	public GameObject cycleModelHi;
	public GameObject cycleModelLo;

	/// <summary>Start the engine in Start instead of waiting for StartEngine</summary>
	public bool startImmediately = false;

	public MoveCycleDigitally moveCycleDigitally;

	/// <summary>Short wall piece shown behind the cycle until the new wall segment has grown after a turn</summary>
	public Transform wallTransition;

	public ParticleEmitter saviorParticles;

	/// <summary>Cycles per second of the savior colour pulse</summary>
	public float saviorColorSpeed = 2.0f;

	private PlayerData playerData;

	public PlayerData PlayerData
	{
		get
		{
			return this.playerData;
		}
		set
		{
			this.playerData = value;
		}
	}

	public MoveCycleDigitally MoveCycleDigitally
	{
		get
		{
			return this.moveCycleDigitally;
		}
	}


	private void Awake()
	{
		if (this.moveCycleDigitally == null)
		{
			this.moveCycleDigitally = this.GetComponent(typeof(MoveCycleDigitally)) as MoveCycleDigitally;
		}
		if (this.cameraReference == null)
		{
			this.cameraReference = this.transform;
		}
	}


	/// <summary>
	/// Links a spawned team member with its cycle, as PlayAction.SpawnCycle does by hand, readies
	/// collisions and starts the engine.
	/// </summary>
	[RPC]
	public void RPCPullCycleInformation(int gameGroupID, int teamIndex, int cycleIndex)
	{
		log.DebugFormat("RPC-Call started: RPCPullCycleInformation(gameGroupID={0}, teamIndex={1}, cycleIndex={2})", gameGroupID, teamIndex, cycleIndex);

		GameGroupData gameGroup = GameManager.Instance.GetGameGroup(gameGroupID);
		TeamData team = gameGroup.GetTeamByIndex(teamIndex);
		PlayerData pd = team.TeamMembers[cycleIndex];

		pd.CycleParameters = this;
		this.PlayerData = pd;
		pd.GameGroup = gameGroup;

		if (team.TRaceONTeam != null)
		{
			team.TRaceONTeam.teamMembers.Add(this);
		}

		this.name = string.Format("Cycle: {0}", pd.PlayerName);
		this.PullColorFromPlayer();

		// the local player's cycle gets the follow camera
		if (pd.Equals(GameManager.Instance.PlayerSelfData) && CameraManager.Instance != null)
		{
			CameraManager.Instance.AttachCamerasToPlayer(this);
		}

		if (this.rigidbody != null)
		{
			this.rigidbody.WakeUp();
		}
		this.moveCycleDigitally.cycleCollisions.SetReady();

		log.DebugFormat("RPC-Call finished: RPCPullCycleInformation({0})", pd.PlayerName);
	}


	public void StartEngine()
	{
		this.moveCycleDigitally.StartEngine();
	}


	/// <summary>Colours models and wall transition in the player's wall colour</summary>
	public void PullColorFromPlayer()
	{
		this.SetCycleColor(this.playerData.WallColor);
		this.SetWallTransitionFade(1f);
	}


	/// <summary>Savior mode: the models pulse between the wall colour and white</summary>
	public void CycleSaviorColors()
	{
		float t = Mathf.PingPong(Time.time * this.saviorColorSpeed, 1f);
		this.SetCycleColor(Color.Lerp(this.playerData.WallColor, Color.white, t));
	}


	public void ToggleSaviorParticles(bool isOn)
	{
		if (this.saviorParticles != null)
		{
			this.saviorParticles.emit = isOn;
		}
	}


	public void ShowWallTransition(bool show)
	{
		if (this.wallTransition != null)
		{
			this.wallTransition.gameObject.active = show;
		}
	}


	/// <summary>Transparency of the wall transition: 0 invisible, 1 full wall colour</summary>
	public void SetWallTransitionFade(float fade)
	{
		if (this.wallTransition != null && this.wallTransition.renderer != null && this.playerData != null)
		{
			Color color = this.playerData.WallColor;
			color.a = Mathf.Clamp01(fade);
			this.wallTransition.renderer.material.color = color;
		}
	}


	private void SetCycleColor(Color color)
	{
		this.SetModelColor(this.cycleModelHi, color);
		this.SetModelColor(this.cycleModelLo, color);
	}


	private void SetModelColor(GameObject model, Color color)
	{
		if (model == null)
		{
			return;
		}
		PlayerMaterialColor pmc = model.GetComponent(typeof(PlayerMaterialColor)) as PlayerMaterialColor;
		if (pmc != null)
		{
			pmc.SetPlayerColor(color);
		}
		else if (model.renderer != null)
		{
			model.renderer.material.color = color;
		}
	}
}
