/*
 * Moves a fired projectile straight along its local Z axis, bounces it off other players' cycles,
 * and blows it up on walls, obstacles or at the end of its lifetime. ShootProjectile arms the
 * component, catches up a late start and starts the lifetime timer. Update or FixedUpdate then
 * advance it each frame by the game group's delta time. Trigger hits go to HandleCollision
 * directly when offline. Online, the shooter's own copy sends an RPC to every peer, so all copies
 * resolve the collision from the same position and velocity. Explode runs at most once, and
 * ExplodeCo ends with the projectile removed from its owner and destroyed.
 */
using System;
using System.Collections;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger( typeof ( Projectile ) );

    public ParticleEmitter myParticleEmitter;
    public Light lightSource;

    public AudioSource soundBounce;
    public AudioSource soundExplosionNormal;
    public AudioSource soundExplosionWall;
    public AudioSource soundProjectileFly;
    public AudioSource soundWallShoot;
    /// <summary>
    /// Signed speed along local Z. The sign is the direction, which a bounce flips, and
    /// UpdateRoutine grows the magnitude by acceleration per second.
    /// </summary>
    public float velocity = 65;
    public float acceleration = 10;
    /// <summary>
    /// Set only by ShootProjectile; GameGroup, the logging and UpdateRoutine all dereference it, so
    /// the projectile must be shot before it is enabled.
    /// </summary>
    private PlayerData owner;

    public PlayerData Owner
    {
        get { return owner; }
    }

    /// <summary>
    /// The player whose cycle most recently bounced this projectile; nothing here resets it.
    /// </summary>
    private PlayerData lastBouncedPlayer;

    public float lifeTimeSeconds = 4.0f;
    public float explosionTime = 0.1f;
    public float timeToDestroy = 4.0f;
    public float upOnExplosion = 20.0f;
    private Transform myTransform;

    private float upVelocity = 0; //ab einen bestimmten Timeout dit Teile auch er oben fliegen...
    public float explosionBlastMin = 10000;
    public float explosionBlastMax = 20000;
    /// <summary>
    /// Guards Explode and every collision path so the explosion runs once and later hits are
    /// ignored.
    /// </summary>
    private bool hasExploded;
    /// <summary>
    /// False until ShootProjectile has run, so triggers before the shot are ignored.
    /// </summary>
    private bool isReady;

    private float creationTime;

    public PlayerData LastBouncedPlayer
    {
        get { return lastBouncedPlayer; }
    }

    private GameGroupData GameGroup
    {
        get { return owner.GameGroup; }
    }

    // Use this for initialization
    private void Awake ()
    {
        // Disabled so that neither Update nor FixedUpdate moves the projectile before
        // ShootProjectile sets the owner and enables it.
        this.enabled = false;
        myTransform = transform;
        creationTime = Time.realtimeSinceStartup;
        rigidbody.Sleep (); //compute physic later for faster projectiles.
    }

    // Update is called once per frame
    private void Update ()
    {
        // Exactly one of Update and FixedUpdate moves the projectile each frame: Update while time
        // is slowed below 1, FixedUpdate at normal or faster scale.
        if ( Time.timeScale < 1 )
        {
            UpdateRoutine ( false );
        }
    }

    private void FixedUpdate ()
    {
        if ( Time.timeScale >= 1 )
        {
            UpdateRoutine ( true );
        }
    }

    private void UpdateRoutine (bool isFixedUpdate)
    {
        // Example: velocity 65, acceleration 10 and delta 0.02 move the projectile 1.3 units
        // forward and raise velocity to 65.2. At -65 it moves back 1.3 and becomes -65.2, so speed
        // grows in either direction.
        float deltaTimeSeconds = owner.GameGroup.TimeManager.DeltaTime;

        float translateZ = velocity * deltaTimeSeconds;

        float translateY = upVelocity * deltaTimeSeconds;
        myTransform.Translate ( 0, translateY, translateZ );

        velocity += Mathf.Sign ( velocity ) * acceleration * deltaTimeSeconds;
    }

    public void ShootProjectile (PlayerData owner, float currentCycleVelocity, float timeDelta)
    {
        this.owner = owner;
        owner.AddProjectile ( this );

        // Make sure projectiles as fast as cycle
        if ( velocity < ( currentCycleVelocity + 10 ) )
        {
            velocity = currentCycleVelocity + 10;
        }

        // Interpolate position if not shot locally
        if ( timeDelta > 0 )
        {
            // First half step for velocity
            velocity += Mathf.Sign ( velocity ) * acceleration * timeDelta * 0.5f;

            myTransform.Translate ( 0, 0, velocity * timeDelta );

            log.DebugFormat ( "Interpolated by {0} to {1}, velocity={2}", timeDelta, myTransform.position, velocity );

            // Second half step for velocity
            velocity += Mathf.Sign ( velocity ) * acceleration * timeDelta * 0.5f;

            log.DebugFormat ( "Final velocity after interpolation: {0} - now starting!", velocity );
        }

        this.enabled = true;
        isReady = true;
        // The lifetime is shortened by the same delta, so every copy explodes at the same session
        // time.
        StartCoroutine ( LifeTime ( lifeTimeSeconds - timeDelta ) );

        // A standalone server plays no sounds.
        if ( !NetworkManager.Instance.IsStandaloneServer )
        {
            SoundManager.Instance.PlayEffect ( soundWallShoot );
            SoundManager.Instance.PlayEffect ( soundProjectileFly );
        }
    }

    private IEnumerator LifeTime (float myLifeTimeSeconds)
    {
        // Waits in the game group's session time, so slowed time stretches the lifetime. Explode
        // ignores this call if a collision already exploded the projectile.
        yield return GameGroup.TimeManager.WaitForSecondsSessionTime ( myLifeTimeSeconds );

        Explode ( false );
    }

    private void OnTriggerEnter (Collider collider)
    {
        // Ignore unless we're ready and not already exploding
        if ( !isReady || hasExploded )
            return;

        log.DebugFormat ( "{0}: {1} triggered on {2}", owner.GameGroup.GameGroupName, collider.name, name );

        // Handle hitting a power up
        if ( collider.GetComponent(typeof(PowerUpCollision)) != null)
        {
            PowerUpCollision powerUpCollision = (PowerUpCollision)collider.GetComponent(typeof(PowerUpCollision));
            PowerUp powerUp = (PowerUp)powerUpCollision.transform.parent.GetComponent(typeof(PowerUp));
            powerUp.ExplodePowerUp ();
            return;
        }

        // Ignore power ups
        if (collider.GetComponent(typeof(PowerUp)) != null )
        {
            return;
        }

        // Offline, the hit is resolved at once with zero delta. Online, only the copy whose owner
        // is not network-controlled reports it, and the other copies wait for the RPC.
        if ( !NetworkManager.Instance.IsNetworkActive )
        {
            HandleCollision ( collider, myTransform.position, 0.0f, velocity );
        }
        else if ( !owner.IsNetworkControlled )
        {
            //An explosion of a shot missile has hit a wall, another player or an enemy in a network game! Bring out the flamethrower!

            if ( collider.networkView == null ) //this happens ... sometimes
                return;

            // Sent to all peers, this one included, with the current position and velocity, so
            // each copy rewinds to the same state.
            networkView.RPC ( "RPCHandleCollision", RPCMode.All, myTransform.position, collider.networkView.viewID,
                              velocity );
            // Nearly stops this copy until its own RPC arrives and HandleCollision restores the
            // sent velocity.
            velocity *= 0.001f;
        }
    }

    // Received RPC to handle collision
    [RPC]
    public void RPCHandleCollision (Vector3 pos, NetworkViewID viewID, float sentVelocity, NetworkMessageInfo info)
    {
        // Don't handle if we have already exploded
        if ( hasExploded )
            return;

        // Determine time delta for interpolation (owner is ahead of server, thats why we subtract)
        double timeDelta = ( Network.time - info.timestamp ) * GameGroup.TimeManager.TimeScale;
        // The delta above is in session time: a message 0.1 s old at time scale 0.5 gives 0.05.
        NetworkView view = NetworkView.Find ( viewID );

        // Without a collider the hit cannot be classified, so it is dropped with a warning.
        if ( view.collider == null )
        {
            log.WarnFormat ( "Received collision for {0} [{1}] which has no collider", view.name, viewID );
            return;
        }

        HandleCollision ( view.collider, pos, ( float ) timeDelta, sentVelocity );
    }

    // Handle collision with collider
    private void HandleCollision (Collider collider, Vector3 position, float timeDelta, float sentVelocity)
    {
        // Ignore if already exploding
        if ( hasExploded )
            return;

        // Determine what we are hitting
        CycleParameters cycleParameters = (CycleParameters)collider.GetComponent(typeof(CycleParameters));
        WallTimer wallTimer = (WallTimer)collider.GetComponent(typeof(WallTimer));

        if ( myTransform != null )
        {
            // Snaps to the position where the shooter saw the hit, overriding local drift.
            myTransform.position = position;
        }
        
        // Velocity is rebuilt from the sent velocity, advanced by the acceleration over the delta;
        // with delta 0, as offline, it stays the sent velocity.
        velocity = sentVelocity + Mathf.Sign ( sentVelocity ) * acceleration * timeDelta;

        log.DebugFormat ( "Handling collision with {0}, cycleParameters = {1}, wallTimer = {2}", collider.name,
                          cycleParameters, wallTimer );

        // Another player's cycle bounces the projectile back along Z. The owner's own cycle is
        // passed through with the rebuilt velocity.
        if ( cycleParameters != null )
        {
            log.Debug ( "Check if bouncing" );
            //is not the own wall
            if ( cycleParameters.PlayerData != owner )
            {
                lastBouncedPlayer = cycleParameters.PlayerData;
                log.Debug ( "Is bouncing" );
                SoundManager.Instance.PlayEffect ( soundBounce );

                velocity = -velocity;

                // Interpolate again partially if actually bounced
                if ( timeDelta > 0 )
                {
                    // First half step for velocity
                    velocity += Mathf.Sign ( velocity ) * acceleration * timeDelta * 0.5f;

                    float translateZ = velocity * timeDelta;
                    myTransform.Translate ( 0, 0, translateZ );

                    log.DebugFormat ( "COLLISION: Interpolated by {0} to {1}, velocity={2}", timeDelta,
                                      myTransform.position, velocity );

                    // Second half step for velocity
                    velocity += Mathf.Sign ( velocity ) * acceleration * timeDelta * 0.5f;

                    log.DebugFormat ( "COLLISION: Final velocity after interpolation: {0} - now starting!", velocity );
                }
            }
        }
        else if ( wallTimer != null )
        {
            if ( NetworkManager.Instance != null )
            {
                // Walls are removed here only on a standalone server or offline; network clients
                // neither remove the wall nor explode in this branch.
                if ( NetworkManager.Instance.IsStandaloneServer || !NetworkManager.Instance.IsNetworkActive )
                {
                    log.Debug ( "Removing wall immediately" );

                    // RemoveImmediately starts the wall sinking, and Explode(true) picks the wall
                    // explosion sound.
                    wallTimer.RemoveImmediately ();
                    Explode ( true );

                    // A null player or name while building the message is caught and logged, so
                    // the wall removal and explosion still take effect.
                    try
                    {
                        string message = string.Format ( "{0} has shot one of {1}'s trace walls", owner.PlayerName,
                                                         wallTimer.OwnerPlayer.PlayerName );
                        if ( owner.Equals ( wallTimer.OwnerPlayer ) )
                        {
                            message = string.Format ( "{0} has shot one of his own traces walls ;-)",
                                                      owner.PlayerName );
                        }

                        GUIChatManager.Instance.SendGameMessage ( owner.GameGroup, message );
                    }
                    catch ( NullReferenceException )
                    {
                        log.WarnFormat ( "owner = {0}, wallTimer = {1}", owner, wallTimer );
                        log.WarnFormat ( "wallTimer.OwnerPlayer = {0}", wallTimer.OwnerPlayer );
                        log.WarnFormat ( "{0} has shot one of {1}'s trace walls", owner,
                                         wallTimer.OwnerPlayer );
                    }
                }
            }
        }
        else //we hit any kind of obstacle - just explode at the moment
        {
            log.Debug ( "Just crashed into some object..." );
            Explode ( false );
        }
    }

    public void Explode (bool hasHitWall)
    {
        // Only the first call starts the explosion; later calls from the lifetime timer or from
        // collisions do nothing.
        if ( !hasExploded )
        {
            hasExploded = true;
            StartCoroutine ( ExplodeCo ( hasHitWall ) );
        }
    }

    private IEnumerator ExplodeCo (bool hasHitWall)
    {
        // Reverses and scales the velocity, so 70 becomes -0.7. With acceleration at 0 the debris
        // drifts slowly back while upVelocity lifts it in UpdateRoutine.
        velocity = -0.01f * velocity;
        acceleration = 0;
        upVelocity = upOnExplosion;

        lightSource.intensity = 8;
        lightSource.color = Color.white;
        lightSource.range = 20;
        lightSource.attenuate = false;

        myParticleEmitter.minEmission = explosionBlastMin;
        myParticleEmitter.maxEmission = explosionBlastMax;
        myParticleEmitter.rndVelocity = new Vector3 ( 50, 50, 50 );

        SoundManager.Instance.PlayEffect ( hasHitWall ? soundExplosionWall : soundExplosionNormal );
        SoundManager.Instance.Stop ( soundProjectileFly );

        // The flash and burst last explosionTime; the object then lingers for timeToDestroy with
        // emission stopped. With the defaults that totals 4.1 seconds of session time.
        yield return GameGroup.TimeManager.WaitForSecondsSessionTime ( explosionTime );
        lightSource.enabled = false;
        myParticleEmitter.emit = false;

        yield return GameGroup.TimeManager.WaitForSecondsSessionTime ( timeToDestroy );

        // Deregisters from the owner before the object is destroyed.
        owner.RemoveProjectile ( this );
        Destroy ( gameObject );
    }
}
