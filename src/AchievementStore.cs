/*
 * Keeps one persistent set of normal and hidden achievement lists, with a completion flag and
 * progress counters per achievement plus two completion totals in ZPlayerPrefs. Start recounts the
 * totals from the flags. CompleteAchievement sets a flag once, shows a toast, raises the total and
 * marks a pending high score. ProgressAchievement adds to one counter and completes the
 * achievement when every counter reaches its goal. ResetNormal clears the normal flags and
 * counters, then recounts.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementStore : MonoBehaviour
{
    public static AchievementStore instance;

    public List<Achievement> normalAchievements = new List<Achievement>();
    public List<Achievement> hiddenAchievements = new List<Achievement>();

    void Awake()
    {
        // Any later copy destroys its own GameObject, so only the first instance survives scene
        // loads.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;           
            DontDestroyOnLoad(this);
        }
    }

    void Start()
    {
        CheckAchievementCount();
    }

    public void CheckAchievementCount()
    {
        int normalCount = 0;
        foreach (Achievement item in normalAchievements)
        {
            if (ZPlayerPrefs.GetInt(item.playerPrefKey) > 0)
            {
                normalCount += 1;
            }
        }
        // A stored total is overwritten only when it differs from the recount, so the
        // per-achievement flags decide the totals.
        if (ZPlayerPrefs.GetInt("normal_achievements_completed") != normalCount)
        {
            Debug.Log("Correcting normal achievement count.");
            ZPlayerPrefs.SetInt("normal_achievements_completed", normalCount);
        }

        int hiddenCount = 0;
        foreach (Achievement item in hiddenAchievements)
        {
            if (ZPlayerPrefs.GetInt(item.playerPrefKey) > 0)
            {
                hiddenCount += 1;
            }
        }
        if (ZPlayerPrefs.GetInt("hidden_achievements_completed") != hiddenCount)
        {
            Debug.Log("Correcting hidden achievement count.");
            ZPlayerPrefs.SetInt("hidden_achievements_completed", hiddenCount);
        }
    }

    public int NormalAchievementCount()
    {
        return normalAchievements.Count;
    }

    public int HiddenAchievementCount()
    {
        return hiddenAchievements.Count;
    }

    public void CompleteAchievement(int id, bool isHidden)
    {
        Achievement achievement;
        string countKey;
        if (isHidden)
        {
            // An id past the end of the list returns without effect.
            if (hiddenAchievements.Count <= id)
            {
                return;
            }
            achievement = hiddenAchievements[id];
            countKey = "hidden_achievements_completed";
        }
        else
        {
            if (normalAchievements.Count <= id)
            {
                return;
            }
            achievement = normalAchievements[id];
            countKey = "normal_achievements_completed";
        }

        // Only the first completion counts; a flag already set skips the toast and the total
        // increment.
        if (ZPlayerPrefs.GetInt(achievement.playerPrefKey) == 0)
        {
            ZPlayerPrefs.SetInt(achievement.playerPrefKey, 1);
            AchievementToastView.instance.DisplayAchievement(achievement);
            ZPlayerPrefs.SetInt(countKey, ZPlayerPrefs.GetInt(countKey) + 1);
            // pending_hiscore goes to PlayerPrefs, not ZPlayerPrefs like the other keys here.
            PlayerPrefs.SetInt("pending_hiscore", 1);
        }
    }

    public void ProgressAchievement(int id, bool isHidden, int progressKeyId, int amount)
    {
        Achievement achievement;
        if (isHidden)
        {
            achievement = hiddenAchievements[id];
        }
        else
        {
            achievement = normalAchievements[id];
        }
        // Once the achievement is complete, the counters stop growing.
        bool isComplete = ZPlayerPrefs.GetInt(achievement.playerPrefKey) > 0;
        if (isComplete)
        {
            return;
        }

        // progressKeyId indexes progressPrefKeys, and progressGoal[i] is the goal for
        // progressPrefKeys[i].
        string prefKeyToIncrement = achievement.progressPrefKeys[progressKeyId];
        ZPlayerPrefs.SetInt(prefKeyToIncrement, ZPlayerPrefs.GetInt(prefKeyToIncrement) + amount);

        isComplete = true;
        // All goals must be met: with goals [10, 5] and counters at 10 and 4 nothing happens, and
        // adding 1 to the second counter completes the achievement.
        for (int i = 0; i < achievement.progressGoal.Length; i++)
        {
            int goal = achievement.progressGoal[i];
            if (ZPlayerPrefs.GetInt(achievement.progressPrefKeys[i]) < goal)
            {
                isComplete = false;
                break;
            }
        }

        if (isComplete)
        {
            CompleteAchievement(id, isHidden);
        }
    }

    public void ResetNormal()
    {
        foreach (Achievement item in normalAchievements)
        {
            // Hidden achievements are left untouched; the recount then stores a normal total of 0.
            ZPlayerPrefs.SetInt(item.playerPrefKey, 0);
            foreach (string key in item.progressPrefKeys)
            {
                ZPlayerPrefs.SetInt(key, 0);
            }
        }
        CheckAchievementCount();
    }
}
