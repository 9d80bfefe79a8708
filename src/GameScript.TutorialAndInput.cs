/*
 * Runs the scripted tutorial for the Showdown and WarShowdown modes and turns touch and mouse
 * input into camera pans, unit taps, spawns and selection boxes. nextTutorialStep is a step
 * machine keyed on tutorialStep; it is advanced by the Next button, by dragging() at steps 3 and
 * 13, and through the delay it writes to timeUntilNextTutorialStep. Gesture events reach Pressed
 * and dragging only while the component is enabled. The two handlers share dragStarted, cancelTap
 * and totalDragDist, so a drag that ends on a release cancels the tap that would follow it. The
 * remaining helpers pick spawn depths for the player and the AI from the positions of spawn-point
 * units, scale sound volume by camera distance, and sum each team's gold income.
 */
using System.Linq;
using UnityEngine;
using Vectrosity;

public partial class GameScript : MonoBehaviour {
    /// <summary>
    /// Moves the tutorial forward by one step and sets up that step's hint text, overlay object,
    /// gold and Next button for the current mode. Modes other than Showdown and WarShowdown do
    /// nothing here. Step 18 sets tutorialStep back to 0, which ends the tutorial.
    /// </summary>
    void nextTutorialStep(){
        
        if (whichGame == GameScript.WhichGame.Showdown)
        {
            // The increment comes before the checks below, so a call made while tutorialStep is 0
            // runs step 1.
            tutorialStep++;
            // These are per-call defaults: the Next button stays hidden and the delay stays very
            // long unless the step below overrides them.
            bool showNextTutorialButton = false;
            timeUntilNextTutorialStep = 1000000f;

            if (tutorialStep == 1)
            {
                // The pause and fast-forward buttons stay hidden for the whole tutorial and are
                // restored at step 18.
                pauseButton.gameObject.SetActive(false);
                fastForwardButton.gameObject.SetActive(false);
                tutorialBackdrop.gameObject.active = true;
                if (tutorialBackdrop2)
                {
                    tutorialBackdrop2.gameObject.active = true;
                }
                // Zeroing both teams' energy stops either side from spawning until a step grants
                // gold on purpose.
                energy[0] = 0;
                energy[1] = 0;
                timeUntilNextTutorialStep = 1;
            }
            else if (tutorialStep == 2)
            {
                hintLabelInGame.text = "Welcome captain!\nLet's go through a few basics...\n(Tap the 'next' button to the right)";
                showNextTutorialButton = true;
            }
            else if (tutorialStep == 3)
            {
                hintLabelInGame.text = "Drag up and down\nto move your view";
                GameObject.Find("Tut1").SetActiveRecursively(true);
                // This step waits for a drag; dragging() calls nextTutorialStep once delta.y is
                // negative. Step 4 has no setup of its own, and dragging() gives it a 0.75 s delay
                // on an upward drag.
                timeUntilNextTutorialStep = 1000000;
            }
            else if (tutorialStep == 4)
            {
            }
            else if (tutorialStep == 5)
            {
                hintLabelInGame.text = "The amount of gold you have is\nshown in the lower-left corner. Towns you\nown (shown with blue text) produce gold";
                GameObject.Find("Tut1").SetActiveRecursively(false);
                showNextTutorialButton = true;
            }
            else if (tutorialStep == 6)
            {
                // Setting timeSincePause to 0 makes Pressed ignore taps for the next 0.1 s, so the
                // tap that closed the previous hint cannot also launch a ship.
                timeSincePause = 0;
                // Exactly 100 is granted, the launch cost named in the hint, so the player can
                // launch one ship.
                energy[0] = 100;
                hintLabelInGame.text = "With 100 gold you can launch\na ship from your home island\nTap in the water to launch";
                GameObject.Find("Tut2").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
            }
            else if (tutorialStep == 7)
            {
                GameObject.Find("Tut2").SetActiveRecursively(false);
                timeUntilNextTutorialStep = 1.5f;
            }
            else if (tutorialStep == 8)
            {
                hintLabelInGame.text = "Ships will automatically attack\nenemy ships and capture\nenemy towns";
                timeUntilNextTutorialStep = 5f;
            }
            else if (tutorialStep == 9)
            {
                // Clears the ships launched during the earlier steps before the upgrade lesson
                // starts. Towns and other non-ship units stay.
                removeAllShips();
                energy[0] = 200;
                hintLabelInGame.text = "With 200 gold you can upgrade a\ntown to level 2.  Tap on one of your\ntowns at the bottom of the level";
                GameObject.Find("Tut3").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
            }
            else if (tutorialStep == 10)
            {
                hintLabelInGame.text = "This level 2 town will\nnow produce more gold";
                GameObject.Find("Tut3").SetActiveRecursively(false);
                showNextTutorialButton = true;
            }
            else if (tutorialStep == 11)
            {
                // A delay of 0 lets step 12 follow as soon as the delay is next checked, with no
                // input needed.
                timeUntilNextTutorialStep = 0f;
            }
            else if (tutorialStep == 12)
            {
                hintLabelInGame.text = "Once you get 500 gold you can\nupgrade a town to level 3";
                showNextTutorialButton = true;
            }
            else if (tutorialStep == 13)
            {
                hintLabelInGame.text = "Scroll up to view the enemy's home island";
                GameObject.Find("Tut4").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
            }
            else if (tutorialStep == 14)
            {
                hintLabelInGame.text = "This is your enemy's home island\nCapture either of these towns to win";
                GameObject.Find("Tut4").SetActiveRecursively(false);
                showNextTutorialButton = true;
            }
            else if (tutorialStep == 15)
            {
                hintLabelInGame.text = "The battle is about to begin!";
                showNextTutorialButton = true;
            }
            else if (tutorialStep == 16)
            {
                timeSincePause = 0;
                // The player gets another 100 gold for the first real launch.
                energy[0] = 100;
                hintLabelInGame.text = "Start by launching a ship to capture\nthe neutral town on the island\nin the middle of this map";
                GameObject.Find("Tut5").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
            }
            else if (tutorialStep == 17)
            {
                hintLabelInGame.text = "The battle begins!";
                GameObject.Find("Tut5").SetActiveRecursively(false);
                timeUntilNextTutorialStep = 2f;
            }
            else if (tutorialStep == 18)
            {
                // The battle starts from fixed values: the player has 0, the AI has 100, and
                // levelTime and lastAITime restart so that tutorial time does not count toward the
                // match.
                energy[0] = 0;
                energy[1] = 100;
                hintLabelInGame.text = string.Empty;
                // Setting tutorialStep back to 0 turns off the tutorial hooks in dragging(), which
                // only run while tutorialStep > 0.
                tutorialStep = 0;
                levelTime = 0;
                lastAITime = 0;
                tutorialBackdrop.gameObject.active = false;
                if (tutorialBackdrop2) {
                    tutorialBackdrop2.gameObject.active = false;
                }
                tutorialNextButton.gameObject.SetActiveRecursively(false);
                pauseButton.gameObject.SetActive(true);
                fastForwardButton.gameObject.SetActive(true);
            }
            // The Next button is shown only for steps that set the flag, so steps that wait on a
            // drag or a delay cannot be skipped.
            if (showNextTutorialButton)
            {
                tutorialNextButton.gameObject.SetActiveRecursively(true);
            } else {
                tutorialNextButton.gameObject.SetActiveRecursively(false);
            }
        }
        else if (whichGame == GameScript.WhichGame.WarShowdown)
        {
            // Follows the same 18 steps as the Showdown branch, with unit and base wording. It
            // also adjusts layout for small screens and shows newUi at the end.
            tutorialStep++;
            
            // On screens under 420 px tall, the Next button is scaled to 0.8 and its anchor is
            // moved left by 0.05. This runs on every step, not just the first.
            if (Screen.height < 420)
            {
                tutorialNextButton.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                tutorialNextButton.GetComponent<UIAnchor>().relativeOffset.x = -0.05f;
            }
            bool showNextTutorialButton = false;
            timeUntilNextTutorialStep = 1000000f;
            

            // On screens under 600 px wide, the hint label is set to a fixed scale of 17.
            if (Screen.width < 600)
            {
                hintLabelInGame.transform.localScale = new Vector3(17, 17, 1);
            }
            if (tutorialStep == 1)
            {
                pauseButton.gameObject.SetActive(false);
                fastForwardButton.gameObject.SetActive(false);
                tutorialBackdrop.gameObject.active = true;
                if (tutorialBackdrop2)
                {
                    tutorialBackdrop2.gameObject.active = true;
                }
                energy[0] = 0;
                energy[1] = 0;
                timeUntilNextTutorialStep = 1;
                
            }
            else if (tutorialStep == 2) {
                    hintLabelInGame.text = "Welcome commander!\nLet's go through a few basics...\n(Tap the 'next' button to the right)";
                    showNextTutorialButton = true;
                
            }
            else if (tutorialStep == 3)
            {
                hintLabelInGame.text = "Drag up and down\nto move your view";
                GameObject.Find("Tut1").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
                
            }
            else if (tutorialStep == 4)
            {
            }
            else if (tutorialStep == 5)
            {
                hintLabelInGame.text = "Both teams resources and production rates are\nshown in the lower-left corner. Factories/bases you\nown produce resources for you.";
                GameObject.Find("Tut1").SetActiveRecursively(false);
                showNextTutorialButton = true;
                
            }
            else if (tutorialStep == 6)
            {
                timeSincePause = 0;
                energy[0] = 100;
                hintLabelInGame.text = "With 100 resources you can recruit\na soldier from your home base\nTap anywhere ahead of your base to recruit";
                GameObject.Find("Tut2").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
                
            }
            else if (tutorialStep == 7)
            {
                // Unlike Showdown, step 7 here shows a hint about the recruit-type buttons and
                // waits 2 s instead of 1.5 s.
                hintLabelInGame.text = "During play you can select the type of\nunit you want to recruit using\nthe buttons on the right";
                GameObject.Find("Tut2").SetActiveRecursively(false);
                timeUntilNextTutorialStep = 2f;
                
            }
            else if (tutorialStep == 8)
            {
                hintLabelInGame.text = "Units will automatically attack\nenemy units and capture\nenemy structures";
                timeUntilNextTutorialStep = 5f;
                
            }
            else if (tutorialStep == 9)
            {
                removeAllShips();
                energy[0] = 200;
                hintLabelInGame.text = "With 200 gold you can upgrade a\nfactory or base to level 2.  Tap on one of your\nbases at the bottom of the level";
                GameObject.Find("Tut3").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
                
            }
            else if (tutorialStep == 10)
            {
                hintLabelInGame.text = "This level 2 base will\nnow produce more resources";
                GameObject.Find("Tut3").SetActiveRecursively(false);
                showNextTutorialButton = true;
                
            }
            else if (tutorialStep == 11)
            {
                timeUntilNextTutorialStep = 0f;
                
            }
            else if (tutorialStep == 12)
            {
                hintLabelInGame.text = "Once you get 500 resources you can\nupgrade structures to level 3";
                showNextTutorialButton = true;
                
            }
            else if (tutorialStep == 13)
            {
                hintLabelInGame.text = "Scroll up to view the enemy's home base";
                GameObject.Find("Tut4").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
            }
            else if (tutorialStep == 14)
            {
                hintLabelInGame.text = "This is your enemy's home base\nCapture either of these bases to win";
                GameObject.Find("Tut4").SetActiveRecursively(false);
                showNextTutorialButton = true;
                
            }
            else if (tutorialStep == 15)
            {
                hintLabelInGame.text = "The battle is about to begin!";
                showNextTutorialButton = true;
                
            }
            else if (tutorialStep == 16)
            {
                timeSincePause = 0;
                energy[0] = 100;
                hintLabelInGame.text = "Start by recruiting a soldier to capture\nthe neutral factory in the\nmiddle of this map";
                GameObject.Find("Tut5").SetActiveRecursively(true);
                timeUntilNextTutorialStep = 1000000;
                
            }
            else if (tutorialStep == 17)
            {
                hintLabelInGame.text = "The battle begins!";
                GameObject.Find("Tut5").SetActiveRecursively(false);
                timeUntilNextTutorialStep = 2f;
                
            }
            else if (tutorialStep == 18)
            {
                energy[0] = 0;
                energy[1] = 100;
                hintLabelInGame.text = string.Empty;
                tutorialStep = 0;
                levelTime = 0;
                lastAITime = 0;
                tutorialBackdrop.gameObject.active = false;
                if (tutorialBackdrop2) {
                    tutorialBackdrop2.gameObject.active = false;
                }
                tutorialNextButton.gameObject.SetActiveRecursively(false);
                pauseButton.gameObject.SetActive(true);
                fastForwardButton.gameObject.SetActive(true);
                // newUi is shown only when the WarShowdown tutorial ends.
                newUi.gameObject.SetActive(true);
                
            }
            if (showNextTutorialButton)
            {
                tutorialNextButton.gameObject.SetActiveRecursively(true);
                
            } else {
                tutorialNextButton.gameObject.SetActiveRecursively(false);
                
            }

        }
        
    }
    /// <summary>
    /// This is the public entry point for the tutorial Next button. It advances exactly one step
    /// per press.
    /// </summary>
    public void nextTutorialStepButtonPressed(){
        nextTutorialStep();
        
    }
    void tutorialUpdate() {
    }
    /// <summary>
    /// Destroys every unit whose controller unitType is "ship" and leaves buildings in place. The
    /// cast assumes every entry in GameUnit.mList is a GameShip.
    /// </summary>
    void removeAllShips() {
        foreach (GameUnit unit in GameUnit.mList) {
            if (((GameShip)unit).mCtrl.unitType == "ship") {
                Destroy(unit.gameObject);
            }
        }
    }
    /// <summary>
    /// Reloads the current scene by name. It is used after the hidden settings toggles so that the
    /// new PlayerPrefs values take effect.
    /// </summary>
    void reloadLevel() {
        Application.LoadLevel(Application.loadedLevelName);
    }
    /// <summary>
    /// Keeps the camera inside the xMin..xMax and zMin..zMax bounds. Height (y) is not changed.
    /// </summary>
    void clampCamPos() {
        Vector3 pos = this.mainCam.transform.position;
        this.mainCam.transform.position = new Vector3(Mathf.Clamp(pos.x, xMin, xMax), pos.y, Mathf.Clamp(pos.z, zMin, zMax));
    }
    /// <summary>
    /// Plays a one-shot clip unless sound is muted. Volume fades linearly between 20 and 120 units
    /// from the camera. For example, at a distance of 70 the factor is (100-50)/100 = 0.5, so
    /// volume is halved. At 120 or more the volume is 0 and nothing plays.
    /// </summary>
    public void PlayClipAtPoint(AudioClip ac, Vector3 pos, float vol = 1.0f, bool force = true){
        if (!isMuted) {
            if (this.mainCam != null) {
                float dist = Vector3.Distance(pos, this.mainCam.transform.position);
                if (dist > 20) {
                    float distFallOff = (100-(dist-20))/100.0f;
                    distFallOff = Mathf.Clamp01(distFallOff);
                    vol = Mathf.Lerp(0,vol,distFallOff);
                }
            }
            if (vol > 0 && ac) {
                // Counts each clip that actually plays.
                soundsPlayedRolling++;
                AudioSource.PlayClipAtPoint(ac, pos, vol);
            }
        }
    }
    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable ties input handling to the enabled state and
    /// avoids adding the same handler twice.
    /// </summary>
    void OnEnable() {
        Gesture.onMouse1UpE += Pressed;
        Gesture.onDraggingE += dragging;
    }
    void OnDisable() {
        Gesture.onMouse1UpE -= Pressed;
        Gesture.onDraggingE -= dragging;
    }
	
    /// <summary>
    /// Finds the player's spawn depth for a tap. Starting from zMin, it takes the furthest team-1
    /// spawn point lying behind the tapped z and not being captured, then adds 6 (Showdown) or 4
    /// (WarShowdown). For example, with spawn points at z 10 and 40 in Showdown, a tap at z 50
    /// gives 46 and a tap at z 30 gives 16. If no spawn point qualifies, or in other modes, the
    /// result is zMin.
    /// </summary>
    float findSpawnZForPos(Vector3 pos){
        float result = zMin;
        foreach (GameUnit unit in GameUnit.mList) {
            GameShip ship = (GameShip)unit;
            if (ship && ship.mCtrl && ship.mCtrl.spawnPoint && ship.team == 1 && !ship.beingCaptured) {
                if (pos.z > ship.transform.position.z) {
                    if (result < ship.transform.position.z) {
                        if (whichGame == WhichGame.Showdown) {
                            result = ship.transform.position.z + 6;
                        }else if (whichGame == WhichGame.WarShowdown) {
                            result = ship.transform.position.z + 4;
                        }
                        
                    }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Finds the AI's spawn depth: the lowest z-6 among team-2 spawn points not being captured.
    /// When spawnHint is set, only points whose z-6 lies beyond the hint count. It then counts
    /// non-team-2 units more than 10 past that line, with buildings counting twice and taking over
    /// as targetBehindFronLineAI. A count over 1 moves the spawn to zMax. For example, with an AI
    /// spawn point at z 80 the line is 74; a lone player ship at z 90 leaves it at 74, but a player
    /// building there counts 2 and moves it to zMax.
    /// </summary>
    float findSpawnZForAI(GameObject spawnHint){
        targetBehindFronLineAI = null;
        float result = zMax;
        foreach (GameUnit unit in GameUnit.mList) {
            GameShip ship = (GameShip)unit;
            if (ship && ship.mCtrl && ship.mCtrl.spawnPoint && ship.team == 2 && !ship.beingCaptured) {
                if (result > ship.transform.position.z-6) {
                    if (spawnHint == null || spawnHint.transform.position.z < ship.transform.position.z - 6) {
                        result = ship.transform.position.z-6;
                    }
                }
            }
        }
        int count = 0;
        foreach (GameUnit unit in GameUnit.mList) {
            GameShip ship = (GameShip)unit;
            if (ship.team != 2) {
                if (ship.transform.position.z>result+10) {
                    count++;
                    if (targetBehindFronLineAI == null) {
                        targetBehindFronLineAI = ship;
                    }
                    if (ship.mCtrl.unitType == "building"){
                        count++;
                        targetBehindFronLineAI = ship;
                    }
                }
                
            }
        }
        if (count > 1) {
            result = zMax;
        }
        return result;
    }
	
    /// <summary>
    /// WarShowdown version of findSpawnZForAI. It first chooses aiTarget, and the spawn line only
    /// moves toward a spawn point that has aiTarget lying below its z+6. With no aiTarget, the
    /// result stays zMax until the count rule below.
    /// </summary>
    float findSpawnZForAIWarSD(GameObject spawnHint){
        
        targetBehindFronLineAI = null;
        float result = zMax;
        int count = 0;
        GameShip targetShipBehindLine = null;
        // Starting at -10 means units at z -10 or lower are never picked as the target.
        float targetShipBehindLine_MaxZ = -10;

        


        foreach (GameUnit unit in GameUnit.mList) {
            GameShip ship = (GameShip)unit;
            if (ship.team != 2) {
                // The target is chosen only when the "newDifficulty" preference is above 2 (the
                // default is 3). At lower settings aiTarget ends up null.
                if (PlayerPrefs.GetInt("newDifficulty", 3) > 2)
                {
                    if (ship.mCtrl.rewardForCapture > 0)
                    {
                        if (ship.transform.position.z > targetShipBehindLine_MaxZ)
                        {
                            targetShipBehindLine = ship;
                            targetShipBehindLine_MaxZ = ship.transform.position.z;
                        }
                    }
                    if (ship.mCtrl.baseEnergyGenRate > 0)
                    {
                        if (ship.transform.position.z > targetShipBehindLine_MaxZ)
                        {
                            targetShipBehindLine = ship;
                            targetShipBehindLine_MaxZ = ship.transform.position.z;
                        }
                    }
                    if (ship.mCtrl.spawnPoint)
                    {
                        if (ship.transform.position.z > targetShipBehindLine_MaxZ)
                        {
                            targetShipBehindLine = ship;
                            targetShipBehindLine_MaxZ = ship.transform.position.z;
                        }
                    }
                    // Stationary units with range over 35 score their z plus 50. For example, a
                    // turret at z 20 scores 70 and beats a mobile unit at z 60. Units that match
                    // none of these checks are never chosen.
                    if (ship.mCtrl.maxFireRange > 35 && !ship.mCtrl.canMove)
                    {
                        if (ship.transform.position.z + 50 > targetShipBehindLine_MaxZ)
                        {
                            targetShipBehindLine = ship;
                            targetShipBehindLine_MaxZ = ship.transform.position.z + 50;
                        }
                    }
                    if (ship.mCtrl.canMove)
                    {
                        if (ship.transform.position.z > targetShipBehindLine_MaxZ)
                        {
                            targetShipBehindLine = ship;
                            targetShipBehindLine_MaxZ = ship.transform.position.z;
                        }
                    }
                }
            }
        }
        if (targetShipBehindLine!=null)
        {
            aiTarget = targetShipBehindLine.mCtrl;
        }
        else {
            aiTarget = null;
        }

        
        foreach (GameUnit unit in GameUnit.mList) {
            GameShip ship = (GameShip)unit;
            if (ship && ship.mCtrl && ship.mCtrl.spawnPoint && ship.team == 2 && !ship.beingCaptured) {
                if (result > ship.transform.position.z-6) {
                    if (spawnHint == null || spawnHint.transform.position.z < ship.transform.position.z - 6) {
                        if (aiTarget) {
                            if (aiTarget.transform.position.z < ship.transform.position.z + 6)
                            {
                                result = ship.transform.position.z - 6;
                            }
                        }
                        
                    }
                }
            }
        }
        // Player units more than 10 past the spawn line just found count as behind it.
        foreach (GameUnit unit in GameUnit.mList) {
            GameShip ship = (GameShip)unit;
            if (ship.team != 2) {
                if (ship.transform.position.z>result+10) {
                    count++;
                    if (targetBehindFronLineAI == null) {
                        targetBehindFronLineAI = ship;
                    }
                    if (ship.mCtrl.unitType == "building") {
                        count++;
                        targetBehindFronLineAI = ship;
                    }
                }
            }
        }

        // As in findSpawnZForAI, two or more counts (one building, or two other units) past the
        // line move the spawn back to zMax.
        if (count > 1) {
            result = zMax;
        }
        return result;
    }
    /// <summary>
    /// Gesture tap events carry a Tap; only its screen position is used.
    /// </summary>
    void Pressed(Tap tap){
        Pressed(tap.pos);
    }
    /// <summary>
    /// Handles a release or tap. Taps are dropped within 0.1 s of the last tap or a pause. The
    /// release that ends a drag only clears the drag state. In the settings panel, hidden edge
    /// sequences toggle preferences. Otherwise the hit unit is tapped, selected units get a move
    /// order, or a ship is spawned.
    /// </summary>
    void Pressed(Vector2 pos){
        if (timeSinceTap<0.1f) return;
        if (timeSincePause < 0.1) return;
        // The timer is reset before the drag check, so a drag release also starts the 0.1 s
        // debounce.
        timeSinceTap = 0;
        if (dragStarted) {
            dragStarted = false;
            cancelTap = false;
            return;
        }
        // Taps that alternate between the left 100 px and the right 100 px, left first, build a
        // count. Any other tap resets it. The 21st matching tap toggles "debugMode" and reloads
        // the level. The bottom and top 100 px work the same way for "forceNonTrial".
        if (inSettingsPanel) {
            if (pos.x < 100 && lastTapSeq == 0) {
                lastTapSeq = 1;
                tapSeqLen++;
            } else if (pos.x > Screen.width - 100 && lastTapSeq == 1) {
                lastTapSeq = 0;
                tapSeqLen++;
            } else {
                tapSeqLen = 0;
            }
            if (tapSeqLen > 20) {
                if (PlayerPrefs.GetInt("debugMode", 0) == 1) {
                    PlayerPrefs.SetInt("debugMode", 0);
                } else {
                    PlayerPrefs.SetInt("debugMode", 1);
                }
                reloadLevel();
            }
            if (pos.y < 100 && lastTapSeq2 == 0) {
                lastTapSeq2 = 1;
                tapSeqLen2++;
            } else if (pos.y > Screen.height - 100 && lastTapSeq2 == 1) {
                lastTapSeq2 = 0;
                tapSeqLen2++;
            } else {
                tapSeqLen2 = 0;
            }
            if (tapSeqLen2 > 20) {
                if (PlayerPrefs.GetInt("forceNonTrial", 0) == 1) {
                    PlayerPrefs.SetInt("forceNonTrial", 0);
                } else {
                    PlayerPrefs.SetInt("forceNonTrial", 1);
                }
                reloadLevel();
            }
        }
        
        // Only levelType 1 accepts play taps. A time scale under 0.05 blocks them too.
        if (conf.levelType != 1) return;
        if (Time.timeScale<0.05f) return;
        dragStarted = false;
        // cancelTap is set by dragging() after more than 40 px of travel, so a long drag does not
        // spawn on release.
        if (cancelTap) {
            cancelTap = false;
            return;
        }
        // A spawn within the last 0.2 s blocks the tap.
        if (timeSinceSpawn1 < 0.2) return;
            float base_ship_x = 0;
        RaycastHit hit = new RaycastHit();
        Ray ray = Camera.main.ScreenPointToRay(pos);
        Debug.DrawLine(ray.origin, ray.origin + ray.direction * 10f + Vector3.right * 0.5f, Color.red, 2f, false);
        // The GameShip is looked for on the hit collider, then on its root object, then on its
        // direct parent.
        if (Physics.Raycast(ray, out hit)) {
            GameShip hitShip = hit.collider.gameObject.GetComponent<GameShip>();
            if (!hitShip)hitShip = hit.collider.transform.root.gameObject.GetComponent<GameShip>();
            if (!hitShip && hit.collider.transform.parent)
            {
                hitShip = hit.collider.transform.parent.gameObject.GetComponent<GameShip>();
            }
            
            // A collider whose name contains "Plane", "Ground" or "Launch" counts as a surface
            // that ships can spawn on.
            int indexOfPlane = hit.collider.gameObject.name.IndexOf("Plane");
            if (indexOfPlane == -1) indexOfPlane = hit.collider.gameObject.name.IndexOf("Ground");
            if (indexOfPlane == -1) indexOfPlane = hit.collider.gameObject.name.IndexOf("Launch");
			
			// Tapping a unit sends it the "tapped" message. In WarShowdown it also goes to
			// unitTapped for selection, and no spawn happens.
			if (hitShip && hitShip.enabled) {
                hitShip.gameObject.SendMessage("tapped");
				
                if (whichGame == WhichGame.WarShowdown) {
                    unitTapped(hitShip.mCtrl);
                    
                }
            } else {
                // In PvA any hit surface is accepted, so the name checks do not apply there.
                if (indexOfPlane >= 0 || (whichGame == WhichGame.PvA)) {
                    base_ship_x = Mathf.Clamp(hit.point.x,xMin,xMax);
                    // In WarShowdown, when units are selected, a ground tap is a move order and
                    // nothing spawns.
                    if (whichGame == WhichGame.WarShowdown && selectedUnits.Count > 0) {
                        sendSelectedUnitsTo(hit.point);
                        return;
                    }
                    // Showdown modes use the spawn-line depth from findSpawnZForPos with the
                    // clamped tap x. PvA uses the tapped point itself, clamped and snapped to a
                    // grid of 5.
                    float spawn_z1 = findSpawnZForPos(hit.point);
                    if (whichGame == WhichGame.PvA) {
                        spawn_z1 = Mathf.Clamp (hit.point.z, zMin, zMax);
                        base_ship_x = roundToMultiple(base_ship_x, 5);
                        spawn_z1 = roundToMultiple(spawn_z1, 5);
                    }
                    // The unclamped hit x is tested here, so taps more than 2 units left of xMin
                    // never spawn. In PvA, taps within 100 px of the screen's lower edge (pos.y <
                    // 100) are also ignored.
                    if (hit.point.x >= xMin-2) {
                        if (whichGame == WhichGame.PvA && pos.y < 100) {
                            return;
                        }
                        // Spawns always use a fixed height of -4.
                        spawnShip (new Vector3 (base_ship_x, -4, spawn_z1));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Rounds to the nearest multiple of mult, with exact halves going toward zero. With mult 5: 7
    /// becomes 5, 7.5 becomes 5, 12 becomes 10, -7 becomes -5, and anything from -2.5 to 2.5
    /// becomes 0.
    /// </summary>
    float roundToMultiple(float n, float mult){
        if (n > mult*0.5f) {
            n -= mult*0.5f;
            return Mathf.Ceil (n / mult) * mult; //return round up;
        } else if (n < -mult*0.5f){
            n += mult*0.5f;
            return Mathf.Floor (n / mult) * mult; //return round down;
        } else {
            return 0;
        }
    }
    /// <summary>
    /// Draws the drag selection as a closed rectangle. Its five points go from the start corner
    /// round to the end corner and back to the start to close it. The Vectrosity line is created
    /// once and then reused with new points.
    /// </summary>
    void updateSelectLine() {
        Vector2[] points = new Vector2[5];
        points[0] = dragStartPos2d;
        points[1] = new Vector2(dragEndPos2d.x, dragStartPos2d.y);
        points[2] = dragEndPos2d;
        points[3] = new Vector2(dragStartPos2d.x, dragEndPos2d.y);
        points[4] = dragStartPos2d;
        
        if (selectLine == null) {
            selectLine = VectorLine.SetLine(Color.white, points);
        }
        selectLine.lineWidth = 5f;
        selectLine.points2 = points;
        selectLine.active = true;
        selectLine.Draw();
    }
    /// <summary>
    /// In WarShowdown, records the drag's start and current screen points for the selection box. In
    /// every mode it adds up drag distance and, for level types other than 0, pans the camera and
    /// feeds the tutorial drag hooks.
    /// </summary>
    void dragging(DragInfo dragInfo){
        if (whichGame == WhichGame.WarShowdown) {
            if (!dragStarted) {
                dragStarted = true;
                totalDragDist = 0;
                dragStartPos2d = dragInfo.pos;
            }
            dragEndPos2d = dragInfo.pos;
        }
        
        totalDragDist += dragInfo.delta.magnitude;
        if (!this.mainCam) return;
        if (conf.levelType == 0) {
            return;
        }
        // A right-mouse drag under mouse input draws the selection box instead of panning.
        if (useMouseInput && whichGame == WhichGame.WarShowdown && Input.GetMouseButton(1)) {
            updateSelectLine();
            return;
        }
        // Past 40 px of total travel, the tap at the end of this drag is cancelled in Pressed.
        if (totalDragDist > 40) {
            cancelTap = true;
            
        }
        // The camera moves against the finger, scaled by 1080/Screen.height so a drag across the
        // same share of the screen pans the same distance at any resolution. For example, a 10 px
        // drag on a 540 px-high screen moves 2 units.
        float zPos = this.mainCam.transform.position.z-dragInfo.delta.y*0.1f*(1080f/Screen.height);

        float xPos = this.mainCam.transform.position.x-dragInfo.delta.x*0.1f*(1080f/Screen.height);

        this.mainCam.transform.position = new Vector3 (xPos, this.mainCam.transform.position.y, zPos);
        clampCamPos();
        // Tutorial hooks: at step 3, a drag with negative delta.y advances the tutorial; at step
        // 4, an opposite drag schedules the next step in 0.75 s; at step 13, a camera z within 18
        // of zMax advances it. zPos is tested before clamping.
        if (tutorialStep > 0) {
            if (tutorialStep == 3 && dragInfo.delta.y < 0){
                nextTutorialStep();
            }
            else if (tutorialStep == 4 && dragInfo.delta.y > 0){
                timeUntilNextTutorialStep = 0.75f;
            }
            else if (tutorialStep == 13 && zPos > zMax - 18f) {
                nextTutorialStep();
            }
        }
        camMovedFramesAgo = 0;
    }
    /// <summary>
    /// Counts the living units (health.x &gt; 0) of unitType "ship" on the given team. Null or
    /// destroyed entries, non-GameShip units and units without a controller are skipped.
    /// </summary>
    int numShipsOnTeam(int team){
        int numShips = 0;
        foreach (GameUnit unit in GameUnit.mList) {
            if (unit == null || unit.transform == null) {
                continue;
            }
            if (unit.health.x <= 0) {
                continue;
            }
            if (unit is GameShip ship && ship.mCtrl != null && ship.mCtrl.unitType == "ship") {
                if (ship.team != team) continue;
                numShips++;
            }
        }
        return numShips;
    }
    /// <summary>
    /// Rebuilds every team's income from zero. Each producing unit that is not being captured and
    /// not neutral (team 0) adds to slot team-1, and goldBuffed units count 1.5 times. For example,
    /// two towns at rate 2, one of them buffed, give 2*1.5+2 = 5.
    /// </summary>
    void updateEnergyGenRates(){
        for (int i =0 ; i<maxTeams ; i++) {
            energyRate[i] = 0;
        }
        
        if (whichGame == WhichGame.PvA) {
            // In PvA the player's income starts from a base rate, and towns are scaled by
            // townGenRate.
            energyRate[0] = GamePvA.s_GamePvA.initialGoldGen;
            foreach (GameUnit unit in GameUnit.mList) {
                GameShip ship = (GameShip)unit;
                if (ship.energyGenRate > 0 && !ship.beingCaptured && ship.mCtrl != null && ship.team > 0) {
                    if (ship.mCtrl.goldBuffed) {
                        energyRate[ship.team-1] += ship.energyGenRate* 1.5f * GamePvA.s_GamePvA.townGenRate;
                    }else{
                        energyRate[ship.team-1] += ship.energyGenRate * GamePvA.s_GamePvA.townGenRate;
                    }
                }
                
            }
            // This replaces team 2's summed town income, so in PvA the alien rate depends only on
            // the initial rate plus levelTime times the time factor.
            energyRate[1] = GamePvA.s_GamePvA.alienInitialGoldRate+levelTime*GamePvA.s_GamePvA.alienGoldRateTimeFactor;
        }
        else if (whichGame == WhichGame.Showdown || whichGame == WhichGame.WarShowdown) {
            foreach (GameUnit unit in GameUnit.mList) {
                GameShip ship = (GameShip)unit;
                if (ship.energyGenRate > 0 && !ship.beingCaptured && ship.mCtrl != null && ship.team > 0) {
                    if (ship.mCtrl.goldBuffed) {
                        energyRate[ship.team-1] += ship.energyGenRate*1.5f;
                    }else{
                        energyRate[ship.team-1] += ship.energyGenRate;
                    }
                }
                
            }
            // In the Showdown modes only team 2's total is scaled by AIScaleFactor.
            energyRate[1] *= AIScaleFactor;
        }

    }
}
