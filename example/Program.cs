// The start: a console host that does Unity's part. It creates the scene's components, then reads one
// call a line from standard input and runs frames until the call's coroutines have ended.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The classes shown set their static main in Awake. Call reaches instance methods through that
/// field, and the classes read one another's main, so every component is created before any input
/// is read.
/// </summary>
public static class Program
{
    /// <summary>
    /// Creates the scene's components, one GameObject each, as loading the scene does.
    /// </summary>
    public static void LoadScene()
    {
        new GameObject("SocialAssistant").AddComponent<SocialAssistant>();
        new GameObject("UIAssistant").AddComponent<UIAssistant>();
        new GameObject("ProfileAssistant").AddComponent<ProfileAssistant>();
        new GameObject("ServerAssistant").AddComponent<ServerAssistant>();
        new GameObject("SyncAssistant").AddComponent<SyncAssistant>();
        new GameObject("FieldAssistant").AddComponent<FieldAssistant>();
        new GameObject("ServiceAssistant").AddComponent<ServiceAssistant>();
        new GameObject("StoreAssistant").AddComponent<StoreAssistant>();
        new GameObject("AchievementsAssistant").AddComponent<AchievementsAssistant>();
        new GameObject("LocalizationAssistant").AddComponent<LocalizationAssistant>();
        new GameObject("ProjectParameters").AddComponent<ProjectParameters>();
        new GameObject("SessionAssistant").AddComponent<SessionAssistant>();
    }

    static void Main()
    {
        LoadScene();

        string line;
        // Reads until standard input ends. Each line is one call, and a failing call doesn't stop
        // the loop.
        while((line = Console.ReadLine()) != null)
        {
            // A run of spaces counts as one separator, and a blank line is skipped without
            // printing the page.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if(words.Length == 0)
                continue;

            try
            {
                var result = Call(words);
                // Frames run while RunFrame reports more than zero, at most 10000 of them, so a
                // coroutine that never ends, such as Utils.WaitFor on a condition that never
                // holds, can't block the next line.
                for(int frame = 0; frame < 10000 && MonoBehaviour.RunFrame() > 0; ++frame)
                {
                }
                // A list prints joined by commas, as "=> a,b". A started Coroutine, or the null of
                // a void method, prints nothing.
                if(result is List<string> list)
                    Console.WriteLine("=> " + string.Join(",", list));
                else if(result != null && !(result is Coroutine))
                    Console.WriteLine("=> " + result);
            }
            catch(Exception e)
            {
                // Reflection wraps exceptions from the invoked method, so the inner exception
                // carries the real message.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
            // Printed after every non-blank line, even after an error.
            Console.WriteLine("page: " + UIAssistant.main.GetCurrentPage());
        }
    }

    /// <summary>
    /// "level N SCORE", "costume GOODID SEEDS", "show", or a method with its arguments: a name with no
    /// class is SocialAssistant's, and an instance method is called on the class's main.
    /// </summary>
    static object Call(string[] words)
    {
        switch(words[0])
        {
            case "level":
                // Level.all must already hold the level, so FieldAssistant.LoadEpisode runs first;
                // otherwise the lookup throws. For "level 3 1200", level 3 becomes
                // LevelProfile.main and the session score is 1200. The profile keeps 1200 only if
                // it beats the stored best.
                var level = int.Parse(words[1]);
                LevelProfile.main = Level.all[level];
                SessionAssistant.main.score = int.Parse(words[2]);
                ProfileAssistant.main.local_profile.SetScore(level, SessionAssistant.main.score, false);
                return null;
            case "costume":
                CostumeButton.costumeInfo = new CostumeInfo { goodId = words[1], seedsCount = int.Parse(words[2]) };
                return null;
            case "show":
                Show();
                return null;
        }

        var name = words[0].Split('.');
        // A dotted name such as FieldAssistant.LoadEpisode looks up the type by its full name in
        // SocialAssistant's assembly. An unknown type gives null, which ends in the
        // ArgumentException below.
        var type = name.Length == 1 ? typeof(SocialAssistant) : typeof(SocialAssistant).Assembly.GetType(name[0]);
        // Only public methods are found, and a name with several overloads throws an
        // AmbiguousMatchException.
        var method = type?.GetMethod(name[name.Length - 1]) ?? throw new ArgumentException("unknown method " + words[0]);
        // Parameter i takes word i+1. A missing word becomes null, and extra words are ignored.
        var args = method.GetParameters().Select((p, i) => Argument(p, i + 1 < words.Length ? words[i + 1] : null)).ToArray();
        // An instance method runs on the type's static main, so the type needs that field.
        var result = method.Invoke(method.IsStatic ? null : type.GetField("main").GetValue(null), args);
        // A method that returns an IEnumerator is started on SocialAssistant.main, and the frame
        // loop in Main then runs it to its end.
        if(result is IEnumerator routine)
            return SocialAssistant.main.StartCoroutine(routine);
        return result;
    }

    static object Argument(System.Reflection.ParameterInfo parameter, string word)
    {
        var type = parameter.ParameterType;
        // A callback parameter still uses up its word position, so a placeholder word is needed
        // there when later arguments follow.
        if(type == typeof(SocialAssistant.OnComplete))
            return (SocialAssistant.OnComplete)(success => Console.WriteLine("success: " + success));
        if(word == null)
            return parameter.HasDefaultValue ? parameter.DefaultValue : throw new ArgumentException("missing " + parameter.Name);
        // Example: a,b,c gives three items. An item can't hold a space, since the line was split
        // on spaces.
        if(type == typeof(List<string>))
            return word.Split(',').ToList();
        // Example: Seed:42 gives type Seed and itemid 42. A word without a colon throws.
        if(type == typeof(RewardBonus))
            return new RewardBonus { type = Enum.Parse<RewardType>(word.Split(':')[0]), itemid = word.Split(':')[1] };
        // Parses by name, case-sensitively, or by number.
        if(type.IsEnum)
            return Enum.Parse(type, word);
        // Uses the invariant culture, so 1.5 parses as one and a half under every machine locale.
        return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
    }

    static void Show()
    {
        var social = SocialAssistant.main;
        // An id found in only one of the two dictionaries still prints, with blanks for the other
        // side.
        foreach(var id in social.fbusers.Keys.Union(social.gameusers.Keys))
        {
            social.fbusers.TryGetValue(id, out var info);
            social.gameusers.TryGetValue(id, out var user);
            // Example: scores {2:800, 1:500} print as 1:500 2:800.
            var scores = user == null ? "" : string.Join(" ", user.Scores.OrderBy(s => s.Key).Select(s => s.Key + ":" + s.Value));
            Console.WriteLine(id + " " + info?.name + " " + info?.friendtype + " level " + user?.CurrentLevel + " scores " + scores);
        }
        foreach(var msg in social.messages)
            Console.WriteLine("message " + msg.msgType + " from " + msg.senderFbId + " at " + msg.datecreated + " " + string.Join(",", msg.msg.Select(m => m.Key + "=" + m.Value)));
    }
}
