using UnityEngine;


/// <summary>
/// Play sound when a Cycle Characters hits a power up (ground, in the air, etc.)
/// Used to play bump sound effect.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PowerUpCollision : MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(PowerUpCollision));

	/// <summary> Sound played when power up hits cycle </summary>
	public AudioSource powerUpBounce;

	private void Start()
	{
	}
	
	private void Update()
	{
	}

	/// <summary> Called when this object collides with another rigidbody </summary>
	/// <param name="collision"><seealso cref="Collision"/> Data about the collision </param>
	private void OnCollisionEnter(Collision collision)
	{
		Vector3 relativeVelocity = collision.relativeVelocity;

		if (relativeVelocity.magnitude > 1f)
		{
			// Volume follows impact speed, capped at 4; impacts at 1 or slower stay silent.
			this.powerUpBounce.volume = (Mathf.Min(4f, collision.relativeVelocity.magnitude));
			SoundManager.Instance.PlayEffect(this.powerUpBounce);
		}
	}

	/// <summary> Play sound on Cycle hit </summary>
	/// <param name="collider"><seealso cref="Collider"/> The other Collider involved in this collision. </param>
	private void OnTriggerEnter(Collider collider)
	{
		if (collider.GetComponent(typeof(MoveCycleDigitally)) != null)
		{
			log.Debug("Collision with Cycle");
			// Cycle contact always plays at the fixed volume 5, above the cap used for physical
			// impacts.
			this.powerUpBounce.volume = 5f;
			SoundManager.Instance.PlayEffect(this.powerUpBounce);
		}
	}
}
