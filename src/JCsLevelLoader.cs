using UnityEngine;
using System.Collections;

/// <summary>
/// Level loader animation box. Attached to a GameObject that loads the startup levels
/// one after another while animations are played, then loads the actual startup level.
/// </summary>
public class JCsLevelLoader : AnimEffectBox {
    public string title = "Booting Traces of Illumination...";
    public string titleGUIStyle = "mainmenutitle";  // existing GUIStyle
    public float titleBottomPadding = 30f;
    public float boxWidth = 500f;
    public float boxHeight = 300f;
    public float boxInnerPadding = 20f;  // left, top, right, bottom dist from box content to the box borders
    public float listInnerHPadding = 5f;  // horizontal padding of loader list items
    public string levelWhenCompleted = "AStartup";
    public GUIContent loadedText = new GUIContent("Done!");
    public GUISkin mySkin;

    public int myDepth;

    private GUILayoutOption textWidth;
    private GUILayoutOption progressWidth;
    /// <summary>
    /// Each entry is {row label, scene name}. The array order is the load order, and the load count
    /// minus one indexes into it.
    /// </summary>
    private string[][] loaderLevels = new string[][] {
        new string[] {"Materializing Basic Models", "Startup_01"},
        new string[] {"Materializing First Tracers", "Startup_02"},
        new string[] {"Filling Arena with Water", "Startup_03"},
        new string[] {"Materializing Purple Sunshine", "Startup_04"},
        new string[] {"Initializing Audio", "Startup_05"}
    };
    private int currentNumberOfLevelsLoaded = 0;
    private bool isLoadingStartupLevel = false;

    public bool showProgress = true;
    /// <summary>
    /// When showProgress is off, this is overwritten for each row with the stream progress of that
    /// row's scene (0 to 1).
    /// </summary>
    public float progress = 0.3f;  // used as time step between levels in showProgress mode
    private float lastTime = 0f;
    private int levelsLoadedProgress = 0;  // used internally

    private void Awake() {
        // Without a progress display, the whole boot sequence is skipped if the final scene is
        // already streamed. Deactivating first keeps OnGUI from drawing.
        if (!showProgress && Application.CanStreamedLevelBeLoaded(levelWhenCompleted)) {
            gameObject.active = false;
            Network.SetLevelPrefix(0);
            Application.LoadLevel(levelWhenCompleted);  // jump out early since startup level is available
            DestroyMe();
        } else {
            // take static instance
            AEBInstance = this;
            // survive level loading, destroyed manually when done
            DontDestroyOnLoad(gameObject);
        }
    }

    private void Start() {
        StartAnimation(AnimType.FadeIn);  // currentAnimType is in AnimEffectBox superclass
        lastTime = Time.realtimeSinceStartup;
    }

    public IEnumerator LoadStartupLevel() {
        // Polls once per frame until the final scene has finished streaming.
        while (!Application.CanStreamedLevelBeLoaded(levelWhenCompleted)) {
            yield return new WaitForEndOfFrame();
        }
        // set Level Prefix for attaching to existing game or to not receive data from old game server to new game
        Network.SetLevelPrefix(0);
        Debug.Log(string.Format("Now loading actual startup level: {0}", levelWhenCompleted));
        StartAnimation(AnimType.FadeOutToOff);
        // The extra 0.3 seconds lets the fade-out finish before teardown.
        yield return new WaitForSeconds(fadeOutTime + 0.3f);
        DestroyMe();
        Application.LoadLevel(levelWhenCompleted);
    }

    /// <summary>
    /// Tears down the loader together with its audio source objects and the SoundManager object.
    /// </summary>
    public void DestroyMe() {
        Debug.Log("Cleaning up...");
        gameObject.SetActiveRecursively(false);
        // destroy manually created audio sources before being destroyed automatically
        if (soundBump != null) Destroy(soundBump.gameObject);
        if (soundFadeIn != null) Destroy(soundFadeIn.gameObject);
        if (soundFadeOut != null) Destroy(soundFadeOut.gameObject);
        if (soundRotateLeft != null) Destroy(soundRotateLeft.gameObject);
        if (soundRotateRight != null) Destroy(soundRotateRight.gameObject);
        if (SoundManager.Instance != null) Destroy(SoundManager.Instance.gameObject);
        title = "";
        Debug.Log("Boot Sequence for Trace of Illumination Finished ;-)");
        Destroy(gameObject);
    }

    void OnGUI() {
        GUI.depth = myDepth;
        GUI.skin = mySkin;

        // init cached values before being used
        if (textWidth == null) {
            // pre-calculate text width depending on preset texts and the label style,
            // since width has to be constant for all rows
            float maxTextWidth = 0f;
            foreach (string[] levelPair in loaderLevels) {
                string levelText = levelPair[0];
                GUIContent content = new GUIContent(levelText);
                Vector2 size = mySkin.label.CalcSize(content);
                maxTextWidth = Mathf.Max(maxTextWidth, size.x);
            }
            textWidth = GUILayout.Width(maxTextWidth);
            // progress bar width is simply calculate by remaining box inner width
            progressWidth = GUILayout.Width(boxWidth - 2 * boxInnerPadding - 2 * listInnerHPadding -
                                            // dang those margins!!! need to calc them for all items
                                            (maxTextWidth + mySkin.label.margin.left + mySkin.label.margin.right) -
                                            (mySkin.label.CalcSize(loadedText).x + mySkin.label.margin.left +
                                             mySkin.label.margin.right));
        }

        // text title (fixed to top, ignoring box)
        if (title != null) {
            GUIContent titleContent = new GUIContent(title);
            GUIStyle titleStyle = GUI.skin.FindStyle(titleGUIStyle);
            Vector2 titleSize = titleStyle.CalcSize(titleContent);
            float titleX = 0.5f*(Screen.width-titleSize.x);
            // The title sits above the box. For example, with screen height 768, box 300, title 30
            // and padding 30, it gives 234 - 30 - 30 = 174.
            float titleY = 0.5f*(Screen.height-boxHeight)-titleSize.y-titleBottomPadding;
            Rect titlePos = new Rect(titleX, titleY, titleSize.x, titleSize.y);
            GUI.Label(titlePos, titleContent, titleStyle);
        }

        // backup of the GUI matrix, matrix is a struct (so auto-cloned)
        Matrix4x4 backup = GUI.matrix;

        Rect pos = new Rect(0.5f*(Screen.width-boxWidth), 0.5f*(Screen.height-boxHeight), boxWidth, boxHeight);
        // Rebuilt every call. It ends up as the simulated step count in showProgress mode, or as
        // the number of rows already streamed otherwise.
        int levelsReadyCount = 0;
        // Only the drawing depends on this result; the loading logic below runs either way.
        if (AnimateBoxEffects(pos)) {
            GUI.BeginGroup(pos);
            // Inside a group, coordinates are relative to the group origin.
            pos = new Rect(0, 0, pos.width, pos.height);
            // background box
            GUI.Box(pos, "");
            GUILayout.BeginArea(pos);
            // fill box with layout stuff
            GUILayout.BeginHorizontal();
            GUILayout.Space(boxInnerPadding);
            GUILayout.BeginVertical();
            GUILayout.Space(boxInnerPadding);
            foreach (string[] preset in loaderLevels) {
                /* only works right this way, there might be a better way, but still bummed that if padding is zero
                   the progressbar is a bit behind the text (so some extra margins needed to keep the look good)
                 */
                GUILayout.BeginHorizontal();
                string levelText = preset[0], levelName = preset[1];
                GUIContent content = new GUIContent(levelText);
                GUILayout.Label(content, textWidth);
                GUILayout.Space(listInnerHPadding);  // manual spacing between left text and progressbar
                if (showProgress || !Application.CanStreamedLevelBeLoaded(levelName)) {
                    progress = !showProgress
                                   ? Application.GetStreamProgressForLevel(levelName)
                                   : progress;
                    // tiny scrollbars look broken, so show an empty placeholder of the same height instead
                    if (progress > 0.05f)
                        GUILayout.HorizontalScrollbar(0f, 10f * progress, 0f, 10f, progressWidth);
                    else
                        GUILayout.Label("", progressWidth,
                                        GUILayout.Height(
                                            GUI.skin.horizontalScrollbar.CalcHeight(
                                                new GUIContent(""),
                                                100f)));  // placeholder content, this is total height
                    // lastTime is reset on the first row that steps, so at most one step happens
                    // per call. levelsReadyCount stays 0 in calls without a step, so the check below
                    // fires only on a step. Stepping stops at the last row while the final scene
                    // is still streaming.
                    if (showProgress && levelsLoadedProgress < loaderLevels.Length && Time.realtimeSinceStartup - lastTime > progress) {
                        levelsReadyCount = levelsLoadedProgress = levelsLoadedProgress + 1;
                        lastTime = Time.realtimeSinceStartup;
                    }
                } else {
                    levelsReadyCount++;
                    // showing full progressbar if level is already available
                    GUILayout.HorizontalScrollbar(0f, 10f, 0f, 10f, progressWidth);
                }
                GUILayout.Space(listInnerHPadding);  // manual spacing between progressbar and text
                // In showProgress mode every row shows the loaded text from the start.
                if (showProgress || Application.CanStreamedLevelBeLoaded(levelName)) {
                    GUILayout.Label(loadedText);
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            GUI.EndGroup();
        }

        // really important to restore the GUI matrix!!!
        GUI.matrix = backup;

        // logic
        if (!isLoadingStartupLevel) {
            // The final scene is entered when progress is hidden or every startup row has been
            // stepped through, and only once it is streamed.
            if (!showProgress || currentNumberOfLevelsLoaded >= loaderLevels.Length) {
                if (Application.CanStreamedLevelBeLoaded(levelWhenCompleted)) {
                    // load real startup level once all animations are done
                    if (AllAnimationsDone) {
                        StartCoroutine(LoadStartupLevel());
                        // Prevents the coroutine from being started again on later OnGUI calls.
                        isLoadingStartupLevel = true;
                    }
                    return;
                }
            }

            // load next level bump-wise for smoth animation (bumpTime)
            if (levelsReadyCount > currentNumberOfLevelsLoaded) {
                currentNumberOfLevelsLoaded = levelsReadyCount;
                // A bump starts only when idle, so a running fade is not cut short.
                if (AllAnimationsDone)
                    StartAnimation(AnimType.Bump);
                string levelName = loaderLevels[currentNumberOfLevelsLoaded - 1][1];
                Debug.Log(string.Format("Now loading level: {0}", levelName));
                Application.LoadLevel(levelName);
            }
        }
    }
}
