using UnityEngine;

/// <summary>
/// A unit's or building's stats: its team (0 neutral, 1 the player, 2 the enemy), what it
/// produces, and the damage it takes.
/// </summary>
public class GameShip : GameUnit
{
    public int team;
    public float energyGenRate;
    public bool beingCaptured;
    public float maxMovementSpeed = 1;
    public ShipController mCtrl;

    protected override void Awake()
    {
        base.Awake();
        mCtrl = GetComponent<ShipController>();
    }

    void setTeam(int newTeam)
    {
        team = newTeam;
    }

    public void ApplyDamage(float damage, GameShip attacker)
    {
        health.x -= damage;
        mCtrl.timeSinceAttacked = 0;
        if (health.x <= 0)
        {
            Destroy(gameObject);
        }
    }
}
