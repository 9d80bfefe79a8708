using UnityEngine;

/// <summary>
/// Controls a unit ("ship") or a structure ("building"): its level and upgrades, the target, place
/// or order handed to it, its selection shadow, and what a tap on it does.
/// </summary>
public class ShipController : MonoBehaviour
{
    public GameShip mStats;
    public string unitType = "ship";
    public bool canMove = true;
    public bool spawnPoint;
    public int level = 1, maxLevel = 1;
    // costForLevel[i] is the cost of going from level i to i + 1.
    public int[] costForLevel;
    public float baseEnergyGenRate;
    public float rewardForCapture;
    public float maxFireRange;
    public bool goldBuffed;
    public float baseHealth;
    public bool useNewFireMode;
    public float timeSinceAttacked = 1000f;
    public Transform shadow;
    public GameObject labelHp;

    public ShipController targetUnit;
    public Vector3? targetPos;
    public Order? order;
    public Cannon.CannonTypeAiming cannonTypeAiming;
    public Cannon.CannonTypeVisual cannonTypeVisual;

    void Awake()
    {
        mStats = GetComponent<GameShip>();
    }

    void Start()
    {
        if (unitType == "building")
        {
            labelHp = GameScript.s_Game.addHealthLabel();
        }
    }

    void Update()
    {
        timeSinceAttacked += Time.deltaTime;
    }

    void OnDestroy()
    {
        if (labelHp)
        {
            Destroy(labelHp);
        }
    }

    /// <summary>
    /// The shadow shows mat; after seconds (when above 0) it shows the normal shadow again.
    /// </summary>
    public void setShadowMat(Material mat, float seconds)
    {
        shadow.gameObject.renderer.material = mat;
        if (seconds > 0)
        {
            Invoke("resetShadowMat", seconds);
        }
    }

    void resetShadowMat()
    {
        shadow.gameObject.renderer.material = GameScriptWarSD.s_Game.unitShadow;
    }

    public void setTargetUnit(ShipController target)
    {
        targetUnit = target;
    }

    public void setTargetPos(Vector3 pos)
    {
        targetPos = pos;
    }

    public void setOrder(Order newOrder)
    {
        order = newOrder;
    }

    public void setCannonType(Cannon.CannonTypeAiming aiming, Cannon.CannonTypeVisual visual)
    {
        cannonTypeAiming = aiming;
        cannonTypeVisual = visual;
    }

    void setLevel(int newLevel)
    {
        level = newLevel;
    }

    public void upgradeLevel()
    {
        level++;
        mStats.energyGenRate = baseEnergyGenRate * level;
    }

    /// <summary>
    /// The enemy's upgrade: paid from energy[1] when it covers the next level's cost.
    /// </summary>
    public bool upgradeAIBuilding()
    {
        GameScript game = GameScript.s_Game;
        if (level < maxLevel && game.energy[1] >= costForLevel[level])
        {
            game.energy[1] -= costForLevel[level];
            upgradeLevel();
            return true;
        }
        return false;
    }

    /// <summary>
    /// A tap on an own building upgrades it when energy covers the cost (in tutorial step 9 that
    /// moves the tutorial on); in PvA a tap on an enemy fires the god shot at it.
    /// </summary>
    void tapped()
    {
        GameScript game = GameScript.s_Game;
        if (mStats.team == 1 && unitType == "building")
        {
            if (level < maxLevel && costForLevel[level] <= game.energy[0] && !mStats.beingCaptured)
            {
                game.energy[0] -= costForLevel[level];
                game.showNotification("-" + costForLevel[level]);
                upgradeLevel();
                game.playSoundBuildingUpgrade(transform.position);
                if (game.tutorialStep == 9)
                {
                    game.nextTutorialStepButtonPressed();
                }
            }
        }
        else if (GameScript.whichGame == GameScript.WhichGame.PvA && mStats.team == 2)
        {
            game.fireGodShot(this);
        }
    }
}
