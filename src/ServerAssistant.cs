/*
 * Turns game requests into GameServer calls that run a frame later. Each Read, Insert or Update
 * method wraps its server work in a delegate. OnRequest waits one frame, then calls back with the
 * delegate's data; with no network it calls back with an error and never runs the work. Friend ids
 * and the player's id are read when the delegate runs, not when it is queued. MessageBoxLog writes
 * at once, with no callback and no network check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// The game's side of its server. Each call answers a frame later, in the order the calls were made,
/// and with an error while there is no network.
/// </summary>
public class ServerAssistant : MonoBehaviour
{
    public static ServerAssistant main;

    public delegate void OnResponse(string error, string data);

    public GameServer server;

    void Awake()
    {
        main = this;
        server = new GameServer(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"));
    }

    public Coroutine ReadFriendGameInfo(OnResponse callback)
    {
        return Request(() => server.Get("UserGameInfo", GetFriendIds()), callback);
    }

    public Coroutine ReadTournamentInfo(OnResponse callback)
    {
        return Request(() => server.Get("UserTournament", GetFriendIds()), callback);
    }

    public Coroutine ReadMessageBox(OnResponse callback)
    {
        return Request(() => server.Query("MessageBox", "ReceiverFbId", SocialAssistant.GetFbId()), callback);
    }

    public Coroutine InsertMessageBox(List<MessageBox> messages, OnResponse callback)
    {
        return Request(delegate
        {
            foreach(var msg in messages)
            {
                var row = new Dictionary<string, string>();
                row["ReceiverFbId"] = msg.recevierFbId;
                row["SenderFbId"] = msg.senderFbId;
                row["MessageType"] = msg.msgType.ToString();
                // Every row field is a string, so the message dictionary goes in as JSON text.
                row["Message"] = Json.Serialize(msg.msg);
                row["DateCreated"] = msg.datecreated;
                server.Put("MessageBox", row);
            }
            // Messages are put one at a time, and the callback gets empty data.
            return string.Empty;
        }, callback);
    }

    public Coroutine UpdateUserGameInfo(Dictionary<string, string> row, OnResponse callback)
    {
        return Request(delegate
        {
            server.Put("UserGameInfo", row, "FbId");
            return string.Empty;
        }, callback);
    }

    public void MessageBoxLog(string action, string type, string ids)
    {
        var row = new Dictionary<string, string>();
        row["SenderFbId"] = SocialAssistant.GetFbId();
        row["Action"] = action;
        row["MessageType"] = type;
        row["ReceiverFbIds"] = ids;
        server.Put("MessageBoxLog", row);
    }

    List<string> GetFriendIds()
    {
        // Keeps only GAMEFRIEND users, so ME and NPC users are left out of reads.
        return SocialAssistant.main.fbusers.Where(v => v.Value.friendtype == FriendType.GAMEFRIEND).Select(v => v.Key).ToList();
    }

    Coroutine Request(Func<string> request, OnResponse callback)
    {
        return StartCoroutine(OnRequest(request, callback));
    }

    IEnumerator OnRequest(Func<string> request, OnResponse callback)
    {
        // The request runs only on a later frame, after the call that queued it has returned.
        yield return null;

        if(Utils.IsNetwrokAvailable())
            callback(null, request());
        else
            callback("Network is not available", null);
    }
}
