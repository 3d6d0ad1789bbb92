/*
 * Drives its scene's launch sites. Bursts are built one after another from the difficulty, each
 * missile is handed to a random launch site that is not launching at the burst's launch time, and
 * the next burst starts once the last missile of the one before has been launched after its warning.
 * Missiles are named with an ascending count, which AIController reads as their id.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissileController : MonoBehaviour {

    const float LAUNCH_WARNING = 3f;

    public LaunchSite[] launchSites;
    public Missile missilePrefab;

    MissileBurst burst;
    int burstIndex;
    float burstTime;
    float waitTime;
    int count;
    bool laserIntroduced;

    public void UpdateController(GameModel gameModel) {
        LaunchBurst(gameModel);

        // The sites advance after the launches, so a missile handed out this frame already counts
        // down to its launch when the AI first reads it.
        foreach (LaunchSite site in launchSites) {
            site.UpdateSite(Time.deltaTime);
        }
    }

    private void LaunchBurst(GameModel gameModel) {
        if (burst == null) {
            waitTime -= Time.deltaTime;
            if (waitTime > 0) {
                return;
            }
            int difficulty = 1 + Difficulty(gameModel);
            bool needLaser = !laserIntroduced && difficulty >= 15;
            laserIntroduced |= needLaser;
            burst = new MissileBurst(difficulty, needLaser, gameModel.gameMode == GameMode.SuddenDeath);
            burstIndex = 0;
            burstTime = 0;
        } else {
            burstTime += Time.deltaTime;
        }

        while (burstIndex < burst.launchTime.Count && burst.launchTime[burstIndex] <= burstTime) {
            List<LaunchSite> freeSites = new List<LaunchSite>();
            foreach (LaunchSite site in launchSites) {
                if (!site.isLaunching) {
                    freeSites.Add(site);
                }
            }
            if (freeSites.Count == 0) {
                return;
            }
            freeSites[Random.Range(0, freeSites.Count)].LaunchMissile(burst.launchMissile[burstIndex], missilePrefab, ++count);
            burstIndex++;
        }

        if (burstIndex >= burst.launchTime.Count) {
            burst = null;
            waitTime = LAUNCH_WARNING;
        }
    }

    private int Difficulty(GameModel gameModel) {
        if (PlayerPrefs.GetInt("scale_at_start") > 0) {
            return gameModel.score;
        }
        return ZPlayerPrefs.GetInt(gameModel.gameMode == GameMode.SuddenDeath ? "sd_hiscore" : "hiscore");
    }
}
