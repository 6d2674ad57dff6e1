/*
 * Keeps the place, size and minimized state of a GUI window in the Rect window and restores them
 * from GamePreferences in Start, keyed by the GameObject name. HandleDragOrResize runs inside the
 * window function and turns button presses and mouse events into minimizing, dragging and
 * resizing. It also pulls the window back on screen after a resolution change, which needs
 * lastScreenSize set first by Initialize or InitLastScreenSize.
 */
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
    private float lastWindowHeight;

    protected bool doResizeOnScreenResize = false;

    private static readonly JCsLogger log = new JCsLogger(typeof(ResizableWindow));

    public bool Minimized {
        get { return minimized; }
        set { minimized = value; }
    }

    protected void Initialize() {
        log.DebugFormat("{0}.ResizableWindow.Initialize() called", gameObject.name);
        // Zero means unset, so a hint assigned earlier is kept.
        if (myHint == 0) {
            // init instance-specific hint
            myHint = gameObject.name.GetHashCode();
        }
        if (lastScreenSize == Vector2.zero) {
        	InitLastScreenSize();
        }
    }

    protected void Start() {
        // Windows on GameObjects with the same name share these stored entries.
        window = GamePreferences.Instance.GetRect("window.pos." + gameObject.name, window);
        minimized = GamePreferences.Instance.GetBool("window.minimized." + gameObject.name, minimized);
    }

    public void InitLastScreenSize() {
        lastScreenSize.x = Screen.width;
        lastScreenSize.y = Screen.height;
    }

    /// <summary>
    /// Called at the end of the window function (window-local coordinates): the button at the top
    /// right minimizes and restores, a press on the bottom right corner resizes, a press anywhere
    /// else drags. Sizes stay within minWidth/minHeight (minimizedHeight while minimized); place
    /// and state are stored when they change.
    /// </summary>
    protected void HandleDragOrResize(int id) {
        // The button is 18 by 16 at the top right; GUI.Button consumes the click, so the mouse
        // code below does not also start a drag from it.
        if (GUI.Button(new Rect(window.width - 20f, 2f, 18f, 16f), minimized ? "+" : "-")) {
            minimized = !minimized;
            if (minimized) {
                lastWindowHeight = window.height;
            }
            // Restoring takes the saved height but at least minHeight; a window that starts
            // minimized from stored state has lastWindowHeight 0 and gets minHeight.
            window.height = minimized ? minimizedHeight : Mathf.Max(lastWindowHeight, minHeight);
            GamePreferences.Instance.SetBool("window.minimized." + gameObject.name, minimized);
        }
        Event e = Event.current;
        if (e.type == EventType.MouseDown) {
            Rect resizeCorner = new Rect(window.width - 15f, window.height - 15f, 15f, 15f);
            // The corner is the bottom right 15 by 15; a minimized window can only be dragged.
            currentDragMode = (!minimized && resizeCorner.Contains(e.mousePosition)) ? DragMode.Resizing : DragMode.Dragging;
        } else if (e.type == EventType.MouseDrag && currentDragMode == DragMode.Dragging) {
            window.x += e.delta.x;
            window.y += e.delta.y;
        } else if (e.type == EventType.MouseDrag && currentDragMode == DragMode.Resizing) {
            window.width += e.delta.x;
            window.height += e.delta.y;
        } else if (e.type == EventType.MouseUp && currentDragMode != DragMode.Undefined) {
            currentDragMode = DragMode.Undefined;
            // The place is stored once per release, not on each drag event.
            GamePreferences.Instance.SetRect("window.pos." + gameObject.name, window);
        }
        window.width = Mathf.Max(window.width, minWidth);
        window.height = minimized ? minimizedHeight : Mathf.Max(window.height, minHeight);
        // keep the window on screen after the screen size changed (moved along with it if asked)
        if (lastScreenSize.x != Screen.width || lastScreenSize.y != Screen.height) {
            if (doResizeOnScreenResize) {
                // Example: x 400 on an 800 wide screen becomes 512 on a 1024 wide one.
                window.x *= Screen.width / lastScreenSize.x;
                window.y *= Screen.height / lastScreenSize.y;
            }
            // Max keeps the range valid when the window is larger than the screen, giving x 0 in
            // that case.
            window.x = Mathf.Clamp(window.x, 0f, Mathf.Max(0f, Screen.width - window.width));
            window.y = Mathf.Clamp(window.y, 0f, Mathf.Max(0f, Screen.height - window.height));
            InitLastScreenSize();
        }
    }

    private enum DragMode {
        Undefined = -1,
        Dragging = 1,
        Resizing = 2
    }

    private DragMode currentDragMode;
}
