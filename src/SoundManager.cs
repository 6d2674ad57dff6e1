/*
 * Plays music, effects and voice through Unity AudioSources while honouring a stored audio mode,
 * bending pitch during bullet time and fading effect volume down and back up. Awake keeps the
 * first instance alive across scene loads and records the original volume and pitch of inspector
 * sources that are already playing; the play methods record the same the first time they see a
 * source. A coroutine, started only off a standalone server, drops stopped sources from the active
 * lists and switches the lobby loops. Update reads the shared fade flags and active lists each
 * frame to reapply pitch and scaled volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour {
  private static readonly JCsLogger log = new JCsLogger(typeof(SoundManager));

  /// <summary>
  /// Set by the first SoundManager to run Awake; any later one destroys its own GameObject.
  /// </summary>
  private static SoundManager instance = null;

  /// <summary>
  /// AllSound plays everything, OnlyEffects makes PlayMusic do nothing and stops the lobby loops,
  /// and Mute also blocks effects and voice and makes each purge pass stop active sources.
  /// </summary>
  public enum AudioMode {
    AllSound,
    OnlyEffects,
    Mute
  }

  /// <summary>
  /// Stored as an int under "CurrentAudioMode"; reading falls back to AllSound when GamePreferences
  /// has no instance.
  /// </summary>
  public AudioMode CurrentAudioMode {
    get {
      if (GamePreferences.Instance != null) {
        return (AudioMode)GamePreferences.Instance.GetInt("CurrentAudioMode", (int)AudioMode.AllSound);
      } else {
        return AudioMode.AllSound;  
      }
    }

    set {
      GamePreferences.Instance.SetInt("CurrentAudioMode", (int)value);
    }
  }

  public AudioSource[] audioSources;
  public AudioSource lobbyLoop;
  public AudioSource lobbyLoopWhilePlaying;

  public AudioSource userLoggedIn;
  public AudioSource userLoggedOut;

  public AudioSource chatPrivateMsgArrived;
  public AudioSource chatGlobalMsgArrived;
  public AudioSource chatTeamMsgArrived;
  public AudioSource chatGameGroupMsgArrived;
  public AudioSource chatSystemMsgArrived;

  public float musicVolume = 1.0f;

  private List<AudioSource> allAudioSources = new List<AudioSource>();
  /// <summary>
  /// Update adjusts pitch and fade volume on activeAudioSources but only pitch on
  /// activeVoiceSources, so voices never fade.
  /// </summary>
  private List<AudioSource> activeAudioSources = new List<AudioSource>();
  private List<AudioSource> activeVoiceSources = new List<AudioSource>();

  private bool isFadeLow = false;
  private bool isFadeBackUp = false;
  private bool isLow = false;
  public float fadeLowLevel = 0.15f; // to reach, relative to current volume
  public float fadeLowTime = 10.0f; // seconds
  /// <summary>
  /// Fade flags mark a fade in progress, and isLow holds the state after a fade down completes; the
  /// start time is in real seconds so fades run at normal speed during bullet time.
  /// </summary>
  private float fadeStartTime;
  
  /// <summary>
  /// Keyed by GetInstanceID and written only when a play method first sees the source, or in Awake,
  /// so every later scaling starts from the same baseline.
  /// </summary>
  private Dictionary<int, float> audioSourceOrigVolumes = new Dictionary<int, float>();
  private Dictionary<int, float> audioSourceOrigPitches = new Dictionary<int, float>();

  public static SoundManager Instance {
    get {
      return instance;   
    }
  }

  void Awake() {
    log.DebugFormat("{0}.Awake()", gameObject.name);

    // A copy arriving with a reloaded scene removes itself so the persistent instance keeps its
    // lists and recorded originals.
    if (instance != null && instance != this) { 
      Destroy(gameObject); 
      return; 
    } 
    
    instance = this;
    DontDestroyOnLoad(gameObject);
    
    // First register all audio sources
    allAudioSources.Add(lobbyLoop);
    allAudioSources.Add(lobbyLoopWhilePlaying);
    
    allAudioSources.Add(userLoggedIn);
    allAudioSources.Add(userLoggedOut);

    allAudioSources.Add(chatGameGroupMsgArrived);
    allAudioSources.Add(chatGlobalMsgArrived);
    allAudioSources.Add(chatPrivateMsgArrived);
    allAudioSources.Add(chatSystemMsgArrived);
    allAudioSources.Add(chatTeamMsgArrived);
    
    // Null entries still go into allAudioSources; only sources playing now become active with
    // recorded originals, so fades can scale them.
    foreach (AudioSource audioSource in audioSources) {
      allAudioSources.Add(audioSource);
      if (audioSource != null && audioSource.isPlaying) {
        activeAudioSources.Add(audioSource);
        audioSourceOrigVolumes[audioSource.GetInstanceID()] = audioSource.volume;
        audioSourceOrigPitches[audioSource.GetInstanceID()] = audioSource.pitch;
      }
    }
  }
  
  void Start() {
    log.DebugFormat("{0}.Start()", gameObject.name);

    // Without this coroutine there is no purging and no lobby music, as on a standalone server.
    if (NetworkManager.Instance == null || !NetworkManager.Instance.IsStandaloneServer) {
      StartCoroutine(UpdateActiveAudioSources());
    }
  }

  void Update() {
    // adjust pitch if in bullet time...
    if (NetworkManager.Instance != null && !NetworkManager.Instance.IsStandaloneServer && 
        GameManager.Instance != null && !GameManager.Instance.HasNoGameGroup) {
      TimeManager timeManager = GameManager.Instance.CurrentGameGroup.TimeManager;
      // Pitch changes only while TimeScale is still above the bottom, that is, during the ramps;
      // it halves the slowdown, so TimeScale 0.6 gives 1 - 0.4/2 = 0.8.
      if (timeManager.IsBulletTime && timeManager.TimeScale > timeManager.BulletTimeScale) {
        foreach (AudioSource audioSource in activeAudioSources) {
          if (audioSource != null) {
            audioSource.pitch = 1.0f - (1.0f - timeManager.TimeScale) / 2.0f;
          }
        }
      
        foreach (AudioSource audioSource in activeVoiceSources) {
          if (audioSource != null) {
            audioSource.pitch = 1.0f - (1.0f - timeManager.TimeScale) / 2.0f;
          }
        }
      }
    }
    
    // check fade in and out
    if (isFadeLow || isFadeBackUp) {
      // This block runs only while a fade is active; the frame where GetVolumeFactor ends the fade
      // writes the exact target and later frames skip it. Sources with no recorded original get
      // the bare factor as their volume.
      float volume = GetVolumeFactor();
      foreach (AudioSource audioSource in activeAudioSources) {
        if (audioSource != null) {
          if (audioSourceOrigVolumes.ContainsKey(audioSource.GetInstanceID())) {
            audioSource.volume = volume * audioSourceOrigVolumes[audioSource.GetInstanceID()];
          } else {
            audioSource.volume = volume;
          }
        }  
      }
    }
  }

  /// <summary>
  /// At rest this returns 1.0, or fadeLowLevel after a completed fade down. During a fade, the
  /// fraction of fadeLowTime gone by is passed to Mathfx.Hermite with both end levels: with
  /// fadeLowTime 10, five seconds into a fade down gives perc 0.5 between 1.0 and 0.15. Whichever
  /// caller first sees perc reach 1 clears the flag.
  /// </summary>
  private float GetVolumeFactor() {
    if (!isFadeLow && !isFadeBackUp) {
      return isLow ? fadeLowLevel : 1.0f;
    }

    float seconds = Time.realtimeSinceStartup - fadeStartTime;
    float perc = Mathf.Clamp(seconds/fadeLowTime, 0.0f, 1.0f);
    float newVol = Mathfx.Hermite(isFadeLow ? 1.0f : fadeLowLevel, isFadeLow ? fadeLowLevel : 1.0f, perc);

    // At the end the flag clears and the exact target is returned. Update applies this last value
    // and then stops adjusting, so the volume stays at the low level; sounds played from then on
    // start at that level too, until the fade back up.
    if (isFadeLow && perc == 1.0f) {
      isFadeLow = false;
      isLow = true;
      newVol = fadeLowLevel;
    }

    if (isFadeBackUp && perc == 1.0f) {
      isFadeBackUp = false;
      newVol = 1.0f;
    }

    return newVol;
  }

  public float updateActiveInterval = 0.3f;

  /// <summary>
  /// Loops for the component's lifetime, one pass every updateActiveInterval seconds.
  /// </summary>
  public IEnumerator UpdateActiveAudioSources() {
    log.DebugFormat("Starting UpdateActiveAudioSources()");

    while (true) {
      PurgeAudioSources(activeAudioSources);
      PurgeAudioSources(activeVoiceSources);
      CheckLobbyBackgroundSound();

      yield return new WaitForSeconds(updateActiveInterval);
    }
  }

  /// <summary>
  /// Stopped sources are removed after the loop because removing from a List inside its foreach
  /// throws. Null entries are left in place.
  /// </summary>
  private void PurgeAudioSources(List<AudioSource> audioSources) {
    List<AudioSource> stoppedSources = new List<AudioSource>();
    foreach (AudioSource audioSource in audioSources) {
      if (audioSource != null) {
        if (CurrentAudioMode == AudioMode.Mute) {
          // need to stop sound because sound will never be stopped otherwise for some reason...
          audioSource.Stop();
        }

        if (!audioSource.isPlaying) {
          stoppedSources.Add(audioSource);
        }
      }
    }
    
    foreach (AudioSource stoppedSource in stoppedSources) {
      audioSources.Remove(stoppedSource);
    }
  }

  /// <summary>
  /// Outside the startup level, or when the mode is not AllSound, both loops stop. Otherwise
  /// lobbyLoopWhilePlaying is wanted once connected with no game group or a playing one, and
  /// lobbyLoop is wanted in all other cases.
  /// </summary>
  private void CheckLobbyBackgroundSound() {
    if (NetworkManager.Instance == null || GameManager.Instance == null) {
      return;
    }

    if (!Application.loadedLevelName.Equals(GameManager.Instance.StartupLevel) || (CurrentAudioMode != AudioMode.AllSound)) {
      if (lobbyLoopWhilePlaying != null && lobbyLoop != null) {
        if (lobbyLoopWhilePlaying.isPlaying || lobbyLoop.isPlaying) {
          Stop(lobbyLoop);
          Stop(lobbyLoopWhilePlaying);
        }
      }
      return;
    }

    // check whether we want to play the lobbyLoop...
    if (NetworkManager.Instance.HasConnected && (GameManager.Instance.HasNoGameGroup || GameManager.Instance.CurrentGameGroup.IsPlaying)) {
      // Both checks leave an already correct state alone, so a running loop is not restarted on
      // every pass.
      if (!lobbyLoopWhilePlaying.isPlaying || lobbyLoop.isPlaying) {
        PlayMusic(lobbyLoopWhilePlaying);
        Stop(lobbyLoop);
      }
    }
    else {
      if (lobbyLoopWhilePlaying.isPlaying || !lobbyLoop.isPlaying) {
        PlayMusic(lobbyLoop);
        Stop(lobbyLoopWhilePlaying);
      }
    }
  }

  /// <summary>
  /// Music is skipped unless the mode is AllSound. It starts at its original volume times the
  /// current fade factor, so music begun mid-fade joins at the fade level.
  /// </summary>
  public void PlayMusic(AudioSource sound) {
 
    if (NetworkManager.Instance == null || !NetworkManager.Instance.IsStandaloneServer) {
      if (CurrentAudioMode == AudioMode.AllSound) {
        if (!audioSourceOrigVolumes.ContainsKey(sound.GetInstanceID())) {
          audioSourceOrigVolumes[sound.GetInstanceID()] = sound.volume;
          audioSourceOrigPitches[sound.GetInstanceID()] = sound.pitch;
        }
        sound.volume = audioSourceOrigVolumes[sound.GetInstanceID()] * GetVolumeFactor();
        sound.Play();

        log.DebugFormat("Playing {0}", sound.gameObject.name);
        
        if (!activeAudioSources.Contains(sound)) {
          activeAudioSources.Add(sound);
        }
      }
    }
  }

  public void PlayEffect(AudioSource sound) {
    PlayEffectOrVoice(sound, activeAudioSources, false);
  }

  public void PlayVoice(AudioSource sound) {
    PlayEffectOrVoice(sound, activeVoiceSources, true);
  }

  /// <summary>
  /// Shared by effects and voice; only the target list and whether the volume is scaled differ.
  /// Pitch is set only when a TimeManager is reachable: bullet-time pitch if it is active,
  /// otherwise the recorded original.
  /// </summary>
  private void PlayEffectOrVoice(AudioSource sound, List<AudioSource> audioSources, bool isVoice) {
    if (NetworkManager.Instance == null || !NetworkManager.Instance.IsStandaloneServer) {

      if (CurrentAudioMode != AudioMode.Mute) {
        if (!audioSourceOrigVolumes.ContainsKey(sound.GetInstanceID())) {
          audioSourceOrigVolumes[sound.GetInstanceID()] = sound.volume;
          audioSourceOrigPitches[sound.GetInstanceID()] = sound.pitch;
        }

        // Alter the pitch of the sound if timeManager exists
        if (GameManager.Instance != null && GameManager.Instance.CurrentGameGroup != null && GameManager.Instance.CurrentGameGroup.TimeManager != null) {
          TimeManager timeManager = GameManager.Instance.CurrentGameGroup.TimeManager;
          if (timeManager.IsBulletTime) {
            sound.pitch = 1.0f - (1.0f - timeManager.TimeScale) / 2.0f;
            log.DebugFormat("Tuning sound {0} to {1} due to bullet time", sound.name, sound.pitch);
          }
          else {
            sound.pitch = audioSourceOrigPitches[sound.GetInstanceID()];
          }
        }

        // Voice keeps its own volume.
        if (!isVoice) {
          sound.volume = GetVolumeFactor() * audioSourceOrigVolumes[sound.GetInstanceID()];
        }

        sound.Play();

        log.DebugFormat("Playing {0}", sound.gameObject.name);
        
        if (!audioSources.Contains(sound)) {
          audioSources.Add(sound);
        }
      }
    }
  }
  
  /// <summary>
  /// Only activeAudioSources is updated; a stopped voice source stays in activeVoiceSources until
  /// the next purge sees it is not playing.
  /// </summary>
  public void Stop(AudioSource sound) {
    if (NetworkManager.Instance == null || !NetworkManager.Instance.IsStandaloneServer) {
      
      sound.Stop();

      log.DebugFormat("Stopping {0}", sound.gameObject.name);

      if (activeAudioSources.Contains(sound)) {
        activeAudioSources.Remove(sound);
      }
    }
  }

  /// <summary>
  /// The curve always starts at 1.0, whatever the factor is when this is called.
  /// </summary>
  public void FadeEffectsToLow() {
    isFadeLow = true;
    isFadeBackUp = false;
    fadeStartTime = Time.realtimeSinceStartup;
  }

  /// <summary>
  /// isLow is cleared at once and the curve starts at fadeLowLevel, reaching 1.0 after fadeLowTime
  /// real seconds.
  /// </summary>
  public void FadeEffectsBackUp() {
    isFadeLow = false;
    isLow = false;
    isFadeBackUp = true;
    fadeStartTime = Time.realtimeSinceStartup;
  }

}
