/*
 * Creates units for the player (team 1) and the AI (team 2) in three game modes chosen by
 * whichGame: PvA, WarShowdown and SpaceEmpire. energy[0] holds the player's resource and energy[1]
 * the AI's. spawnShip spends player energy on the selected unit type. runAI scans GameUnit.mList
 * to pick a target x, then calls spawnShip2 or spawnShipEnemyPvA, which reset timeSinceSpawn2;
 * runAI reads that timer as its spawn cooldown. Shared helpers add spawn effects, launch markers,
 * notifications and health labels, and fireGodShot hands a tweened cannonball to godShotHit when
 * the tween completes.
 */
using UnityEngine;

public partial class GameScript : MonoBehaviour {

	/// <summary>
	/// Places a player unit at pos. The tutorial checks run first, so a spawn attempt at step 6 or
	/// 16 advances the tutorial even if no unit is then created.
	/// </summary>
	private void spawnShip(Vector3 pos) {
		if (tutorialStep == 6) {
			nextTutorialStep();
		}
		if (tutorialStep == 16) {
			nextTutorialStep();
		}

		if (tutorialStep == 9) {
			return; //can't spawn in this tutorial step
		}

		// The cap check uses "more than", so it refuses only once the team already holds more than
		// maxShipsPerTeam units.
		if (numShipsOnTeam(1) > maxShipsPerTeam) {
			if (whichGame == WhichGame.SpaceEmpire) {
				showNotification("Max Ships");
			} else {
				showNotification("Max Units");
			}
			return;
		}

		Transform newShip;
		if (whichGame == WhichGame.PvA) {
			if (activeUnitType == "attack") {
				return;
			} else {

				//check buidling blocking (close)
				
				
				float cost = 0;
				// This runs before any energy check. If it replaces one of the player's own units,
				// the 50 refund lands first. For example, with 60 energy and "pirate1" selected,
				// the refund raises energy to 110 and the 100-cost unit is then affordable.
				bool okToSpawn = canSpawnAtPosPvA(pos);

				if (okToSpawn) {
					if (activeUnitType == "pirate1") {
						if (energy[0] < 100) {
							return;
						}
						// pirate1, pirate2 and town each cost 100 and rock costs 40. The two
						// pirate types differ only in rotation and cannon aiming width.
						cost = 100;
						newShip = (Transform)Instantiate(ShipPrefab1);
						newShip.rotation = Quaternion.Euler(0, 90, 0);
						newShip.gameObject.GetComponent<ShipController>().setCannonType(Cannon.CannonTypeAiming.veryNarrowCannonball, Cannon.CannonTypeVisual.cannonball);

					} else if (activeUnitType == "pirate2") {
						if (energy[0] < 100) {
							return;
						}
						cost = 100;
						newShip = (Transform)Instantiate(ShipPrefab1);
						newShip.rotation = Quaternion.Euler(0, 0, 0);
						newShip.gameObject.GetComponent<ShipController>().setCannonType(Cannon.CannonTypeAiming.narrowCannonball, Cannon.CannonTypeVisual.cannonball);
					
					} else if (activeUnitType == "town") {
						if (energy[0] < 100) {
							return;
						}
						cost = 100;
						newShip = (Transform)Instantiate(GamePvA.s_GamePvA.goldGen);
						newShip.rotation = Quaternion.Euler(0, 0, 0);
						// Towns and rocks are placed at ground height, while pirates keep the y
						// they were given.
						pos.y = 0;
					
					} else if (activeUnitType == "rock") {
						if (energy[0] < 40) {
							return;
						}
						cost = 40;
						newShip = (Transform)Instantiate(GamePvA.s_GamePvA.blocking);
						newShip.rotation = Quaternion.Euler(0, 0, 0);
						pos.y = 0;
					} else {
						newShip = null; // should never get here
					}
					if (newShip != null) {
						energy[0] -= cost;
						timeSinceSpawn1 = 0;
						newShip.position = pos;
						// Placed PvA units are made stationary.
						newShip.gameObject.GetComponent<ShipController>().canMove = false;

					}
				}
			}
		} else if (whichGame == WhichGame.WarShowdown) {
			// Below 80 energy nothing happens. A spawn also needs at least 100 (next check) and at
			// least the unit's own cost.
			if (energy[0] < 80) {
				return;
			}

			float costMultiFactor = 1;
			// Level 2 (hero) units cost heroCostFactor (4) times as much. For example, a base cost
			// of 50 becomes 200.
			if (activeUnitLevel == 2) {
				costMultiFactor = heroCostFactor;
			}
			if (energy[0] >= 100) {
				Transform unitPrefab = null;
				float unitCost = 0;
				if (activeUnitType == "infantry") {
					// unitCosts is indexed in this order: infantry 0, sniper 1, grenadier 2,
					// chopper 3, tank 4, mortarTank 5. spawnShip2 uses the same indices.
					unitCost = unitCosts[0] * costMultiFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitGuy;
				} 
				if (activeUnitType == "sniper") {
					unitCost = unitCosts[1] * costMultiFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitGirl;
				} 
				if (activeUnitType == "grenadier") {
					unitCost = unitCosts[2] * costMultiFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitGrenadier;
				} 
				if (activeUnitType == "chopper") {
					unitCost = unitCosts[3] * costMultiFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitChopper;
				} 
				if (activeUnitType == "tank") {
					unitCost = unitCosts[4] * costMultiFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitTank;
				} 
				if (activeUnitType == "mortarTank") {
					unitCost = unitCosts[5] * costMultiFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitMortarTank;
				}
				// An unrecognised unit type leaves unitCost at 0, so nothing is spawned and no
				// energy is spent.
				if (unitCost != 0) {
					if (energy[0] >= unitCost) {
						timeSinceSpawn1 = 0;
						showNotification("-" + (int)unitCost);
						energy[0] -=unitCost;
						newShip = (Transform)Instantiate(unitPrefab);

						newShip.position = pos;
						
						addLaunchIndicator(pos.x);
						// The effect is raised 4 units above the spawn point. setTeam is broadcast
						// before preStart so the unit knows its side when it starts up.
						addSpawnShipFX(pos + Vector3.up * 4, newShip.GetComponent<ShipController>());
                        newShip.BroadcastMessage("setTeam", 1, SendMessageOptions.DontRequireReceiver);
                        newShip.SendMessage("preStart", SendMessageOptions.DontRequireReceiver);
						if (activeUnitLevel == 2) {
							newShip.BroadcastMessage("setLevel", 2);
							showHint("HeroUnitRecruited","Hero units (shown with a star) fire\n more rapidly, have more health, and\ncapture faster than normal units");
						}

					}
				}
			}

		}
		else if (whichGame == WhichGame.SpaceEmpire) {

			if (energy[0] < 100) {
				return;
			}
			// With 500 or more energy the player always gets the big ship for 500. Otherwise the
			// small ship costs 100; for example, 499 energy buys a small ship and leaves 399.
			if (energy[0] >= 500) {
				showNotification("-500");
				energy[0] -= 500;
				timeSinceSpawn1 = 0;
				newShip = (Transform)Instantiate(ShipPrefabBig1);
				newShip.position = pos;
			} else {
				showNotification("-100");
				energy[0] -= 100;
				timeSinceSpawn1 = 0;
				newShip = (Transform)Instantiate(ShipPrefab1);
				newShip.position = pos;
            }
            addLaunchIndicator(pos.x);
			addSpawnShipFX(pos, newShip.GetComponent<ShipController>());
		}

	}



	/// <summary>
	/// A new notification replaces any visible text and restarts the 2-second hide timer.
	/// </summary>
	public void showNotification(string text) {
		notificationLabel.text = text;
		timeUntilHideNotifitcationLabel = 2f;
	}

	/// <summary>
	/// Plays the spawn effect and sound at pos. Callers pass the position they want the effect at,
	/// which may differ from the unit's own position.
	/// </summary>
	void addSpawnShipFX(Vector3 pos, ShipController ship) {
		Instantiate(SpawnShipFX, pos, Quaternion.identity);
		PlayClipAtPoint(audioSpawnShip, pos);
	}

	/// <summary>
	/// The first live unit within 6 world units of pos decides the result. A team-1 unit is removed
	/// (together with its HP label if it is a building), 50 energy is refunded, and the spot is
	/// allowed, so placing on your own unit replaces it. A team-2 unit blocks the spot. If no unit
	/// is in range, the spot is allowed.
	/// </summary>
	private bool canSpawnAtPosPvA(Vector3 pos) {
		foreach (GameShip gobj in GameUnit.mList) {
			
			if ((gobj != null) && gobj.mCtrl != null &&
				Vector3.Distance(pos ,gobj.transform.position) < 6) {
				if (gobj.team == 1) {
					if (gobj.mCtrl.unitType == "building") {
						Destroy(gobj.mCtrl.labelHp);
					}
					GameObject.Destroy(gobj.gameObject);
					energy[0] += 50;
					return true;

				}
				else if (gobj.team == 2) {
					return false;
				}
			}
			 
		}
		return true;
	}

	/// <summary>
	/// The cannonball starts at a fixed point and flies in a straight line at speed 80 toward where
	/// the ship is at call time, not following it. When the tween ends, iTween calls godShotHit on
	/// this object and passes the cannonball.
	/// </summary>
	public void fireGodShot(ShipController ship) {
		Transform cannonBall = (Transform)Instantiate(GamePvA.s_GamePvA.cannonBallBig, new Vector3(0, 0, -1.6f), Quaternion.identity);
		cannonBall.GetComponent<CannonBallSpecial>().target = ship.transform;
		iTween.MoveTo(cannonBall.gameObject, iTween.Hash(
			"x", ship.transform.position.x,
			"y", ship.transform.position.y,
			"z", ship.transform.position.z,
			"easeType", "linear",
			"loopType", "none",
			"delay", 0,
			"speed", 80f,
			"oncomplete", "godShotHit",
			"oncompleteparams", cannonBall,
			"oncompletetarget", gameObject));
	}

	public void godShotHit(Transform cannonBall) {
		// Damage is applied only if the target still exists when the ball arrives. Either way the
		// ball is always destroyed.
		if (cannonBall.GetComponent<CannonBallSpecial>().target) {
			cannonBall.GetComponent<CannonBallSpecial>().target.GetComponent<GameShip>().ApplyDamage(7f * GamePvA.s_GamePvA.bigCannonDamageFactor, null);
			Instantiate(GamePvA.s_GamePvA.gooSplashSmall, cannonBall.transform.position, Quaternion.identity);
		}
		Destroy(cannonBall.gameObject);
	}

	/// <summary>
	/// Called for the AI side. In SpaceEmpire and WarShowdown it chooses an x to attack and may
	/// spend energy on upgrades. In PvA it only attempts one enemy spawn.
	/// </summary>
	private void runAI() {
		// determine which enemies to attack
		if (whichGame == WhichGame.SpaceEmpire) {
			float attackVulnerableStrX = -1;
			float target1StrX = -1;
			int aiBaseCount = 0;
			
			float ignoreTargetRand = 0.25f;
			// One pass over every unit. Several outcomes keep the last match, not the best:
			// attackVulnerableStrX is the last building beyond zMax attacked within 4 seconds or
			// being captured, and target1StrX is the last player building seen.
			foreach (GameShip gobj in GameUnit.mList) {
				if ((gobj != null) && gobj.mCtrl != null) {
					if (gobj.mCtrl.unitType == "building") {
						if (gobj.transform.position.z > zMax) {
							if (gobj.mCtrl.timeSinceAttacked < 4 || gobj.beingCaptured) {
								attackVulnerableStrX = gobj.transform.position.x;
							}
						}
					}
					if (gobj.mCtrl.unitType == "building" && gobj.team == 1) {
						aiBaseCount ++; 
						target1StrX = gobj.transform.position.x;
					}
					// Upgrades happen only above 200 AI energy and when that energy exceeds
					// levelTime*1.75 or 700. Each AI building that has not been attacked for 7
					// seconds then has a 5% chance per call, followed by a further random gate.
					if (gobj.mCtrl.unitType == "building" && energy[1] > 200) {
						if (energy[1] > levelTime*1.75f || energy[1] > 700) {
							if (gobj.team == 2 && Random.Range(0, 1f) < 0.05 && gobj.mCtrl.timeSinceAttacked > 7) {
								if (gobj.energyGenRate > 0 && gobj.transform.position.z > zMax || 
									(gobj.energyGenRate > 0 && Random.Range(0,1f) < 0.6f  || Random.Range(0,1f) < 0.35f)) {
									gobj.mCtrl.upgradeAIBuilding();
								}
							}
						}
					}
					
					// While aiStratId is 1, the AI tries to upgrade its buildings beyond z 60. The
					// first success sets aiStratId back to 0, and until then runAI returns before
					// its normal spawn.
					if (aiStratId == 1 && gobj.mCtrl.unitType == "building") {
						if (gobj.transform.position.z > 60 && gobj.team == 2) {
							if (gobj.mCtrl.upgradeAIBuilding()) {
								aiStratId = 0;
							}
						}
					}
				}
			}
			GameObject spawn = null;
			// The first two AI launches come from the scene objects AISpawn1 and AISpawn2. After
			// that, spawn is null and the target-x logic chooses the spawn point.
			if (numAiShipsLaunched == 0) {
				spawn = GameObject.Find("AISpawn1");
			} else if (numAiShipsLaunched == 1){
				spawn = GameObject.Find("AISpawn2");
			}
			
			float spawnZ = findSpawnZForAI(spawn);
			if (targetBehindFronLineAI != null) {
				target1StrX = targetBehindFronLineAI.transform.position.x;
				ignoreTargetRand = 0.8f;
			}
			
			// Applied after targetBehindFronLineAI, so a block in the last 3 seconds takes
			// priority over that target.
			if (AIBlockedLastTime < 3) {
				target1StrX = AIBlockedBy.transform.position.x;
				ignoreTargetRand = 0.75f;
			}

			//spawn
			if (attackVulnerableStrX != -1 && timeSinceSpawn2 > 2) {
				spawnShip2(attackVulnerableStrX + Random.Range(-3f, 3f), zMax);
			}
			if (aiStratId == 1) {
				return; //hold off till we can one sho the tower
			}

			// The regular spawn needs energy above levelTime*2.25 or above 600. For example, at
			// levelTime 200 the threshold is 450, so 460 energy sends a ship once 1.5 seconds have
			// passed since the last spawn.
			if (energy[1] > levelTime*2.25f || energy[1] > 600)
			{
				if (timeSinceSpawn2 > 1.5f) {

					if (spawn) {
						spawnShip2(spawn.transform.position.x, spawnZ);
					} else {
						if (target1StrX != -1) {
							// When the player has exactly one building, the AI always aims at it.
							// Otherwise it aims there with probability ignoreTargetRand (0.25 by
							// default, raised by the overrides above) and picks a random x the
							// rest of the time.
							if (aiBaseCount == 1 || Random.Range(0,1f) < ignoreTargetRand) {
								//attack the base
								spawnShip2(target1StrX + Random.Range(-3f, 3f), spawnZ);
							} else {
								//go for a different enemy
								spawnShip2(Random.Range(-conf.xRange, conf.xRange), spawnZ);
							}
						} else {
							//go for a different enemy
							spawnShip2(Random.Range(-conf.xRange, conf.xRange), spawnZ);

						}
					}
					
					
				}
			}
		}
		else if (whichGame == WhichGame.WarShowdown) {

			// Same flow as SpaceEmpire, with a 2.5% upgrade chance, a 1500 energy limit for
			// upgrades, an extra aiTarget override and its own send threshold.
			float attackVulnerableStrX = -1;
			float target1StrX = -1;
			int aiBaseCount = 0;
			
			float ignoreTargetRand = 0.25f;
			foreach (GameShip gobj in GameUnit.mList) {
				if ((gobj != null) && gobj.mCtrl != null) {
					if (gobj.mCtrl.unitType == "building") {
						if (gobj.transform.position.z > zMax) {
							if (gobj.mCtrl.timeSinceAttacked < 4 || gobj.beingCaptured) {
								attackVulnerableStrX = gobj.transform.position.x;
							}
						}
					}
					if (gobj.mCtrl.unitType == "building" && gobj.team == 1) {
						aiBaseCount ++; 
						target1StrX = gobj.transform.position.x;
					}
                    float upgradeChance = 0.025f;

                    if (energy[1] > 200) {
						if (energy[1] > levelTime*1.75f || energy[1] > 1500) {
							if (gobj.team == 2 && Random.Range(0, 1f) < upgradeChance && gobj.mCtrl.timeSinceAttacked > 7) {
								if (gobj.energyGenRate > 0 && gobj.transform.position.z > zMax || 
									(gobj.energyGenRate > 0 && Random.Range(0,1f) < 0.6f  || Random.Range(0,1f) < 0.35f)) {
									gobj.mCtrl.upgradeAIBuilding();
								}
							}
						}
					}

					if (aiStratId == 1 && gobj.mCtrl.unitType == "building") {
						if (gobj.transform.position.z > 60 && gobj.team == 2) {
							if (gobj.mCtrl.upgradeAIBuilding()) {
								aiStratId = 0;
							}
						}
					}
				}
			}
			GameObject spawn = null;
			if (numAiShipsLaunched == 0) {
				spawn = GameObject.Find("AISpawn1");
			} else if (numAiShipsLaunched == 1){
				spawn = GameObject.Find("AISpawn2");
			}
			
			float spawnZ = findSpawnZForAIWarSD(spawn);
			if (targetBehindFronLineAI != null) {
				target1StrX = targetBehindFronLineAI.transform.position.x;
				ignoreTargetRand = 0.8f;
			}
			// Only at difficulty above 2; the stored difficulty defaults to 3 when unset.
			if (aiTarget != null && PlayerPrefs.GetInt ("newDifficulty", 3) > 2) {
				target1StrX = aiTarget.transform.position.x;
				ignoreTargetRand = 0.9f;
				// Without braces, the inner check depends on this one. Against a target whose
				// range exceeds 25, the AI skips the whole call while its energy is below 210,
				// provided more than 5 seconds have passed since its last spawn.
				if (aiTarget.maxFireRange > 25)
				if (energy[1] < 210 && timeSinceSpawn2 > 5) {
					return;
				}
			}
			
			if (AIBlockedLastTime < 3) {
				target1StrX = AIBlockedBy.transform.position.x;
				ignoreTargetRand = 0.75f;
			}

			//spawn
			if (attackVulnerableStrX != -1 && timeSinceSpawn2 > 2) {
				spawnShip2(attackVulnerableStrX + Random.Range(-3f, 3f), zMax);
			}
			if (aiStratId == 1) {
				return; //hold off till we can one sho the tower
			}
			// At difficulty 2 the threshold is levelTime*1.75+100; for example, at levelTime 100
			// it is 275 instead of 225. Holding more energy than a hero mortar tank costs also
			// triggers a send.
			float ironToSend = levelTime*2.25f;
			if (PlayerPrefs.GetInt ("newDifficulty", 3) == 2) {
				ironToSend = levelTime*1.75f + 100;
			}
			if (energy[1] > ironToSend || energy[1] > unitCosts[5] * heroCostFactor)
			{
				if (timeSinceSpawn2 > 1.5f) {

					if (spawn) {
						spawnShip2(spawn.transform.position.x, spawnZ);
					} else {
						if (target1StrX != -1) {
							if (aiBaseCount == 1 || Random.Range(0,1f) < ignoreTargetRand) {
								//attack the base
								spawnShip2(target1StrX + Random.Range(-3f, 3f), spawnZ);
							} else {
								//go for a different enemy
								spawnShip2(Random.Range(-20f, 20f), spawnZ);
							}
						} else {
							//go for a different enemy
							spawnShip2(Random.Range(-20f, 20f), spawnZ);

						}
					}
					
					
				}
			}
		}
		else if (whichGame == WhichGame.PvA) {
			// Each call attempts one enemy at a random x across the field at zMax.
			// spawnShipEnemyPvA applies its own energy, cap and end-of-level checks.
			spawnShipEnemyPvA(Random.Range(xMin,xMax), zMax);

			
		}



	}

	/// <summary>
	/// Odd levels get nine towns in a flat row at x = -20 to 20 in steps of 5. Even levels seed
	/// Random with the level number, so every play of that level builds the same layout.
	/// </summary>
	private void placeTownsPvA() {
		float x = 0;
		float z = 0;
		if (GamePvA.s_GamePvA.level % 2 == 1) {
			for (int i = 0; i < 3 * 3; i++) {
				x = roundToMultiple(-20 + i * 5, 5);
				z = 0;
				Instantiate(GamePvA.s_GamePvA.town , new Vector3(x,0,z) , Quaternion.identity);
			}
		} else {
			Random.seed = GamePvA.s_GamePvA.level;
			
			// Integer division: at level 14, maxTownHeight is 2 and maxTotalHeight is 3+1=4.
			float maxTownHeight = Mathf.Min(GamePvA.s_GamePvA.level / 7, 5);
			float maxTotalHeight = Mathf.Min(GamePvA.s_GamePvA.level / 4, 3 * 9) + 1;
			float curHeight = 0;
			float p = 0;

			float startIndex = -100;
			float spanNum = 1;
			// Above level 0, one slot from index 0 to 7 is left empty, and two slots above level
			// 15. At level 0, startIndex stays at -100, so no slot is skipped.
			if (GamePvA.s_GamePvA.level > 0) {
				startIndex = Random.Range(0, 8);
				if (GamePvA.s_GamePvA.level > 15) {
					spanNum = 2;
				}
			}
			for (int i = 0; i < 3 * 3; i++) {
				if (i >= startIndex && i < startIndex+spanNum) {
					continue;
				}
				x = roundToMultiple(-20 + i * 5, 5);
				z = 0;
				// Towns are raised only until the summed height reaches maxTotalHeight. Each one
				// has a 50% chance (always above level 50) of getting a height p in [0,
				// maxTownHeight+1), which moves it back to z = p*5.
				if (curHeight < maxTotalHeight) {
					if (GamePvA.s_GamePvA.level > 50 || Random.Range(0f,1f) < 0.5f) {
						p = Random.Range(0f, maxTownHeight+1);
						z = p * 5;
						curHeight += p;
					}
					
				}
				z = roundToMultiple(z,5);
				Instantiate(GamePvA.s_GamePvA.town, new Vector3(x,0,z) , Quaternion.identity);
			}
		}

		// Reseeds Random from the clock so that later random calls do not repeat the fixed level
		// seed.
		Random.seed = (int)Time.time;

	}
	

	private void spawnShipEnemyPvA(float spawnX, float spawnZ) {
		spawnX = roundToMultiple(spawnX,5);
		if (energy[1] < 100) {
			return;
		}
		if(numShipsOnTeam(2) > maxShipsPerTeam){
			return;
		}
		
		// Between levelTime 150 and 160 no enemies are sent. At 160 or later exactly one final
		// enemy is sent, and finalEnemySent stops any more.
		if(levelTime > 150) {
			if (finalEnemySent) {
				return;
			}
			if (levelTime < 160) {
				return;
			}
			finalEnemySent = true;
		}
		numAiShipsLaunched++;


		Transform newShip = null;
		Transform prefab = null;
		int type = 0;
		float health = 0;
		float speed = 1;
		bool fly = false;

		//0 cannonball, 1 wide cannonball, 2 narrow cannonball
		int arrayIndex = GamePvA.s_GamePvA.alienUnitLevels + (int)levelTime / 30;
		int randSize = 10; //this list will be this length + 1; the first index is from the unlocked array
		//chance to spawn at the bottom of the list
		float lowerSpawnChance = 0.05f;
		float higherSpawnChance = 0.02f;
		int aiVal = arrayIndex + Random.Range(0, randSize + 1);
		// The final enemy uses arrayIndex+21. Otherwise there is a 5% chance to reroll into 0 to
		// arrayIndex, and then a 2% chance to jump to arrayIndex+11 to +15; when both fire, the
		// second one wins.
		if (levelTime >= 160) {
			aiVal = arrayIndex + randSize + 1 + 10;
		} else {
			if (Random.Range(0f, 1f) < lowerSpawnChance) {
				aiVal = Random.Range(0, arrayIndex + 1);
			}
			if (Random.Range(0f, 1f) < higherSpawnChance) {
				aiVal = Random.Range(arrayIndex + randSize + 1, arrayIndex + randSize + 1 + 5);
			}
		}
		
		// sum grows with each branch, so the bands end at 10, 15, 25, 35, 40, 50, 60, 70, 80, 85,
		// 95, 105, 110, 120, 130, 140 and 150. In the example above, aiVal 12 takes the second
		// band, a speed-3 bug4.
		int sum = 0;
		if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug4;
			type = 2;
			health = 10;
			speed = 1; 
		} else if (aiVal < (sum += 5)) {
			prefab = GamePvA.s_GamePvA.bug4;
			type = 0;
			health = 10;
			speed = 3;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug4;
			type = 1;
			health = 50;
			speed = 1;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug1;
			type = 0;
			health = 250;
			speed = 1;

		} else if (aiVal < (sum += 5)) {
			prefab = GamePvA.s_GamePvA.bug1;
			type = 1;
			health = 250;
			speed = 3;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug1;
			type = 2;
			health = 1250;
			speed = 1;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.ship1;
			type = 0;
			health = 1250;
			speed = 1;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.ship2;
			type = 0;
			health = 4000;
			speed = 1;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug2;
			type = 0;
			health = 6000;
			speed = 1;

		} else if (aiVal < (sum += 5)) {
			prefab = GamePvA.s_GamePvA.bug2;
			type = 1;
			health = 750;
			speed = 3;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug2;
			type = 2;
			health = 4000;
			speed = 1;
		
		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug3;
			type = 2;
			health = 100000;
			speed = 1;

		} else if (aiVal < (sum += 5)) {
			prefab = GamePvA.s_GamePvA.bug3;
			type = 2;
			health = 100000;
			speed = 1;
			
		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.bug3;
			type = 2;
			health = 500000;
			speed = 1;

		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.ship3;
			type = 0;
			health = 500000;
			speed = 1;
		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.ship4;
			type = 0;
			health = 1500000;
			speed = 1;
		} else if (aiVal < (sum += 10)) {
			prefab = GamePvA.s_GamePvA.ship4;
			type = 0;
			health = 1500000;
			speed = 1;
		}
		
		// Every PvA enemy costs a flat 100 regardless of band; the band sets only the prefab,
		// texture type, health and speed.
		energy[1] -=100;
		

		newShip = (Transform) Instantiate(prefab);
		timeSinceSpawn2 = 0;
		
		// Positions are clamped to the play area and placed at y -4. Enemies are rotated 180
		// degrees to face the player's side.
		spawnX = Mathf.Clamp(spawnX, xMin, xMax);
		spawnZ = Mathf.Clamp(spawnZ, zMin, zMax);

		Vector3 pos = new Vector3(spawnX , -4, spawnZ);
		newShip.position = pos;
		newShip.rotation = Quaternion.Euler(0, 180, 0);
		addSpawnShipFX(pos, newShip.GetComponent<ShipController>());
		addLaunchIndicator2(pos.x);
		newShip.GetComponent<ShipController>().baseHealth = health;
		// Health is set as both current and maximum from the band's value, so the enemy starts at
		// full health.
		newShip.GetComponent<ShipController> ().mStats = newShip.GetComponent<GameShip> ();
		newShip.GetComponent<ShipController> ().mStats.health.x = newShip.GetComponent<ShipController>().baseHealth;
		newShip.GetComponent<ShipController> ().mStats.health.y = newShip.GetComponent<ShipController>().baseHealth;
		newShip.GetComponent<ShipController> ().mStats.maxMovementSpeed = speed;
		newShip.BroadcastMessage("setEnemyTexture", type, SendMessageOptions.DontRequireReceiver);

	}

	/// <summary>
	/// Spawns one AI unit aimed at spawnX. The energy and cap checks run first, and
	/// numAiShipsLaunched is counted before the mode branches, so in WarShowdown an attempt that
	/// can't afford the cheapest unit still advances the count runAI uses to choose AISpawn1 or
	/// AISpawn2.
	/// </summary>
	private void spawnShip2(float spawnX, float spawnZ) {
		if (whichGame == WhichGame.PvA) {
			spawnX = roundToMultiple(spawnX,5);
		}
		if (energy[1] < 100) {
			return;
		}
		if(numShipsOnTeam(2) > maxShipsPerTeam){
			return;
		}
		numAiShipsLaunched++;
		Transform newShip; 


		if (whichGame == WhichGame.PvA) {
			energy[1] -=100;
			
			newShip = (Transform) Instantiate(EnemyPrefab1);
			timeSinceSpawn2 = 0;
			
			spawnX = Mathf.Clamp(spawnX, xMin, xMax);
			spawnZ = Mathf.Clamp(spawnZ, zMin, zMax);

			Vector3 pos = new Vector3(spawnX , -4, spawnZ);
			newShip.position = pos;
			newShip.rotation = Quaternion.Euler(0, 180, 0);
			addSpawnShipFX(pos, newShip.GetComponent<ShipController>());
			addLaunchIndicator2(pos.x);
		} else 
		if (whichGame == WhichGame.SpaceEmpire) {
			
			// The big ship is bought only at 600 or more, so the AI keeps at least 100 after
			// paying 500.
			if (energy[1] >= 600) {
				energy[1] -=500;
				newShip = (Transform)Instantiate(EnemyPrefabBig1);
			} else {
			    energy[1] -=100;
				newShip = (Transform) Instantiate(EnemyPrefab1);
			}
			timeSinceSpawn2 = 0;
			
			spawnX = Mathf.Clamp(spawnX, xMin, xMax);
			spawnZ = Mathf.Clamp(spawnZ, zMin, zMax);

			Vector3 pos = new Vector3(spawnX , -4, spawnZ);
			newShip.position = pos;
			newShip.rotation = Quaternion.Euler(0, 180, 0);
			addSpawnShipFX(pos, newShip.GetComponent<ShipController>());
			addLaunchIndicator2(pos.x);
		} else if (whichGame == WhichGame.WarShowdown) {
			if (energy[1] >= unitCosts[0]) {
				timeSinceSpawn2 = 0;
				Transform unitPrefab;
				int enemyLevel = 1;
				// A single roll is compared against a ladder of thresholds from 0.92 down to 0.12
				// in steps of 0.08. The first branch that passes the roll, is affordable and is
				// unlocked wins. For example, a roll of 0.80 tries hero chopper first; if
				// unitUnlocked[9] is false, it falls through to hero grenadier, and so on down the
				// ladder.
				float rand = Random.Range(0,1f);
				// unitUnlocked indices 1 to 5 gate normal units and 6 to 11 gate their hero
				// versions. Heroes cost heroCostFactor times the base cost.
				if (energy[1] >= unitCosts[5] * heroCostFactor && rand > 0.92f  && unitUnlocked[11]) {
					energy[1] -= unitCosts[5] * heroCostFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitMortarTank;
					enemyLevel = 2;
				} else if (energy[1] >= unitCosts[4]  * heroCostFactor && rand > 0.84f && unitUnlocked[10]) {
					energy[1] -= unitCosts[4] * heroCostFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitTank;
					enemyLevel = 2;
				} else if (energy[1] >= unitCosts[3]  * heroCostFactor && rand > 0.76f && unitUnlocked[9]) {
					energy[1] -= unitCosts[3] * heroCostFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitChopper;
					enemyLevel = 2;
				} else if (energy[1] >= unitCosts[2] * heroCostFactor && rand > 0.68f && unitUnlocked[8]) {
					energy[1] -= unitCosts[2] * heroCostFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitGrenadier;
					enemyLevel = 2;
				} else if (energy[1] >= unitCosts[5] && rand > 0.6f && unitUnlocked[5]) {
					energy[1] -= unitCosts[5];
					unitPrefab = GameScriptWarSD.s_Game.unitMortarTank;
					enemyLevel = 1;
				} else if (energy[1] >= unitCosts[1] * heroCostFactor && rand > 0.52f && unitUnlocked[7]) {
					energy[1] -= unitCosts[1] * heroCostFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitGirl;
					enemyLevel = 2;
				}  else if (energy[1] >= unitCosts[4] && rand > 0.44f && unitUnlocked[4]) {
					energy[1] -= unitCosts[4];
					unitPrefab = GameScriptWarSD.s_Game.unitTank;
					enemyLevel = 1;
				} else if (energy[1] >= unitCosts[0] * heroCostFactor && rand > 0.36f && unitUnlocked[6]) {
					energy[1] -= unitCosts[0] * heroCostFactor;
					unitPrefab = GameScriptWarSD.s_Game.unitGuy;
					enemyLevel = 2;
				} else if (energy[1] >= unitCosts[3] && rand > 0.28f && unitUnlocked[3]) {
					energy[1] -= unitCosts[3];
					unitPrefab = GameScriptWarSD.s_Game.unitChopper;
					enemyLevel = 1;
				} else if (energy[1] >= unitCosts[2] && rand > 0.2f && unitUnlocked[2]) {
					energy[1] -= unitCosts[2];
					unitPrefab = GameScriptWarSD.s_Game.unitGrenadier;
					enemyLevel = 1;
				} else if (energy[1] >= unitCosts[1] && rand > 0.12f && unitUnlocked[1]) {
					energy[1] -= unitCosts[1];
					unitPrefab = GameScriptWarSD.s_Game.unitGirl;
					enemyLevel = 1;
				} else {
					energy[1] -= unitCosts[0];
					unitPrefab = GameScriptWarSD.s_Game.unitGuy;
					enemyLevel = 1;
				}
				
				newShip = (Transform) Instantiate(unitPrefab);
				// setTeam is sent before preStart and setLevel, matching the order used for player
				// units in spawnShip.
				newShip.BroadcastMessage("setTeam", 2, SendMessageOptions.DontRequireReceiver);
				spawnX = Mathf.Clamp(spawnX, xMin, xMax);
				spawnZ = Mathf.Clamp(spawnZ, zMin, zMax);

				Vector3 pos = new Vector3(spawnX , -4, spawnZ);
				newShip.position = pos;
				newShip.rotation = Quaternion.Euler(0, 180, 0);
				addLaunchIndicator2(pos.x);
				addSpawnShipFX(pos + Vector3.up * 4, newShip.GetComponent<ShipController>());
				newShip.SendMessage("preStart", SendMessageOptions.DontRequireReceiver);
				if (enemyLevel == 2) {
					newShip.BroadcastMessage("setLevel", 2);
				}
				
			}
		}
	}

	/// <summary>
	/// Creates an NGUI label under uiPanel at scale 28 and returns it so the caller can position
	/// and update it.
	/// </summary>
	public GameObject addHealthLabel() {
		GameObject unitLabel = NGUITools.AddChild(uiPanel, healthLabelPrefab);
		unitLabel.transform.localScale = new Vector3(28,28,1);
		return unitLabel;
	}

	/// <summary>
	/// Marks the player's launch x at a fixed depth of 33, just above ground level.
	/// </summary>
	public void addLaunchIndicator(float spawnX) {
		//show which side the ship was launched from
		Transform spawnMarker = (Transform)Instantiate(LaunchIndicator);
		
		spawnMarker.position = new Vector3(spawnX , 0.26f, 33);

	}

	/// <summary>
	/// Same placement as addLaunchIndicator but with the AI's marker prefab, so the two sides'
	/// launches can be told apart.
	/// </summary>
	public void addLaunchIndicator2(float spawnX) {
		//show which side the enemy's ship was launched from
		Transform spawnMarker = (Transform)Instantiate(LaunchIndicator2);
		spawnMarker.position = new Vector3(spawnX , 0.26f, 33);
	}
	
}
