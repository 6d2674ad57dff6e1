/*
 * Copies the parent wall's material color onto this object's renderer once at start and logs it.
 * Later color changes on the parent are not followed.
 */
using UnityEngine;

public class SyncWallColor : MonoBehaviour
{
    private static readonly JCsLogger log = new JCsLogger ( typeof ( SyncWallColor ) );

    public Transform parentWall;

    private void Start ()
    {
        transform.renderer.material.color = parentWall.renderer.material.color;
        log.DebugFormat ( "Updated trace-wall color for {0} to {1}", gameObject.name, transform.renderer.material.color );
    }
}
