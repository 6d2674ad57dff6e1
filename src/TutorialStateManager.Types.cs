/*
 * Holds the data for one tutorial step (wait time, formatted message, optional audio, key codes,
 * an init coroutine, a continue check and a repeat flag) and adds the tutorial levels, special
 * operations and an attention effect to the partial TutorialStateManager. The TutorialStep
 * constructors chain so that each one sets only its own fields on top of the simpler ones.
 */
using UnityEngine;
using System.Collections;

public class TutorialStep
{
	public delegate bool TutorialStepCheckContinue ();
	public delegate IEnumerator TutorialStepInitMethod ();
	
	private TutorialStepInitMethod initMethod;
	/// <summary>
	/// Nullable, so a step that waits on no key keeps null here.
	/// </summary>
	private KeyCode? keyCode;
	private KeyCode? alternativeKeyCode;
	private float waitTime;
	private bool doRepeat;
	private string message;
	private AudioSource audioSource;
	private TutorialStepCheckContinue checkRoutine;

	public TutorialStep (float waitTime)
	{
		this.waitTime = waitTime;
	}

	public TutorialStep (float waitTime, string message, params object[] msgPars) : this (waitTime)
	{
		// The message is formatted only when it is given, so a null message stays null; for
		// example "Press {0}" with "W" becomes "Press W".
		if (message != null)
			this.message = string.Format (message, msgPars);
	}

	public TutorialStep (float waitTime, AudioSource audioSource, string message, params object[] msgPars) : this (waitTime, message, msgPars)
	{
		this.audioSource = audioSource;
	}

	public TutorialStep (float waitTime, TutorialStepInitMethod initMethod, TutorialStepCheckContinue checkRoutine, bool doRepeat, string message, params object[] msgPars) : this (waitTime, message, msgPars)
	{
		this.initMethod = initMethod;
		this.checkRoutine = checkRoutine;
		this.doRepeat = doRepeat;
	}

	/// <summary>
	/// A step that waits on a key always has its repeat flag set.
	/// </summary>
	public TutorialStep (float waitTime, KeyCode? keyCode, string message, params object[] msgPars) : this (waitTime, message, msgPars)
	{
		this.keyCode = keyCode;
		this.doRepeat = true;
	}

	/// <summary>
	/// Chains to the nullable-key constructor, so this step also gets the key and the repeat
	/// flag.
	/// </summary>
	public TutorialStep (float waitTime, KeyCode keyCode, TutorialStepInitMethod initMethod, string message, params object[] msgPars) : this (waitTime, keyCode, message, msgPars)
	{
		this.initMethod = initMethod;
		this.doRepeat = true;
	}

	public TutorialStep (float waitTime, KeyCode? keyCode, KeyCode? alternativeKeyCode, string message, params object[] msgPars) : this (waitTime, keyCode, message, msgPars)
	{
		this.alternativeKeyCode = alternativeKeyCode;
		this.doRepeat = true;
	}

	/// <summary>
	/// InitMethod is the only property with a setter, so it can be replaced after construction.
	/// </summary>
	public TutorialStepInitMethod InitMethod {
		get {
			return this.initMethod;
		}
		set {
			initMethod = value;
		}
	}

	public KeyCode? KeyCode {
		get {
			return this.keyCode;
		}
	}

	public KeyCode? AlternativeKeyCode {
		get {
			return this.alternativeKeyCode;
		}
	}

	public float WaitTime {
		get {
			return this.waitTime;
		}
	}

	public bool DoRepeat {
		get {
			return this.doRepeat;
		}
	}

	public string Message {
		get {
			return this.message;
		}
	}

	public AudioSource AudioSource {
		get {
			return this.audioSource;
		}
	}

	public TutorialStepCheckContinue CheckRoutine {
		get {
			return this.checkRoutine;
		}
	}
}

public partial class TutorialStateManager : AnimEffectBox
{
	/// <summary>
	/// Newbie is 0, so Amateur is 1 and Pro is 2.
	/// </summary>
	public enum TutorialLevel {
		Newbie = 0,
		Amateur,
		Pro
	};
	
	enum SpecialOperation {
		NoOp,
		AlmostFailed,
		DoesntKnowCockpitView,
		DoesntKnowOverview,
		DoesntKnowCloseCameraDistance,
		DoesntKnowLockingBehind,
		TurnsLeftToCrashAIs
	};
	
	IEnumerator ShowSpecialEffect ()
	{
		// Draw attention: fade out and in, then bump three times.
		yield return new WaitForSeconds (3.3f);
		// The fade starts 3.3 seconds after the coroutine begins, and the three bumps follow at
		// about 4.8, 5.05 and 5.3 seconds.
		AEBInstance.StartAnimation (AnimType.FadeOutIn);
		yield return new WaitForSeconds (1.5f);
		AEBInstance.StartAnimation (AnimType.Bump);
		yield return new WaitForSeconds (0.25f);
		AEBInstance.StartAnimation (AnimType.Bump);
		yield return new WaitForSeconds (0.25f);
		AEBInstance.StartAnimation (AnimType.Bump);
		yield break;

	}
}
