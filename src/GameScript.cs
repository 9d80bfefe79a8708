/*
 * Acts as the scene's central game controller, reachable through the static s_Game. Awake
 * publishes the instance. Start sizes the per-team energy arrays, derives the level prefix from
 * the scene name, sets up unit buttons and the level theme, and starts the tutorial when a "Tut1"
 * object exists. Update advances timers, then either steps the tutorial or adds income to each
 * team and runs the AI once per second of level time. Hints and yes/no confirmations share one
 * panel and pause the game through Time.timeScale. Player orders act on the selectedUnits list,
 * which is pruned of destroyed units before use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Vectrosity;

public partial class GameScript : MonoBehaviour
{    

    public float timeOfLastUiClick;

	#region constants
	public static bool releaseBuild = true;

    /// <summary>
    /// Set in Awake, so the most recently woken GameScript owns it; several methods here route
    /// calls through it instead of through this.
    /// </summary>
    public static GameScript s_Game;

    public bool showUnityAds, showFlurryAds;
	public bool freeVersion;
    public bool adTestMode = false;

    public bool sharingEnabled;

    public static BuildForStore buildForStore;
    
    public static bool DEBUG_BUILD = false;

	public static bool useMouseInput = true;
	
	/// <summary>
	/// Selects the game variant; Start places PvA towns, showHint activates the hint panel
	/// recursively for SvsZ, and Update allows right-mouse box selection only for WarShowdown.
	/// </summary>
	public static WhichGame whichGame;

	public enum WhichGame { Showdown, WarShowdown, SpaceEmpire, PvA, SvsZ }

    public String flurryId;

    /// <summary>
    /// Written by the help methods and read by helpPanelDonePressed, which closes help on hideHelp
    /// and otherwise goes back to the help main page.
    /// </summary>
    public static BackButtonAction backButtonAction;

    public Transform mainMenuNode;

    public Transform worldSelectNode;

    [HideInInspector]
    public String currentGameTitleBase = String.Empty;
    [HideInInspector]
    public String currentGameSimpleTitleBase = String.Empty;
    [HideInInspector]
    public String currentGameShortDescription = String.Empty;
    [HideInInspector]
	public String currentGameUrl = String.Empty;
	
	public String reviewUrl = String.Empty;
	public String unityAdsId = String.Empty;
	public String privacyUrl = String.Empty;

	public static bool trialMode = false;

	public float xMin = -20, xMax = 20, zMin = 1.5f, zMax = 70;

    public UIRoot askToSetDifficultyUi;

    public UIRoot startupMessageUi;

    public UIRoot uiRoot2d;

    public Transform skirmishButton;

    public Transform ShipPrefab1, ShipPrefabBig1, EnemyPrefab1, EnemyPrefabBig1;
    private GameObject mainCam;


    public bool cancelTap = false;

	/// <summary>
	/// Both advance with scaled time every Update, so they stop while Time.timeScale is 0.
	/// </summary>
	private float timeSinceSpawn1 = 0f, timeSinceSpawn2 = 0f;

    private int numAiShipsLaunched = 0;

    private float maxShipsPerTeam = 12;
	
	/// <summary>
	/// Length of energyRate and of the default energy array; an energy array filled in the
	/// inspector must have at least this many entries, because Update indexes it from 0 to maxTeams
	/// - 1.
	/// </summary>
	private int maxTeams = 2;

    public ShipController gameWinUnit;

    /// <summary>
    /// Index 0 is the player's team (team 1 in unit data): upgrade costs are checked against
    /// energy[0] and paid from it. Index 1 is the other team.
    /// </summary>
    public float[] energy;
    /// <summary>
    /// Per-second income for each team, multiplied by scaled frame time in Update and shown with
    /// one decimal, e.g. 2.5 shows as "+2.5/s".
    /// </summary>
    private float[] energyRate;
    public float godShots = 0;

    private bool isMuted = false;

    public GameObject uiPanel;
    public GameObject healthLabelPrefab;

    private float timeSinceCombatVoice = 1000f;

    /// <summary>
    /// Counts unscaled seconds since the last tap; unlockUnit sets it back to 0.
    /// </summary>
    private float timeSinceTap = 0f;

    public float levelTime = 0;

    /// <summary>
    /// Level time of the last AI run; Update runs the AI when levelTime is at least one second past
    /// it, e.g. runs at 1.02, then not again before 2.02.
    /// </summary>
    private float lastAITime = 0f;

    private int aiStratId = 0;

    public bool useNewDifficulty = true;

    public Transform LaunchIndicator, LaunchIndicator2;
    public Transform UpgradeFX;
    public Transform SpawnShipFX;
    public Transform destroyedFX, buildingDestroyedFX;
	public Transform splashFX, splashBigFX;
	public Transform firstWorldGuide1;
	public Transform firstWorldGuide2;
    public Transform styxWorldGuide1;
    public Transform styxWorldGuide2;

    public Transform AIBlockedBy = null;
    public float AIBlockedLastTime = 0f;
    public float AIScaleFactor;

    public LevelConf conf;

    /// <summary>
    /// A value of 1e9 works as "nothing scheduled"; Update clears the notification label when the
    /// countdown reaches zero and then sets it back to this value.
    /// </summary>
    float timeUntilHideNotifitcationLabel = 1000000000f;

    float timeSincePause = 0f;
    public UIPanel panelPause, panelEndLevel, panelHint, panelPreview, panelDifficulty, panelFeedback, panelInGame;
    public UILabel hintLabel;
    public UIButton hintButton;
    public UIButton confirmButton1, confirmButton2;
    public UILabel labelEndLevelMessage;
    public UILabel labelEndLevelMessage2;
    public UIButton nextLevelButton;
    public UIPopupList qualitySettingPopup;

    public int difficulty = 0;

    public bool hasCheckedHint;
	public int teamWon;

    public AudioClip     bgMusic1;
    public AudioClip[] bgMusic;
    AudioSource          bgMusicSource;

    public AudioClip audioCannon1;
    public AudioClip audioCannon2;
    public AudioClip audioShipDestroyed;
    public AudioClip audioShipDestroyed2;
    public AudioClip audioShipDestroyed3;
    public AudioClip audioCombat;
    public AudioClip audioCombat2;
    public AudioClip audioCaptured;
    public AudioClip audioBuildingDestroyed;
    public AudioClip audioSpawnShip;
    public AudioClip audioSpawnShip2;
    public AudioClip audioBuildingUpgrade;
    public AudioClip audioWin;
    public AudioClip audioWin2;
    public AudioClip audioLose;
    public AudioClip audioStart;
    public AudioClip audioGameEnded;
    private float timeSinceCannonSfx = 1000f;

    public Color ambientLight;

    public UILabel resourceLabel, resourceLabel2, notificationLabel;

    bool firstTimePlayingLevel = false;

    int numHintsShownInLevel = 0;
	
	private float prevPlayerEnergy;

    public Transform lockWorld2;
    public Transform panelWorld2;
    public UIButton world2Button;

    public Transform lockWorld3;
    public Transform panelWorld3;
    public UIButton world3Button;

    public Transform lockWorld4;
    public Transform panelWorld4;
    public UIButton world4Button;

    /// <summary>
    /// Scene name with its trailing digits stripped, e.g. "wsdrand3" becomes "wsdrand"; that prefix
    /// makes initUnitButtons unlock every unit.
    /// </summary>
    string levelPrefix;

    int levelNum = 0;

    public int tutorialStep = 0;
    public UILabel hintLabelInGame;
    public Transform tutorialBackdrop;
    public Transform tutorialBackdrop2;

    public UIButton tutorialNextButton;


    public int camMovedFramesAgo = 0;

    bool showedMessage = false;
    public GameObject uiLevelBeatenPrefab;

    public UIButton pauseButton;
    public UIButton fastForwardButton;

    public UIPanel trialPanel;
    public UIButton trialButton;

    public UpgradeButton selectedUpgradeButton;
    public int        debugBreakOnId;

    int prevTouchCount;
	
	/// <summary>
	/// May hold units destroyed since selection; methods that use it call validateSelectedUnits
	/// first.
	/// </summary>
	public List<ShipController>  selectedUnits;

    public Transform groundIndicator;
    /// <summary>
    /// Seconds of scaled time left before the ground marker is hidden; zero or less means no
    /// countdown.
    /// </summary>
    float groundIndicatorTimeout = 0f;
    public Transform buttonCancel;
    public Transform newUi;
    public Transform team2Bases;
	public Transform team1WideBases;
    public Transform team2WideBases;
    public Transform randLevelParent;
    
    public Transform[] themeParents;
    public Transform hudPrefab;

    public Transform skirmishModeFrontEndUi;
    public UIButton[] unitButtons;

    /// <summary>
    /// Prices for the twelve unit buttons; initUnitButtons reads the first six and prices each hero
    /// from its base unit, e.g. Tank Hero (index 10) costs unitCosts[4] * heroCostFactor = 400 * 4
    /// = 1600.
    /// </summary>
    int[] unitCosts = { 100, 140, 160, 200, 400, 600, 400, 560, 640, 800, 1600, 2400 };
    string[] unitNames = { "Infantry", "Sniper", "Grenadier", "Chopper", "Tank", "Artillery", "Infantry Hero", "Sniper Hero", "Grenadier Hero", "Chopper Hero", "Tank Hero", "Artillery Hero" };

    /// <summary>
    /// Unlock-Point price per unit index, checked by unlockUnit, deducted by unlockUnitConfirmed
    /// and passed to each button.
    /// </summary>
    int[] unitUnlockCosts = { 0,  2, 2,  3,    3, 4,         4,          4,          5,              6,         6,       8 };
    /// <summary>
    /// initUnitButtons overwrites every entry from the saved prefs, so these starting values stand
    /// only when there are no unit buttons.
    /// </summary>
    bool[] unitUnlocked = { true, true, true, true, true, true, true, true, true, true, true, true };

    float heroCostFactor = 4f;

    public UISprite resourceUpgradeIcon;
    public GameObject unitButtonsPanel;
    public UISprite unitPanelButtonIcon;

    [HideInInspector]
    public int nextUniqueId = 0;

    int tapSeqLen = 0;
    int lastTapSeq = 0;

    int tapSeqLen2 = 0;
    int lastTapSeq2 = 0;


    public Transform helpPanel;
    public Transform helpPanelMain;
    public Transform helpPanelBasics;
    public Transform helpPanelAdvanced;
    public Transform helpPanelUnits;


    public Transform unlockUnitPrompt;
    /// <summary>
    /// Kept by unlockUnit so unlockUnitConfirmed, which the confirm dialog calls later by name,
    /// knows which unit to unlock.
    /// </summary>
    int unitBeingUnlocked;

    /// <summary>
    /// Saved by showHint and restored by hintButtonPressed, so a hint shown during fast-forward
    /// resumes at that speed rather than at 1.
    /// </summary>
    float timeScaleBeforeHint = 1f;

    public bool inSettingsPanel = false;
	/// <summary>
	/// Name of a method on this component that confirmDialogYes runs through Invoke.
	/// </summary>
	string confirmDialogYesFunc = String.Empty;
	public string loadLevelName = String.Empty;

	public LevelTheme levelTheme;

	public Transform moreGamesButton;

    float totalDragDist = 0;

	public bool saveLevels = false;
	public bool loadLevel = false;

	bool dragStarted = false;

	/// <summary>
	/// Drag end points; selectUnitsBox uses the screen-space pair and sets start equal to end after
	/// selecting, so calling it again selects nothing until a new drag is made.
	/// </summary>
	Vector3 dragStartPos, dragEndPos;
	Vector2 dragStartPos2d, dragEndPos2d;

    public Transform moreGamesUi;

    int activeUnitLevel = 1;
    string activeUnitType;

	VectorLine selectLine;
	
	Transform camBaseTrans;
	
	Vector3 camBasePos;
	
	bool delayedInit = false;
	
	float timeUntilNextTutorialStep = 0;
	
	bool finalEnemySent = false;
	
	float timeSincePeriodicUpdatesTasks = 0f;


	String endMessage;

	static float timeSinceAdShown = 1000000f;
	bool triggeredAd;

    [HideInInspector]
    public float zoom;

    float soundsPlayedRolling;

    GameShip targetBehindFronLineAI;

    ShipController aiTarget;

    Transform testVar;


    #endregion

	public static void OpenURL(String url) {
		Application.OpenURL(url);
	}

	bool licenseChanged = false;

	/// <summary>
	/// Reads the URL from s_Game rather than from this instance.
	/// </summary>
	public void showPrivacyPolicy() {
		OpenURL (s_Game.privacyUrl);
	}
	
    /// <summary>
    /// In Battle levels the pause panel is left alone; the camera far clip plane is pulled to just
    /// past the near plane so the 3D scene draws almost nothing behind the help panel.
    /// </summary>
    public void showHelpPanel()
    {
        backButtonAction = BackButtonAction.hideHelp;

        if (conf.levelType == LevelConf.LevelType.Battle)
        {
            helpPanel.gameObject.SetActive(true);
            Camera.main.farClipPlane = Camera.main.nearClipPlane + 0.1f;
        }
        else
        {
            helpPanel.gameObject.SetActive(true);
            panelPause.gameObject.SetActive(false);
        }

        // Help always opens on its main page with every subpage hidden.
        helpPanelMain.gameObject.SetActive(true);
        helpPanelBasics.gameObject.SetActive(false);
        helpPanelAdvanced.gameObject.SetActive(false);
        helpPanelUnits.gameObject.SetActive(false);

    }

    public void helpPanelDonePressed()
    {
        if (backButtonAction == BackButtonAction.hideHelp)
        {
            hideHelpPanel();
        }
        else
        {
            showHelpPanel();
        }
    }

    /// <summary>
    /// Only records the back action so that Done returns to the main page; it activates no panel
    /// itself.
    /// </summary>
    public void showHelpBasics()
    {
        backButtonAction = BackButtonAction.goToHelpMain;
    }

    public void showHelpAdvanced()
    {
        backButtonAction = BackButtonAction.goToHelpMain;
    }

    public void showHelpUnits()
    {
        backButtonAction = BackButtonAction.goToHelpMain;
    }

    /// <summary>
    /// Restores a fixed far clip plane of 150 in Battle levels, whatever the value was before
    /// showHelpPanel; other levels go back to the pause panel.
    /// </summary>
    public void hideHelpPanel()
    {
        if (conf.levelType == LevelConf.LevelType.Battle)
        {
            helpPanel.gameObject.SetActive(false);
            Camera.main.farClipPlane = 150;
        }
        else
        {
            helpPanel.gameObject.SetActive(false);
            panelPause.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Example: unit 4 (Tank) costs 3 points; with 2 saved points a forced hint explains the
    /// shortfall, with 3 or more a confirm dialog asks to pay.
    /// </summary>
    public void unlockUnit(int unitId)
    {
        unitBeingUnlocked = unitId;

        if (PlayerPrefs.GetInt("unlockPoints", 0) < unitUnlockCosts[unitId])
        {
            showHint("force", "You don't have enouch Unlock-Points\nto unlock the " + unitNames[unitId] + "\nYou have " + PlayerPrefs.GetInt("unlockPoints", 0) + " Unlock-Points\nYou get one each time you win a campaign level");
        }
        else
        {
            if (unlockUnitPrompt)
            {
                unlockUnitPrompt.gameObject.SetActive(false);
            }
            showConfirmDialog("Do you want to pay " + unitUnlockCosts[unitId] + " Unlock-Points\nto unlock the " + unitNames[unitId] + "?\n(You have " + PlayerPrefs.GetInt("unlockPoints", 0) + " unlock points)", "unlockUnitConfirmed");
        }

        timeSinceTap = 0;
    }

    public void unlockUnitConfirmed()
    {
        // The balance was checked in unlockUnit before the dialog opened; this step deducts
        // without checking it again.
        PlayerPrefs.SetInt("unlockPoints", PlayerPrefs.GetInt("unlockPoints", 0) - unitUnlockCosts[unitBeingUnlocked]);
        unitUnlocked[unitBeingUnlocked] = true;
        // The saved pref is what initUnitButtons reads back; the flag above holds the unlock for
        // this level when it has no unit buttons.
        PlayerPrefs.SetInt("unitUnlocked" + unitBeingUnlocked, 1);
        initUnitButtons();
    }

    /// <summary>
    /// Expects no unit buttons at all, or at least twelve, each with a ButtonSelectUnit component:
    /// indices 0-5 are regular units and 6-11 their heroes.
    /// </summary>
    void initUnitButtons()
    {
        if (unitButtons.Length == 0)
        {
            return;
        }

        bool unlocked;
        for (int i = 0; i < 6; i++)
        {
            // Random "wsdrand" levels unlock every unit without reading or writing saved unlocks.
            if (levelPrefix == "wsdrand")
            {
                unlocked = true;
                unitUnlocked[i] = true;
            }
            else
            {
				unlocked = PlayerPrefs.GetInt("unitUnlocked" + i, 0) == 1;
				unitUnlocked[i] = unlocked;
            }
            unitButtons[i].GetComponent<ButtonSelectUnit>().init(unitCosts[i], false, unlocked, i, unitUnlockCosts[i]);
        }

        for (int i = 6; i < 12; i++)
        {
            if (levelPrefix == "wsdrand")
            {
                unlocked = true;
                unitUnlocked[i] = true;
            }
            else
            {
				unlocked = PlayerPrefs.GetInt("unitUnlocked" + i, 0) == 1;
				unitUnlocked[i] = unlocked;
            }
            unitButtons[i].GetComponent<ButtonSelectUnit>().init(unitCosts[i - 6] * heroCostFactor, true, unlocked, i, unitUnlockCosts[i]);
        }
    }

    public void setActiveUnit(string unitType, int unitLevel)
    {
        activeUnitType = unitType;
        activeUnitLevel = unitLevel;
    }

    /// <summary>
    /// Toggles the unit panel and turns its icon 180 degrees so it points the way the panel will
    /// move next.
    /// </summary>
    public void showHideUnitButtons()
    {
        if (unitButtonsPanel.activeSelf)
        {
            unitButtonsPanel.SetActive(false);
            unitPanelButtonIcon.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        else
        {
            unitButtonsPanel.SetActive(true);
            unitPanelButtonIcon.transform.rotation = Quaternion.Euler(0, 0, 180);
        }
    }

    public void showSkirmishModeFrontEndUi()
    {
        skirmishModeFrontEndUi.gameObject.SetActive(true);
    }

    public void hideSkirmishModeFrontEndUi()
    {
        skirmishModeFrontEndUi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs every frame from Update and again after each upgrade; a cost of 0 means no building can
    /// be upgraded, so the icon stays dark.
    /// </summary>
    public void updateResourceUpgradeButton()
    {
        float cost = minCostToUpgradeResource();

        if (cost == 0)
        {
            resourceUpgradeIcon.color = new Color(0, 0, 0, 1f);
            return;
        }

        // The icon is lit whenever energy covers the cost.
        if (cost <= energy[0])
        {
            resourceUpgradeIcon.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            resourceUpgradeIcon.color = new Color(0, 0, 0, 1f);
        }
    }

    /// <summary>
    /// Only NaN components fail; infinite values pass the check.
    /// </summary>
    public bool quatIsValid(Quaternion q)
    {
        if (float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w))
        {
            Debug.LogWarning("Quaternion has NaN value");
            return false;
        }

        return true;
    }
    /// <summary>
    /// Fixed price estimate, not read from costForLevel: returns 200 as soon as any usable team-1
    /// energy building is at level 1, else 500 if one is at level 2, else 0 (none found or all at
    /// level 3 or above). Every entry in GameUnit.mList must be a GameShip, or the cast throws.
    /// </summary>
    public float minCostToUpgradeResource()
    {
        bool foundOneL2 = false;

        foreach (GameUnit u in GameUnit.mList)
        {
            GameShip s = (GameShip)u;
            if (s.energyGenRate > 0 && !s.beingCaptured && s.mCtrl != null && s.team == 1)
            {
                if (s.mCtrl.level == 1)
                {
                    return 200;
                }
                else if (s.mCtrl.level == 2)
                {
                    foundOneL2 = true;
                }
            }
        }

        if (foundOneL2)
        {
            return 500;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Picks one affordable team-1 energy building below level 3 and its maxLevel. A candidate
    /// replaces the current pick when its z is smaller or its level lower, so list order matters: a
    /// pick at z 10 level 1 is replaced by a later one at z 5 level 2.
    /// </summary>
    public void upgradeBestResource()
    {
        GameShip bestUpgradeObj = null;
        float bestScore = 100000;
        int bestLevel = 100000;

        foreach (GameUnit u in GameUnit.mList)
        {
            GameShip s = (GameShip)u;
            
            if (s.energyGenRate > 0 && !s.beingCaptured && s.mCtrl != null && s.team == 1)
            {
                if (s.mCtrl.level >= 3)
                {
                    continue;
                }

                if (bestUpgradeObj == null || s.transform.position.z < bestScore || s.mCtrl.level < bestLevel)
                {
                    if (s.mCtrl.level + 1 > s.mCtrl.maxLevel)
                    {
                        continue;
                    }

                    // costForLevel is indexed by the current level, giving the price of going from
                    // that level to the next.
                    if (s.mCtrl.costForLevel[s.mCtrl.level] <= energy[0])
                    {
                        bestUpgradeObj = s;
                        bestScore = s.transform.position.z;
                        bestLevel = s.mCtrl.level;
                    }
                }
            }
        }

        if (bestUpgradeObj != null)
        {
            // Checks the level limit, the price and the capture state again before paying.
            if (bestLevel + 1 <= bestUpgradeObj.mCtrl.maxLevel && bestUpgradeObj.mCtrl.costForLevel[bestLevel] <= energy[0] && !bestUpgradeObj.beingCaptured)
            {
                energy[0] -= bestUpgradeObj.mCtrl.costForLevel[bestLevel];
                s_Game.SendMessage("showNotification", "-" + bestUpgradeObj.mCtrl.costForLevel[bestLevel]);
                bestUpgradeObj.mCtrl.upgradeLevel();
                // The sound plays at this controller's position, not at the upgraded building.
                s_Game.playSoundBuildingUpgrade(transform.position);
            }
        }

		updateResourceUpgradeButton();
	}

    /// <summary>
    /// No hints appear in Battle levels. The key "force" always shows; any other key shows once
    /// ever, because the key is saved to PlayerPrefs when shown. Showing a hint pauses the game
    /// until hintButtonPressed.
    /// </summary>
    public void showHint(string key, string message)
    {
        if (conf.levelType == LevelConf.LevelType.Battle)
        {
            return;
        }

        if (key == "force" || !PlayerPrefs.HasKey(key))
        {
			PlayerPrefs.SetInt(key, 1);
            panelHint.gameObject.SetActive(true);
            timeScaleBeforeHint = Time.timeScale;
            Time.timeScale = 0;
            hintLabel.text = message;
            updateHintLabelSize();

            if (whichGame == WhichGame.SvsZ)
            {
                panelHint.gameObject.SetActiveRecursively(true);
            }
        }
    }

	public void hintButtonPressed() {
		panelHint.gameObject.SetActive(false);
		Time.timeScale = timeScaleBeforeHint;
	}

	/// <summary>
	/// Only shrinks the label on narrow screens; nothing resets the scale on wider ones.
	/// </summary>
	void updateHintLabelSize() {
		if (Screen.width < 600) {
			hintLabel.transform.localScale = new Vector3(17, 17, 1);
		}
	}

	/// <summary>
	/// Reuses the hint panel, swapping its single OK button for the two answer buttons. The
	/// previous time scale is not saved: both answers resume at timeScale 1 through unpause.
	/// </summary>
	public void showConfirmDialog(string message, string yesFunc) {
		confirmDialogYesFunc = yesFunc;
		panelHint.gameObject.SetActive(true);
		
		hintLabel.text = message;
		
		hintButton.gameObject.SetActive(false);
		
		confirmButton1.gameObject.SetActive(true);
		confirmButton2.gameObject.SetActive(true);
		Time.timeScale = 0;
	}

	public void confirmDialogYes() {
		try {
			// Invoke schedules the named method instead of calling it here, so it runs after this
			// method has closed the dialog and restored the time scale.
			Invoke(confirmDialogYesFunc, 0);
		} catch {}
		hintButton.gameObject.SetActive(true);
		confirmButton1.gameObject.SetActive(false);
		confirmButton2.gameObject.SetActive(false);
		panelHint.gameObject.SetActive(false);
		unpause();
	}
	
	public void unpause() {
		panelPause.gameObject.SetActive(false);
		Time.timeScale = 1;
		timeSincePause = 0;
	}

	public void confirmDialogNo() {
		hintButton.gameObject.SetActive(true);
		confirmButton1.gameObject.SetActive(false);
		confirmButton2.gameObject.SetActive(false);
		panelHint.gameObject.SetActive(false);
		unpause();
	}


	/// <summary>
	/// The one-time hint pauses the game, but the upgrade still happens at once in the same call.
	/// </summary>
	public void buttonUpgradeResourceStructure()
    {
        showHint("upgradeFactoryButtonHintShown", "This button will choose a base or factory to\nupgrade if you have enough resources\n(the same as tapping on the building)");
        upgradeBestResource();
	}

	/// <summary>
	/// Indexes themeParents by the enum value, so the array order must follow LevelTheme; then
	/// every active GameObject receives setLevelThemeMsg.
	/// </summary>
	public void setLevelTheme(LevelTheme newLevelTheme)
    {
        if (themeParents.Length == 0)
        {
            return;
        }

        levelTheme = newLevelTheme;
        for (int i = 0; i < themeParents.Length; i++)
        {
            themeParents[i].gameObject.SetActive(false);
        }
        themeParents[(int)levelTheme].gameObject.SetActive(true);
        BroadcastToAll("setLevelThemeMsg", levelTheme);
	}

	/// <summary>
	/// FindObjectsOfType returns only active objects, so inactive ones miss the message;
	/// DontRequireReceiver lets objects without a handler pass silently.
	/// </summary>
	public void BroadcastToAll(string message, object value) {
		foreach (GameObject go in FindObjectsOfType(typeof(GameObject))) {
			go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void playSoundBuildingUpgrade(Vector3 pos) {
		PlayClipAtPoint(audioBuildingUpgrade, pos);
	}

    /// <summary>
    /// Enemy tap: attack it. Friendly building tap with units selected: selected units target it.
    /// Friendly building tap with none selected: nothing. Friendly mobile unit: it becomes the only
    /// selection.
    /// </summary>
    public void unitTapped(ShipController unit)
    {
        if (unit.mStats.team != 1) // tapped on an enemy - order units to attack it
        {
            setTargetUnit(unit);
            deselectAllUnitsResetShadow();
            return;
        }

        if (!unit.canMove && selectedUnits.Count > 0) // clicked a friendly base - but units are selected - order selected units to attack base
        {
            setTargetUnit(unit);
            deselectAllUnitsResetShadow();
            return;
        }
        else if (!unit.canMove)
        {
            return;
        }

        deselectAllUnitsResetShadow();
        selectUnit(unit);
    }

    /// <summary>
    /// Marks the target's shadow; with nothing selected, every mobile team-1 unit gets the target
    /// instead.
    /// </summary>
    public void setTargetUnit(ShipController target)
    {
        validateSelectedUnits();
        target.setShadowMat(GameScriptWarSD.s_Game.unitTarget, 2f);

        if (selectedUnits.Count > 0)
        {
            for (int i = 0; i < selectedUnits.Count; i++)
            {
                selectedUnits[i].setTargetUnit(target);
            }
        }
        else
        {
            foreach (GameUnit u in GameUnit.mList)
            {
                GameShip s = (GameShip)u;
                if (s.team != 1)
                {
                    continue;
                }

                if (!s.mCtrl.canMove)
                {
                    continue;
                }
                s.mCtrl.setTargetUnit(target);
            }
        }
    }

    public void setTargetUnit(ShipController unit, ShipController target)
    {
        unit.setTargetUnit(target);
    }

    /// <summary>
    /// Ignores enemies and units without the new fire mode. Duplicates are not checked; unitTapped
    /// clears the list first, box selection does not.
    /// </summary>
    public void selectUnit(ShipController unit)
    {
        if (unit.mStats.team != 1)
        {
            return;
        }

        if (unit.useNewFireMode == false)
        {
            return;
        }

        unit.setShadowMat(GameScriptWarSD.s_Game.unitSelected, 0f);

        selectedUnits.Add(unit);
        buttonCancel.gameObject.SetActive(true);
    }

    /// <summary>
    /// The box is in screen pixels with strict bounds, so a unit exactly on an edge is left out.
    /// Example: a drag from (100,50) to (20,200) covers x 20..100 and y 50..200. Exceptions are
    /// logged, not rethrown.
    /// </summary>
    public void selectUnitsBox()
    {
        try
        {
            if (dragStartPos2d != dragEndPos2d)
            {
                float xMin = Mathf.Min(dragStartPos2d.x, dragEndPos2d.x);
                float xMax = Mathf.Max(dragStartPos2d.x, dragEndPos2d.x);

                float yMin = Mathf.Min(dragStartPos2d.y, dragEndPos2d.y);
                float yMax = Mathf.Max(dragStartPos2d.y, dragEndPos2d.y);

                foreach (GameUnit u in GameUnit.mList)
                {
                    GameShip s = (GameShip)u;
                    if (s.team != 1)
                        continue;

                    if (!s.mCtrl.canMove)
                        continue;

                    Vector2 p = Camera.main.WorldToScreenPoint(u.transform.position);


                    if (p.x > xMin && p.x < xMax && p.y > yMin && p.y < yMax)
                    {
                        ShipController c = s.GetComponent<ShipController>();
                        if (c)
                        {
                            selectUnit(c);
                        }
                    }
                }

                dragStartPos2d = dragEndPos2d;

                if (selectLine != null)
                {
                    selectLine.active = false;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Exception in selectUnitsBox:" + e.Message);
        }
    }

    /// <summary>
    /// Unlike deselectAllUnitsResetShadow, leaves the units' shadow materials as they are.
    /// </summary>
    public void deselectAllUnits()
    {
        validateSelectedUnits();
        if (selectedUnits.Count > 0)
        {
            selectedUnits.RemoveRange(0, selectedUnits.Count);
        }
        buttonCancel.gameObject.SetActive(false);
    }

    public void deselectAllUnitsResetShadow()
    {
        validateSelectedUnits();
        for (int i = 0; i < selectedUnits.Count; i++)
        {
            // Each selected unit must have a shadow with a renderer.
            selectedUnits[i].shadow.gameObject.renderer.material = GameScriptWarSD.s_Game.unitShadow;
        }

        if (selectedUnits.Count > 0)
        {
            selectedUnits.RemoveRange(0, selectedUnits.Count);
        }
        if(buttonCancel != null)
        {
            buttonCancel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// After RemoveAt the next element moves into index i, so i is stepped back to check it; [a,
    /// null, null, b] ends as [a, b].
    /// </summary>
    public void validateSelectedUnits()
    {
        for (int i = 0; i < selectedUnits.Count; i++)
        {
            if (selectedUnits[i] == null)
            {
                selectedUnits.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Selected units move to the point and are deselected; a marker appears 0.2 above it for 2
    /// seconds of scaled time, counted down in Update.
    /// </summary>
    public void sendSelectedUnitsTo(Vector3 pos)
    {
        validateSelectedUnits();
        for (int i = 0; i < selectedUnits.Count; i++)
        {
            selectedUnits[i].setTargetPos(pos);
        }
        deselectAllUnits();

        groundIndicator.gameObject.renderer.material = GameScriptWarSD.s_Game.unitTarget;
        pos.y += 0.2f;
        groundIndicator.position = pos;
        groundIndicator.gameObject.SetActive(true);
        groundIndicatorTimeout = 2f;
    }

    /// <summary>
    /// Orders go to the selected units if there are any, otherwise to every mobile team-1 unit.
    /// </summary>
    public void sendOrder(Order order)
    {
        showHint("retreatOrderButtonHintShown", "These three buttons will order selected units\n(or all units) to retreat, hold position, or advance\nAdvancing units will attack and capture along the way");

        if (selectedUnits.Count > 0)
        {
            orderSelectedUnits(order);
        }
        else
        {
            orderAllUnits(order);
        }
    }

    public void orderUnit(Order order, ShipController unit)
    {
        unit.setOrder(order);
    }

    public void orderSelectedUnits(Order order)
    {
        validateSelectedUnits();
        for (int i = 0; i < selectedUnits.Count; i++)
        {
            orderUnit(order, selectedUnits[i]);
        }
        deselectAllUnits();
    }

    public void orderAllUnits(Order order)
    {
        foreach (GameUnit u in GameUnit.mList)
        {
            GameShip s = (GameShip)u;
            if (s.team != 1)
            {
                continue;
            }
            if (!s.mCtrl.canMove)
            {
                continue;
            }
            ShipController c = s.GetComponent<ShipController>();
            if (c)
            {
                orderUnit(order, c);
            }
        }
    }

    public void buttonPressed()
    {
        s_Game.cancelTap = true;
    }

    /// <summary>
    /// Scene objects run Awake before any Start, so other components can use s_Game from their own
    /// Start.
    /// </summary>
    void Awake()
    {
		s_Game = this;
    }

    void Start()
    {
        mainCam = Camera.main.gameObject;
        energyRate = new float[maxTeams];
        if (energy.Length == 0)
        {
            energy = new float[maxTeams];
        }
        // levelPrefix must be set before initUnitButtons, which reads it; e.g. "wsd12" gives
        // "wsd".
        levelPrefix = Application.loadedLevelName.TrimEnd("0123456789".ToCharArray());
        setActiveUnit(whichGame == WhichGame.PvA ? "pirate1" : "infantry", 1);
        initUnitButtons();
        // Reapplies the inspector-set theme so only its parent object is active.
        setLevelTheme(levelTheme);
        if (whichGame == WhichGame.PvA)
        {
            placeTownsPvA();
        }
        if (GameObject.Find("Tut1"))
        {
            nextTutorialStep();
        }
    }

    void Update()
    {
        // Taps and pause changes are timed in real time: the settings panel is tapped while paused.
        timeSinceTap += Time.unscaledDeltaTime;
        timeSincePause += Time.unscaledDeltaTime;
        // Level time uses scaled time, so it stops while paused and runs faster under
        // fast-forward.
        levelTime += Time.deltaTime;
        timeSinceSpawn1 += Time.deltaTime;
        timeSinceSpawn2 += Time.deltaTime;
        AIBlockedLastTime += Time.deltaTime;

        if (tutorialStep > 0)
        {
            timeUntilNextTutorialStep -= Time.deltaTime;
            if (timeUntilNextTutorialStep <= 0)
            {
                nextTutorialStep();
            }
        }
        else
        {
            // The tutorial zeroes both teams' energy and grants it step by step, so there is no
            // income and no AI until it ends.
            updateEnergyGenRates();
            for (int i = 0; i < maxTeams; i++)
            {
                energy[i] += energyRate[i] * Time.deltaTime;
            }
            resourceLabel.text = (int)energy[0] + " +" + energyRate[0].ToString("0.#") + "/s";
            resourceLabel2.text = (int)energy[1] + " +" + energyRate[1].ToString("0.#") + "/s";
            if (levelTime - lastAITime >= 1)
            {
                lastAITime = levelTime;
                runAI();
            }
        }
        // Refreshed every frame, during the tutorial too.
        updateResourceUpgradeButton();

        if (groundIndicatorTimeout > 0)
        {
            groundIndicatorTimeout -= Time.deltaTime;
            if (groundIndicatorTimeout <= 0)
            {
                groundIndicator.gameObject.SetActive(false);
            }
        }
        timeUntilHideNotifitcationLabel -= Time.deltaTime;
        if (timeUntilHideNotifitcationLabel <= 0)
        {
            notificationLabel.text = String.Empty;
            timeUntilHideNotifitcationLabel = 1000000000f;
        }
        // A right-button release ends box selection, only with mouse input in WarShowdown.
        if (useMouseInput && whichGame == WhichGame.WarShowdown && Input.GetMouseButtonUp(1))
        {
            selectUnitsBox();
            dragStarted = false;
        }
    }
}
