using UnityEngine;

/// <summary>
/// The level's settings. levelType 1 is a battlefield; LevelType.Battle (0) is a menu's background
/// battle, in which dragging doesn't pan, hints never show and help clips the scene away.
/// </summary>
public class LevelConf : MonoBehaviour
{
    public static class LevelType
    {
        public const int Battle = 0;
    }

    public int levelType = 1;

    // SpaceEmpire's AI picks an x from -xRange to xRange.
    public float xRange = 20;
}
