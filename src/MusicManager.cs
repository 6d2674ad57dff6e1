using UnityEngine;

/// <summary>
/// Singleton that survives scene loads and knows the music track that is playing, so scripted
/// events can be timed to its bars and beats. The tempo is set per track in the scene.
/// </summary>
public class MusicManager : MonoBehaviour {
    private static readonly JCsLogger log = new JCsLogger(typeof(MusicManager));

    private static MusicManager instance = null;

    public AudioSource[] tracks;
    public int currentTrack = 0;
    public float beatsPerMinute = 120.0f;
    public int beatsPerBar = 4;

    private AudioSource playingTrack = null;
    // game time at which the current track started; bars and beats count from here
    private float trackStartTime = 0;

    public static MusicManager Instance {
        get {
            return instance;
        }
    }

    void Awake() {
        log.DebugFormat("{0}.Awake()", gameObject.name);
        // A second copy arriving with a reloaded scene destroys itself.
        if (instance != null && instance != this) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        trackStartTime = Time.time;
    }

    void Update() {
        // Restart the count whenever the current track starts (again).
        AudioSource track = CurrentTrackAudioSource;
        bool isPlaying = track != null && track.isPlaying;
        if (isPlaying && playingTrack != track) {
            trackStartTime = Time.time;
        }
        playingTrack = isPlaying ? track : null;
    }

    public AudioSource CurrentTrackAudioSource {
        get {
            if (tracks == null || currentTrack < 0 || currentTrack >= tracks.Length) {
                return null;
            }
            return tracks[currentTrack];
        }
    }

    /// <summary>
    /// Seconds until the next beat of the current track (a full beat when exactly on one).
    /// </summary>
    public float TimeToNextBeat {
        get {
            return TimeToNext(60.0f / beatsPerMinute);
        }
    }

    /// <summary>
    /// Seconds until the next bar of the current track (a full bar when exactly on one).
    /// </summary>
    public float TimeToNextBar {
        get {
            return TimeToNext(60.0f / beatsPerMinute * beatsPerBar);
        }
    }

    private float TimeToNext(float interval) {
        float sinceStart = Time.time - trackStartTime;
        return interval - (sinceStart % interval);
    }
}
