using UnityEngine;

/// <summary>
/// One of the 12 unit buttons: slots 0-5 the units, 6-11 their heroes. A press makes an unlocked
/// unit the one the next battlefield tap recruits, or asks to unlock a locked one.
/// </summary>
public class ButtonSelectUnit : MonoBehaviour
{
    static string[] unitTypes = { "infantry", "sniper", "grenadier", "chopper", "tank", "mortarTank" };

    public UILabel costLabel;
    int unitId;
    bool unitUnlocked;

    public void init(float cost, bool hero, bool unlocked, int id, int unlockCost)
    {
        unitId = id;
        unitUnlocked = unlocked;
        costLabel.text = unlocked ? cost.ToString() : "Unlock: " + unlockCost;
    }

    void OnClick()
    {
        if (unitUnlocked)
        {
            GameScript.s_Game.setActiveUnit(unitTypes[unitId % 6], unitId < 6 ? 1 : 2);
        }
        else
        {
            GameScript.s_Game.unlockUnit(unitId);
        }
    }
}
