using UnityEngine;

/// <summary>
/// A PvA button choosing what a tap places: pirate1, pirate2, town, rock, or attack.
/// </summary>
public class UpgradeButton : MonoBehaviour
{
    public string unitType;

    void OnClick()
    {
        GameScript.s_Game.setActiveUnit(unitType, 1);
        GameScript.s_Game.selectedUpgradeButton = this;
    }
}
