/*
 * Plays each game mode through the example host and checks what the player sees or owns
 * afterwards. Each test builds a Play from a game name, a level and a script of commands (wait
 * seconds, tap or drag in screen pixels, rdrag and rup, click an object's method with an optional
 * argument), and adds more commands with Run. It then asserts on p.Game, the units of a team,
 * PlayerPrefs and Time.timeScale. Sound, the browser and level loads are checked through the lines
 * the stubs print, which the tests read from p.Output.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>What a player does, one test each, played through the example host.</summary>
public class GameplayTests
{
    [Fact]
    public void RecruitInWarShowdown_BuysTheActiveUnitAheadOfTheBase_AndAHeroWithItsHint()
    {
        using Play p = new Play("WarShowdown", "wsdrand1", "wait 2");
        float before = p.Game.energy[0];
        p.Run("tap 400 250");
        GameShip unit = p.Units(1).Single();
        Assert.Equal("unitGuy(Clone)", unit.gameObject.name);
        Assert.Equal(new Vector3(0, -4, 9), unit.transform.position);
        // The one-unit window leaves room for income earned over the frames the tap takes, so a
        // price of 100 lands between before − 100 and before − 99.
        Assert.InRange(p.Game.energy[0], before - 100, before - 99);
        Assert.Equal("-100", p.Game.notificationLabel.text);
        Assert.Equal(new Vector3(0, 0.26f, 33), GameObject.Find("LaunchIndicator(Clone)").transform.position);
        Assert.NotNull(GameObject.Find("SpawnShipFX(Clone)"));
        // The sound line comes from the AudioSource stub, which prints the position through
        // Vector3's invariant "0.0" format. The sound is placed at y 0 while the unit stands at y
        // −4.
        Assert.Contains("Sound spawnShip at (0.0, 0.0, 9.0)", p.Output);

        // With 560 energy and UnitButton7 clicked, the same tap recruits a level 2 unitGirl for
        // team 1 instead of a unitGuy. Ending between 0 and 3 shows that its price takes nearly
        // all of the 560, and the Hero units hint appears.
        p.Game.energy[0] = 560;
        p.Run("wait 0.3", "click UnitButton7 OnClick", "tap 400 250");
        GameShip hero = p.Units(1).Last();
        Assert.Equal("unitGirl(Clone)", hero.gameObject.name);
        Assert.Equal(2, hero.mCtrl.level);
        Assert.Equal(1, hero.team);
        Assert.InRange(p.Game.energy[0], 0, 3);
        Assert.Contains("Hero units", p.Game.hintLabel.text);
    }

    [Fact]
    public void RecruitInSpaceEmpire_BuysASmallShipFor100AndABigOneFor500()
    {
        using Play p = new Play("SpaceEmpire", "se1", "wait 1", "tap 400 250");
        // The first tap buys the big ship for 500. After a 0.3 s wait, the same tap buys the small
        // one for 100 and leaves exactly 100.
        Assert.Equal("ShipPrefabBig1(Clone)", p.Units(1).Single().gameObject.name);
        Assert.Equal("-500", p.Game.notificationLabel.text);
        p.Run("wait 0.3", "tap 400 250");
        Assert.Equal("ShipPrefab1(Clone)", p.Units(1).Last().gameObject.name);
        Assert.Equal(100, p.Game.energy[0]);
    }

    [Fact]
    public void PlacingInPvA_PutsTheChosenPieceOnTheFiveUnitGrid()
    {
        using Play p = new Play("PvA", "pva1", "wait 1");
        // A PvA tap places a pirate that cannot move and aims a very narrow cannonball. After
        // Button_rock is clicked, a tap places a rock at (5, 0, 35) for 38 to 40 energy, and both
        // positions fall on multiples of five.
        p.Run("tap 412 400");
        GameShip pirate = p.Units(1).Single();
        Assert.Equal(new Vector3(0, -4, 30), pirate.transform.position);
        Assert.False(pirate.mCtrl.canMove);
        Assert.Equal(Cannon.CannonTypeAiming.veryNarrowCannonball, pirate.mCtrl.cannonTypeAiming);
        p.Run("click Button_rock OnClick", "wait 0.3");
        float before = p.Game.energy[0];
        p.Run("tap 472 430");
        Assert.Equal(new Vector3(5, 0, 35), p.Unit("rock(Clone)").transform.position);
        Assert.InRange(p.Game.energy[0], before - 40, before - 38);
    }

    [Fact]
    public void ALockedUnitIsUnlockedWithPoints_ThenItsButtonRecruitsIt()
    {
        using Play p = new Play("WarShowdown");
        // With 3 points, the locked unit's button shows an unlock price of 2, and the game pauses
        // behind a confirm dialog. Yes spends the points (3 − 2 = 1 left) and stores unitUnlocked1
        // as 1. The label then turns to the recruit price 140, which the next tap pays.
        PlayerPrefs.SetInt("unlockPoints", 3);
        p.Run("wait 0.5", "click UnitButton1 OnClick");
        Assert.Equal("Unlock: 2", p.Game.unitButtons[1].GetComponent<ButtonSelectUnit>().costLabel.text);
        Assert.True(p.Game.confirmButton1.gameObject.activeSelf);
        Assert.Equal(0, Time.timeScale);
        p.Run("click Game confirmDialogYes", "wait 0.2");
        Assert.Equal(1, PlayerPrefs.GetInt("unitUnlocked1"));
        Assert.Equal(1, PlayerPrefs.GetInt("unlockPoints"));
        Assert.Equal("140", p.Game.unitButtons[1].GetComponent<ButtonSelectUnit>().costLabel.text);
        Assert.False(p.Game.panelHint.gameObject.activeSelf);
        p.Run("click UnitButton1 OnClick", "tap 400 250");
        Assert.Equal("unitGirl(Clone)", p.Units(1).Single().gameObject.name);
        Assert.Equal("-140", p.Game.notificationLabel.text);
    }

    [Fact]
    public void TheUnitButtonsPanelIsHiddenAndShown_ItsIconTurned()
    {
        using Play p = new Play("WarShowdown", "wsd1", "click Game showHideUnitButtons");
        Assert.False(p.Game.unitButtonsPanel.activeSelf);
        // The hidden panel leaves the icon unturned (w = 1). When the panel is shown, z = 1 means
        // a half turn about z. Euler(0, 0, 180) gives hz = π/2, so z = cos 0 · cos 0 · sin(π/2) =
        // 1 and w = 0.
        Assert.Equal(1, p.Game.unitPanelButtonIcon.transform.rotation.w, 3);
        p.Run("click Game showHideUnitButtons");
        Assert.True(p.Game.unitButtonsPanel.activeSelf);
        Assert.Equal(1, p.Game.unitPanelButtonIcon.transform.rotation.z, 3);
    }

    [Fact]
    public void UpgradingABuilding_ByItsButtonOrATap_PaysAndRaisesItsIncome()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.5");
        GameShip home = p.Unit("Home Base");
        // The button takes the home base to level 2 and a rate of 10, against the +5/s of level
        // start, for 200 energy. With 600 energy, a tap at 400 150 on the base then takes it to
        // level 3 for 500.
        p.Run("click Game buttonUpgradeResourceStructure");
        Assert.Equal(2, home.mCtrl.level);
        Assert.Equal(10, home.energyGenRate);
        Assert.InRange(p.Game.energy[0], 2, 3);
        Assert.Equal("-200", p.Game.notificationLabel.text);
        Assert.Contains("Sound buildingUpgrade", p.Output);

        p.Game.energy[0] = 600;
        p.Run("click Game hintButtonPressed", "wait 0.2");
        float before = p.Game.energy[0];
        p.Run("tap 400 150");
        Assert.Equal(3, home.mCtrl.level);
        Assert.InRange(p.Game.energy[0], before - 500, before - 499);
        Assert.Equal("-500", p.Game.notificationLabel.text);
    }

    [Fact]
    public void SelectedUnitsAreSentToTheGround_Ordered_AndTurnedOnAnEnemy()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 1");
        // With 1000 energy, the game recruits two units at x 400 and 380. A tap at 400 190 selects
        // only the first, gives its shadow the unitSelected material and shows the cancel button.
        p.Game.energy[0] = 1000;
        p.Run("tap 400 250", "wait 0.3", "tap 380 250", "wait 0.3");
        GameShip[] units = p.Units(1);
        GameScriptWarSD assets = GameScriptWarSD.s_Game;

        p.Run("tap 400 190", "wait 0.2");
        Assert.Equal(new[] { units[0].mCtrl }, p.Game.selectedUnits);
        Assert.Same(assets.unitSelected, units[0].mCtrl.shadow.gameObject.renderer.material);
        Assert.True(p.Game.buttonCancel.gameObject.activeSelf);
        // The ground tap sets only the selected unit's targetPos, to (0, −5, 50), and leaves the
        // other's null. It empties the selection and shows the ground indicator, which is gone 2 s
        // later.
        p.Run("tap 400 600");
        Assert.Equal(new Vector3(0, -5, 50), units[0].mCtrl.targetPos);
        Assert.Null(units[1].mCtrl.targetPos);
        Assert.Empty(p.Game.selectedUnits);
        Assert.True(p.Game.groundIndicator.gameObject.activeSelf);
        p.Run("wait 2");
        Assert.False(p.Game.groundIndicator.gameObject.activeSelf);

        p.Run("click Game sendOrder advance", "click Game hintButtonPressed");
        Assert.All(units, u => Assert.Equal(Order.advance, u.mCtrl.order));
        // The rdrag steps and rup select only the first unit, so hold reaches units[0] while
        // units[1] keeps advance.
        p.Run("rdrag 390 175 0 0", "rdrag 410 200 20 25", "rup", "click Game sendOrder hold");
        Assert.Equal(Order.hold, units[0].mCtrl.order);
        Assert.Equal(Order.advance, units[1].mCtrl.order);

        p.Run("wait 0.2", "tap 380 190", "click Game deselectAllUnitsResetShadow");
        Assert.Empty(p.Game.selectedUnits);
        Assert.Same(assets.unitShadow, units[1].mCtrl.shadow.gameObject.renderer.material);

        // With nothing selected, a tap on the placed enemy turns every one of the player's units
        // on it. The enemy's shadow shows unitTarget and is back to unitShadow by 2.1 s.
        GameShip enemy = Play.Place(p.Game.EnemyPrefab1, 10, 30, 2);
        p.Run("wait 0.2", "tap 500 400");
        Assert.All(units, u => Assert.Same(enemy.mCtrl, u.mCtrl.targetUnit));
        Assert.Same(assets.unitTarget, enemy.mCtrl.shadow.gameObject.renderer.material);
        p.Run("wait 2.1");
        Assert.Same(assets.unitShadow, enemy.mCtrl.shadow.gameObject.renderer.material);
    }

    [Fact]
    public void DraggingPansTheCameraInsideTheLevel_AndALongDragSwallowsTheNextTap()
    {
        using Play p = new Play("SpaceEmpire", "se1", "wait 0.5", "drag 400 300 30 -100");
        // The first drag moves the camera to x −5.4, z 38. A 1000-pixel drag stops at z 70. After
        // the long drag back, the next tap recruits nothing and only the tap after it recruits.
        Assert.Equal(-5.4, Camera.main.transform.position.x, 3);
        Assert.Equal(38, Camera.main.transform.position.z, 3);
        p.Run("drag 400 300 0 -1000");
        Assert.Equal(70, Camera.main.transform.position.z);
        p.Run("drag 400 300 0 1000", "wait 0.2", "tap 400 250");
        Assert.Empty(p.Units(1));
        p.Run("wait 0.2", "tap 400 250");
        Assert.Single(p.Units(1));
    }

    [Theory]
    [InlineData("Showdown")]
    [InlineData("WarShowdown")]
    public void TheTutorialWalksItsEighteenSteps_AndTheBattleStarts(string game)
    {
        using Play p = new Play(game, "tutorial", "wait 1.1");
        Assert.StartsWith("Welcome", p.Game.hintLabelInGame.text);
        Assert.Equal(0, p.Game.energy[0]);
        p.Run("click Game nextTutorialStepButtonPressed");
        Assert.StartsWith("Drag up and down", p.Game.hintLabelInGame.text);
        p.Run("drag 400 300 0 -50", "drag 400 300 0 50", "tap 400 300", "wait 1");
        Assert.Equal(5, p.Game.tutorialStep);
        p.Run("click Game nextTutorialStepButtonPressed", "wait 0.2", "tap 400 250");
        Assert.Equal(7, p.Game.tutorialStep);
        p.Run("wait 7.5");
        Assert.Equal(9, p.Game.tutorialStep);
        Assert.Empty(p.Units(1));
        Assert.Equal(200, p.Game.energy[0]);
        p.Run("tap 400 150");
        Assert.Equal(10, p.Game.tutorialStep);
        Assert.Equal(2, p.Unit("Home Base").mCtrl.level);
        p.Run("click Game nextTutorialStepButtonPressed", "wait 0.1");
        Assert.Equal(12, p.Game.tutorialStep);
        p.Run("click Game nextTutorialStepButtonPressed", "drag 400 300 0 -200", "tap 400 300");
        Assert.Equal(14, p.Game.tutorialStep);
        p.Run("click Game nextTutorialStepButtonPressed", "click Game nextTutorialStepButtonPressed", "wait 0.2");
        Assert.StartsWith("Start by", p.Game.hintLabelInGame.text);
        p.Run("drag 400 300 0 200", "tap 400 300", "wait 0.2", "tap 400 250");
        // The last tap starts the battle. Two seconds later, step 0 clears the label, hides the
        // backdrop and shows the pause button, and the enemy holds 100 to 101 energy.
        Assert.Equal("The battle begins!", p.Game.hintLabelInGame.text);
        p.Run("wait 2");
        Assert.Equal(0, p.Game.tutorialStep);
        Assert.Equal("", p.Game.hintLabelInGame.text);
        Assert.False(p.Game.tutorialBackdrop.gameObject.activeSelf);
        Assert.True(p.Game.pauseButton.gameObject.activeSelf);
        Assert.InRange(p.Game.energy[1], 100, 101);
    }

    [Fact]
    public void AHintShowsOncePerKeyAndPauses_TheConfirmDialogRunsItsYesMethod()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.2");
        // A hint opens the panel and sets timeScale to 0, and hintButtonPressed closes it and
        // restores 1. A repeat of someKey stays hidden, while a repeat of force replaces the shown
        // text.
        p.Game.showHint("someKey", "first");
        Assert.True(p.Game.panelHint.gameObject.activeSelf);
        Assert.Equal("first", p.Game.hintLabel.text);
        Assert.Equal(0, Time.timeScale);
        p.Run("click Game hintButtonPressed");
        Assert.False(p.Game.panelHint.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        p.Game.showHint("someKey", "again");
        Assert.False(p.Game.panelHint.gameObject.activeSelf);
        p.Game.showHint("force", "forced");
        p.Game.showHint("force", "forced again");
        Assert.Equal("forced again", p.Game.hintLabel.text);
        p.Run("click Game hintButtonPressed");

        // The confirm dialog hides the hint button. No leaves the named method uncalled, so
        // nothing is printed. Yes calls showPrivacyPolicy, which prints OpenURL, and restores the
        // hint button and timeScale 1.
        p.Game.showConfirmDialog("Sure?", "showPrivacyPolicy");
        Assert.False(p.Game.hintButton.gameObject.activeSelf);
        p.Run("click Game confirmDialogNo", "wait 0.1");
        Assert.DoesNotContain("OpenURL", p.Output);
        Assert.False(p.Game.panelHint.gameObject.activeSelf);
        p.Game.showConfirmDialog("Sure?", "showPrivacyPolicy");
        p.Run("click Game confirmDialogYes", "wait 0.1");
        Assert.Contains("OpenURL", p.Output);
        Assert.True(p.Game.hintButton.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void HelpPanel_DoneGoesBackToTheMainPageThenCloses_BattleLevelsClipTheScene()
    {
        using Play p = new Play("WarShowdown", "wsd1", "click Game showHelpPanel", "click Game showHelpUnits", "click Game helpPanelDonePressed");
        Assert.True(p.Game.helpPanel.gameObject.activeSelf);
        Assert.True(p.Game.helpPanelMain.gameObject.activeSelf);
        Assert.False(p.Game.panelPause.gameObject.activeSelf);
        p.Run("click Game helpPanelDonePressed");
        Assert.False(p.Game.helpPanel.gameObject.activeSelf);
        Assert.True(p.Game.panelPause.gameObject.activeSelf);

        using Play menu = new Play("WarShowdown", "menu", "click Game showHelpPanel");
        // In the menu level, help sets the far clip plane to 0.1 past the near one. Done restores
        // the camera stub's 150 and leaves the pause panel hidden.
        Assert.Equal(Camera.main.nearClipPlane + 0.1f, Camera.main.farClipPlane);
        menu.Run("click Game helpPanelDonePressed");
        Assert.Equal(150, Camera.main.farClipPlane);
        Assert.False(menu.Game.panelPause.gameObject.activeSelf);
    }

    [Fact]
    public void PrivacyPolicyOpensItsUrl()
    {
        using Play p = new Play("SpaceEmpire", "se1", "click Game showPrivacyPolicy");
        Assert.Contains("OpenURL https://example.com/privacy", p.Output);
    }

    [Fact]
    public void SkirmishFrontEndIsShownAndHidden()
    {
        using Play p = new Play("WarShowdown", "wsd1", "click Game showSkirmishModeFrontEndUi");
        Assert.True(p.Game.skirmishModeFrontEndUi.gameObject.activeSelf);
        p.Run("click Game hideSkirmishModeFrontEndUi");
        Assert.False(p.Game.skirmishModeFrontEndUi.gameObject.activeSelf);
    }

    class ThemeReceiver : MonoBehaviour
    {
        public object received;
        void setLevelThemeMsg(LevelTheme theme) { received = theme; }
    }

    [Fact]
    public void LevelThemeActivatesOnlyItsParent_AndTellsEveryObject()
    {
        using Play p = new Play("PvA", "pva1", "wait 0.1");
        ThemeReceiver receiver = GameObject.Find("Ground").AddComponent<ThemeReceiver>();
        p.Run("click Game setLevelTheme desert");
        // Desert activates only the second of the three theme parents, and the message reaches the
        // receiver added to Ground.
        Assert.Equal(new[] { false, true, false }, p.Game.themeParents.Select(t => t.gameObject.activeSelf));
        Assert.Equal(LevelTheme.desert, receiver.received);
    }

    [Theory]
    [InlineData("WarShowdown", "unitGuy(Clone)")]
    [InlineData("SpaceEmpire", "EnemyPrefab1(Clone)")]
    [InlineData("PvA", "bug4(Clone)")]
    public void TheEnemyAISpendsItsEnergyOnUnits(string game, string unit)
    {
        using Play p = new Play(game, "level1", "wait 0.1");
        // With 150 energy, the enemy AI buys exactly one unit of its mode's kind within 2.5 s and
        // is left with 0 to 100.
        p.Game.energy[1] = 150;
        p.Run("wait 2.5");
        Assert.Equal(unit, p.Units(2).Single().gameObject.name);
        Assert.InRange(p.Game.energy[1], 0, 100);
    }

    [Fact]
    public void EachTeamEarnsFromTheProducersItOwns()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 1");
        // One second at +5/s adds 5 to each team. The 205 and 5 bounds mean team 0 began with 200
        // and team 1 with nothing.
        Assert.InRange(p.Game.energy[0], 204.9f, 205.1f);
        Assert.InRange(p.Game.energy[1], 4.9f, 5.1f);
        // Each label shows the truncated energy followed by the rate.
        Assert.Equal((int)p.Game.energy[0] + " +5/s", p.Game.resourceLabel.text);
        Assert.Equal((int)p.Game.energy[1] + " +5/s", p.Game.resourceLabel2.text);
    }

    [Fact]
    public void PvATownsAreLaidOut_AndATapOnAnAlienFiresTheGodShot()
    {
        using Play p = new Play("PvA", "pva1", "wait 0.2");
        // Range(−4, 9) yields −4 to 4, so the nine towns stand at x −20, −15, …, 20 on z 0.
        Assert.Equal(Enumerable.Range(-4, 9).Select(i => new Vector3(i * 5, 0, 0)), p.Units(1, "building").Select(t => t.transform.position));
        GameShip alien = Play.Place(GamePvA.s_GamePvA.bug1, 0, 40, 2);
        p.Run("tap 400 500");
        Assert.NotNull(GameObject.Find("cannonBallBig(Clone)"));
        p.Run("wait 1");
        // The god shot leaves the alien, placed at x 0, z 40, with 86 health (100 − 7 × 2). The
        // cannonball is gone within a second, and a goo splash sits at the alien's spot at y −4.
        Assert.Equal(100 - 7 * 2, alien.health.x);
        Assert.Null(GameObject.Find("cannonBallBig(Clone)"));
        Assert.Equal(new Vector3(0, -4, 40), GameObject.Find("gooSplashSmall(Clone)").transform.position);
    }

    [Fact]
    public void SoundFallsOffPast20UnitsFromTheCamera_SilentAt120()
    {
        using Play p = new Play("Showdown", "wsd1", "wait 0.1");
        AudioClip clip = new AudioClip { name = "boom" };
        // The nearest clip plays at volume 1.00 and the middle one at 0.50. The farthest prints no
        // line, so "141" never appears in the output.
        p.Game.PlayClipAtPoint(clip, new Vector3(0, 50, 35));
        p.Game.PlayClipAtPoint(clip, new Vector3(0, 50, 90));
        p.Game.PlayClipAtPoint(clip, new Vector3(0, 50, 141));
        Assert.Contains("Sound boom at (0.0, 50.0, 35.0) volume 1.00", p.Output);
        Assert.Contains("Sound boom at (0.0, 50.0, 90.0) volume 0.50", p.Output);
        Assert.DoesNotContain("141", p.Output);
    }

    [Fact]
    public void TwentyOneAlternatingEdgeTapsInTheSettingsPanelToggleDebugMode_AndReload()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.2", "click Game inSettingsPanel true");
        GameScript before = p.Game;
        // Even turns tap the left edge at x 50 and odd turns the right edge at x 750, giving 11
        // left and 10 right taps 0.1 s apart. This stores debugMode 1 and reloads wsd1, which
        // gives p.Game a new game script.
        for (int i = 0; i < 21; i++)
        {
            p.Run(i % 2 == 0 ? "tap 50 300" : "tap 750 300", "wait 0.1");
        }
        Assert.Equal(1, PlayerPrefs.GetInt("debugMode"));
        Assert.Contains("LoadLevel wsd1", p.Output);
        Assert.NotSame(before, p.Game);
    }

    [Fact]
    public void ANotificationClearsItself()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        p.Game.showNotification("hello");
        // A notification is still shown at 1.5 s and cleared by 2.1 s.
        p.Run("wait 1.5");
        Assert.Equal("hello", p.Game.notificationLabel.text);
        p.Run("wait 0.6");
        Assert.Equal("", p.Game.notificationLabel.text);
    }

    [Fact]
    public void EachBuildingHasAHealthLabelUnderTheUIPanel_RemovedWithIt()
    {
        using Play p = new Play("WarShowdown", "wsd1", "wait 0.1");
        // The cast takes every listed unit as a building. Each health label sits under uiPanel and
        // is gone a frame after its building is destroyed.
        GameShip[] buildings = GameUnit.mList.Cast<GameShip>().ToArray();
        Assert.All(buildings, b => Assert.Same(p.Game.uiPanel.transform, b.mCtrl.labelHp.transform.parent));
        GameObject label = buildings[0].mCtrl.labelHp;
        Object.Destroy(buildings[0].gameObject);
        p.Run("wait 0.1");
        Assert.True(label == null);
    }
}
