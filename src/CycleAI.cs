using UnityEngine;

/// <summary>
/// Steers a computer cycle: looks ahead and to both sides with raycasts and turns away from walls
/// and borders in time. The player's difficulty (1..10) sets how often and how far it looks and
/// how often it misses a danger; its proactivity (0..40) how often it turns unasked and uses
/// power-ups. Trapped, it tries the power-ups it holds.
/// </summary>
[AddComponentMenu("TRaceON Cycles/CycleAI")]
public class CycleAI : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(CycleAI));

	/// <summary>Point in front of the cycle at medium height: shots start here</summary>
	public Transform refPointFront2Medium;

	/// <summary>Seconds between two looks at difficulty 1 and at difficulty 10</summary>
	public float reactionTimeWorst = 0.3f;
	public float reactionTimeBest = 0.02f;
	/// <summary>Chance to overlook a danger at one look, at difficulty 1 and 10</summary>
	public float missChanceWorst = 0.3f;
	public float missChanceBest = 0.01f;
	/// <summary>Extra seconds of look-ahead at difficulty 10 for turning early</summary>
	public float planAheadSeconds = 0.5f;
	/// <summary>Distance kept to an obstacle on top of what the cycle rides until it can turn</summary>
	public float safetyMargin = 3f;
	public float sideLookDistance = 60f;
	public float minSideClearance = 2f;
	/// <summary>Height of the rays above the cycle's pivot, so the ground is not seen as obstacle</summary>
	public float rayHeight = 0.5f;
	public float minSecondsBetweenOwnTurns = 1f;

	private CycleParameters cycleParameters;
	private Transform myTransform;
	private int obstacleMask;
	private int groundMask;
	private float bodyHalfWidth = 0.6f;
	private float nextLookTime = 0f;
	private float lastTurnTime = -100f;


	private void Awake()
	{
		this.myTransform = this.transform;
		this.cycleParameters = this.GetComponent(typeof(CycleParameters)) as CycleParameters;

		int ignored = LayerBit("PowerUps") | LayerBit("PlaneTransitions") | LayerBit("Ignore Raycast");
		this.obstacleMask = ~ignored;
		this.groundMask = ~(ignored | LayerBit("Vehicles") | LayerBit("VehicleWalls"));
		BoxCollider box = this.collider as BoxCollider;
		if (box != null)
		{
			this.bodyHalfWidth = box.size.x * 0.5f + 0.1f;
		}
	}


	private static int LayerBit(string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		return layer < 0 ? 0 : 1 << layer;
	}


	private PlayerData PlayerData
	{
		get
		{
			return this.cycleParameters.PlayerData;
		}
	}


	/// <summary>0 at difficulty 1 (or below), 1 at difficulty 10</summary>
	private float Skill
	{
		get
		{
			return Mathf.Clamp01((this.PlayerData.DifficultyLevel - 1) / 9f);
		}
	}


	/// <summary>Called each motion step of a computer-controlled cycle</summary>
	public void HandleAI(MoveCycleDigitally mcd)
	{
		if (this.PlayerData == null || Time.time < this.nextLookTime)
		{
			return;
		}
		float skill = this.Skill;
		float reactionTime = Mathf.Lerp(this.reactionTimeWorst, this.reactionTimeBest, skill);
		this.nextLookTime = Time.time + reactionTime;

		PowerUpHandler powerUpHandler = mcd.PowerUpHandler;
		if (powerUpHandler.IsJumping)
		{
			return;
		}

		float velocity = Mathf.Max(mcd.CurrentVelocity, 1f);
		float turnDelay = powerUpHandler.ImmediateTurns ? 0f : powerUpHandler.TurnDelaySeconds;
		// what the cycle rides until its next look and until a turn takes effect
		float turnDistance = velocity * (reactionTime + turnDelay) + this.safetyMargin;
		float lookAhead = turnDistance + velocity * this.planAheadSeconds * skill;

		RaycastHit frontHit;
		float front = this.FreeDistance(this.myTransform.forward, this.myTransform.right, lookAhead, out frontHit);

		if (front < lookAhead)
		{
			bool mustTurn = front <= turnDistance;
			if (mustTurn && Random.Range(0f, 1f) < Mathf.Lerp(this.missChanceWorst, this.missChanceBest, skill))
			{
				log.DebugFormat("{0} overlooks the obstacle {1} ahead", this.PlayerData.PlayerName, front.ToString("0.0"));
				return;
			}
			float left, right;
			this.LookSideways(out left, out right);
			float best = Mathf.Max(left, right);

			if (mustTurn)
			{
				if (best > this.minSideClearance && best > front)
				{
					this.TurnTo(mcd, left, right, false);
				}
				else
				{
					this.UseEscapePowerUp(powerUpHandler, frontHit);
				}
			}
			else if (best > lookAhead && Random.Range(0f, 1f) < skill)
			{
				// a good driver turns early towards open space
				this.TurnTo(mcd, left, right, false);
			}
			return;
		}

		this.HandleProactivity(mcd, reactionTime, turnDistance);
	}


	/// <summary>Turns now, towards the side with more room</summary>
	public void ForceAITurn(MoveCycleDigitally mcd)
	{
		float left, right;
		this.LookSideways(out left, out right);
		this.TurnTo(mcd, left, right, true);
	}


	/// <summary>
	/// After an up-turn found no wall to climb ahead: the side (Left or Right) with a wall to climb,
	/// None when there is none.
	/// </summary>
	public MoveCycleDigitally.Direction GetRequiredUpTurnDirection()
	{
		MoveCycleDigitally.Direction[] sides = Random.Range(0, 2) == 0 ?
			new MoveCycleDigitally.Direction[] { MoveCycleDigitally.Direction.Left, MoveCycleDigitally.Direction.Right } :
			new MoveCycleDigitally.Direction[] { MoveCycleDigitally.Direction.Right, MoveCycleDigitally.Direction.Left };

		Vector3 position = this.myTransform.position;
		Quaternion rotation = this.myTransform.rotation;
		foreach (MoveCycleDigitally.Direction side in sides)
		{
			// the same motion MoveCycleDigitally.HandleUpTurn makes after this turn
			this.myTransform.Rotate(0, -(int)side * 90, 0);
			this.myTransform.Rotate(-90, 0, 0);
			this.myTransform.Translate(0, 0, 3);
			RaycastHit hit;
			bool hasGround = Physics.Raycast(this.myTransform.position, -this.myTransform.up, out hit, 4f, this.groundMask);
			this.myTransform.position = position;
			this.myTransform.rotation = rotation;
			if (hasGround)
			{
				return side;
			}
		}
		return MoveCycleDigitally.Direction.None;
	}


	private void LookSideways(out float left, out float right)
	{
		RaycastHit hit;
		left = this.FreeDistance(-this.myTransform.right, this.myTransform.forward, this.sideLookDistance, out hit);
		right = this.FreeDistance(this.myTransform.right, this.myTransform.forward, this.sideLookDistance, out hit);
	}


	/// <summary>Free way along three parallel rays: the middle and both edges of the cycle's body</summary>
	private float FreeDistance(Vector3 direction, Vector3 across, float maxDistance, out RaycastHit hit)
	{
		// the rays start at the cycle, so they do not hit its own collider
		float free = maxDistance;
		hit = new RaycastHit();
		for (int i = -1; i <= 1; i++)
		{
			RaycastHit rayHit;
			Vector3 origin = this.myTransform.position + this.myTransform.up * this.rayHeight + across * (i * this.bodyHalfWidth);
			if (Physics.Raycast(origin, direction, out rayHit, free, this.obstacleMask))
			{
				free = rayHit.distance;
				hit = rayHit;
			}
		}
		return free;
	}


	private void TurnTo(MoveCycleDigitally mcd, float left, float right, bool immediately)
	{
		bool turnLeft = Mathf.Abs(left - right) < 1f ? Random.Range(0, 2) == 0 : left > right;
		log.DebugFormat("{0} turns {1} (left {2}, right {3})", this.PlayerData.PlayerName, turnLeft ? "left" : "right",
		                left.ToString("0.0"), right.ToString("0.0"));
		this.lastTurnTime = Time.time;
		if (immediately)
		{
			mcd.Turn(turnLeft ? MoveCycleDigitally.Direction.Left : MoveCycleDigitally.Direction.Right);
		}
		else if (turnLeft)
		{
			mcd.TurnLeft();
		}
		else
		{
			mcd.TurnRight();
		}
	}


	/// <summary>Nowhere to turn: shoot the trace wall ahead, drop the own walls, jump or slow down</summary>
	private void UseEscapePowerUp(PowerUpHandler powerUpHandler, RaycastHit frontHit)
	{
		WallTimer wall = frontHit.collider != null ? frontHit.collider.GetComponent(typeof(WallTimer)) as WallTimer : null;
		PowerUp.PowerUpType type = PowerUp.PowerUpType.None;
		if (wall != null && this.Has(PowerUp.PowerUpType.ShootWall))
		{
			type = PowerUp.PowerUpType.ShootWall;
		}
		else if (wall != null && this.PlayerData.Equals(wall.OwnerPlayer) && this.Has(PowerUp.PowerUpType.DropWall))
		{
			type = PowerUp.PowerUpType.DropWall;
		}
		else if (this.Has(PowerUp.PowerUpType.Jump))
		{
			type = PowerUp.PowerUpType.Jump;
		}
		else if (this.Has(PowerUp.PowerUpType.SlowDown))
		{
			type = PowerUp.PowerUpType.SlowDown;
		}
		if (type != PowerUp.PowerUpType.None)
		{
			log.DebugFormat("{0} is trapped and uses {1}", this.PlayerData.PlayerName, type);
			powerUpHandler.ActivatePowerUp(type);
		}
	}


	/// <summary>Unasked turns and power-ups, more often the higher the proactivity</summary>
	private void HandleProactivity(MoveCycleDigitally mcd, float reactionTime, float turnDistance)
	{
		float perLook = this.PlayerData.ProactiveLevel * 0.02f * reactionTime;
		if (perLook <= 0f)
		{
			return;
		}
		if (Time.time - this.lastTurnTime > this.minSecondsBetweenOwnTurns && Random.Range(0f, 1f) < perLook)
		{
			float left, right;
			this.LookSideways(out left, out right);
			if (Mathf.Max(left, right) > 2f * turnDistance)
			{
				this.TurnTo(mcd, left, right, false);
				return;
			}
		}
		if (Random.Range(0f, 1f) < perLook * 0.5f)
		{
			PowerUp.PowerUpType[] proactiveTypes = { PowerUp.PowerUpType.SpeedUp, PowerUp.PowerUpType.Smoke, PowerUp.PowerUpType.SloMo };
			PowerUp.PowerUpType type = proactiveTypes[Random.Range(0, proactiveTypes.Length)];
			if (this.Has(type))
			{
				log.DebugFormat("{0} uses {1}", this.PlayerData.PlayerName, type);
				mcd.PowerUpHandler.ActivatePowerUp(type);
			}
		}
	}


	private bool Has(PowerUp.PowerUpType type)
	{
		return this.PlayerData.PowerUpCount(type) > 0;
	}
}
