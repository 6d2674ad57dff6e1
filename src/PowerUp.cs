using System.Collections;
using UnityEngine;


/// <summary>
/// PowerUp provides and animates power up collectables (icons etc.) and the PowerUp Areas
/// </summary>
[RequireComponent(typeof(NetworkView))]
public class PowerUp : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(PowerUp));
	
	/// <summary>
	/// Different types of power ups
	/// </summary>
	public enum PowerUpType
	{
		None = -1,
		DropWall,
		Jump,
		Map,
		ShootWall,
		SloMo,
		SlowDown,
		Smoke,
		SpeedUp
	}

	/// <summary> Flag for Power Up Areas that do not activate an actual power-up, but rather show a powerUpType as icon </summary>
	public bool IsPowerUpArea
	{
		get { return isPowerUpArea; }
	}

	/// <summary> Current type of this power up </summary>
	public PowerUpType powerUpType;

	/// <summary> Flag for Power Up Areas that do not activate an actual power-up, but rather show a powerUpType as icon </summary>
	public bool isPowerUpArea;

	/// <summary> Icon animated object </summary>
	public GameObject icon;

	/// <summary> Map Icon with player color </summary>
	public GameObject mapIcon;

	/// <summary> Blinking particle effects </summary>
	public GameObject particles;

	/// <summary> Throbbing point light </summary>
	public Light myLight;

	/// <summary> Explosion effect prefab instance </summary>
	public Transform powerUpExplosion;


	/// <summary> Animated icon texture </summary>
	public Texture textureDropWall,
				   textureJump,
				   textureMap,
				   textureShootWall,
				   textureSloMo,
				   textureSlowDown,
				   textureSmoke,
				   textureSpeedUp;

	/// <summary> Sound played for both Power Up areas and actual collectables </summary>
	public AudioSource powerUpSound;

	/// <summary> Sound played when the power up is picked up </summary>
	public AudioSource powerUpPickUp;

	/// <summary> Sound played when Cycle hits the power up </summary>
	public AudioSource powerUpBounce;

	/// <summary> Sound played when the power up gets hit </summary>
	public AudioSource powerUpFalling;

	/// <summary> Sound played when the power up hits ground </summary>
	public AudioSource powerUpStop;


	private Vector3 myTruePosition;


	public float bumpIntensity = 3f;
	public float bumpDamping = 10f;


	[HideInInspector]
	private float currentBumpIntensity;

	[HideInInspector]
	private bool isBumping;

	[HideInInspector]
	private Camera mapCamera;

	/// <summary> Returns display name (in-game text) of current power up </summary>
	public string PowerUpName
	{
		get
		{
			string name = "???";
			
			switch (powerUpType)
			{
				case PowerUpType.DropWall:
					name = "Drop My Trace-Wall";
					break;
				
				case PowerUpType.Jump:
					name = "Jump!";
					break;
				
				case PowerUpType.Map:
					name = "Map";
					break;
				
				case PowerUpType.ShootWall:
					name = "Shoot Trace-Wall";
					break;
				
				case PowerUpType.SloMo:
					name = "Bullet Time";
					break;
				
				case PowerUpType.SlowDown:
					name = "Slow Down";
					break;
				
				case PowerUpType.Smoke:
					name = "Smoke";
					break;
				
				case PowerUpType.SpeedUp:
					name = "Speed Up";
					break;
			}

			return name;
		}
	}

	private void Awake()
	{
	}


	private void Start()
	{
		if (NetworkManager.Instance != null)
		{
			// Put the view in the current level's network group before any RPC traffic; without a
			// NetworkManager the default group stays.
			this.networkView.group = NetworkManager.Instance.CurrentLevelGroup;
		}
		log.DebugFormat("PowerUp {0}, of type {1} has networkGroup: {2}", gameObject.name, powerUpType, this.networkView.group);


		Material myIconMaterial = this.icon.renderer.material;
		Material mapIconMaterial = this.mapIcon.renderer.material;

		switch (powerUpType)
		{
			case PowerUpType.DropWall:
				myIconMaterial.mainTexture = this.textureDropWall;
				break;
				
			case PowerUpType.Jump:
				myIconMaterial.mainTexture = this.textureJump;
				break;
				
			case PowerUpType.Map:
				myIconMaterial.mainTexture = this.textureMap;
				break;
				
			case PowerUpType.ShootWall:
				myIconMaterial.mainTexture = this.textureShootWall;
				break;
				
			case PowerUpType.SloMo:
				myIconMaterial.mainTexture = this.textureSloMo;
				break;
			
			case PowerUpType.SlowDown:
				myIconMaterial.mainTexture = this.textureSlowDown;
				break;
			
			case PowerUpType.Smoke:
				myIconMaterial.mainTexture = this.textureSmoke;
				break;
				
			case PowerUpType.SpeedUp:
				myIconMaterial.mainTexture = this.textureSpeedUp;
				break;
		}

		// The map icon always mirrors the main icon texture; for None neither switch case sets it,
		// so the material's own texture is kept.
		mapIconMaterial.mainTexture = myIconMaterial.mainTexture;
	}


	/// <summary> Play PowerUp effects and sound </summary>
	public void Activate()
	{
		// Activate is the only place mapCamera is set, so the map icon does not face the camera
		// until Activate has run.
		SoundManager.Instance.PlayEffect(this.powerUpSound);

		if (CameraManager.Instance != null)
		{
			this.mapCamera = CameraManager.Instance.CameraMap;
		}
	}


	private void Update()
	{
		if (this.isBumping)
		{
			// Each frame jitters every axis by up to the decaying currentBumpIntensity around the
			// landing position, so the shaking damps out.
			this.transform.position = new Vector3(this.myTruePosition.x + Random.Range(-this.currentBumpIntensity, this.currentBumpIntensity), this.myTruePosition.y + Random.Range(-this.currentBumpIntensity, this.currentBumpIntensity), this.myTruePosition.z + Random.Range(-this.currentBumpIntensity, this.currentBumpIntensity));
			// Frame-rate dependent exponential decay: with bumpDamping 10 at 60 fps each frame
			// keeps about 83% of the intensity, so from 3 it drops under 0.001 after roughly 45
			// frames.
			this.currentBumpIntensity = Mathf.Lerp(this.currentBumpIntensity, 0f, Time.deltaTime * this.bumpDamping);

			if (this.currentBumpIntensity < 0.001f)
			{
				// Snap back to the recorded position so the random offset of the last shaking
				// frame does not stay.
				this.transform.position = this.myTruePosition;
				this.isBumping = false;
			}
		}

		// Rotate map icon to face in the direction of the map camera
		if (this.mapIcon != null && this.mapCamera != null)
		{
			this.mapIcon.transform.LookAt(this.mapCamera.transform, this.mapCamera.transform.up);
			// LookAt points the forward axis at the camera; the extra 90 degree pitch turns the
			// flat icon's face toward it instead.
			this.mapIcon.transform.Rotate(90, 0, 0);
		}
	}
	
	
	/// <summary> Start bump animation </summary>
	public void BumpOnLand()
	{
		this.isBumping = true;
		// Must be captured before the first Update moves the object, or later jitter would drift
		// from an already offset position.
		this.myTruePosition = this.transform.position;
		this.currentBumpIntensity = this.bumpIntensity;
	}

	/// <summary> Called when a Cycle enters the Power up Area </summary>
	/// <param name="isPlayer"><see cref="Boolean"/> Flag for local player - <c>true</c> if it's the player, otherwise <c>false</c>. </param>
	public void OnPowerUpAreaEntered(bool isPlayer)
	{
		// The same source choice must be used in OnPowerUpAreaLeft so the sound that started is
		// the one stopped.
		SoundManager.Instance.PlayEffect(isPlayer ? this.powerUpPickUp : this.powerUpBounce);
	}

	/// <summary> Stop playing sound when the Cycle leaves the Power up Area </summary>
	/// <param name="isPlayer"><see cref="Boolean"/> Flag for local player - <c>true</c> if it's the player, otherwise <c>false</c>. </param>
	public void OnPowerUpAreaLeft(bool isPlayer)
	{
		AudioSource sfx = isPlayer ? this.powerUpPickUp : this.powerUpBounce;
		sfx.Stop();
	}

	/// <summary> Called after this power up has been picked up </summary>
	public void OnPowerUpCollected()
	{
		if (!this.isPowerUpArea)
		{
			// Power Up Areas stay in place; only real collectables fly off and explode.
			StartCoroutine(this.PowerUpCollected());
		}
	}

	/// <summary> Flying and exploding animation </summary>
	private IEnumerator PowerUpCollected()
	{
		// Turn off particles and lights
		this.myLight.color = new Color(0, 0, 0, 0);
		
		this.myLight.intensity = 0;

		// Short particle lifetime with emission off lets the existing particles die out within
		// half a second.
		this.particles.particleEmitter.minEnergy = 0.5f;
		this.particles.particleEmitter.maxEnergy = 0.5f;
		this.particles.particleEmitter.emit = false;
		
		ParticleAnimator particleAnimator = (ParticleAnimator)this.particles.GetComponent(typeof(ParticleAnimator));
		particleAnimator.force = new Vector3(0, -20, 0);
		particleAnimator.sizeGrow = 0;
		particleAnimator.doesAnimateColor = false;


		SphereCollider powerUpCollider = (SphereCollider)this.collider;
		// A zero radius sphere moved below the object keeps the collider component but stops it
		// from triggering another pickup.
		powerUpCollider.center = new Vector3(0, -5, 0);
		powerUpCollider.radius = 0;
		
		// Jump!
		this.icon.rigidbody.isKinematic = false; // disable Throb
		this.icon.rigidbody.AddForce(0, 8, 0, ForceMode.VelocityChange);
		this.icon.rigidbody.WakeUp();


		// Sounds
		SoundManager.Instance.PlayEffect(this.powerUpPickUp);
		SoundManager.Instance.Stop(this.powerUpSound);


		// Brief delay so the light and map icon vanish just after the launch begins.
		yield return new WaitForSeconds(0.2f);

		// Turn off throbbing light
		this.myLight.enabled = false;

		// Destroy map icon
		Object.Destroy(this.mapIcon.gameObject);

		// Gives the icon time to rise and fall before polling whether its rigidbody has come to
		// rest.
		yield return new WaitForSeconds(1);

		// Wait until throb has slowed down
		while (!this.icon.rigidbody.IsSleeping())
		{
			// Wait some more
			yield return new WaitForSeconds(0.3f);
		}

		// explode
		this.ExplodePowerUp();
	}

	/// <summary> Destroy power up, play explosion </summary>
	public void ExplodePowerUp()
	{
		// Hide the icon before spawning the explosion at its last position, as the whole object is
		// destroyed right after.
		this.icon.active = false;

		Transform powerUpBang = (Transform)Object.Instantiate(this.powerUpExplosion, this.icon.transform.position,
										  this.icon.transform.rotation);
		AudioSource source = (AudioSource)powerUpBang.GetComponent(typeof(AudioSource));
		SoundManager.Instance.PlayEffect(source);
		Object.Destroy(this.gameObject);
	}
}
