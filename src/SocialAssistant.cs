/*
 * Keeps the social state of a Unity game that uses the Facebook SDK. It initialises the SDK and
 * handles login, builds two dictionaries keyed by user id (profile info in fbusers, progress and
 * scores in gameusers), and derives friend rankings from them. PreProcessUsers is the main fill
 * path: it clears both maps, adds the local player and Facebook friends, waits on three server
 * reads whose callbacks merge friend progress, tournament scores and the message box, then adds
 * five NPC rivals. In every score dictionary, key 0 holds the current tournament score and key -1
 * the previous tournament's. Life and gift requests go through FB.AppRequest, are stored on the
 * server, then trigger a profile sync, while Open Graph stories are posted only once the publish
 * permission has been granted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selveza.Utils;
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;

public class SocialAssistant : MonoBehaviour
{
    /// <summary>
    /// Prefix for this class's debug log lines.
    /// </summary>
    const string TAG = "SocialAssistant::";
    /// <summary>
    /// Singleton set in Awake; every call made through main depends on Awake having run first.
    /// </summary>
    public static SocialAssistant main;

    /// <summary>
    /// Object ids passed to FB.AppRequest: facebook_og_life by FBSendLives and FBAskLives,
    /// facebook_og_present by FBSendGift.
    /// </summary>
    public const string facebook_og_life = "1561433140553738";
    public const string facebook_og_present = "1404310346321289";

    public Texture2D[] npc_icon;

    /// <summary>
    /// Pixel size requested for profile pictures in both Graph queries.
    /// </summary>
    public const int picture_width = 64;
    public const int picture_height = 64;
    /// <summary>
    /// Caps both the friend query's page size and the number of recipients FBRequest keeps.
    /// </summary>
    public const int max_size_friends = 50;

    /// <summary>
    /// Saved as the id while logged out; FBLoginCheckLocal treats it like an empty id.
    /// </summary>
    public const string GuestString = "Guest";

    /// <summary>
    /// Read permissions asked for at login; PreProcessUsers queries friends only when user_friends
    /// was actually granted.
    /// </summary>
    public readonly static List<string> fbPermission = new List<string>(){ "public_profile", "email", "user_friends" };
    /// <summary>
    /// Needed before any Open Graph post; IsContainPublishAction checks for it.
    /// </summary>
    public readonly static List<string> fbPublishPermission = new List<string>(){ "publish_actions" };

    /// <summary>
    /// Profile info keyed by id: the local player's id, Facebook ids for friends, and "0" to "4"
    /// for the NPCs.
    /// </summary>
    public Dictionary<string, FBUserInfo> fbusers = new Dictionary<string, FBUserInfo>();
    /// <summary>
    /// Progress and scores keyed by the same ids as fbusers; an entry links to its FBUserInfo
    /// through fbUser once that info is known.
    /// </summary>
    public Dictionary<string, Users> gameusers = new Dictionary<string, Users>();

    /// <summary>
    /// Rebuilt by CBRequestMessageBox on each successful read that returns non-empty data.
    /// </summary>
    public List<MessageBox> messages = new List<MessageBox>();

    void Awake()
    {
        main = this;
    }

    /// <summary>
    /// Decides from saved prefs alone, without asking the SDK; a saved id that is empty or Guest
    /// counts as not logged in.
    /// </summary>
    public static bool FBLoginCheckLocal()
    {
        var fbid = SelvezaPrefs.GetString("pf_facebookID", string.Empty);
        if(string.IsNullOrEmpty(fbid) || GuestString == fbid)
            return false;

        return true;
    }

    /// <summary>
    /// Returns Guest rather than null while logged out, so the result can be saved and used as a
    /// dictionary key.
    /// </summary>
    public static string GetFbId()
    {
        if(FB.IsLoggedIn)
            return AccessToken.CurrentAccessToken.UserId;

        return GuestString;
    }

    /// <summary>
    /// FB.Init runs only while the SDK is uninitialised; later calls only call FB.ActivateApp.
    /// </summary>
    public static void InitFB()
    {
        if(FB.IsInitialized)
            FB.ActivateApp();
        else
            FB.Init(InitCallback, OnHideUnity);
    }

    /// <summary>
    /// Callback for FB.Init: activates the app when initialisation worked and only logs otherwise.
    /// </summary>
    public static void InitCallback()
    {
        if(FB.IsInitialized)
            FB.ActivateApp();
        else
            Debug.Log("Failed to Initialize the Facebook SDK");
    }

    /// <summary>
    /// The SDK calls this when its overlay hides or shows the game; a time scale of 0 freezes
    /// time-based updates while the game is hidden.
    /// </summary>
    public static void OnHideUnity(bool isGameShown)
    {
        Debug.Log("OnHideUnity");
        if(!isGameShown)
            Time.timeScale = 0f;
        else
            Time.timeScale = 1f;
    }

    /// <summary>
    /// Call after every login or logout so FBLoginCheckLocal matches the SDK state; after a logout
    /// this saves Guest.
    /// </summary>
    public static void FBLoginComplete()
    {
        SelvezaPrefs.SetString("pf_facebookID", GetFbId());
    }

    #region Login
    /// <summary>
    /// Cleared by the login callback; OnFBLogin polls it to turn that callback into a coroutine
    /// wait.
    /// </summary>
    public bool isFBLoginProcessing = false;
    public void FBLogin()
    {
        StartCoroutine(OnFBLogin());
    }

    private IEnumerator OnFBLogin()
    {
        // The loading panel goes up first, and waiting for CPanel.uiAnimation to reach 0 keeps the
        // login dialog from opening while a panel is still animating.
        UIAssistant.main.SetPanelVisible("LoadingSimple", true, false);
        yield return StartCoroutine(Utils.WaitFor(() => CPanel.uiAnimation == 0));

        isFBLoginProcessing = true;

        // The callback clears the flag whether the login succeeded, failed or was cancelled; the
        // outcome is read from FB.IsLoggedIn afterwards.
        FB.LogInWithReadPermissions(fbPermission, delegate (ILoginResult result)
        {
            isFBLoginProcessing = false;
        });

        while(isFBLoginProcessing)
            yield return 0;

        // Runs before the branch, so a failed login also saves Guest.
        FBLoginComplete();

        if(FB.IsLoggedIn)
        {
            var currentPage = UIAssistant.main.GetCurrentPage();
            // Away from the title screen, the game state is fully reloaded in this order: sync,
            // wait for the sync and for UI animation, load the episode of the current stage,
            // rebuild social data, then show the level map.
            if(currentPage != "TitleUI")
            {
                UIAssistant.main.ShowPage("Loading");

                yield return SyncAssistant.main.SynchronizeAsync(false);

                yield return StartCoroutine(Utils.WaitFor(() => CPanel.uiAnimation == 0 && SyncAssistant.main.IsSyncDone));

                yield return FieldAssistant.main.LoadEpisode(ProfileAssistant.main.local_profile.CurrentStage);

                yield return StartCoroutine(main.PreProcessUsers());

                ServiceAssistant.main.LevelMapPopup(ServiceAssistant.EventPopup.NONE);
            }
            else
            {
                // On the title screen only the loading panel is hidden and the page redrawn.
                UIAssistant.main.SetPanelVisible("LoadingSimple", false, false);
                UIAssistant.main.SetPanelRefresh(currentPage);
            }
        }
        else
        {
            UIAssistant.main.ShowPage("FailLogin");
        }
    }
    #endregion

    /// <summary>
    /// Asks for publish_actions. The callback logs the error text (empty when there is none) and
    /// returns to the previous page in every case, so callers learn the outcome by checking
    /// IsContainPublishAction again.
    /// </summary>
    public void FBAllowPermission()
    {
        UIAssistant.main.SetPanelVisible("LoadingSimple", true, false);
        FB.LogInWithPublishPermissions(fbPublishPermission, ilr =>
        {
            Debug.Log("err = " + ilr.Error);
            UIAssistant.main.ShowPreviousPage();
        });
    }

    public void FBLogout()
    {
        StartCoroutine(OnFBLogout());
    }

    /// <summary>
    /// Polls once per frame until the SDK reports logged out, then saves Guest and redraws the
    /// current page.
    /// </summary>
    private IEnumerator OnFBLogout()
    {
        FB.LogOut();

        while(FB.IsLoggedIn) yield return null;

        FBLoginComplete();

        var currentPage = UIAssistant.main.GetCurrentPage();
        UIAssistant.main.SetPanelRefresh(currentPage);
    }

    /// <summary>
    /// Rebuilds all social data. The order matters: the local player first, then friends, then the
    /// server merges, and NPCs last.
    /// </summary>
    public IEnumerator PreProcessUsers()
    {
        // Both maps start empty, so friends who are gone from the latest answers do not linger.
        fbusers.Clear();
        gameusers.Clear();

        yield return StartCoroutine(FBRequestMyData());

        // A single page of at most max_size_friends friends is read, each with a 64 by 64 picture.
        if(FB.IsLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains("user_friends"))
        {
            var param = string.Format("/me/friends?fields=id,name,picture.width({0}).height({1})&limit={2}", picture_width, picture_height, max_size_friends);
            yield return FBRequestFriendInfo(param, FriendType.GAMEFRIEND);
        }

        // All three server reads start before any is awaited, so they run together and their
        // callbacks can arrive in any order; the friend and tournament callbacks each keep what
        // the other wrote.
        var cr_friendinfo = ServerAssistant.main.ReadFriendGameInfo(CBRequestFriendsData);
        var cr_tournamentinfo = ServerAssistant.main.ReadTournamentInfo(CBRequestTournamentData);
        var cr_readmsg = ServerAssistant.main.ReadMessageBox(CBRequestMessageBox);

        yield return cr_friendinfo;
        yield return cr_tournamentinfo;
        yield return cr_readmsg;


        // NPCs are added last, so their fixed ids "0" to "4" overwrite any earlier entries under
        // those keys.
        RefreshNPCData();
    }

    /// <summary>
    /// Builds five NPC rivals with silhouette pictures and no image URL. For each level in
    /// Level.all, an NPC gets one of that level's three star thresholds at random; for example,
    /// Range(0, 3) returning 1 picks secondStarScore. The scores change on every call.
    /// </summary>
    public void RefreshNPCData()
    {
        var names = new List<string>(){ "MERRY", "TORI", "TOTO", "JOHN", "JESSY" };

        for(int i = 0; i < names.Count; ++i)
        {
            FBUserInfo info = new FBUserInfo();

            info.id = i.ToString();
            info.name = names[i];
            info.is_silhouette = true;
            info.img_url = string.Empty;
            info.friendtype = FriendType.NPC;
            fbusers[info.id] = info;

            Users user = new Users();
            user.fbUser = fbusers[info.id];

            user.CurrentLevel = 0;
            foreach(var level in Level.all)
            {
                var randType = UnityEngine.Random.Range(0, 3);
                switch(randType)
                {
                    case 0:
                        // The level keyed 0 fills both tournament slots, 0 and -1, with the same
                        // value.
                        if(level.Key == 0)
                            user.Scores[-1] = user.Scores[0] = level.Value.firstStarScore;
                        else
                            user.Scores[level.Key] = level.Value.firstStarScore;
                        break;

                    case 1:
                        if(level.Key == 0)
                            user.Scores[-1] = user.Scores[0] = level.Value.secondStarScore;
                        else
                            user.Scores[level.Key] = level.Value.secondStarScore;
                        break;

                    case 2:
                        if(level.Key == 0)
                            user.Scores[-1] = user.Scores[0] = level.Value.thirdStarScore;
                        else
                            user.Scores[level.Key] = level.Value.thirdStarScore;
                        break;
                }
            }

            gameusers[info.id] = user;
        }
    }

    /// <summary>
    /// Returns the coroutine so a caller can yield until the message box callback has run.
    /// </summary>
    public Coroutine RefreshMessageBox()
    {
        return ServerAssistant.main.ReadMessageBox(CBRequestMessageBox);
    }

    public Coroutine RefreshTournamentInfo()
    {
        return ServerAssistant.main.ReadTournamentInfo(CBRequestTournamentData);
    }

    /// <summary>
    /// Zeroes both tournament slots for the local profile and for every non-NPC user; NPC scores
    /// are kept.
    /// </summary>
    public void InitTournamentScores()
    {
        ProfileAssistant.main.local_profile.SetScore(0, 0, true);
        ProfileAssistant.main.local_profile.SetScore(-1, 0, true);

        foreach(var pair in gameusers.Where(v => v.Value.fbUser.friendtype != FriendType.NPC))
        {
            pair.Value.Scores[0] = 0;
            pair.Value.Scores[-1] = 0;
        }
    }

    /// <summary>
    /// Builds the local player's entry. The defaults (name YOU, a silhouette, the id from GetFbId)
    /// stay when logged out, offline, or when the Graph call fails, so the local player always has
    /// an entry, keyed Guest while logged out.
    /// </summary>
    private IEnumerator FBRequestMyData()
    {
        FBUserInfo info = new FBUserInfo();
        info.id = GetFbId();
        info.name = "YOU";
        info.is_silhouette = true;
        info.img_url = string.Empty;
        info.friendtype = FriendType.ME;

        if(FB.IsLoggedIn && Utils.IsNetwrokAvailable())
        {
            Debug.Log(TAG + "FBRequestMyData Start...");

            bool isprocess = true;
            var param = string.Format("me?fields=name,email,picture.width({0}).height({1})", picture_width, picture_height);
            // On success, the response's name, id and picture data replace the defaults, and its
            // name and email are also written into the local profile.
            FB.API(param, HttpMethod.GET, delegate(IGraphResult result)
            {
                if(string.IsNullOrEmpty(result.Error))
                {
                    var dict = result.ResultDictionary;

                    dict.TryGetValue("name", out info.name);
                    dict.TryGetValue("id", out info.id);

                    if(dict.TryGetValue("picture", out Dictionary<string, object> picture) && picture.TryGetValue("data", out Dictionary<string, object> data))
                    {
                        data.TryGetValue("is_silhouette", out info.is_silhouette);
                        data.TryGetValue("url", out info.img_url);
                    }

                    dict.TryGetValue("name", out ProfileAssistant.main.local_profile.name);
                    dict.TryGetValue("email", out ProfileAssistant.main.local_profile.email);
                }
                isprocess = false;
            });

            while(isprocess) yield return 0;
        }

        // Stored under info.id after the call, so an id from the Graph response decides the key.
        fbusers[info.id] = info;

        // The local player's game entry takes its level and score map from the local profile, not
        // from the server.
        Users user = new Users();
        user.CurrentLevel = ProfileAssistant.main.local_profile.current_level;
        user.Scores = ProfileAssistant.main.local_profile.score;
        user.fbUser = fbusers[info.id];
        gameusers[info.id] = user;
    }

    /// <summary>
    /// Returns the coroutine so PreProcessUsers can yield on it.
    /// </summary>
    public Coroutine FBRequestFriendInfo(string param, FriendType friendtype)
    {
        return StartCoroutine(OnFBRequestFriendInfo(param, friendtype));
    }

    /// <summary>
    /// Does nothing when logged out or without network. Reads the Graph "data" array: entries
    /// without an id are skipped, and a repeated id overwrites the earlier one. Only fbusers is
    /// filled here; gameusers entries come from the server callbacks.
    /// </summary>
    private IEnumerator OnFBRequestFriendInfo(string param, FriendType friendtype)
    {
        Debug.Log(TAG + "FBRequestFriendInfo Start... param = " + param);

        if(FB.IsLoggedIn == false || Utils.IsNetwrokAvailable() == false)
            yield break;

        bool isprocess = true;
        FB.API(param, HttpMethod.GET, delegate (IGraphResult result)
        {
            // The callback clears isprocess on success and error alike, so the wait loop below
            // ends as soon as the SDK answers.
            if(string.IsNullOrEmpty(result.Error) && result.ResultDictionary.TryGetValue("data", out object data))
            {
                var friends = (List<object>)data;
                for(int i = 0; i < friends.Count; ++i)
                {
                    var info = friends[i] as Dictionary<string, object>;

                    FBUserInfo user = new FBUserInfo();

                    info.TryGetValue("id", out user.id);

                    if(string.IsNullOrEmpty(user.id) == false)
                    {
                        info.TryGetValue("name", out user.name);

                        if(info.TryGetValue("picture", out Dictionary<string, object> picture) && picture.TryGetValue("data", out Dictionary<string, object> pdata))
                        {
                            pdata.TryGetValue("is_silhouette", out user.is_silhouette);
                            pdata.TryGetValue("url", out user.img_url);
                        }

                        user.friendtype = friendtype;

                        fbusers[user.id] = user;
                    }
                }
            }

            isprocess = false;
        });

        while(isprocess) yield return 0;
    }

    /// <summary>
    /// An error or empty data leaves the current messages untouched; only a non-empty answer clears
    /// and rebuilds the list.
    /// </summary>
    private void CBRequestMessageBox(string error, string data)
    {
        if(!string.IsNullOrEmpty(error))
        {
            Debug.Log("CBRequestMessageBox error = " + error);
            return;
        }

        Debug.Log("CBRequestMessageBox data = " + data);
        if(string.IsNullOrEmpty(data)) return;

        messages.Clear();
        // Each entry under Items becomes a MessageBox, and missing fields keep their defaults.
        // MessageType is parsed by name into FBMessageType, and Message is itself a JSON string
        // whose values are read as strings.
        if(Json.Deserialize(data) is Dictionary<string, object> deserialized && deserialized.ContainsKey("Items"))
        {
            var items = deserialized["Items"] as List<object>;
            for(int i = 0; i < items.Count; ++i)
            {
                var pair = items[i] as Dictionary<string, object>;

                MessageBox msg = new MessageBox();

                if(pair.ContainsKey("DateCreated"))
                {
                    msg.datecreated = (string)pair["DateCreated"];
                }
                if(pair.ContainsKey("SenderFbId"))
                {
                    msg.senderFbId = (string)pair["SenderFbId"];
                }
                if(pair.ContainsKey("MessageType"))
                {
                    var newMsgType = (string)pair["MessageType"];
                    EnumCommon.TryParse<FBMessageType>(newMsgType, out msg.msgType);
                }
                if(pair.ContainsKey("Message"))
                {
                    var msgDict = Json.Deserialize((string)pair["Message"]) as Dictionary<string, object>;
                    if(msgDict != null)
                    {
                        msg.msg = msgDict.ToDictionary(kv => kv.Key, kv => (string)kv.Value);
                    }
                }
                messages.Add(msg);
            }
        }
    }

    /// <summary>
    /// Merges each friend's server-side level and level scores into gameusers. Existing users are
    /// updated in place, and new users are added only after they are filled in.
    /// </summary>
    private void CBRequestFriendsData(string error, string data)
    {
        if(!string.IsNullOrEmpty(error))
        {
            Debug.Log("CBRequestFriendsData error = " + error);
            return;
        }

        Debug.Log("CBRequestFriendsData data = " + data);
        if(string.IsNullOrEmpty(data)) return;

        if(Json.Deserialize(data) is Dictionary<string, object> deserialized && deserialized.ContainsKey("Responses"))
        {
            var responses = deserialized["Responses"] as Dictionary<string, object>;
            if(responses != null && responses.ContainsKey("UserGameInfo"))
            {
                var gameinfos = responses["UserGameInfo"] as List<object>;
                for(int i = 0; i < gameinfos.Count; ++i)
                {
                    var info = gameinfos[i] as Dictionary<string, object>;

                    string fbid = (string)info["FbId"];

                    Users user;
                    if(gameusers.ContainsKey(fbid) == false)
                        user = new Users();
                    else
                        user = gameusers[fbid];

                    if(info.ContainsKey("CurrentLevel"))
                    {
                        // CurrentLevel arrives as a string; a failed parse leaves 0, as
                        // int.TryParse does.
                        int.TryParse((string)info["CurrentLevel"], out user.CurrentLevel);
                        Debug.Log("friends [" + fbid + "].CurrentLevel = " + user.CurrentLevel);
                    }
                    if(info.ContainsKey("Scores"))
                    {
                        string scores = (string)info["Scores"];
                        if(!string.IsNullOrEmpty(scores))
                        {
                            // The tournament slots are read before the copy; TryGetValue yields 0
                            // for a missing key.
                            user.Scores.TryGetValue(0, out int current);
                            user.Scores.TryGetValue(-1, out int last);
                            var scoreDict = Json.Deserialize(scores) as Dictionary<string, object>;
                            // Keys are level numbers sent as strings; for example, {"3":"1500"}
                            // sets Scores[3] to 1500.
                            foreach(var pair in scoreDict)
                            {
                                user.Scores[Convert.ToInt32(pair.Key)] = Convert.ToInt32(pair.Value);
                            }

                            // Tournament slots are reset after the level scores are copied, but
                            // keep what CBRequestTournamentData placed if its answer came first.
                            // Tournament values are written only by CBRequestTournamentData.
                            user.Scores[0] = current;
                            user.Scores[-1] = last;

                            Debug.Log("friends [" + fbid + "].scores = " + scores);
                        }
                    }

                    // Facebook info is linked only when the friend query returned this id.
                    if(fbusers.ContainsKey(fbid))
                        user.fbUser = fbusers[fbid];

                    if(!gameusers.ContainsKey(fbid))
                        gameusers[fbid] = user;
                }
            }
        }
    }

    /// <summary>
    /// Puts each user's tournament top score into slot 0 or slot -1 by comparing its Turn with
    /// ProjectParameters.main.tournament_turn.
    /// </summary>
    private void CBRequestTournamentData(string error, string data)
    {
        if(!string.IsNullOrEmpty(error))
        {
            Debug.Log("CBRequestTournamentData error = " + error);
            return;
        }

        Debug.Log("CBRequestTournamentData data = " + data);
        if(string.IsNullOrEmpty(data)) return;

        if(Json.Deserialize(data) is Dictionary<string, object> deserialized && deserialized.ContainsKey("Responses"))
        {
            var responses = deserialized["Responses"] as Dictionary<string, object>;
            if(responses != null && responses.ContainsKey("UserTournament"))
            {
                var gameinfos = responses["UserTournament"] as List<object>;
                for(int i = 0; i < gameinfos.Count; ++i)
                {
                    var info = gameinfos[i] as Dictionary<string, object>;

                    string fbid = (string) info["FbId"];

                    Users user;
                    if(gameusers.ContainsKey(fbid) == false)
                        user = new Users();
                    else
                        user = gameusers[fbid];

                    if(info.ContainsKey("TopScore") && info.ContainsKey("Turn"))
                    {
                        int turn = Convert.ToInt32((string) info["Turn"]);
                        int intscore = Convert.ToInt32((string)info["TopScore"]);

                        // With tournament_turn 7: before the end date, turn 7 goes to Scores[0]
                        // and turn 6 to Scores[-1]; after it, turn 7 moves to Scores[-1] because
                        // that tournament is over, and turn 6 is ignored. Any other turn is
                        // ignored in both cases.
                        if(DateTime.Now < ProjectParameters.main.tournament_endDate)
                        {
                            if(ProjectParameters.main.tournament_turn == turn)
                                user.Scores[0] = intscore;
                            else if(ProjectParameters.main.tournament_turn - 1 == turn)
                                user.Scores[-1] = intscore;
                        }
                        else if(ProjectParameters.main.tournament_turn == turn)
                        {
                            user.Scores[-1] = intscore;
                        }
                    }

                    if(!gameusers.ContainsKey(fbid))
                        gameusers[fbid] = user;
                }
            }
        }
    }

    /// <summary>
    /// Sends the localized invite to friends chosen in the SDK dialog; the result is not used.
    /// </summary>
    public void FBInvite()
    {
        FB.AppRequest(LocalizationAssistant.main["facebook_invite"], null, null, null, null, null, null, delegate(IAppRequestResult result)
        {
        });
    }

    /// <summary>
    /// Life sends, life asks and gifts differ only in action type, object id, localized text and
    /// message type passed to FBRequest.
    /// </summary>
    public void FBSendLives(List<string> toList, OnComplete oncomplete = null)
    {
        StartCoroutine(FBRequest(toList, OGActionType.SEND, facebook_og_life, LocalizationAssistant.main["facebook_msg_sendlife"], FBMessageType.SL, oncomplete));
    }

    public void FBAskLives(List<string> toList, OnComplete oncomplete = null)
    {
        StartCoroutine(FBRequest(toList, OGActionType.ASKFOR, facebook_og_life, LocalizationAssistant.main["facebook_msg_asklife"], FBMessageType.AL, oncomplete));
    }

    public void FBSendGift(List<string> toList, OnComplete oncomplete = null)
    {
        StartCoroutine(FBRequest(toList, OGActionType.SEND, facebook_og_present, LocalizationAssistant.main["facebook_msg_sendgift"], FBMessageType.SI, oncomplete));
    }

    /// <summary>
    /// Shared flow for lives and gifts. It shows the loading panel, sends the app request, stores
    /// one message per accepted recipient on the server, and reports success only when that insert
    /// worked. A success also syncs the profile before invoke runs and the panel is hidden.
    /// </summary>
    private IEnumerator FBRequest(List<string> toList, OGActionType type, string objectId, string message, FBMessageType msgType, OnComplete invoke = null)
    {
        bool isRequestProc = false;
        bool success = false;

        UIAssistant.main.SetPanelVisible("LoadingSimple", true, false);
        yield return StartCoroutine(Utils.WaitFor(() => CPanel.uiAnimation == 0));

        for(int i = 0; i < toList.Count; ++i)
            Debug.Log("toList[" + i + "] = " + toList[i]);

        // Trims the caller's own list from the end down to max_size_friends ids.
        while(toList.Count > max_size_friends)
        {
            toList.RemoveAt(toList.Count - 1);
        }

        FB.AppRequest(message, type, objectId, toList, null, null, delegate(IAppRequestResult result)
        {
            // An error, the NA type, or a missing "to" field falls through to the failure lines at
            // the end of the callback.
            if(string.IsNullOrEmpty(result.Error) && msgType != FBMessageType.NA)
            {
                var dict = result.ResultDictionary;
                if(dict != null && dict.ContainsKey("to"))
                {
                    // The SDK may return recipients as a list or as a comma-separated string; both
                    // end up in resTo.
                    var resToList = dict["to"] as List<object>;
                    List<string> resTo = new List<string>();
                    if(resToList == null)
                    {
                        var data = dict["to"] as string;
                        resTo = data.Split(',').ToList();
                    }
                    else
                    {
                        for(int i = 0; i < resToList.Count; ++i)
                            resTo.Add((string)resToList[i]);
                    }

                    List<MessageBox> sendMsgs = new List<MessageBox>();
                    for(int i = 0; i < resTo.Count; ++i)
                    {
                        // PackingSendMsg returns null for life sends or asks the local profile
                        // does not allow yet; those recipients get no server message.
                        var msgbox = PackingSendMsg(msgType, resTo[i], message);
                        if(msgbox != null)
                        {
                            sendMsgs.Add(msgbox);
                        }
                    }

                    if(sendMsgs.Count > 0)
                    {
                        ServerAssistant.main.InsertMessageBox(sendMsgs, delegate(string e, string d)
                        {
                            // A failed insert stored no message, so it counts as failed and
                            // nothing is charged.
                            if(!string.IsNullOrEmpty(e))
                            {
                                isRequestProc = true;
                                return;
                            }

                            CBInsertMessageBox(msgType, resTo);
                            isRequestProc = true;
                            success = true;

                            if(msgType == FBMessageType.SL)
                                AchievementsAssistant.main.RegisterEvent(AchievementType.facebook_sendlife, sendMsgs.Count);
                        });

                        // Logs the send with recipients joined by semicolons, for example "a;b".
                        ServerAssistant.main.MessageBoxLog("send", msgType.ToString(), string.Join(";", resTo.ToArray()));

                        // Returns early so the insert callback alone sets the flags; falling
                        // through would end the wait before the insert finished and report
                        // failure.
                        return;
                    }
                }
            }

            isRequestProc = true;
            success = false;
        });

        // Waits until the insert callback or the failure path sets the flag.
        yield return StartCoroutine(Utils.WaitFor(() => isRequestProc));

        if(success)
        {
            yield return SyncAssistant.main.SynchronizeAsync(false);
        }

        if(invoke != null)
            invoke(success);

        UIAssistant.main.SetPanelVisible("LoadingSimple", false, false);
    }

    /// <summary>
    /// Builds one outgoing message for a recipient, or returns null when CanSendLife or CanAskLife
    /// refuses. A gift carries the costume goodId when one is set, and the creation time is written
    /// in UTC with milliseconds and a trailing Z.
    /// </summary>
    private MessageBox PackingSendMsg(FBMessageType msgType, string receiverId, string message)
    {
        MessageBox msgbox = new MessageBox();
        switch(msgType)
        {
            case FBMessageType.SI:
                if(!string.IsNullOrEmpty(CostumeButton.costumeInfo.goodId))
                {
                    msgbox.msg["goodId"] = CostumeButton.costumeInfo.goodId;
                }
                break;
            case FBMessageType.SL:
                if(ProfileAssistant.main.local_profile.CanSendLife(receiverId) == false)
                    return null;
                break;
            case FBMessageType.AL:
                if(ProfileAssistant.main.local_profile.CanAskLife(receiverId) == false)
                    return null;
                break;
        }

        msgbox.msgType = msgType;
        msgbox.senderFbId = GetFbId();
        msgbox.recevierFbId = receiverId;
        msgbox.datecreated = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        return msgbox;
    }

    /// <summary>
    /// Applies the local effects of a stored send. A gift charges seedsCount times the number of
    /// recipients through PurchaseCustume, so 10 seeds to 3 friends costs 30. Life sends and asks
    /// store the Utils.GetMidnight value as a binary DateTime for each recipient in next_send_time
    /// or next_ask_time.
    /// </summary>
    private void CBInsertMessageBox(FBMessageType msgType, List<string> resTo)
    {
        switch(msgType)
        {
            case FBMessageType.SI:
                StoreAssistant.main.PurchaseCustume(CostumeButton.costumeInfo.seedsCount * resTo.Count, CostumeButton.costumeInfo.goodId, false, true);
                break;
            case FBMessageType.AL:
            case FBMessageType.SL:
                var utc = Utils.GetMidnight();
                var local_profile = ProfileAssistant.main.local_profile;

                for(int i = 0; i < resTo.Count; ++i)
                {
                    if(msgType == FBMessageType.SL)
                    {
                        local_profile.next_send_time[resTo[i]] = utc.ToBinary();
                    }
                    else if(msgType == FBMessageType.AL)
                    {
                        local_profile.next_ask_time[resTo[i]] = utc.ToBinary();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Maps an ask type to its send type: AL gives SL, AU gives SU, and every other type gives NA.
    /// </summary>
    public FBMessageType ReverseMsgType(FBMessageType msgType)
    {
        var rmmsgType = FBMessageType.NA;
        switch(msgType)
        {
            case FBMessageType.AL:
                rmmsgType = FBMessageType.SL;
                break;
            case FBMessageType.AU:
                rmmsgType = FBMessageType.SU;
                break;
        }
        return rmmsgType;
    }

    /// <summary>
    /// Returns 0 when the user is unknown or has no current tournament score.
    /// </summary>
    public int GetTournamentScore(string id)
    {
        if(gameusers.ContainsKey(id) && gameusers[id].Scores.ContainsKey(0))
        {
            return gameusers[id].Scores[0];
        }

        return 0;
    }

    /// <summary>
    /// Unlike InitTournamentScores, this clears only slot 0, only where that slot exists, and
    /// leaves the local profile alone.
    /// </summary>
    public void InitTournament()
    {
        foreach(var pair in gameusers.Where(v => v.Value.fbUser.friendtype != FriendType.NPC))
        {
            if(pair.Value.Scores.ContainsKey(0)) pair.Value.Scores[0] = 0;
        }
    }

    /// <summary>
    /// True when logged in and at least one game friend has a score on this level.
    /// </summary>
    public bool IsBeatableScore(int level)
    {
        if(FB.IsLoggedIn == false)
            return false;

        var friends = gameusers.Where(v => v.Value.Scores.ContainsKey(level)).Where(v => v.Value.fbUser.friendtype == FriendType.GAMEFRIEND).ToList();
        return friends.Count != 0;
    }

    /// <summary>
    /// Every user with a score on this level, the player and NPCs included, highest first; ties
    /// keep their enumeration order.
    /// </summary>
    public List<string> GetRankScoreList(int level)
    {
        return gameusers.Where(v => v.Value.Scores.ContainsKey(level)).OrderByDescending(v => v.Value.Scores[level]).Select(v => v.Key).ToList();
    }

    /// <summary>
    /// Same ranking as GetRankScoreList, with NPCs left out.
    /// </summary>
    public List<string> GetRankRealScoreList(int level)
    {
        return gameusers.Where(v => v.Value.fbUser.friendtype != FriendType.NPC && v.Value.Scores.ContainsKey(level)).OrderByDescending(v => v.Value.Scores[level]).Select(v => v.Key).ToList();
    }

    /// <summary>
    /// Scans from the local player's place toward lower scores for the first game friend. Null when
    /// the local player has no score on that level.
    /// </summary>
    public string GetBeatScoreFriend(int level)
    {
        // For example, the ranking [F1, me, NPC, F2] gives idx 1; the loop passes the player and
        // the NPC and returns F2.
        var scores = GetRankScoreList(level);
        var me = GetFbId();
        var idx = scores.IndexOf(me);
        if(idx < 0)
            return null;
        for(int i = idx; i < scores.Count; ++i)
        {
            if(fbusers.TryGetValue(scores[i], out var info) && info.friendtype == FriendType.GAMEFRIEND)
                return scores[i];
        }
        return null;
    }


    /// <summary>
    /// 1-based place in GetRankScoreList, or 9999 when absent; for [a, b, c], b gives 2.
    /// </summary>
    public int GetScoreRank(string fbid, int level)
    {
        var scores = GetRankScoreList(level);
        for(int i = 0; i < scores.Count; ++i)
        {
            if(fbid == scores[i])
                return i + 1;
        }
        return 9999;
    }

    /// <summary>
    /// Users holding a current tournament score, highest first.
    /// </summary>
    public List<string> GetTournamentRankList()
    {
        return gameusers.Where(v => v.Value.Scores.ContainsKey(0)).OrderByDescending(v => v.Value.Scores[0]).Select(v => v.Key).ToList();
    }

    /// <summary>
    /// True when some game friend has a non-zero score for the previous tournament.
    /// </summary>
    public bool IsExistTournamentLastScores()
    {
        var list = gameusers.Where(v => v.Value.fbUser.friendtype == FriendType.GAMEFRIEND).Where(v => v.Value.Scores[-1] != 0).ToList();
        return list.Count != 0;
    }

    public List<string> GetTournamentRankListLast()
    {
        return gameusers.Where(v => v.Value.Scores.ContainsKey(-1)).OrderByDescending(v => v.Value.Scores[-1]).Select(v => v.Key).ToList();
    }

    /// <summary>
    /// 1-based place in the current tournament, or 9999 when absent; GetTournamentRankLast does the
    /// same for slot -1.
    /// </summary>
    public int GetTournamentRank(string fbid)
    {
        var scores = GetTournamentRankList();
        for(int i = 0; i < scores.Count; ++i)
        {
            if(fbid == scores[i])
                return i + 1;
        }
        return 9999;
    }
    public int GetTournamentRankLast(string fbid)
    {
        var scores = GetTournamentRankListLast();
        for(int i = 0; i < scores.Count; ++i)
        {
            if(fbid == scores[i])
                return i + 1;
        }
        return 9999;
    }

    /// <summary>
    /// True when some game friend's CurrentLevel equals this level.
    /// </summary>
    public bool IsBeatableLevel(int level)
    {
        var friends = gameusers.Where(v => v.Value.fbUser.friendtype == FriendType.GAMEFRIEND && v.Value.CurrentLevel == level).ToList();
        return friends.Count > 0;
    }
    /// <summary>
    /// Picks one game friend at this level at random through GetRandom.
    /// </summary>
    public string GetRankLevelList(int level)
    {
        var friendlist = gameusers.Where(v => v.Value.fbUser.friendtype == FriendType.GAMEFRIEND && v.Value.CurrentLevel == level).Select(v => v.Key).ToList();
        return friendlist.GetRandom();
    }

    /// <summary>
    /// Posts a level-complete story: the title holds the level number, the image is chosen by star
    /// count, and the description says "1 star" or "N stars". Returns the OnFBGraphPost result,
    /// which is false when the Permission page was shown instead.
    /// </summary>
    public bool FBShareLevelComplete()
    {
        var curlevel = LevelProfile.main.level;
        var score = SessionAssistant.main.score;
        var starcount = ScoreStarFromMemory.HowManyStars(curlevel, true);

        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";

        postdata["og:title"] = "Level " + curlevel;
        postdata["og:image"] = string.Format("https://fb.example/og/macaronpop/star{0}.png", starcount);
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("I earned {0} with a score of {1}! It's a great game, so why don't you join us?", starcount == 1 ? "1 star" : string.Format("{0} stars", starcount), score);

        // The story object travels as a JSON string under "victory"; fb:explicitly_shared is
        // "True", from bool.ToString.
        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "level";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// Returns true without posting while logged out, so callers treat that case as done. The image
    /// is named after the reward type.
    /// </summary>
    public bool FBRewardComplete(RewardBonus reward)
    {
        if(FB.IsLoggedIn == false) return true;

        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";
        postdata["og:title"] = reward.type.ToString() + " Bonus";
        postdata["og:image"] = "https://fb.example/og/macaronpop/" + reward.type.ToString() + ".png";
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("I got a reward, What will you get? Log into game to get a free reward. Let's go!", reward.itemid);

        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "reward";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// Also returns true without posting while logged out; the title, the achievement name in the
    /// description and the image name come from the arguments.
    /// </summary>
    public bool FBAchievementComplete(string title, string content, string imgId)
    {
        if(FB.IsLoggedIn == false) return true;

        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";
        postdata["og:title"] = title;
        postdata["og:image"] = "https://fb.example/og/macaronpop/" + imgId + ".png";
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("I just completed '{0}' achievement!\n Let's go to play with me!", content);

        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "achievement";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// Has no login check of its own: while logged out, OnFBGraphPost shows the permission page and
    /// returns false.
    /// </summary>
    public bool FBBeatScore(string name)
    {
        var curlevel = LevelProfile.main.level;
        
        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";
        postdata["og:title"] = "Level " + curlevel;
        postdata["og:image"] = "https://fb.example/og/macaronpop/beatscore.png";
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("I just passed {0}'s score.", name);

        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "beatscore";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// The title is the friend's name, and the story is posted through the same permission check as
    /// the others.
    /// </summary>
    public bool FBBeatLevel(string name)
    {
        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";
        postdata["og:title"] = name;
        postdata["og:image"] = "https://fb.example/og/macaronpop/beatlevel.png";
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("I just passed {0}'s level. YAHOO!", name);

        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "beatlevel";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// Names the current level from LevelProfile in the description.
    /// </summary>
    public bool FBBecameChampion()
    {
        var curlevel = LevelProfile.main.level;
        
        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";
        postdata["og:title"] = "1st Place";
        postdata["og:image"] = "https://fb.example/og/macaronpop/champion.png";
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("I'm the best on level {0}! Can you beat me? Let's go to play!", curlevel);

        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "champion";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// Puts the given rank into the description.
    /// </summary>
    public bool FBGotRankTournament(int rank)
    {
        var param = "me/games.celebrate";
        var formData = new Dictionary<string, string>();
        var postdata = new Dictionary<string, string>();

        postdata["og:type"] = "games.victory";
        postdata["og:title"] = "Tournament Ranking";
        postdata["og:image"] = "https://fb.example/og/macarondash/champion.png";
        postdata["fb:app_id"] = FB.AppId;
        postdata["og:description"] = string.Format("You got rank {0} in tournament! Can you beat me? Let's go to play!", rank);

        formData["victory"] = Json.Serialize(postdata);
        formData["fb:explicitly_shared"] = true.ToString();
        formData["ref"] = "tournament";

        return OnFBGraphPost(param, formData);
    }

    /// <summary>
    /// Posts only when publish_actions was granted. The share achievement event is registered as
    /// soon as the post is sent, before any result arrives, and the result is only logged. Without
    /// the permission it stacks the Permission page and returns false.
    /// </summary>
    private bool OnFBGraphPost(string param, Dictionary<string, string> formData, OnComplete invoke = null)
    {
        if(IsContainPublishAction())
        {
            AchievementsAssistant.main.RegisterEvent(AchievementType.facebook_share, 1);

            FB.API(param, HttpMethod.POST, (IGraphResult result) =>
            {
                Debug.Log("result = " + Json.Serialize(result.ResultDictionary));
            }, formData);
            return true;
        }
        else
        {
            UIAssistant.main.StackPage("Permission", true);
            return false;
        }
    }
	
	/// <summary>
	/// Returns false while logged out, so the access token is read only when a login exists.
	/// </summary>
	private bool IsContainPublishAction()
    {
        if(FB.IsLoggedIn == false)
            return false;

        return AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions");
    }

    /// <summary>
    /// Callback type that FBRequest calls with its success flag.
    /// </summary>
    public delegate void OnComplete(bool bsuccess);
}
