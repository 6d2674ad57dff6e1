/*
 * Draws the in-level GUI through Unity's immediate-mode OnGUI. It shows a velocity readout in the
 * bottom-right corner. In the tutorial it then adds the tutorial panel and its current message;
 * otherwise it adds the single-player level-end messages, hi-score dialog or level HUD, followed
 * by a "Players" window. OnGUI chooses each frame which render methods run, from the selected game
 * type and from state read off the singleton managers. RenderPlayerList, the window callback, lays
 * out player rows and accumulates the idealWidth and height fields, which OnGUI later uses to grow
 * the window rectangle. Camera and spectator changes all go through levelStatus.CameraManager.
 */
using LibJCsUnity;
using LibProto;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents the GUI when in single player modes
/// </summary>
public class GUILevelStatus : ResizableWindow {
	/// <summary>
	/// Used by RenderPlayerList to log a debug line whenever the View button switches the camera to
	/// spectator mode.
	/// </summary>
	private static readonly JCsLogger log = new JCsLogger (typeof (GUILevelStatus));
	
	/// <summary>
	/// Text shown by RenderHiScoreGUI in place of the buttons while SinglePlayerStateManager
	/// reports a hi-score save in progress. It is written only through the ProgressMessage setter.
	/// </summary>
	private String progressMessage = "";

	public GUISkin mySkin;
	
	/// <summary>
	/// The level status.
	/// </summary>
	public LevelStatus levelStatus;
    /// <summary>
    /// Widest player-row label measured so far. RenderPlayerList only ever raises it with Mathf.Max
    /// and never resets it, so name columns stay aligned across frames and never shrink while this
    /// component lives.
    /// </summary>
    private float labelWidth;
	/// <summary>
	/// Write-only, so outside code such as the object passed to SaveHiScores can update the
	/// progress text without reading it back.
	/// </summary>
	public String ProgressMessage {
		set {
			this.progressMessage = value;
		}
	}
	
	/// <summary>
	/// Data struct for a system message
	/// </summary>
	private class SystemMessage {
		/// <summary>
		/// The text of this message.
		/// </summary>
		public String text = "";
		/// <summary>
		/// The time this message was added to this client.
		/// </summary>
		private float receiveTime;

		/// <summary>
		/// The rotation speed.
		/// </summary>
		public float rotationSpeed = 40.0f;
		/// <summary>
		/// The rotation of this message.
		/// </summary>
		public float rotation =  0.0f;
		/// <summary>
		/// Scale and yOffset start at zero and are plain public fields with no logic of their own.
		/// </summary>
		public float scale = 0.0f;
		public float yOffset = 0.0f;
		

		/// <summary>
		/// Initializes a new instance of the <see cref="GUILevelStatus+SystemMessage"/> class.
		/// </summary>
		/// <param name="text">The text of this message</param>
		public SystemMessage(String text) {
			// The arrival time is stamped at construction, so Age counts from when the message
			// object was created.
			this.text = text;			
			// realtimeSinceStartup is used instead of Time.time, so message age keeps advancing
			// even when Time.timeScale slows or pauses the game.
			this.receiveTime = Time.realtimeSinceStartup;
		}
		/// <summary>
		/// Gets the age of this message.
		/// </summary>
		/// <value>The age of this message.</value>
		public float Age {
			get {
				// The result is in seconds and grows each frame. AgeQuicker moves receiveTime
				// back, which makes this value larger.
				return Time.realtimeSinceStartup - receiveTime;
			}
		}
		
		/// <summary>
		/// Shifts the stored receive time into the past so the message appears older. For example,
		/// a message aged 2 s becomes 5 s after AgeQuicker(3).
		/// </summary>
		public void AgeQuicker(float ageToAdd) {
			this.receiveTime -= ageToAdd;
		}
	}

	void Awake(){	
		// A standalone server has no one to draw for, so the component is disabled and its
		// GameObject deactivated. Initialize is then never called on it.
		if (NetworkManager.Instance.IsStandaloneServer) {
			this.enabled = false;			
			gameObject.active = false;
		} else {
			this.Initialize();	
		}
	}
	
	/// <summary>
	/// Draws what the game type calls for: the velocity; in the tutorial its HUD and current
	/// message; else the single-player HUD and messages (single-player only) and the player list
	/// window, at least as large as its content.
	/// </summary>
	void OnGUI () {
		// Depth and skin must be set before any drawing call in this pass, because every render
		// method below looks up styles such as "guititle" or "levelsubtitle" by name in the
		// current GUI.skin.
		GUI.depth = myDepth;
		GUI.skin = mySkin;
		RenderVelocity ();
		if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.Tutorial) {
			RenderTutorialHUD ();
			if (!String.IsNullOrEmpty (TutorialStateManager.Instance.CurrentMessage)) {
				RenderMainMessage (TutorialStateManager.Instance.CurrentMessage, null, true);
			}
			// The early return means the tutorial never shows the Players window, and the window
			// sizes are not updated during the tutorial.
			return;
		}
		if (GUIMainConfig.Instance.selectedGameType == GUIMainConfig.GameType.SinglePlayer) {
			RenderSinglePlayerLevelGUI ();
		}
		// The width only grows here: currentWidth is the smoothed value from RenderPlayerList, and
		// Max keeps the window from shrinking below its present width or below what the user has
		// set.
		window.width = Mathf.Max (window.width, currentWidth);
		// While minimized, height is left alone so the collapsed window is not forced back to full
		// content height. The height field holds the total summed up by the previous
		// RenderPlayerList run.
		if (!this.Minimized) {
			window.height = Mathf.Max (window.height, height);
		}
		if (!GameManager.Instance.HasNoGameGroup) {
			// RenderPlayerList runs as the window function with myHint as the window id. The
			// window is skipped entirely when the game manager reports no game group.
			GUI.Window (myHint, window, RenderPlayerList, "Players");
		}
	}
	
	/// <summary>
	/// Renders the velocity.
	/// </summary>
	public void RenderVelocity() { 
		// The readout is drawn only when the main camera object is active and the follow-side
		// camera controller has a MoveCycleDigitally to read from. Otherwise nothing is drawn.
		Camera cMain = levelStatus.CameraManager.CameraMain;
		if (cMain.gameObject.active) {
			CameraController cFollow = levelStatus.CameraManager.CameraMainFollowSide;
			if (cFollow != null &&
				cFollow.moveCycleDigitally != null) {
				
				MoveCycleDigitally mcd = cFollow.moveCycleDigitally;
				GUIContent gc = null;
				// A fresh copy of the label style is made so the text color changes below affect
				// only this readout and not the skin's label.
				GUIStyle gsTemp = new GUIStyle (GUI.skin.label);
				
				if (mcd != null) {
					// There are three cases. Not jumping shows speed only. A manual jump adds the
					// remaining fly time. Any other jump shows the downward speed instead.
					if (mcd.PowerUpHandler.IsJumping) {
						// Jumps are highlighted by borrowing the text color of the skin's
						// "guititle" style.
						gsTemp.normal.textColor = GUI.skin.FindStyle ("guititle").normal.textColor;
						if (mcd.PowerUpHandler.IsJumpingManually) {
							gc = new GUIContent (	
								String.Format ("Velocity: {0} m/s | Fly-Time: {1}", mcd.CurrentVelocity.ToString ("0.0"), JCsUnityUtils.FormatFloatTime (mcd.PowerUpHandler.JumpingManuallyRemainingTime, false, false))
						 );
						} else {
							gc = new GUIContent (	
							
								String.Format ("Velocity: {0} m/s | Down: {1} m/s", mcd.CurrentVelocity.ToString ("0.0"), (-1.0f * mcd.CurrentVelocityUp).ToString ("0.0"))
						 );
							// The downward speed is the negated upward velocity. For example,
							// CurrentVelocityUp of -120 is shown as "Down: 120.0" and, being below
							// -100, is colored with the "errormsg" style.
							if (mcd.CurrentVelocityUp < -100.0f) {
								gsTemp.normal.textColor = GUI.skin.FindStyle ("errormsg").normal.textColor;
							}	
						}
						
					} else {										
						gc = new GUIContent (	
						
							String.Format ("Velocity: {0} m/s", mcd.CurrentVelocity.ToString ("0.0"))
					 );
					}
				} else {
					gc = new GUIContent (	
						String.Format ("{0} has no MoveCycleDigitally!", cFollow.target.name)
					 );
				}
				// This lower-right style is used only to measure the text. The label itself is
				// drawn with gsTemp so it keeps the chosen color.
				GUIStyle gs = new GUIStyle (GUI.skin.label);
				gs.alignment = TextAnchor.LowerRight;	
				
				Vector2 size = gs.CalcSize (gc);
				// The rectangle is anchored 10 pixels in from the bottom-right screen corner. For
				// example, on 1920x1080 with a 200x22 label the rectangle starts at (1710, 1048).
				Rect rect = new Rect (Screen.width -
  					10.0f - size.x,
					Screen.height - 10.0f - size.y,
					size.x, 
		            size.y);
				GUI.Label (rect, 
					gc, gsTemp);
			}		
		}
	}

	/// <summary>
	/// Renders the main message.
	/// </summary>
	/// <param name='mainMsg'>
	/// Main message.
	/// </param>
	/// <param name='subtitleText'>
	/// Subtitle text.
	/// </param>
	/// <param name='renderBox'>
	/// <c>true</c> to render a full size box in the background.
	/// </param>
    private void RenderMainMessage(string mainMsg, string subtitleText, 
		bool renderBox) {
		
		// Vertical position of the title. It stays fixed at 50 px on short screens; above 600 px
		// it is 20% of the height, so 1080 px gives y = 216.
		float y = 50.0f;		
		if (Screen.height > 600) {
			y = Screen.height * 0.2f;
		}
		
		GUIStyle gsmt = GUI.skin.FindStyle ("levelmaintitle");
		GUIContent gcmt = new GUIContent (mainMsg);		
		// FindStyle is used directly with no copy, so this centering is applied to the style
		// object the skin returns. RenderHiScoreGUI does the same with "levelsubtitle".
		gsmt.alignment = TextAnchor.MiddleCenter;		
		
		Vector2 mtsize = gsmt.CalcSize (gcmt);
		
		GUIStyle gsst = GUI.skin.FindStyle ("levelsubtitle");
		GUIContent gcst = new GUIContent (subtitleText);
		gsst.alignment = TextAnchor.MiddleCenter;		
		
		Vector2 stsize = gsst.CalcSize (gcst);
		// The box is sized from the measured text plus a 15 px pad on each side. It starts 3.75 px
		// above the title so the title sits close to the top edge.
		if (renderBox) {
			float x = 0.0f;
			float width = 0.0f;
			float height = 0.0f;
			
			float minOffset = 15.0f;
			float boxY = y - (minOffset * 0.25f);
			if (String.IsNullOrEmpty(subtitleText)) {
				width = mtsize.x + 2.0f * minOffset;
				height = mtsize.y + 2.0f * minOffset;
			} else {
				width = Mathf.Max (mtsize.x, stsize.x) + 2.0f* minOffset;
				// With a subtitle, the height adds the subtitle, its top and bottom margins, and
				// the same 10 px gap used below to place it, plus the padding. For example, a 40
				// px title, 24 px subtitle and 4+4 margins give 40+24+8+10+30 = 112.
				height = mtsize.y + stsize.y + gsst.margin.top + gsst.margin.bottom + 10.0f + 2.0f* minOffset;		
			}
			

			// Both box and labels are centered on the screen's horizontal midpoint, each from its
			// own width.
			x = Screen.width * 0.5f - width * 0.5f;
		
			Rect frame = new Rect (x, 
				boxY,
				width, 
				height
		    );		
			GUI.Box (frame, "");	
		}
		

		Rect rectT = new Rect (
			Screen.width * 0.5f - mtsize.x * 0.5f, 
			y,
			mtsize.x, mtsize.y
			);
		GUI.Label (rectT, gcmt, gsmt);
		// The subtitle goes 10 px below the title and is skipped for null or empty text, which is
		// how the tutorial message call draws a title only.
		if (!String.IsNullOrEmpty(subtitleText)) {
			Rect rectST = new Rect (
				Screen.width * 0.5f - stsize.x * 0.5f, 
				y + mtsize.y + 10,
				stsize.x, 	stsize.y
				);				
			GUI.Label (rectST, gcst, gsst);		
		}
	}
	
	
	/// <summary>
	/// Renders the single player level GUI.
	/// </summary>
	private void RenderSinglePlayerLevelGUI() {
		// Nothing is drawn while the level is still spawning. After that the state manager decides
		// between game over, a level-up screen, the final win screen, or the running HUD.
		if (!this.levelStatus.IsSpawning) {
			if (!SinglePlayerStateManager.Instance.IsWinner) {
				// gameover!
				RenderMainMessage ("GAME OVER!", 
					"Take it easy - it's just a game ... and try again!",					
					false);			
			} else {
				// You won!			
				if (SinglePlayerStateManager.Instance.IsNextLevel) { 
					// Only level IDs 0 and 1 have a level-up message. For any other ID no message
					// is drawn, but the hi-score dialog below can still appear.
					switch (SinglePlayerStateManager.Instance.CurrentLevelID) {
						case 0:
						RenderMainMessage (
							String.Format ("Yay - Level UP! Your first level took: {0}!", 
								JCsUnityUtils.FormatFloatTime (SinglePlayerStateManager.Instance.LastLevelTime),
								JCsUnityUtils.FormatFloatTime (SinglePlayerStateManager.Instance.LevelsTime)),
							"Now you're ready to take the challenge of: Level 02 - Plus Ceiling!",					
							true);			
						break;
						case 1:
						RenderMainMessage (
							String.Format ("Gratz! Level UP! Level 02 - Plus Ceiling took you: {0}!", 
								JCsUnityUtils.FormatFloatTime (SinglePlayerStateManager.Instance.LastLevelTime)),
							String.Format ("The two levels took {0} - now you're ready for the final level for single players!", 
								JCsUnityUtils.FormatFloatTime (SinglePlayerStateManager.Instance.LevelsTime)),
							true);			
						break;
					}				
					
					// The hi-score dialog after a level-up is offered to registered users and any
					// higher security level.
					if (GameManager.Instance.PlayerSelfData.SecurityLevel >=
						NetworkManager.SecurityLevel.RegisteredUser) {
						RenderHiScoreGUI ();	
					}								
				} else if (SinglePlayerStateManager.Instance.IsGameComplete == true) {
					// On game completion, registered users and higher levels both get the win
					// message and the hi-score dialog, with different subtitles. Players below the
					// registered level get neither.
					if (GameManager.Instance.PlayerSelfData.SecurityLevel ==
						NetworkManager.SecurityLevel.RegisteredUser) {
						RenderMainMessage (
							String.Format ("Congratulations! You Won! You did it in: {0}!", 
								JCsUnityUtils.FormatFloatTime (SinglePlayerStateManager.Instance.LevelsTime)),
							"... PLACEHOLDER for Marketing-Blah Blah (to amuse you!) ;-)",					
							true);					
						RenderHiScoreGUI ();				
					} else if (GameManager.Instance.PlayerSelfData.SecurityLevel >
						NetworkManager.SecurityLevel.RegisteredUser) {
						RenderMainMessage (
							String.Format ("Congratulations! You Won! You did it in: {0}!", 
								JCsUnityUtils.FormatFloatTime (SinglePlayerStateManager.Instance.LevelsTime)),
							"... but hey - aren't there players for multiplayer online? ;-)",					
							true);					
						RenderHiScoreGUI ();												
					}
					
					// This was the last stage.
				} else {
					// This branch covers a winner with no next level and an incomplete game, which
					// is treated as the level still running, so the live HUD is shown.
					RenderSinglePlayerHUD ();		
				}
			}
		}		
	}


	/// <summary>
	/// Renders the hi score GUI.
	/// </summary>
	public void RenderHiScoreGUI () {
		SinglePlayerStateManager sspm = SinglePlayerStateManager.Instance;	
		// The dialog is a fixed 450x110 box, centered horizontally, whose top edge is at the
		// vertical middle of the screen. The buttons sit offset px either side of center.
		float offset = 15.0f;
		float height = 110.0f;
		float width = 450.0f;
		float x = Screen.width * 0.5f - width * 0.5f;
		float y = Screen.height * 0.5f;
			
		GUIStyle gsst = GUI.skin.FindStyle ("levelsubtitle");
		GUIContent gcst = new GUIContent (
			String.Format("What would you like to do next, {0}?", 
				GameManager.Instance.PlayerSelfData.PlayerName)
			);
		gsst.alignment = TextAnchor.MiddleCenter;		
		
		Vector2 stsize = gsst.CalcSize (gcst);
		
		// background
		Rect rect = new Rect (
			x, y,
			width, height);
		GUI.Box(rect, "");
		
		// Subtitle
		Rect rectST = new Rect (
			Screen.width * 0.5f - stsize.x * 0.5f, 
			y + 5,
			stsize.x, 	stsize.y
			);				
		GUI.Label (rectST, gcst, gsst);		
		
		// The button row is placed below the subtitle: 1.7 × 15 = 25.5 px plus the subtitle height
		// and its margins, measured from the box top.
		float saveY = y + 1.7f * offset + stsize.y + gsst.margin.bottom + gsst.margin.top;
		// While a save is running, the buttons are replaced by the progress text, so neither Save
		// nor Continue can be pressed twice mid-save.
		if (sspm.IsSavingHiScore) {
			GUIStyle gsTemp = GUI.skin.FindStyle ("guititle");
			GUIContent gcTemp = new GUIContent (progressMessage);		
			gsTemp.alignment = TextAnchor.MiddleCenter;		
			Vector2 size = gsTemp.CalcSize (gcTemp);
			Rect rectTemp = new Rect (
			 Screen.width * 0.5f - size.x * 0.5f, 
				saveY - 2,
				size.x, size.y
				);
			GUI.Label (rectTemp, gcTemp, gsTemp);			
		} else {
			Rect rectSave;
			// The Save button is drawn only until the state manager reports the hi score as saved.
			// Continue stays available in both cases.
			if (!sspm.HasSavedHiScore) {
				rectSave = new Rect (
					Screen.width * 0.5f - GUIMainConfig.Instance.buttonWidth - offset, 
					saveY,
					GUIMainConfig.Instance.buttonWidth, 
					GUIMainConfig.Instance.buttonHeight
					);
		
				if (GUI.Button (
					rectSave,
					"Save Time!")												
				) {
					// The save runs as a coroutine on this component, and this object is passed in
					// so the save can report back, for example through ProgressMessage.
					StartCoroutine(sspm.SaveHiScores (this));
				}
			} 
			
			// Continue Button
			Rect rectNext = new Rect (
				Screen.width * 0.5f + offset, 
				saveY,
				GUIMainConfig.Instance.buttonWidth, 
				GUIMainConfig.Instance.buttonHeight
				);
			if (GUI.Button (
				rectNext,
				"Continue!")
			) {
				// Continue hands control back to the state manager. This dialog does not itself
				// change level or state.
				sspm.UserActionOccured ();
			}			
		}
	}

	/// <summary>
	/// Renders the single player HUD.
	/// </summary>
	public void RenderSinglePlayerHUD() {
		SinglePlayerStateManager sspm = SinglePlayerStateManager.Instance;
		GUIStyle gsTitle = GUI.skin.GetStyle ("levelmaintitle");
		// The skin styles are copied before changing alignment so the left and right alignments
		// here do not leak into other uses of the same named styles.
		gsTitle =  new GUIStyle (gsTitle);
		gsTitle.alignment = TextAnchor.UpperLeft;		
	
		GUIStyle gsLeft = GUI.skin.GetStyle ("levelsubtitle");		
		gsLeft = new GUIStyle (gsLeft);
		gsLeft.alignment = TextAnchor.UpperLeft;		
		
		GUIStyle gsRight = new GUIStyle (gsLeft);
		gsRight.alignment = TextAnchor.UpperRight;		
		
		// Every row uses a 130 px label column and an 80 px right-aligned value column, so values
		// line up under each other.
		GUILayoutOption goLabelSize = GUILayout.Width (130.0f);
		GUILayoutOption goDataSize = GUILayout.Width (80.0f);

		
		
		// The background box is drawn separately from the layout area: the box starts at y 5 while
		// the area starts at y 0 and is 10 px wider, so the title sits slightly above the box top.
		Rect rectBG = new Rect (5.0f, 
			5.0f,
			240.0f, 
			195.0f);
		
		GUI.Box (rectBG, "");
		Rect rect = new Rect (5.0f, 
			0.0f,
			250.0f, 
			200.0f);

		GUILayout.BeginArea(rect);
		GUILayout.BeginVertical ();
		
		GUILayout.Label (sspm.CurrentLevelName, gsTitle);
		
		GUILayout.Space (10.0f);
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("AI-Bots:", 
			gsLeft, goLabelSize);
		
		// Shown as riding/total. For example, 3 of 5 AI opponents still riding reads "3/5".
		GUILayout.Label (String.Format ("{0}/{1}", sspm.OpponentsRidingCount, sspm.OpponentsCount), 
			gsRight, goDataSize);
		GUILayout.EndHorizontal ();

		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Level-Time:", 
			gsLeft, goLabelSize);
		
		// Level time and session time are both passed through FormatFloatTime with its default
		// options.
		GUILayout.Label (JCsUnityUtils.FormatFloatTime (sspm.LevelTime), 
			gsRight, goDataSize);
		GUILayout.EndHorizontal ();
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label ("Session-Time:", 
			gsLeft, goLabelSize);
		
		GUILayout.Label (JCsUnityUtils.FormatFloatTime (sspm.SessionTime), 
			gsRight, goDataSize);
		GUILayout.EndHorizontal ();
		
		
		
		GUILayout.EndVertical ();
		GUILayout.EndArea ();
	}
	
	/// <summary>
	/// Renders the tutorial Heads-Up Display.
	/// </summary>
	public void RenderTutorialHUD() {
		TutorialStateManager tsm =TutorialStateManager.Instance; 
		GUIStyle gsNormal = GUI.skin.GetStyle ("levelsubtitle");	
		
		gsNormal = new GUIStyle (gsNormal);
		gsNormal.alignment = TextAnchor.UpperLeft;			
		
		GUIStyle gsText = GUI.skin.GetStyle ("guititle");	
		
		gsText = new GUIStyle (gsText);
		gsText.alignment = TextAnchor.UpperLeft;			
		
		Rect rectBG = new Rect (5.0f, 
			5.0f,
			270.0f, 
			140.0f);
		// The current GUI matrix is saved and restored at the end whether or not the panel is
		// drawn, so whatever the box animation sets up does not affect later GUI drawing.
		Matrix4x4 origMatrix = GUI.matrix;
		// The panel is drawn only when AnimateBoxEffects returns true. Inside the group,
		// coordinates restart at the group's corner, so the rectangles are rebuilt from 0,0 with
		// the same size.
		if (AnimEffectBox.AEBInstance.AnimateBoxEffects(rectBG)) {
			GUI.BeginGroup(rectBG);
			rectBG = new Rect (0.0f, 
				0.0f,
				rectBG.width, 
				rectBG.height);
			
			GUI.Box (rectBG, "");
			Rect rect = new Rect (0.0f, 
				0.0f,
				rectBG.width, 
				rectBG.height);
			
			GUILayout.BeginArea(rect);
			GUILayout.BeginVertical ();
			GUILayout.Space (20.0f);
			
			GUILayout.BeginHorizontal ();
			
			GUILayout.Space (20.0f);		
			
			GUILayoutOption goButtonSize = GUILayout.Width (GUIMainConfig.Instance.buttonWidth / 2.0f);
			GUILayoutOption exitButtonSize = GUILayout.Width (GUIMainConfig.Instance.buttonWidth);
			
			// The back button is disabled on the first step (step 0).
			GUI.enabled = tsm.CurrentStep > 0;
			if (GUILayout.Button("<", goButtonSize)) {
				tsm.PreviousStep ();
				AnimEffectBox.AEBInstance.StartAnimation(AnimEffectBox.AnimType.RotateFadeLeft);
			}
			// The forward button is disabled on the last step. For example, with 5 steps it is off
			// at step 4. In the Pro tutorial it is also off once the step reaches
			// MaxAllowedProStep.
			GUI.enabled = tsm.CurrentStep < tsm.CurrentStepCount - 1;
			if (tsm.CurrentTutorialLevel == TutorialStateManager.TutorialLevel.Pro) {
				GUI.enabled &= tsm.CurrentStep < tsm.MaxAllowedProStep;
			}
			if (GUILayout.Button(">", goButtonSize)) {
				tsm.NextStep ();
				AnimEffectBox.AEBInstance.StartAnimation(AnimEffectBox.AnimType.RotateFadeRight);
			}		
			// GUI.enabled is reset before the Exit button so Exit is always clickable, regardless
			// of the step limits set above.
			GUI.enabled = true;
			GUILayout.Space (20.0f);
			if (GUILayout.Button("Exit Tutorial", exitButtonSize)) {
				tsm.ExitTutorial();	
				AnimEffectBox.AEBInstance.StartAnimation(AnimEffectBox.AnimType.FadeOutToOff);
				
			}
			GUILayout.EndHorizontal ();
			
			GUILayout.Label (tsm.CurrentTutorialName, gsNormal);
			
			GUILayout.BeginHorizontal ();
			
			GUILayout.Space (20.0f);		
			// The label reads, for example, "2/5: name", using the human-facing step number rather
			// than the zero-based CurrentStep.
			GUILayout.Label (String.Format ("{0}/{1}: {2}", 
				tsm.CurrentStepHuman, 
				tsm.CurrentStepCount,
				tsm.CurrentStepName),
				gsText);
			
			GUILayout.EndHorizontal ();
			
			GUILayout.Space (5.0f);	
			// When the step has sub-steps, a scrollbar is used purely as a progress bar. Its value
			// stays at 0 and its thumb length is the current sub-step out of the total, so
			// sub-step 2 of 4 fills half. The returned value is ignored.
			if (tsm.CurrentSubStepCount > 0) {
				GUILayout.BeginHorizontal ();
				GUILayout.Space (20.0f);	
				
				GUILayout.HorizontalScrollbar (0.0f, 
				 	tsm.CurrentSubStepHuman, 
		   			0.0f, 
		   			tsm.CurrentSubStepCount);
				
				
				GUILayout.Space (20.0f);	
				GUILayout.EndHorizontal ();
			}
		
			GUILayout.EndVertical ();
			GUILayout.EndArea ();
			GUI.EndGroup();
			
		}
		
		GUI.matrix = origMatrix;		
	}

	/// <summary>
	/// Renders the player list.
	/// </summary>
	public void RenderPlayerList(int id) {		
		// When minimized, no rows are laid out and the size fields keep their last values. Only
		// drag and resize handling runs.
		if (!this.Minimized) {
			Camera cMain = levelStatus.CameraManager.CameraMain;
			PlayerData self = GameManager.Instance.PlayerSelfData;
			// When the player has a team, this counts living members of every other team. With no
			// player data or no team, it counts each team once instead.
			int playerCount = 0;
			foreach (TeamData td in GameManager.Instance.CurrentGameGroup) {
				if (self == null || self.Team == null) {
					playerCount++;
				} else if (!self.Team.Equals (td)) {
					foreach (PlayerData pd in td.TeamMembers) {
						if (pd.IsAlive) {
							playerCount++;
						}
					}
				}
			}
			GUILayout.BeginVertical ();
			// The size accumulators are reset on every pass, then raised by each header, row and
			// button drawn below.
			idealWidth = 80.0f;
			height = 60.0f;		
			// The win banner applies only to game types other than Practice and Multiplayer. It
			// needs no counted opponents left and spawning finished.
			if (GUIMainConfig.Instance.selectedGameType != GUIMainConfig.GameType.Practice
				&& GUIMainConfig.Instance.selectedGameType != GUIMainConfig.GameType.Multiplayer
				&&
				playerCount == 0 && GameManager.Instance.CurrentGameGroup.IsSpawningFinished) {
				GUILayout.Label (
					"You WON!!! ",
					"alive");
				idealWidth = 100.0f;
				height = 70.0f;
			} else {
				foreach (TeamData tdOuter in GameManager.Instance.CurrentGameGroup) {
					GUIStyle gsTeam = new GUIStyle (GUI.skin.label);
					gsTeam.font = GUI.skin.FindStyle ("alive").font;
					GUIContent gcTeam = new GUIContent (
						String.Format ("{0}", tdOuter.TeamName)
						
						);
					Vector2 teamSize = gsTeam.CalcSize (gcTeam);
					// The team name reserves its text width plus 20 px and the label margins in
					// the ideal window width.
					idealWidth = Mathf.Max (idealWidth, teamSize.x +
						20.0f +
						gsTeam.margin.left + gsTeam.margin.right);
					
					List<PlayerData> teamMembers = tdOuter.TeamMembers;

					if (teamMembers.Count > 0) {
						bool showTeamHeader = true;
						// Until spawning finishes, a team header appears only if at least one
						// member already has CycleParameters, so teams still empty of cycles stay
						// hidden.
						if (!GameManager.Instance.CurrentGameGroup.IsSpawningFinished) {
							int membersWithCycle = 0;
							foreach (PlayerData member in teamMembers) {
								if (member.CycleParameters != null) {
									membersWithCycle++;
								}
							}
							showTeamHeader = membersWithCycle > 0;
						}
						if (showTeamHeader) {
							GUILayout.Label (gcTeam, gsTeam);
							height += teamSize.y + gsTeam.margin.top + gsTeam.margin.bottom;
						}
						foreach (PlayerData pdInner in teamMembers) {
							// Before spawning finishes, only members with CycleParameters get a
							// row. Afterwards every member is listed, alive or crashed.
							if (GameManager.Instance.CurrentGameGroup.IsSpawningFinished ||
								pdInner.CycleParameters != null) {
								String ridingTime = "";
								// Living players, and everyone while spawning is unfinished, are
								// drawn in their wall color. After spawning, dead players switch
								// to the skin's "dead" style with a "Crashed" suffix.
								if (pdInner.IsAlive ||
								!GameManager.Instance.CurrentGameGroup.IsSpawningFinished) {
									gsTeam = new GUIStyle (GUI.skin.label);
									gsTeam.font = GUI.skin.FindStyle ("alive").font;
									gsTeam.normal.textColor = pdInner.WallColor;
									
									ridingTime = "";
									
									if (!GameManager.Instance.CurrentGameGroup.IsSpawningFinished) {
										gcTeam = new GUIContent (
						String.Format ("{0}: Spawned in Level", pdInner.PlayerName)						
						);					
									} else {
										gcTeam = new GUIContent (
						String.Format ("{0}: Riding{1}", pdInner.PlayerName, ridingTime)						
						);
									}
								} else {
									gsTeam = GUI.skin.FindStyle ("dead");
									gcTeam = new GUIContent (
						String.Format ("{0}: Crashed", pdInner.PlayerName)						
						);	
								}
								
								GUILayout.BeginHorizontal ();
								
								GUIStyle gsButton = GUI.skin.button;
								Vector2 buttonSize = new Vector2 ();
								
								teamSize = gsTeam.CalcSize (gcTeam);
								// The label is given the widest width seen so far, so all names
								// share one column.
								labelWidth = Mathf.Max (labelWidth, teamSize.x);
								GUILayout.Label (gcTeam, gsTeam, GUILayout.Width (labelWidth));
								
								bool hasViewButton = false;
								
								
								
								// View buttons are offered only to a player who is dead, and only
								// for living players. The button is hidden when the follow camera
								// already targets that player's camera reference, unless the main
								// camera is inactive.
								if (pdInner.IsAlive && !self.IsAlive) {
									CameraController cFollow = levelStatus.CameraManager.CameraMainFollowSide;
									Transform tr = pdInner.CycleParameters.cameraReference;
									
									if (GameManager.Instance.CurrentGameGroup.IsSpawningFinished) {
										if (!cMain.gameObject.active || cFollow.target != tr) {
											hasViewButton = true;
											GUIContent gcView = new GUIContent ("View");
											buttonSize = gsButton.CalcSize (gcView);
											if (GUILayout.Button (gcView, GUILayout.Width (buttonSize.x + 5.0f))) {										
												// Switches the camera to follow this player in
												// spectator mode, then applies the near camera scale
												// on the follow controller.
												levelStatus.CameraManager.StartSpectatorMode (self, pdInner);			
												cFollow.NearCameraScale ();
												log.DebugFormat ("Switched to spectator mode, watching {0}", pdInner);
											}
											idealWidth = Mathf.Max (idealWidth, buttonSize.x + gsButton.margin.left + 
												gsButton.margin.right + labelWidth +													
												gsTeam.margin.left + gsTeam.margin.right + 
												20.0f
				                          );						
										}
									}
								} else {
									idealWidth = Mathf.Max (idealWidth, labelWidth +
										gsTeam.margin.left + gsTeam.margin.right +	
										20.0f);
								}
								// Rows without a View button may show the spectator names instead.
								// The row height is counted from the label when there is no
								// button, and from the button when there is one.
								if (!hasViewButton) {
									if (pdInner.SpectatorCount > 0) {
										GUIContent spectatorList = 
										new GUIContent (String.Format ("Spectator(s): {0}", 
											pdInner.GetSpectatorList ()));
										Vector2 spectatorSize = gsTeam.CalcSize (spectatorList);
										GUILayout.Label (spectatorList, gsTeam);
										
										// The spectator text sits beside the name label, so its
										// width is added to labelWidth with the label margins
										// counted twice, once for each of the two labels.
										idealWidth = Mathf.Max (idealWidth, spectatorSize.x + labelWidth + 
									2 * gsTeam.margin.left + 2 * gsTeam.margin.right + 20.0f);	
									} else {
										idealWidth = Mathf.Max (idealWidth, labelWidth + 
										gsTeam.margin.left + gsTeam.margin.right + 
										20.0f);											
									}
									height += teamSize.y + gsTeam.margin.top + gsTeam.margin.bottom;
									
								} else {
									height += buttonSize.y + gsButton.margin.top + gsButton.margin.bottom;
								}
								
								GUILayout.EndHorizontal ();
							}
						}
					}
					
				}
				// After spawning, a dead player gets overview controls. If the main camera is
				// active, an "Overview" button appears; otherwise an "Overview mode active" label
				// with ">" to cycle views.
				if (!self.IsAlive && GameManager.Instance.CurrentGameGroup.IsSpawningFinished) {
					GUILayout.Space (10.0f);
					height+= 10.0f;
					GUIContent gcOver = new GUIContent ("Overview");
					GUIStyle gsButton = GUI.skin.button;
					Vector2 size = gsButton.CalcSize (gcOver);
					height += size.y + gsButton.margin.top + gsButton.margin.bottom;
					if (cMain.gameObject.active) {
						if (GUILayout.Button (gcOver)) {
							// The order matters: the jump and main cameras are turned off first,
							// then the overview camera on, then spectator mode starts with no
							// target player.
							levelStatus.CameraManager.CameraJumpActivation (false);
							levelStatus.CameraManager.CameraMainActivation (false);
							levelStatus.CameraManager.CameraOverviewActivation (true);
							levelStatus.CameraManager.StartSpectatorMode (self, null);									
						}					
					} else {
						GUILayout.BeginHorizontal ();
						GUIContent gcOverActive = new GUIContent ("Overview mode active");
						GUIContent gcNext = new GUIContent (">");
						Vector2 overActiveSize = GUI.skin.label.CalcSize (gcOverActive);
						Vector2 nextSize = GUI.skin.button.CalcSize (gcNext);
	
						GUILayout.Label (gcOverActive);
						if (GUILayout.Button (gcNext)) {										
							levelStatus.CameraManager.CameraOverviewActivationNext ();
						}
						GUILayout.EndHorizontal ();						
						idealWidth = Mathf.Max (idealWidth, overActiveSize.x +
							GUI.skin.label.margin.left + GUI.skin.label.margin.right +
							nextSize.x +
							GUI.skin.button.margin.left + GUI.skin.button.margin.right +
							20.0f);
					}
				}
				// The leave button appears whenever a dead player is in spectator mode, including
				// overview mode, and its width also counts toward idealWidth.
				if (!self.IsAlive && levelStatus.CameraManager.IsSpectatorMode) {
					GUILayout.Space (10.0f);
					height+= 10.0f;
					GUIContent gcOver = new GUIContent ("Leave Spectator Mode");
					GUIStyle gsButton = GUI.skin.button;
					Vector2 size = gsButton.CalcSize (gcOver);
					idealWidth = Mathf.Max (idealWidth, size.x +
							gsButton.margin.left + gsButton.margin.right + 								
							20.0f);
					height += size.y + gsButton.margin.top + gsButton.margin.bottom;
					if (GUILayout.Button (gcOver)) {	
						levelStatus.CameraManager.EndSpectatorMode (self);
					}		
				}			
			}			
			GUILayout.EndVertical ();
			// The shown width eases toward the ideal one each pass instead of jumping. With
			// widthDamping 3 and a 0.02 s frame, t = 0.06, so going from 100 toward 200 gives 106
			// on the first step.
			currentWidth = Mathf.Lerp(currentWidth, idealWidth, Time.deltaTime * this.widthDamping);
		}
		// Drag and resize handling runs last, after the content, and also runs while minimized.
		HandleDragOrResize(id);
	}
	
	/// <summary>
	/// Higher values make the Players window width follow its content faster. Values at or above
	/// 1/deltaTime make the change immediate, because Lerp clamps t to 1.
	/// </summary>
	public float widthDamping = 3.0f;
	/// <summary>
	/// Target width computed by RenderPlayerList on each pass from the widest header, row or
	/// button.
	/// </summary>
	private float idealWidth = 20.0f;
	/// <summary>
	/// Smoothed width that OnGUI uses as the lower bound for the window width.
	/// </summary>
	private float currentWidth = 100.0f;
	/// <summary>
	/// Content height summed by RenderPlayerList. OnGUI uses it as the lower bound for the window
	/// height while the window is not minimized.
	/// </summary>
	private float height = 15.0f;	
}
