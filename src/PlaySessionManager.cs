/*
 * A persistent singleton that starts a configured PlaySessionGameGroup by index. It remembers that
 * group so EndCurrentPlaySession, which EndPlaySession actions call, can stop it. Awake destroys
 * any later duplicate and keeps the first instance across scene loads.
 */
using UnityEngine;

public class PlaySessionManager : MonoBehaviour {
	private static readonly JCsLogger log = new JCsLogger(typeof(PlaySessionManager));
	
	public PlaySessionGameGroup[] playSessionGameGroups;
	
	private static PlaySessionManager instance = null;
	public static PlaySessionManager Instance {
		get {
			return instance;
		}
	}
	
	private PlaySessionGameGroup currentPlaySession;
	
	private void Awake() {
		log.DebugFormat("{0}.Awake()", gameObject.name);
		if (instance != null && instance != this) {
			DestroyObject(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	public void StartPlaySession(int index, GameGroupData gameGroup) {
		// An out-of-range index throws before anything starts.
		currentPlaySession = playSessionGameGroups[index];
		StartCoroutine(currentPlaySession.RunPlaySession(gameGroup));
	}
	
	public void EndCurrentPlaySession() {
		if (currentPlaySession != null) {
			currentPlaySession.StopPlaying();
		}
	}
}
