// Stand-in for the engine's GUI Event (plain: the runner's mouse event if one was sent for this frame, else KeyDown in a frame where a key went down, else Repaint).
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        KeyDown = 4,
        Repaint = 7
    }

    public class Event
    {
        static readonly Event shared = new Event();

        public static Event current { get { return shared; } }

        public EventType type {
            get { return GUIHost.mouse != null ? GUIHost.mouse.type : Input.AnyKeyDownThisFrame ? EventType.KeyDown : EventType.Repaint; }
        }

        public Vector2 mousePosition { get { return GUIHost.mouse != null ? new Vector2(GUIHost.mouse.position.x - GUIHost.windowOffset.x, GUIHost.mouse.position.y - GUIHost.windowOffset.y) : Vector2.zero; } }
        public Vector2 delta { get { return GUIHost.mouse != null ? GUIHost.mouse.delta : Vector2.zero; } }
    }
}
