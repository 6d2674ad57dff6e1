/// <summary>
/// Logs a debug message with its game object's name when its Start runs.
/// </summary>
public class PlaneTransition : UnityEngine.MonoBehaviour
{
	private static readonly JCsLogger log = new JCsLogger(typeof(PlaneTransition));
	
	private void Start()
	{
		log.DebugFormat("{0}.PlaneTransition.Start() called", gameObject.name);
	}
}
