using UnityEngine;

public class ResizableWindow : MonoBehaviour {
    public int myDepth;
    public float minWidth;
    public float minHeight;
    public float minimizedHeight;
    public bool minimized;
    protected Rect window;
    protected int myHint;
    private Vector2 lastScreenSize;
    private float lastWindowsHeight;

    protected bool doResizeOnScreenResize = false;

    private static readonly JCsLogger log = new JCsLogger(typeof(ResizableWindow));

    public bool Minimized {
        get { return minimized; }
        set { minimized = value; }
    }

    protected void Initialize() {
        log.DebugFormat("{0}.ResizableWindow.Initialize() called", gameObject.name);
        if (myHint == 0) {
            // init instance-specific hint
            myHint = gameObject.name.GetHashCode();
        }
        // A zero size means no screen size has been recorded yet.
        if (lastScreenSize == Vector2.zero) {
        	InitLastScreenSize();
        }
    }

    protected void Start() {
        // Preferences are keyed by object name. The current field values are the defaults when
        // nothing is stored.
        window = GamePreferences.Instance.GetRect("window.pos." + gameObject.name, window);
        minimized = GamePreferences.Instance.GetBool("window.minimized." + gameObject.name, minimized);
    }

    public void InitLastScreenSize() {
        lastScreenSize.x = Screen.width;
        lastScreenSize.y = Screen.height;
    }

    private enum DragMode {
        Undefined = -1,
        Dragging = 1,
        Resizing = 2
    }

    private DragMode currentDragMode;
}
