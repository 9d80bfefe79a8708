using UnityEngine;

/// <summary>PvA's settings and assets: the level, the gold rates, and the pieces and aliens.</summary>
public class GamePvA : MonoBehaviour
{
    public static GamePvA s_GamePvA;

    public int level = 1;
    public int alienUnitLevels = 0;
    public float initialGoldGen, townGenRate = 1;
    public float alienInitialGoldRate, alienGoldRateTimeFactor;
    public float bigCannonDamageFactor = 1;

    public Transform town, goldGen, blocking;
    public Transform bug1, bug2, bug3, bug4, ship1, ship2, ship3, ship4;
    public Transform cannonBallBig, gooSplashSmall;

    void Awake()
    {
        s_GamePvA = this;
    }
}
