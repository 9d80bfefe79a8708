// Stand-in for NGUI, the UI kit: its widgets as plain components holding what the game sets
// (text, colour, anchor offset), and NGUITools.AddChild. A plain replacement written from its
// callers in src/ and example/; it draws nothing.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

public class UIPanel : MonoBehaviour
{
}

public class UIButton : MonoBehaviour
{
}

public class UIPopupList : MonoBehaviour
{
}

public class UILabel : MonoBehaviour
{
    public string text = string.Empty;
}

public class UISprite : MonoBehaviour
{
    public Color color = Color.white;
}

public class UIAnchor : MonoBehaviour
{
    public Vector2 relativeOffset;
}

public static class NGUITools
{
    /// <summary>A copy of prefab, made a child of parent.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject child = (GameObject)Object.Instantiate(prefab);
        child.transform.parent = parent.transform;
        return child;
    }
}
