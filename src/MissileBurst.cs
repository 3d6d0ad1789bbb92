/*
 * Builds one burst of missiles for a difficulty as parallel lists of launch times and types. Type
 * shares come from the difficulty. Time then advances in steps, each firing a run whose chance of
 * continuing grows every step and drops with each missile fired. Generation stops once
 * EvaluateDifficulty scores the burst at or above the difficulty.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissileBurst
{
    /// <summary>
    /// Index i pairs with index i of launchMissile, and every launch appends to both lists.
    /// </summary>
    public List<float> launchTime = new List<float>();      // 各ミサイルの発射時刻
    public List<MissileType> launchMissile = new List<MissileType>();    // 各ミサイルのゲームオーバー属性

    public MissileBurst(int difficulty) : this(difficulty, false, false) { }

    public MissileBurst(int difficulty, bool needLaser, bool suddenDeath)
    {
        // 難易度の高い時刻に誘導しやすいように長さ(ミサイル数の期待値)を決定する
        float length = 0.5f;
        float time = 0;

        // Mathf.Min on ints keeps this division in integers, which truncates: difficulty 100 gives
        // slow 60, fast 23 and medium 10.
        float slow = 100 - 80 * Mathf.Min(difficulty, 200) / 200;
        float laser = (difficulty < 15 ? 0 : 0.05f);
        if (suddenDeath) laser = 1f;
        float fast = (difficulty < 40 ? 0 : 20 + 20 * (Mathf.Min(difficulty, 400) - 40) / (400 - 40));
        float medium = (difficulty < 100 ? 0 : 10 + 30 * (Mathf.Min(difficulty, 600) - 100) / (600 - 100));

        // Dividing by 1 - laser makes the three shares total 1 - laser, so laser, slow, medium and
        // fast split the draw range; at difficulty 100, slow is about 0.613. In sudden death the
        // divisor is 0 and every share falls to 0, so draws below 1 pick Laser.
        float sum = (slow + fast + medium) / (1 - laser);
        slow /= sum; fast /= sum; medium /= sum;

        bool isFirstMissileInBurst = true;
        while (EvaluateDifficulty(time) < difficulty)
        {
            // 一定時間ごとに難易度を増加させる
            length += 0.01f * Mathf.Sqrt(difficulty);

            // The first missile of the burst has threshold 1, and later ones repeat while a draw
            // falls under length.
            while (Random.value < (isFirstMissileInBurst ? 1f : length))
            {
                isFirstMissileInBurst = false;
                launchTime.Add(time);

                // ミサイルタイプを抽選する
                float probability = Random.value;
                if (probability < (needLaser ? 1f : laser))
                {
                    needLaser = false;
                    launchMissile.Add(MissileType.Laser);

                    // 一定確率でレーザーを追加する
                    float secondLaserDraw = Random.value;
                    // Difficulty 202 gives 0.1 + 0.2 = 0.3, and from 203 up the value is capped at
                    // 0.4.
                    float secondLaserThreshold = 0.1f + Mathf.Min(0.3f, (difficulty - 200) / 10f);
                    if (difficulty > 200 && secondLaserDraw < secondLaserThreshold)
                    {
                        launchTime.Add(time);
                        launchMissile.Add(MissileType.Laser);

                        // さらに一定確率でレーザー追加
                        float thirdLaserDraw = Random.value;
                        float thirdLaserThreshold = 0.1f + Mathf.Min(0.3f, (difficulty - 400) / 10f);
                        if (difficulty > 400 && thirdLaserDraw < thirdLaserThreshold)
                        {
                            launchTime.Add(time);
                            launchMissile.Add(MissileType.Laser);
                        }
                    }

                    // レーザーの後は連射しない
                    length = 0.0f;
                }
                else if (probability < laser + slow)
                {
                    launchMissile.Add(MissileType.Slow);

                    // 連射確率を下げる
                    length -= 0.4f;

                    // 難易度10未満では連射しない
                    if (difficulty >= 10) continue;
                    else break;
                }
                else if (probability < laser + slow + medium)
                {
                    launchMissile.Add(MissileType.Medium);

                    // 連射確率を下げる
                    length -= 0.5f;
                }
                else
                {
                    launchMissile.Add(MissileType.Fast);

                    // 連射確率を下げる
                    length -= 0.6f;
                }
            }

            // 次の時刻へ進める
            if (difficulty > 20)
                time += 0.4f;
            else
                time += 10f / difficulty;
        }
    }

    /// <summary>
    /// Scores the burst against the time about to be filled: the missile weights, each scaled by a
    /// factor that earlier missiles raised, times rate squared, times ln(time), minus 1. Up to
    /// time 1, ln is not positive, so any positive difficulty keeps generation running past time 1.
    /// Example: three Slow at 1.2 give rate 8/6.2 ≈ 1.29 and weights ≈ 9.09, so the score is ≈ 9.09
    /// × 1.66 × 0.182 - 1 ≈ 1.75.
    /// </summary>
    private float EvaluateDifficulty(float time)
    {
        if (launchTime.Count == 0) return 0;

        float rate = Mathf.Max(1, (launchMissile.Count + 5) / (time + 5));

        // 個別の難易度 : Slow 3, Medium 4.5, Fast 7.5, Laser 10
        float difficulty = 0;
        float reactionTimeFactor = 1f;      // ミサイルが増えるほど1発あたりの難易度を上げる
        foreach (var missile in launchMissile)
        {
            switch (missile)
            {
                case MissileType.Slow: 
                    difficulty += 3f * reactionTimeFactor;
                    reactionTimeFactor *= 1.01f;
                    break;
                case MissileType.Medium: 
                    difficulty += 4.5f * reactionTimeFactor;
                    reactionTimeFactor *= 1.02f;
                    break;
                case MissileType.Fast: 
                    difficulty += 7.5f * reactionTimeFactor;
                    reactionTimeFactor *= 1.03f;
                    break;
                case MissileType.Laser:
                    difficulty += 10f * reactionTimeFactor; // レーザーは大きなペナルティで。
                    reactionTimeFactor *= 1.1f;
                    break;
            }
        }

        return difficulty * Mathf.Pow(rate, 2f) * Mathf.Log(time) - 1;
    }
}
