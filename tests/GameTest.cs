// Joins the game's components as the scene does, on stand-in data that each test writes anew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// The game keeps its state in statics (each class's main, FB, PlayerPrefs), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
    const string Account = """
        {"app_id":"42","me":{"id":"1001","name":"Ann","email":"ann@example.com"},
         "friends":[{"id":"1002","name":"Ben"},{"id":"1003","name":"Cy"}]}
        """;

    // The tests run turn 1 of the tournament: 1002's score is current, 1003's previous; 1003's turn 5
    // and 1002's record without a turn are left out.
    const string ServerData = """
        {"UserGameInfo":[{"FbId":"1002","CurrentLevel":"2","Scores":"{\"1\":1500,\"2\":2400}"},
                         {"FbId":"1003","CurrentLevel":"3","Scores":"{\"1\":500,\"0\":77}"}],
         "UserTournament":[{"FbId":"1002","Turn":"1","TopScore":"5000"},{"FbId":"1003","Turn":"0","TopScore":"4200"},
                           {"FbId":"1003","Turn":"5","TopScore":"999"},{"FbId":"1002","TopScore":"123"}],
         "MessageBox":[{"ReceiverFbId":"1001","SenderFbId":"1002","MessageType":"AL","Message":"{}","DateCreated":"2026-12-01T10:00:00.000Z"},
                       {"ReceiverFbId":"1001","SenderFbId":"1003","MessageType":"XX","Message":"{\"goodId\":\"hat\"}","DateCreated":"2026-12-02T10:00:00.000Z"},
                       {"ReceiverFbId":"1002","SenderFbId":"1003","MessageType":"SL","Message":"{}","DateCreated":"2026-12-03T10:00:00.000Z"}]}
        """;

    protected readonly StringWriter output = new StringWriter();
    protected readonly SocialAssistant social;

    protected GameTest()
    {
        Console.SetOut(output);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        CostumeButton.costumeInfo = new CostumeInfo();
        FB.LogOut();
        Environment.SetEnvironmentVariable("FACEBOOK_ACCOUNT", Write("facebook.json", Account));
        Environment.SetEnvironmentVariable("GAME_SERVER_DATA", Write("gameserver.json", ServerData));

        Program.LoadScene();
        social = SocialAssistant.main;
        ProjectParameters.main.tournament_turn = 1;
        ProjectParameters.main.tournament_endDate = DateTime.Now.AddDays(1);
    }

    static string Write(string name, string text)
    {
        var path = Path.Combine(Path.GetTempPath(), "social-tests-" + name);
        File.WriteAllText(path, text);
        return path;
    }

    protected static void Run()
    {
        for(int frame = 0; frame < 1000 && MonoBehaviour.RunFrame() > 0; ++frame)
        {
        }
    }

    /// <summary>
    /// A login on the title page: the session and the stored id only.
    /// </summary>
    protected void LogIn()
    {
        social.FBLogin();
        Run();
    }

    /// <summary>
    /// A login on the level map: sync, episode 1 and all the players.
    /// </summary>
    protected void LoadPlayers()
    {
        UIAssistant.main.ShowPage("LevelMap");
        LogIn();
    }

    protected static UserProfile Profile
    {
        get { return ProfileAssistant.main.local_profile; }
    }

    protected static List<Dictionary<string, string>> Sent(string type)
    {
        return ServerAssistant.main.server.tables["MessageBox"].Where(r => r["SenderFbId"] == "1001" && r["MessageType"] == type).ToList();
    }

    /// <summary>
    /// Sends a request as a button does and returns what it reported.
    /// </summary>
    protected static bool? Request(Action<List<string>, SocialAssistant.OnComplete> request, List<string> to)
    {
        bool? result = null;
        request(to, success => result = success);
        Run();
        return result;
    }
}
