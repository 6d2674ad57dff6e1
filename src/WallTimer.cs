/*
 * Lets a trace wall stand for a waiting time, then sinks it and destroys it once it has fallen far
 * enough. StartTimer or StartTimerAfterExplosion wait in session time and then call
 * RemoveImmediately. A projectile calls RemoveImmediately as well, and it clears the waiting flag
 * and enables Update. Update eases the sinking speed toward finalDisappearVelocity. Past
 * maxFallDistance, RPCDestroyMe deregisters the wall from its owner, hides it and destroys it a
 * second later.
 */
using System.Collections;
using UnityEngine;

[RequireComponent ( typeof ( NetworkView ) )] //for hit collisions with projectiles
public class WallTimer : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger ( typeof ( WallTimer ) );
    public float waitTimeSeconds = 30.0f;
    public float waitTimeSecondsImmediate = 3.0f;
    public float disappearVelocity = 0.0f;
    private float fallDistance = 0;
    public float finalDisappearVelocity = -10.0f;
    public float maxFallDistance = -10.0f;
    public float damp = 2.0f;
    public MoveCycleDigitally owner;
    private bool waiting = true;
    private PlayerData ownerPlayer;
    private GameGroupData gameGroup;
    private Transform myTransform;

    private GameGroupData GameGroup
    {
        get { return ownerPlayer.GameGroup; }
    }

    public PlayerData OwnerPlayer
    {
        get { return ownerPlayer; }
        set
        {
            ownerPlayer = value;
            // Caches the game group for Update; a null value throws here.
            gameGroup = value.GameGroup;
        }
    }

    private void Awake ()
    {
        myTransform = transform;
    }

    // Update is called once per frame
    private void Update ()
    {
        // While waiting, the component switches itself off, so Update costs nothing until
        // RemoveImmediately enables it.
        if ( waiting )
        {
            this.enabled = false;
            return;
        }

        float deltaTimeSeconds = gameGroup.TimeManager.DeltaTime;
        // Example: speed 0, target -10, damp 2 and delta 0.02 give -0.4, a move of 0.008 down. The
        // speed approaches -10 frame by frame.
        disappearVelocity = Mathf.Lerp ( disappearVelocity, finalDisappearVelocity, damp* deltaTimeSeconds );

        float translateY = disappearVelocity * deltaTimeSeconds;
        myTransform.Translate ( 0, translateY, 0 );
        fallDistance += translateY;

        // Both distances are negative, so with the defaults the wall is destroyed once it has sunk
        // more than 10 units.
        if ( fallDistance < maxFallDistance )
        {
            RPCDestroyMe ();
        }
    }

    [RPC]
    public void RPCDestroyMe ()
    {
        log.DebugFormat ( "Destroying {0} due to server request", gameObject.name );

        waiting = true;
        this.enabled = false;
        owner.RemoveWallObject ( this );
        // Hidden and with its box shrunk to zero, the wall stops blocking and colliding during the
        // second before destruction.
        transform.Translate ( 0, -1.5f, 0 );

        RootGODelegator delegator = (RootGODelegator)( GetComponent(typeof(RootGODelegator) ) );
        delegator.renderer.enabled = false;
        delegator.renderer.gameObject.active = false;
        if ( this.collider != null )
        {
            ( ( BoxCollider ) collider ).center = Vector3.zero;
            ( ( BoxCollider ) collider ).size = Vector3.zero;
        }

        StartCoroutine ( DelayedDestroy () );
    }

    public IEnumerator DelayedDestroy ()
    {
        yield return new WaitForSeconds ( 1.0F );
        Destroy ( gameObject );
    }

    public void StartTimer ()
    {
        // Starts only while the wall is still waiting, so a wall already sinking is not reset.
        // StartTimerAfterExplosion starts regardless, with the shorter wait.
        if ( waiting )
        {
            StartCoroutine ( StartCoRoutineTimer ( waitTimeSeconds ) );
        }
    }

    public void StartTimerAfterExplosion ()
    {
        StartCoroutine ( StartCoRoutineTimer ( waitTimeSecondsImmediate ) );
    }

    private IEnumerator StartCoRoutineTimer (float waitingTimeInSeconds)
    {
        waiting = true;
        this.enabled = false;
        // Without an owner player or group, the coroutine ends and the wall stays waiting.
        if ( ownerPlayer != null && ownerPlayer.GameGroup != null )
        {
            yield return GameGroup.TimeManager.WaitForSecondsSessionTime ( waitingTimeInSeconds );
            RemoveImmediately ();
        }
    }

    [RPC]
    public void RemoveImmediately ()
    {
        waiting = false;
        this.enabled = true;
    }
}
