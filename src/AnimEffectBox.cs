using System.Collections;
using UnityEngine;

/// <summary>
/// Base class for GUI boxes that fade, rotate and bump with optional sound effects.
/// </summary>
public partial class AnimEffectBox : MonoBehaviour {
    public float fadeInTime;
    public float fadeOutTime;
    public float fadeOutInDelay;
    public float rotationTime;
    public float bumpTime;
    public float bumpFrequency;
    public float bumpAmplitude;
    public float bumpRotationFrequency;
    public float bumpRotationDegrees;
    public AudioSource soundFadeIn;
    public AudioSource soundFadeOut;
    public AudioSource soundRotateLeft;
    public AudioSource soundRotateRight;
    public AudioSource soundBump;

    private Vector2 currentScale;
    private float currentRotation;
    private float lastAnimStartTime;
    protected AnimType currentAnimType;
    private static AnimEffectBox instance;

    /// <summary>
    /// Real time ignores Time.timeScale, so animations keep running while the game is paused. A
    /// start time of 0 means no animation is running.
    /// </summary>
    protected float CurrentAnimTime {
        get {
            if (lastAnimStartTime == 0f)
                return 0f;
            return Time.realtimeSinceStartup - lastAnimStartTime;
        }
    }

    public bool IsFadingOutToOff {
        get { return currentAnimType == AnimType.FadeOutToOff; }
    }

    public bool IsOffOrInvisible {
        get { return currentAnimType == AnimType.Off || currentAnimType == AnimType.Invisible; }
    }

    /// <summary>
    /// Off and Invisible count as done because nothing is being animated in those states.
    /// </summary>
    public bool AllAnimationsDone {
        get {
            return currentAnimType == AnimType.None || currentAnimType == AnimType.Off ||
                   currentAnimType == AnimType.Invisible;
        }
    }

    /// <summary>
    /// A single static slot is shared by all subclasses, so the last assignment wins.
    /// </summary>
    public static AnimEffectBox AEBInstance {
        get { return instance; }
        set { instance = value; }
    }

    public void StartAnimation(AnimType type) {
        StartAnimation(type, true);
    }

    /// <summary>
    /// The type and start time are reset before the sound check, so the timer restarts even when
    /// playSound is false. None, Off and Invisible map to no sound, and all fade-out variants share
    /// soundFadeOut. SoundManager plays the effect when it exists; otherwise the source plays
    /// itself.
    /// </summary>
    public void StartAnimation(AnimType type, bool playSound) {
        currentAnimType = type;
        lastAnimStartTime = Time.realtimeSinceStartup;
        if (!playSound)
            return;
        AudioSource sound = null;
        switch (currentAnimType) {
            case AnimType.FadeIn:
                sound = soundFadeIn;
                break;
            case AnimType.FadeOut:
            case AnimType.FadeOutToOff:
            case AnimType.FadeOutIn:
                sound = soundFadeOut;
                break;
            case AnimType.RotateFadeLeft:
                sound = soundRotateLeft;
                break;
            case AnimType.RotateFadeRight:
                sound = soundRotateRight;
                break;
            case AnimType.Bump:
                sound = soundBump;
                break;
        }
        if (sound != null) {
            if (SoundManager.Instance != null)
                SoundManager.Instance.PlayEffect(sound);
            else
                sound.Play();
        }
    }

    public void FinishAnimation() {
        currentAnimType = AnimType.None;
        lastAnimStartTime = 0f;
    }

    /// <summary>
    /// Must be run through StartCoroutine. WaitForSeconds uses scaled game time, unlike
    /// CurrentAnimTime.
    /// </summary>
    public IEnumerator StartFadeInDelayed() {
        yield return new WaitForSeconds(fadeOutInDelay);
        StartAnimation(AnimType.FadeIn);
    }

    /// <summary>
    /// Negative values are resting states with nothing to animate.
    /// </summary>
    public enum AnimType {
        Off = -2,
        Invisible = -1,
        None = 0,
        FadeIn = 1,
        FadeOut = 2,
        FadeOutToOff = 3,
        FadeOutIn = 4,
        RotateFadeLeft = 5,
        RotateFadeRight = 6,
        Bump = 7
    }
}
