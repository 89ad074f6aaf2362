using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Waits frame by frame until the condition holds.
    /// </summary>
    public static IEnumerator WaitFor(Func<bool> condition)
    {
        while(!condition())
            yield return null;
    }

    public static bool IsNetwrokAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// The next midnight in UTC, when the daily life cooldowns end.
    /// </summary>
    public static DateTime GetMidnight()
    {
        return DateTime.UtcNow.Date.AddDays(1);
    }

    /// <summary>
    /// A random item, or the default when the list is empty.
    /// </summary>
    public static T GetRandom<T>(this List<T> list)
    {
        if(list.Count == 0)
            return default(T);

        return list[UnityEngine.Random.Range(0, list.Count)];
    }
}
