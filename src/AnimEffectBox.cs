/*
 * Drives one time-based animation at a time for an immediate-mode GUI box. StartAnimation picks an
 * AnimType, stamps the real start time and plays the matching sound. On each GUI pass
 * AnimateBoxEffects reads the elapsed time, writes scale, rotation, offset and alpha into
 * GUI.matrix and GUI.color, and moves a finished animation into its resting state. FadeOutIn
 * chains into FadeIn through the StartFadeInDelayed coroutine, and a static slot holds one shared
 * instance.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Base class for GUI boxes that fade, rotate and bump with optional sound effects.
/// </summary>
public partial class AnimEffectBox : MonoBehaviour {
    /// <summary>
    /// Durations here are seconds of real time, since CurrentAnimTime uses
    /// Time.realtimeSinceStartup and ignores Time.timeScale.
    /// </summary>
    public float fadeInTime;
    public float fadeOutTime;
    public float fadeOutInDelay;
    public float rotationTime;
    public float bumpTime;
    /// <summary>
    /// Cycles per second of the size swing; bumpRotationFrequency does the same for the angle
    /// swing.
    /// </summary>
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
    /// <summary>
    /// Zero marks that no animation is running, so CurrentAnimTime reports 0 after FinishAnimation.
    /// </summary>
    private float lastAnimStartTime;
    protected AnimType currentAnimType;
    /// <summary>
    /// Single slot shared by every subclass; the last assignment through AEBInstance wins.
    /// </summary>
    private static AnimEffectBox instance;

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

    public bool AllAnimationsDone {
        get {
            return currentAnimType == AnimType.None || currentAnimType == AnimType.Off ||
                   currentAnimType == AnimType.Invisible;
        }
    }

    public static AnimEffectBox AEBInstance {
        get { return instance; }
        set { instance = value; }
    }

    public void StartAnimation(AnimType type) {
        StartAnimation(type, true);
    }

    public void StartAnimation(AnimType type, bool playSound) {
        // Replaces any running animation and restarts its clock, even when the same type is
        // already running.
        currentAnimType = type;
        lastAnimStartTime = Time.realtimeSinceStartup;
        if (!playSound)
            return;
        AudioSource sound = null;
        // None, Off, Invisible, SlideUp and SlideDown have no case, so they play nothing.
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
            // Routed through SoundManager when one exists, otherwise played on the source itself.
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
    /// Animates the box at rect by the current AnimType through GUI.matrix (scale, rotation and
    /// offset around the box centre) and GUI.color (alpha), and returns whether the box is to be
    /// drawn. Callers restore GUI.matrix afterwards. Finished animations end in their resting
    /// state: FadeOut in Invisible, FadeOutToOff in Off, FadeOutIn fades in again after
    /// fadeOutInDelay, all others in None.
    /// </summary>
    public bool AnimateBoxEffects(Rect rect) {
        float t = CurrentAnimTime;
        float alpha = 1f;
        float offset = 0f;
        currentScale = Vector2.one;
        currentRotation = 0f;
        switch (currentAnimType) {
            // Off skips the box but resets alpha to 1 so later GUI is not left transparent;
            // Invisible still draws the box, fully transparent.
            case AnimType.Off:
                SetAlpha(1f);
                return false;
            case AnimType.Invisible:
                SetAlpha(0f);
                return true;
            case AnimType.FadeIn:
                if (t >= fadeInTime) {
                    FinishAnimation();
                } else {
                    // Example: fadeInTime 0.5 and t 0.25 give alpha 0.5 and half scale; once t
                    // reaches 0.5 the animation finishes and alpha and scale stay 1.
                    alpha = t / fadeInTime;
                }
                currentScale = Vector2.one * alpha;
                break;
            case AnimType.FadeOut:
            case AnimType.FadeOutToOff:
            case AnimType.FadeOutIn:
                if (t >= fadeOutTime) {
                    if (currentAnimType == AnimType.FadeOutIn)
                        StartCoroutine(StartFadeInDelayed());
                    // No sound for the resting state, and the box is not drawn in this pass.
                    StartAnimation(currentAnimType == AnimType.FadeOutToOff ? AnimType.Off : AnimType.Invisible, false);
                    SetAlpha(1f);
                    return false;
                }
                alpha = 1f - t / fadeOutTime;
                currentScale = Vector2.one * alpha;
                break;
            case AnimType.RotateFadeLeft:
            case AnimType.RotateFadeRight:
                if (t >= rotationTime) {
                    FinishAnimation();
                    break;
                }
                // one full turn, fading out to half and back in on the way
                currentRotation = (currentAnimType == AnimType.RotateFadeLeft ? -360f : 360f) * t / rotationTime;
                // Example: rotationTime 1 and t 0.5 give 180 degrees (-180 for left) and alpha 1 -
                // 0.5 = 0.5, with half scale.
                alpha = 1f - 0.5f * Mathf.Sin(Mathf.PI * t / rotationTime);
                currentScale = Vector2.one * alpha;
                break;
            case AnimType.Bump:
                if (t >= bumpTime) {
                    FinishAnimation();
                    break;
                }
                // damped swinging of size and angle
                float damping = 1f - t / bumpTime;
                // Example: bumpTime 1, t 0.25, bumpAmplitude 0.2 and bumpFrequency 1 give damping
                // 0.75 and scale 1 + 0.2 * 0.75 * 1 = 1.15.
                currentScale = Vector2.one * (1f + bumpAmplitude * damping * Mathf.Sin(2f * Mathf.PI * bumpFrequency * t));
                currentRotation = bumpRotationDegrees * damping * Mathf.Sin(2f * Mathf.PI * bumpRotationFrequency * t);
                break;
            case AnimType.SlideUp:
            case AnimType.SlideDown:
                if (t >= fadeInTime) {
                    FinishAnimation();
                    break;
                }
                // slides in from a quarter box height below (up) or above (down)
                alpha = t / fadeInTime;
                // Example: rect.height 300 at t 0 gives offset 75 for SlideUp, since GUI y grows
                // downward, shrinking to 0 as alpha reaches 1; both slides reuse fadeInTime.
                offset = (currentAnimType == AnimType.SlideUp ? 0.25f : -0.25f) * rect.height * (1f - alpha);
                break;
        }
        // Moves the pivot to the origin, scales and rotates, moves back plus the slide offset, and
        // applies this before the existing GUI.matrix, so the box changes around its centre.
        Vector3 pivot = new Vector3(rect.x + 0.5f * rect.width, rect.y + 0.5f * rect.height, 0f);
        GUI.matrix = Matrix4x4.TRS(pivot + new Vector3(0f, offset, 0f), Quaternion.Euler(0f, 0f, currentRotation),
                                   new Vector3(currentScale.x, currentScale.y, 1f))
                     * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
        SetAlpha(alpha);
        return true;
    }

    private static void SetAlpha(float alpha) {
        // Color is a struct, so the copy is changed and assigned back to GUI.color.
        Color color = GUI.color;
        color.a = alpha;
        GUI.color = color;
    }

    public IEnumerator StartFadeInDelayed() {
        yield return new WaitForSeconds(fadeOutInDelay);
        StartAnimation(AnimType.FadeIn);
    }

    public enum AnimType {
        /// <summary>
        /// Negative values are resting states after a fade out and None is the idle state after the
        /// other animations; AllAnimationsDone counts all three.
        /// </summary>
        Off = -2,
        Invisible = -1,
        None = 0,
        FadeIn = 1,
        FadeOut = 2,
        FadeOutToOff = 3,
        FadeOutIn = 4,
        RotateFadeLeft = 5,
        RotateFadeRight = 6,
        Bump = 7,
        SlideUp = 8,
        SlideDown = 9
    }
}
