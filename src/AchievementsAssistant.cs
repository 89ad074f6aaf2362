/*
 * Sums counts per achievement type, starting a type not seen before at 0, and logs each new total.
 * Awake sets main so other classes can reach the instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementsAssistant : MonoBehaviour
{
    public static AchievementsAssistant main;

    public Dictionary<AchievementType, int> progress = new Dictionary<AchievementType, int>();

    void Awake()
    {
        main = this;
    }

    public void RegisterEvent(AchievementType type, int count)
    {
        progress.TryGetValue(type, out int current);
        progress[type] = current + count;
        Debug.Log("AchievementsAssistant: " + type + " = " + progress[type]);
    }
}
