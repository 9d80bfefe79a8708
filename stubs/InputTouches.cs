// Stand-in for Input.Touches, the touch input plug-in: the mouse-1 up and dragging events the
// game listens to, raised by the host. A plain replacement written from its callers in src/ and
// example/.
using UnityEngine;

public class Tap
{
    public Vector2 pos;
}

public class DragInfo
{
    public Vector2 pos, delta;

    public DragInfo(Vector2 pos, Vector2 delta)
    {
        this.pos = pos;
        this.delta = delta;
    }
}

public static class Gesture
{
    public delegate void Mouse1UpHandler(Vector2 pos);
    public delegate void DraggingHandler(DragInfo dragInfo);

    public static event Mouse1UpHandler onMouse1UpE;
    public static event DraggingHandler onDraggingE;

    /// <summary>A tap or left click released at pos (screen pixels).</summary>
    public static void RaiseMouse1Up(Vector2 pos)
    {
        onMouse1UpE?.Invoke(pos);
    }

    /// <summary>One step of a drag.</summary>
    public static void RaiseDragging(DragInfo dragInfo)
    {
        onDraggingE?.Invoke(dragInfo);
    }
}
