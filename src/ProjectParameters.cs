/*
 * Reads the tournament settings from Resources/ProjectParameters once in Awake: the turn number
 * and an end date. The date is parsed with the invariant culture, so the stored text reads the
 * same under any machine locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Facebook.MiniJSON;
using UnityEngine;

public class ProjectParameters : MonoBehaviour
{
    public static ProjectParameters main;

    public int tournament_turn;
    public DateTime tournament_endDate;

    void Awake()
    {
        main = this;

        var settings = (Dictionary<string, object>)Json.Deserialize(Resources.Load<TextAsset>("ProjectParameters").text);
        tournament_turn = Convert.ToInt32(settings["tournament_turn"]);
        tournament_endDate = DateTime.Parse((string)settings["tournament_endDate"], CultureInfo.InvariantCulture);
    }
}
