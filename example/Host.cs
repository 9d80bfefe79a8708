// The example host: plays Unity's part for the game's scripts. It builds a level as a scene holds
// it (camera, ground, the Game object with GameScript, blank placeholder UI, prefabs, buildings),
// runs frames at 30 a second and hands on the player's taps, drags and button presses, one
// command a line from standard input (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public class Host
{
    /// <summary>
    /// One frame lasts a thirtieth of a second, and wait turns seconds into frames with it: wait 1
    /// steps Math.Round(1 / (1/30f)) = 30 frames.
    /// </summary>
    public const float FrameTime = 1f / 30;
    readonly string game;

    public static void Main(string[] args)
    {
        // args[0] names the game and must be a GameScript.WhichGame member, since Load parses it;
        // the level defaults to wsd1 when no second argument is given.
        Host host = new Host(args[0], args.Length > 1 ? args[1] : "wsd1");
        // One frame runs before the first command, so every script has had Start and one Update
        // before any input arrives; commands are then read until end of input.
        host.Frame();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            host.Run(line);
        }
    }

    public Host(string game, string level)
    {
        this.game = game;
        Load(level);
    }

    public GameScript Game { get { return GameScript.s_Game; } }

    /// <summary>Runs one command: tap, drag, rdrag, rup, click, wait or show.</summary>
    public void Run(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return;
        }
        // Every word after the command is parsed as an invariant-culture float, and a word that
        // fails becomes 0, so "tap 120 abc" taps at (120, 0); click reads its words directly
        // instead.
        float[] n = w.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0).ToArray();
        switch (w[0])
        {
            case "tap":
                Gesture.RaiseMouse1Up(new Vector2(n[0], n[1]));
                break;
            case "drag":
            case "rdrag":
                // drag and rdrag raise the same event and differ only in Input.buttonHeld[1],
                // which is true for rdrag; n[0], n[1] give the position and n[2], n[3] the delta.
                Input.buttonHeld[1] = w[0] == "rdrag";
                Gesture.RaiseDragging(new DragInfo(new Vector2(n[0], n[1]), new Vector2(n[2], n[3])));
                break;
            case "rup":
                // rup releases the right button: held goes false, and up is true for the one frame
                // stepped below, after which it is cleared again.
                Input.buttonHeld[1] = false;
                Input.buttonUp[1] = true;
                break;
            case "click":
                Click(w[1], w[2], w.Length > 3 ? w[3] : null);
                break;
            case "wait":
                // The frame count is seconds over FrameTime, rounded: wait 0.5 steps 15 frames and
                // wait 0.01 steps none; wait returns here, so no extra frame follows.
                for (int i = 0; i < Math.Round(n[0] / FrameTime); i++)
                {
                    Frame();
                }
                return;
            case "show":
                Console.Write(Show());
                return;
            default:
                Console.WriteLine("unknown command " + w[0]);
                return;
        }
        // Each tap, drag, rdrag, rup and click gets exactly one frame so scripts react to it;
        // buttonUp[1] is reset only afterwards, which keeps a release visible for precisely that
        // frame.
        Frame();
        Input.buttonUp[1] = false;
    }

    /// <summary>
    /// A level requested during the frame through Application.levelToLoad is built at once and
    /// given one more frame, so its scripts have started before the next command; a request made
    /// during that frame repeats this.
    /// </summary>
    void Frame()
    {
        Engine.Step(FrameTime);
        if (Application.levelToLoad != null)
        {
            Load(Application.levelToLoad);
            Frame();
        }
    }

    /// <summary>A button press: the object is sent the message, its argument turned into the
    /// receiver's parameter type; where the object's script has a field of that name (a toggle),
    /// the field is set.</summary>
    void Click(string objectName, string message, string arg)
    {
        // Find only sees active objects in the scene, so a button on a hidden panel can't be
        // clicked until its panel is shown.
        GameObject go = GameObject.Find(objectName);
        if (go == null)
        {
            Console.WriteLine("no active object " + objectName);
            return;
        }
        object value = null;
        // Scripts are checked in the order they were added; the first one with a public field
        // named like the message gets arg converted into that field, and then no message is sent.
        foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
        {
            FieldInfo field = b.GetType().GetField(message);
            if (field != null)
            {
                field.SetValue(b, Convert(arg, field.FieldType));
                return;
            }
            // A method of that name with one parameter, public or not, gives the type to convert
            // arg to; if several scripts have one, the last match decides. Without arg or such a
            // method, the message goes with null.
            MethodInfo method = b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 1);
            if (method != null && arg != null)
            {
                value = Convert(arg, method.GetParameters()[0].ParameterType);
            }
        }
        go.SendMessage(message, value);
    }

    static object Convert(string arg, Type type)
    {
        // Enums parse by member name, such as "advance" for Order; other types go through
        // ChangeType with the invariant culture, so "2.5" becomes 2.5 whatever the machine's
        // locale.
        return type.IsEnum ? Enum.Parse(type, arg) : System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The screen: energy, units, selection, camera, active panels and labels.</summary>
    public string Show()
    {
        StringBuilder s = new StringBuilder();
        s.AppendLine("energy " + (int)Game.energy[0] + " enemy " + (int)Game.energy[1]);
        // The cast requires every listed GameUnit to be a GameShip; mList only holds units whose
        // Awake has run, so prefabs are not listed, only their copies.
        foreach (GameShip u in GameUnit.mList.Cast<GameShip>())
        {
            ShipController c = u.mCtrl;
            s.Append("unit " + u.gameObject.name + " team " + u.team + " " + c.unitType + " level " + c.level + " at " + u.transform.position + " health " + u.health.x + "/" + u.health.y);
            // Order, target and destination are printed only when set; a destroyed target counts
            // as unset through the object's bool conversion.
            s.AppendLine((c.order != null ? " order " + c.order : "") + (c.targetUnit ? " target " + c.targetUnit.gameObject.name : "") + (c.targetPos != null ? " moving to " + c.targetPos : ""));
        }
        s.AppendLine("selected " + string.Join(", ", Game.selectedUnits.Where(c => c).Select(c => c.gameObject.name)));
        s.AppendLine("camera " + Camera.main.transform.position);
        s.AppendLine("panels " + string.Join(", ", Object.FindObjectsOfType(typeof(UIPanel)).Select(p => ((UIPanel)p).gameObject.name)));
        // Labels with empty text are left out, and line breaks print as " / " so each label stays
        // on one line.
        foreach (UILabel label in Object.FindObjectsOfType(typeof(UILabel)).Cast<UILabel>().Where(l => l.text != ""))
        {
            s.AppendLine("label " + label.gameObject.name + ": " + label.text.Replace("\n", " / "));
        }
        return s.ToString();
    }

    /// <summary>Loads a level as Unity loads a scene. wsdrand* is a random skirmish level,
    /// "tutorial" holds the tutorial's guides, "menu" is a Battle level (a menu's background).</summary>
    public void Load(string level)
    {
        // Everything from the previous level goes first, prefabs included, and scripts that had
        // woken get OnDestroy, which takes units out of GameUnit.mList.
        Engine.Clear();
        Application.levelToLoad = null;
        Application.loadedLevelName = level;
        Time.timeScale = 1;
        Screen.width = 800;
        Screen.height = 600;
        GameScript.whichGame = (GameScript.WhichGame)Enum.Parse(typeof(GameScript.WhichGame), game);

        Obj("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 50, 20);
        GameObject ground = Obj("Ground");
        ground.AddComponent<Collider>().size = new Vector3(400, 1, 400);
        ground.transform.position = new Vector3(0, -5.5f, 35);

        // Game is active and in the scene, so any Awake or OnEnable of GameScript runs inside
        // AddComponent, before conf and the fields below are set; only its Start, on the first
        // frame, comes after all of them.
        GameObject gameObject = Obj("Game");
        GameScript gs = gameObject.AddComponent<GameScript>();
        gs.conf = gameObject.AddComponent<LevelConf>();
        gs.conf.levelType = level == "menu" ? LevelConf.LevelType.Battle : 1;
        gs.privacyUrl = "https://example.com/privacy";
        gs.AIScaleFactor = 1;
        gs.AIBlockedLastTime = 1000;
        gs.energy = game == "SpaceEmpire" ? new float[] { 700, 700 } : new float[] { 200, 0 };
        gs.audioSpawnShip = new AudioClip { name = "spawnShip" };
        gs.audioBuildingUpgrade = new AudioClip { name = "buildingUpgrade" };

        Transform ui = Obj("UI Root").transform;
        gs.uiPanel = Obj("PanelInGame", ui);
        gs.panelInGame = gs.uiPanel.AddComponent<UIPanel>();
        // HealthLabel is made inactive and taken out as a prefab before its UILabel is added, so
        // the template's label is never woken.
        gs.healthLabelPrefab = Engine.Prefab(Obj("HealthLabel", null, false));
        gs.healthLabelPrefab.AddComponent<UILabel>();
        gs.resourceLabel = Obj("ResourceLabel", ui).AddComponent<UILabel>();
        gs.resourceLabel2 = Obj("ResourceLabel2", ui).AddComponent<UILabel>();
        gs.notificationLabel = Obj("NotificationLabel", ui).AddComponent<UILabel>();
        gs.resourceUpgradeIcon = Obj("ResourceUpgradeIcon", ui).AddComponent<UISprite>();
        gs.panelPause = Panel("PanelPause", ui, false).GetComponent<UIPanel>();
        gs.panelHint = Panel("PanelHint", ui, false).GetComponent<UIPanel>();
        gs.hintLabel = Obj("HintLabel", gs.panelHint.transform).AddComponent<UILabel>();
        gs.hintButton = Obj("HintButton", gs.panelHint.transform).AddComponent<UIButton>();
        gs.confirmButton1 = Obj("ConfirmYes", gs.panelHint.transform, false).AddComponent<UIButton>();
        gs.confirmButton2 = Obj("ConfirmNo", gs.panelHint.transform, false).AddComponent<UIButton>();
        gs.buttonCancel = Obj("ButtonCancel", ui, false).transform;
        gs.pauseButton = Obj("PauseButton", ui).AddComponent<UIButton>();
        gs.fastForwardButton = Obj("FastForwardButton", ui).AddComponent<UIButton>();
        gs.unitPanelButtonIcon = Obj("UnitPanelButtonIcon", ui).AddComponent<UISprite>();
        gs.unitButtonsPanel = Panel("UnitButtonsPanel", ui, true);
        // Twelve buttons, 0 to 11, each holding a ButtonSelectUnit with its cost label child and
        // the UIButton that unitButtons keeps.
        gs.unitButtons = Enumerable.Range(0, 12).Select(i =>
        {
            GameObject button = Obj("UnitButton" + i, gs.unitButtonsPanel.transform);
            button.AddComponent<ButtonSelectUnit>().costLabel = Obj("UnitButtonCost" + i, button.transform).AddComponent<UILabel>();
            return button.AddComponent<UIButton>();
        }).ToArray();
        gs.helpPanel = Panel("HelpPanel", ui, false).transform;
        gs.helpPanelMain = Panel("HelpMain", gs.helpPanel, false).transform;
        gs.helpPanelBasics = Panel("HelpBasics", gs.helpPanel, false).transform;
        gs.helpPanelAdvanced = Panel("HelpAdvanced", gs.helpPanel, false).transform;
        gs.helpPanelUnits = Panel("HelpUnits", gs.helpPanel, false).transform;
        gs.skirmishModeFrontEndUi = Panel("SkirmishFrontEnd", ui, false).transform;
        gs.themeParents = Enum.GetNames(typeof(LevelTheme)).Select(t => Obj("Theme " + t).transform).ToArray();
        gs.hintLabelInGame = Obj("HintLabelInGame", ui).AddComponent<UILabel>();
        gs.tutorialBackdrop = Obj("TutorialBackdrop", ui, false).transform;
        gs.tutorialNextButton = Obj("TutorialNext", ui, false).AddComponent<UIButton>();
        gs.tutorialNextButton.gameObject.AddComponent<UIAnchor>();
        gs.newUi = Obj("NewUi", ui).transform;
        foreach (string piece in new[] { "pirate1", "pirate2", "town", "rock", "attack" })
        {
            Obj("Button_" + piece, ui).AddComponent<UpgradeButton>().unitType = piece;
        }
        if (level == "tutorial")
        {
            for (int i = 1; i <= 5; i++)
            {
                Obj("Tut" + i);
            }
        }

        GameObject groundIndicator = Obj("GroundIndicator", null, false);
        groundIndicator.AddComponent<Renderer>();
        gs.groundIndicator = groundIndicator.transform;
        gs.LaunchIndicator = Prefab("LaunchIndicator");
        gs.LaunchIndicator2 = Prefab("LaunchIndicator2");
        gs.SpawnShipFX = Prefab("SpawnShipFX");
        gs.ShipPrefab1 = Unit("ShipPrefab1", 1, "ship", true);
        gs.ShipPrefabBig1 = Unit("ShipPrefabBig1", 1, "ship", true);
        gs.EnemyPrefab1 = Unit("EnemyPrefab1", 2, "ship", true);
        gs.EnemyPrefabBig1 = Unit("EnemyPrefabBig1", 2, "ship", true);

        if (game == "WarShowdown")
        {
            GameScriptWarSD wsd = gameObject.AddComponent<GameScriptWarSD>();
            wsd.unitTarget = new Material { name = "unitTarget" };
            wsd.unitSelected = new Material { name = "unitSelected" };
            wsd.unitShadow = new Material { name = "unitShadow" };
            foreach (string unit in new[] { "unitGuy", "unitGirl", "unitGrenadier", "unitChopper", "unitTank", "unitMortarTank" })
            {
                // Each name matches a public field of GameScriptWarSD, and the unit, a team-0
                // prefab, is set into that field by reflection.
                typeof(GameScriptWarSD).GetField(unit).SetValue(wsd, Unit(unit, 0, "ship", true));
            }
            wsd.unitMortarTank.GetComponent<ShipController>().maxFireRange = 40;
        }
        if (game == "PvA")
        {
            GamePvA pva = gameObject.AddComponent<GamePvA>();
            // Leading lower-case letters are stripped and the rest is read as the level: "pva3"
            // gives 3, while "menu" or "PvA3" fail to parse and give 1.
            pva.level = int.TryParse(level.TrimStart("abcdefghijklmnopqrstuvwxyz".ToCharArray()), out int number) ? number : 1;
            pva.initialGoldGen = 2;
            pva.alienInitialGoldRate = 10;
            pva.alienGoldRateTimeFactor = 0.5f;
            pva.bigCannonDamageFactor = 2;
            pva.town = Building("town", 1, false, 5, true);
            pva.goldGen = Building("goldGen", 1, false, 5, true);
            pva.blocking = Building("rock", 1, false, 0, true);
            foreach (string alien in new[] { "bug1", "bug2", "bug3", "bug4", "ship1", "ship2", "ship3", "ship4" })
            {
                typeof(GamePvA).GetField(alien).SetValue(pva, Unit(alien, 2, "ship", true));
            }
            pva.cannonBallBig = Prefab("cannonBallBig");
            pva.cannonBallBig.gameObject.AddComponent<CannonBallSpecial>();
            pva.gooSplashSmall = Prefab("gooSplashSmall");
        }
        else
        {
            // The other games get three buildings in the scene, 35 apart along z: the player's
            // spawning home base, a neutral factory and the enemy's spawning base. Their position
            // is set after they woke, so Awake sees them at the origin.
            Building("Home Base", 1, true, 5, false).position = new Vector3(0, -4, 5);
            Building("Factory", 0, false, 5, false).position = new Vector3(0, -4, 40);
            Building("Enemy Base", 2, true, 5, false).position = new Vector3(0, -4, 75);
        }
    }

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.SetActive(active);
        return go;
    }

    static GameObject Panel(string name, Transform parent, bool active)
    {
        GameObject go = Obj(name, parent, active);
        go.AddComponent<UIPanel>();
        return go;
    }

    static Transform Prefab(string name)
    {
        return Engine.Prefab(Obj(name, null, false)).transform;
    }

    /// <summary>A unit (unitType "ship") or building: stats, controller, box collider and a
    /// shadow. Made inactive, then either taken out as a prefab or woken in the scene.</summary>
    static Transform Unit(string name, int team, string unitType, bool prefab)
    {
        GameObject go = Obj(name, null, false);
        go.AddComponent<Collider>().size = unitType == "ship" ? new Vector3(2, 2, 2) : new Vector3(4, 2, 4);
        GameObject shadow = Obj("shadow", go.transform);
        shadow.AddComponent<Renderer>();
        go.AddComponent<GameShip>().team = team;
        ShipController c = go.AddComponent<ShipController>();
        c.unitType = unitType;
        c.canMove = unitType == "ship";
        c.useNewFireMode = true;
        c.shadow = shadow.transform;
        if (prefab)
        {
            // Engine.Prefab reactivates it but keeps it out of the scene, so its scripts wake only
            // in copies made by Instantiate.
            Engine.Prefab(go);
        }
        else
        {
            go.SetActive(true);
        }
        return go.transform;
    }

    static Transform Building(string name, int team, bool spawnPoint, float production, bool prefab)
    {
        // For a scene building (prefab false), Unit has already woken it, so these values are set
        // after Awake but before Start on the next frame.
        Transform t = Unit(name, team, "building", prefab);
        GameShip ship = t.GetComponent<GameShip>();
        ship.energyGenRate = production;
        ShipController c = ship.GetComponent<ShipController>();
        c.spawnPoint = spawnPoint;
        c.baseEnergyGenRate = production;
        c.rewardForCapture = 100;
        // costForLevel[level] is paid to go up one level: at level 1 an upgrade costs 200, at
        // level 2 it costs 500, and at maxLevel 3 none is offered.
        c.costForLevel = new[] { 0, 200, 500 };
        c.maxLevel = 3;
        return t;
    }
}
