/*
 * Loads an episode's star scores into Level.all. LoadEpisode starts a coroutine that clears the
 * table and then reads the episode's JSON, an object that maps level numbers to arrays of three
 * scores. All of the work happens before the coroutine's single yield break.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

public class FieldAssistant : MonoBehaviour
{
    public static FieldAssistant main;

    void Awake()
    {
        main = this;
    }

    public Coroutine LoadEpisode(int stage)
    {
        return StartCoroutine(OnLoadEpisode(stage));
    }

    /// <summary>
    /// Fills Level.all from Resources/Episodes/Episode{stage}: each level number with its first,
    /// second and third star scores. Level 0 is the tournament level.
    /// </summary>
    IEnumerator OnLoadEpisode(int stage)
    {
        // Cleared first, so no levels from an earlier episode remain.
        Level.all.Clear();

        var levels = (Dictionary<string, object>)Json.Deserialize(Resources.Load<TextAsset>("Episodes/Episode" + stage).text);
        foreach(var pair in levels)
        {
            // Example: "3": [1000, 2000, 3000] gives level 3 with star scores 1000, 2000 and 3000.
            // An array shorter than three throws.
            var stars = (List<object>)pair.Value;

            LevelProfile profile = new LevelProfile();
            profile.level = int.Parse(pair.Key);
            profile.firstStarScore = Convert.ToInt32(stars[0]);
            profile.secondStarScore = Convert.ToInt32(stars[1]);
            profile.thirdStarScore = Convert.ToInt32(stars[2]);
            Level.all[profile.level] = profile;
        }
        yield break;
    }
}
