using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

public class SyncAssistant : MonoBehaviour
{
    public static SyncAssistant main;

    /// <summary>
    /// False until the server has answered the last sync.
    /// </summary>
    public bool IsSyncDone = false;

    void Awake()
    {
        main = this;
    }

    /// <summary>
    /// Writes the local profile to the server as the player's UserGameInfo row.
    /// </summary>
    public Coroutine SynchronizeAsync(bool flag)
    {
        IsSyncDone = false;

        var profile = ProfileAssistant.main.local_profile;
        var row = new Dictionary<string, string>();
        row["FbId"] = SocialAssistant.GetFbId();
        row["CurrentLevel"] = profile.current_level.ToString();
        row["Scores"] = Json.Serialize(profile.score);
        row["NextSendTime"] = Json.Serialize(profile.next_send_time);
        row["NextAskTime"] = Json.Serialize(profile.next_ask_time);
        row["Seeds"] = profile.seeds.ToString();

        return ServerAssistant.main.UpdateUserGameInfo(row, delegate(string error, string data)
        {
            IsSyncDone = true;
        });
    }
}
