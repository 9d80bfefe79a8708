/*
 * Tests GameScript's rules through the Play harness, one behaviour per test. Each test starts a
 * level, lets a few frames run with host commands, stages units with Play.Place or sets fields
 * directly, then calls the method under test and asserts on fields, energy, unit lists or labels.
 * Private fields and methods are reached by reflection through Get, Set and Call. Tap, drag and
 * click commands feed input the way play would, so input rules are checked end to end. The harness
 * shares game statics, so the tests run one at a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that play rests on.</summary>
public class RuleTests
{
    [Fact]
    public void RoundToMultiple_RoundsAwayFromZeroPastHalf_HalvesTowardZero_NearZeroToZero()
    {
        using Play p = new Play("PvA");
        // Each value is rounded to a multiple of 5. 7.6 becomes 10 and -7.6 becomes -10. An exact
        // half goes toward zero: 7.5 becomes 5 and 2.5 becomes 0. 3 and -3 become 5 and -5.
        float[] rounded = new[] { 7.6f, 7.5f, 3f, -3f, -7.6f, 2.5f }.Select(n => (float)p.Call("roundToMultiple", n, 5f)).ToArray();
        Assert.Equal(new[] { 10f, 5f, 5f, -5f, -10f, 0f }, rounded);
    }

    [Fact]
    public void PlayerSpawnZ_IsJustPastTheFurthestOwnSpawnPointBehindTheTap()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        // Wraps findSpawnZForPos for a tap at depth z. Only z matters to the asserts.
        float SpawnZ(float z) { return (float)p.Call("findSpawnZForPos", new Vector3(0, 0, z)); }
        // With only the level's own spawn points, a deep tap at 50 gets 9.
        Assert.Equal(9, SpawnZ(50));
        // A tap at 3, short of that spawn point, gets 1.5 instead.
        Assert.Equal(1.5f, SpawnZ(3));
        // A team-1 copy of the Home Base at z 30 counts as a further spawn point. The tap at 50
        // now gets 34, four past it.
        GameShip forward = Play.Place(p.Unit("Home Base").transform, 10, 30, 1);
        Assert.Equal(34, SpawnZ(50));
        // A spawn point that is being captured no longer counts, so the result falls back to 9.
        forward.beingCaptured = true;
        Assert.Equal(9, SpawnZ(50));
        // whichGame is static, and under Showdown the same tap gets 11 instead of 9.
        GameScript.whichGame = GameScript.WhichGame.Showdown;
        Assert.Equal(11, SpawnZ(50));
    }

    [Fact]
    public void AISpawnZ_IsAtItsFrontSpawnPoint_UnlessOutflanked_AndWarShowdownTargetsTheFurthestThreat()
    {
        using Play se = new Play("SpaceEmpire", "se1", "wait 0.1");
        // With no team-1 units placed, the SpaceEmpire AI spawns at 69.
        Assert.Equal(69, (float)se.Call("findSpawnZForAI", (object)null));
        // One ship at z 80 leaves the spawn at 69, but it is recorded as targetBehindFronLineAI.
        GameShip behind = Play.Place(se.Game.ShipPrefab1, 0, 80, 1);
        Assert.Equal(69, (float)se.Call("findSpawnZForAI", (object)null));
        Assert.Same(behind, se.Get<GameShip>("targetBehindFronLineAI"));
        // A second ship at z 80 moves the AI spawn to 70.
        Play.Place(se.Game.ShipPrefab1, 5, 80, 1);
        Assert.Equal(70, (float)se.Call("findSpawnZForAI", (object)null));

        using Play wsd = new Play("WarShowdown", "wsd1", "wait 0.1");
        // With no team-1 units placed, the WarShowdown AI aims at the Factory.
        wsd.Call("findSpawnZForAIWarSD", (object)null);
        Assert.Same(wsd.Unit("Factory").mCtrl, wsd.Get<ShipController>("aiTarget"));
        // A gun that can't move, at z 20 with range 40, is picked as the target over the ship
        // placed at z 60.
        GameShip gun = Play.Place(wsd.Game.ShipPrefab1, 0, 20, 1);
        gun.mCtrl.maxFireRange = 40;
        gun.mCtrl.canMove = false;
        Play.Place(wsd.Game.ShipPrefab1, 0, 60, 1);
        wsd.Call("findSpawnZForAIWarSD", (object)null);
        Assert.Same(gun.mCtrl, wsd.Get<ShipController>("aiTarget"));
        // The same behind-the-line rules hold here: one ship at 79.5 gives 69 and is recorded, and
        // a second gives 70.
        GameShip deep = Play.Place(wsd.Game.ShipPrefab1, 0, 79.5f, 1);
        Assert.Equal(69, (float)wsd.Call("findSpawnZForAIWarSD", (object)null));
        Assert.Same(deep, wsd.Get<GameShip>("targetBehindFronLineAI"));
        Play.Place(wsd.Game.ShipPrefab1, 5, 79.5f, 1);
        Assert.Equal(70, (float)wsd.Call("findSpawnZForAIWarSD", (object)null));
    }

    [Theory]
    [InlineData("WarShowdown", "Max Units")]
    [InlineData("SpaceEmpire", "Max Ships")]
    public void SpawnCap_PastTwelveLivingOwnUnits_NothingIsBought(string game, string message)
    {
        using Play p = new Play(game, "level1", "wait 0.5");
        // Thirteen living team-1 ships, one enemy and one dead team-1 ship (health.x 0) are
        // placed. numShipsOnTeam counts 13, so the dead ship is left out.
        GameShip[] own = Enumerable.Range(0, 13).Select(i => Play.Place(p.Game.ShipPrefab1, i, 60, 1)).ToArray();
        Play.Place(p.Game.EnemyPrefab1, 0, 60, 2);
        Play.Place(p.Game.ShipPrefab1, 0, 65, 1).health.x = 0;
        Assert.Equal(13, (int)p.Call("numShipsOnTeam", 1));
        // This tap is refused at the cap and shows the game's own message. Units checks no health,
        // so it still sees 14: the 13 plus the dead ship.
        p.Run("tap 400 250");
        Assert.Equal(message, p.Game.notificationLabel.text);
        Assert.Equal(14, p.Units(1).Length);
        // Killing one ship leaves 12 living. After the wait, the next tap buys a unit, so Units
        // sees 15.
        own[0].health.x = 0;
        p.Run("wait 0.2", "tap 400 250");
        Assert.Equal(15, p.Units(1).Length);
    }

    [Fact]
    public void Income_GoldBuffEarnsHalfAgain_AIScaleFactorScalesTheEnemy_CapturedProducersEarnNothing()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        // The gold-buffed home base earns 7.5 for team 1.
        p.Unit("Home Base").mCtrl.goldBuffed = true;
        // The Factory is given to team 2 but is being captured. With AIScaleFactor 2 it adds
        // nothing, so team 2 earns 10. Once capture ends it adds 10 more, for 20.
        GameShip factory = p.Unit("Factory");
        factory.team = 2;
        factory.beingCaptured = true;
        p.Game.AIScaleFactor = 2;
        p.Call("updateEnergyGenRates");
        Assert.Equal(new[] { 7.5f, 10f }, p.Get<float[]>("energyRate"));
        factory.beingCaptured = false;
        p.Call("updateEnergyGenRates");
        Assert.Equal(new[] { 7.5f, 20f }, p.Get<float[]>("energyRate"));
    }

    [Fact]
    public void IncomeInPvA_IsTheBaseGoldPlusTownsAtTheTownRate_TheAliensGrowWithTime()
    {
        using Play p = new Play("PvA", "pva1", "wait 0.1");
        GamePvA.s_GamePvA.townGenRate = 2;
        p.Units(1, "building")[0].mCtrl.goldBuffed = true;
        p.Set("levelTime", 10f);
        p.Call("updateEnergyGenRates");
        // Team 1 earns 97: 2, plus eight towns at 5 × townGenRate 2, plus the buffed town at 5 ×
        // 1.5 × 2. The aliens earn 10 + 0.5 per second of levelTime, which is 15 at 10 s.
        Assert.Equal(new[] { 2 + 8 * 5 * 2 + 5 * 1.5f * 2, 10 + 10 * 0.5f }, p.Get<float[]>("energyRate"));
    }

    [Fact]
    public void Upgrades_Cost200WhileAnOwnLevel1ProducerRemains_Then500_AndAreBoughtOnlyWhenCovered()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        ShipController home = p.Unit("Home Base").mCtrl;
        // While the home base is at level 1 the cheapest upgrade is 200. At level 3 there is
        // nothing to upgrade (0), and at level 2 it costs 500.
        Assert.Equal(200, p.Game.minCostToUpgradeResource());
        home.level = 3;
        Assert.Equal(0, p.Game.minCostToUpgradeResource());
        home.level = 2;
        Assert.Equal(500, p.Game.minCostToUpgradeResource());
        // 499 doesn't cover 500, so neither the level nor the energy changes.
        p.Game.energy[0] = 499;
        p.Game.upgradeBestResource();
        Assert.Equal(2, home.level);
        Assert.Equal(499, p.Game.energy[0]);
        // A level-1 copy brings the cost back to 200, so that copy is the one upgraded and energy
        // drops from 499 to 299.
        ShipController town = Play.Place(home.transform, 10, 20, 1).mCtrl;
        town.level = 1;
        p.Game.upgradeBestResource();
        Assert.Equal(2, town.level);
        Assert.Equal(299, p.Game.energy[0]);
    }

    [Fact]
    public void EnemyAI_UnderStrategy1_HoldsItsUnitsUntilItUpgradesItsBuildingPastZ60()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        ShipController enemyBase = p.Unit("Enemy Base").mCtrl;
        // Neither just attacked nor quiet for 7 s: no attack on it, no chance upgrade.
        enemyBase.timeSinceAttacked = 5;
        // Under strategy 1 with 150 energy, no unit is spawned and the base stays at level 1. At
        // 300 the base reaches level 2 and the strategy resets to 0.
        p.Set("aiStratId", 1);
        p.Set("timeSinceSpawn2", 2f);
        p.Game.energy[1] = 150;
        p.Call("runAI");
        Assert.Empty(p.Units(2));
        Assert.Equal(1, enemyBase.level);
        p.Game.energy[1] = 300;
        p.Call("runAI");
        Assert.Equal(2, enemyBase.level);
        Assert.Equal(0, p.Get<int>("aiStratId"));
    }

    [Fact]
    public void EnemyAIInSpaceEmpire_LaunchesABigShipWhileItHas600_ThenSmallOnes()
    {
        // A seed under which no 5 % roll upgrades the enemy base first.
        Random.seed = 1;
        using Play p = new Play("SpaceEmpire", "se1", "wait 5");
        // After 5 s the enemy has one big ship, then one small ship, and 100 energy left.
        Assert.Equal(new[] { "EnemyPrefabBig1(Clone)", "EnemyPrefab1(Clone)" }, p.Units(2).Select(u => u.gameObject.name));
        Assert.Equal(100, p.Game.energy[1]);
    }

    [Fact]
    public void PlacingInPvA_SellsAnOwnPieceWithin6For50_AndAnEnemyWithin6Blocks()
    {
        using Play p = new Play("PvA", "pva1", "wait 0.2");
        GameShip town = p.Units(1, "building")[4];
        GameObject label = town.mCtrl.labelHp;
        float before = p.Game.energy[0];
        // Placing at the origin sells an own building there: the call returns true and energy
        // rises by 50.
        Assert.True((bool)p.Call("canSpawnAtPosPvA", new Vector3(0, -4, 0)));
        Assert.Equal(before + 50, p.Game.energy[0]);
        // After a frame, the town and its hp label are gone. Unity's == treats destroyed objects
        // as null.
        p.Run("wait 0.1");
        Assert.True(town == null && label == null);
        // An enemy bug at z 40 refuses placement at z 45, which is 5 away.
        Play.Place(GamePvA.s_GamePvA.bug1, 20, 40, 2);
        Assert.False((bool)p.Call("canSpawnAtPosPvA", new Vector3(20, -4, 45)));
    }

    [Fact]
    public void PvAWaves_NothingFrom150s_ThenOneFinalEnemyAt160_FromTheBandOfItsLevel()
    {
        using Play p = new Play("PvA", "pva1", "wait 0.1");
        p.Game.energy[1] = 1000;
        GamePvA.s_GamePvA.alienUnitLevels = 100;
        p.Set("levelTime", 155f);
        // At 155 s no enemy is spawned, even with 1000 energy.
        p.Call("spawnShipEnemyPvA", 0f, 70f);
        Assert.Empty(p.Units(2));
        p.Set("levelTime", 160f);
        // At 160 s, two calls together give one final enemy: ship3 with 500000 health, costing 100
        // of the 1000.
        p.Call("spawnShipEnemyPvA", 0f, 70f);
        p.Call("spawnShipEnemyPvA", 0f, 70f);
        GameShip final = p.Units(2).Single();
        Assert.Equal("ship3(Clone)", final.gameObject.name);
        Assert.Equal(new Vector2(500000, 500000), final.health);
        Assert.Equal(900, p.Game.energy[1]);
    }

    [Theory]
    [InlineData(0, 9)]
    [InlineData(20, 7)]
    public void PvATowns_OnEvenLevelsLeaveOutSlotsPastLevel0_TwoPastLevel15_OnTheFiveUnitGrid(int level, int towns)
    {
        using Play p = new Play("PvA", "pva" + level, "wait 0.1");
        // Level 0 gets 9 towns and level 20 gets 7, all at z multiples of 5.
        GameShip[] placed = p.Units(1, "building");
        Assert.Equal(towns, placed.Length);
        Assert.All(placed, t => Assert.Equal(0, t.transform.position.z % 5));
    }

    [Fact]
    public void Taps_AreDroppedWithin01sOfATapOrAPauseChange_WhilePaused_AndAtTheEndOfADrag_NotAfterAnEnemyRecruit()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.5");
        p.Game.energy[0] = 10000;
        // The second tap comes within 0.1 s of the first and is dropped.
        p.Run("tap 50 250", "tap 400 250");
        Assert.Empty(p.Units(1));
        p.Run("wait 0.3");
        // Unpausing counts as a pause change, so the tap right after it is dropped.
        p.Game.unpause();
        p.Run("tap 400 250", "wait 0.3");
        // A timeScale of 0 counts as paused, so this tap is dropped.
        Time.timeScale = 0;
        p.Run("tap 400 250", "wait 0.3");
        Time.timeScale = 1;
        // The tap that comes right after a drag ends is dropped too.
        p.Run("drag 400 300 0 5", "tap 400 250", "wait 0.3");
        Assert.Empty(p.Units(1));
        // After the wait, a plain tap places exactly one unit.
        p.Run("tap 400 250");
        Assert.Single(p.Units(1));
        p.Run("wait 0.3");
        p.Game.energy[1] = 100;
        // An enemy recruit between taps doesn't cause the next own tap to be dropped.
        p.Call("spawnShip2", 0f, 70f);
        p.Run("tap 300 250");
        Assert.Equal(2, p.Units(1).Length);
    }

    [Fact]
    public void TapsInPvAsBottomStrip_PlaceNothing()
    {
        using Play p = new Play("PvA", "pva1", "wait 0.5", "tap 400 50");
        Assert.Empty(p.Units(1));
        p.Run("wait 0.2", "tap 400 150");
        Assert.Single(p.Units(1));
    }

    [Fact]
    public void SettingsTapCode_ABrokenAlternationStartsTheCountAgain()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.2", "click Game inSettingsPanel true");
        for (int i = 0; i < 20; i++)
        {
            // Twenty taps alternate left and right.
            p.Run(i % 2 == 0 ? "tap 50 300" : "tap 750 300", "wait 0.1");
        }
        // A middle tap breaks the alternation. The left tap after it starts the count again, so
        // debugMode stays 0 and no LoadLevel is printed.
        p.Run("tap 400 300", "wait 0.1", "tap 50 300", "wait 0.1");
        Assert.Equal(0, PlayerPrefs.GetInt("debugMode"));
        Assert.DoesNotContain("LoadLevel", p.Output);
    }

    [Fact]
    public void Unlocking_WithTooFewPointsOnlyShowsTheHint_AndBattleLevelsShowNoHints()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.2");
        PlayerPrefs.SetInt("unlockPoints", 2);
        // Two points can't pay for unit 3. Only the hint appears; the confirm button stays hidden,
        // and the points and unlock key are unchanged.
        p.Run("click UnitButton3 OnClick");
        Assert.StartsWith("You don't have enouch Unlock-Points", p.Game.hintLabel.text);
        Assert.False(p.Game.confirmButton1.gameObject.activeSelf);
        Assert.Equal(2, PlayerPrefs.GetInt("unlockPoints"));
        Assert.False(PlayerPrefs.HasKey("unitUnlocked3"));

        using Play menu = new Play("WarShowdown", "menu", "wait 0.2");
        // On the menu level, even a forced hint leaves the hint panel hidden.
        menu.Game.showHint("force", "never");
        Assert.False(menu.Game.panelHint.gameObject.activeSelf);
    }

    [Fact]
    public void TheUpgradeIconIsLitWhenEnergyExactlyCoversTheCost()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        // Energy of exactly 200 lights the icon (red 1). At 199.9 the icon goes dark.
        p.Game.energy[0] = 200;
        p.Game.updateResourceUpgradeButton();
        Assert.Equal(1, p.Game.resourceUpgradeIcon.color.r);
        p.Game.energy[0] = 199.9f;
        p.Game.updateResourceUpgradeButton();
        Assert.Equal(0, p.Game.resourceUpgradeIcon.color.r);
    }

    [Fact]
    public void AnUnlockHoldsOnALevelWithoutUnitButtons()
    {
        using Play p = new Play("WarShowdown");
        // With no unit buttons, confirming the unlock of unit 4 still records it and takes 3 of
        // the 5 points.
        p.Game.unitButtons = new UIButton[0];
        PlayerPrefs.SetInt("unlockPoints", 5);
        p.Run("wait 0.2");
        p.Game.unlockUnit(4);
        p.Run("click Game confirmDialogYes", "wait 0.1");
        Assert.True(p.Get<bool[]>("unitUnlocked")[4]);
        Assert.Equal(2, PlayerPrefs.GetInt("unlockPoints"));
    }

    [Fact]
    public void ASelectionBoxIsAppliedOnce()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 1", "tap 400 250", "rdrag 390 175 0 0", "rdrag 410 200 20 25", "rup");
        Assert.Single(p.Game.selectedUnits);
        // Applying the box a second time leaves that one selection as it is.
        p.Game.selectUnitsBox();
        Assert.Single(p.Game.selectedUnits);
    }
}
