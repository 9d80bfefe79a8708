using UnityEngine;

/// <summary>WarShowdown's assets: the selection materials and the unit prefabs.</summary>
public class GameScriptWarSD : MonoBehaviour
{
    public static GameScriptWarSD s_Game;

    public Material unitTarget, unitSelected, unitShadow;
    public Transform unitGuy, unitGirl, unitGrenadier, unitChopper, unitTank, unitMortarTank;

    void Awake()
    {
        s_Game = this;
    }
}
