using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A unit or building. mList holds every one in the scene: it joins when it wakes and leaves when
/// it is destroyed.
/// </summary>
public class GameUnit : MonoBehaviour
{
    public static List<GameUnit> mList = new List<GameUnit>();

    // x is the health now, y the full health.
    public Vector2 health = new Vector2(100, 100);

    protected virtual void Awake()
    {
        mList.Add(this);
    }

    void OnDestroy()
    {
        mList.Remove(this);
    }
}
