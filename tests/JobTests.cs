using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Selveza.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each thing the social side does, in the order a player meets them.
/// </summary>
public class JobTests : GameTest
{
    /// <summary>
    /// The account's app_id is 42, so each InitFB call that activates the app prints one
    /// FB.ActivateApp 42 line, and the test expects one per call.
    /// </summary>
    [Fact]
    public void InitFBActivatesTheAppAndADialogPausesTheGame()
    {
        // Only this test starts the SDK: the first call initialises it, the second finds it ready.
        SocialAssistant.InitFB();
        SocialAssistant.InitFB();
        // Starts at -1 so the check below fails if the login callback never ran; the callback
        // records timeScale while the dialog is open.
        float duringDialog = -1;
        FB.LogInWithReadPermissions(SocialAssistant.fbPermission, result => duringDialog = Time.timeScale);

        Assert.True(FB.IsInitialized);
        // Splitting on the marker yields one more piece than there are matches, so three pieces
        // give the expected count of 2.
        Assert.Equal(2, output.ToString().Split("FB.ActivateApp 42").Length - 1);
        Assert.Equal(0f, duringDialog);
        Assert.Equal(1f, Time.timeScale);
    }

    /// <summary>
    /// The first login runs on the title page, so it only stores the id and refreshes TitleUI,
    /// leaving fbusers empty. From the Permission page the same login moves to LevelMap, writes the
    /// player's UserGameInfo row and loads the users: the 8 are 1001, the friends 1002 and 1003,
    /// and the five NPCs 0 to 4.
    /// </summary>
    [Fact]
    public void LoginOnTheTitlePageRefreshesItAndElsewhereLoadsTheGame()
    {
        LogIn();
        Assert.Equal("1001", SelvezaPrefs.GetString("pf_facebookID", ""));
        Assert.EndsWith("refresh TitleUI", output.ToString().Trim());
        Assert.Empty(social.fbusers);

        UIAssistant.main.ShowPage("Permission");
        LogIn();
        Assert.Equal("LevelMap", UIAssistant.main.GetCurrentPage());
        Assert.Contains(ServerAssistant.main.server.tables["UserGameInfo"], r => r["FbId"] == "1001");
        Assert.Equal(6, Level.all.Count);
        Assert.Equal(8, social.gameusers.Count);
    }

    /// <summary>
    /// Logging out stores Guest as the id, so the local login check turns false, and the title page
    /// is refreshed just as after a login.
    /// </summary>
    [Fact]
    public void LogoutStoresGuest()
    {
        LogIn();
        social.FBLogout();
        Run();

        Assert.Equal("Guest", SelvezaPrefs.GetString("pf_facebookID", ""));
        Assert.False(SocialAssistant.FBLoginCheckLocal());
        Assert.EndsWith("refresh TitleUI", output.ToString().Trim());
    }

    /// <summary>
    /// Permission is stacked over LevelMap; granting adds publish_actions while user_friends stays,
    /// and the stacked page closes, leaving LevelMap current.
    /// </summary>
    [Fact]
    public void AllowPermissionGrantsPublishAndGoesBack()
    {
        LogIn();
        UIAssistant.main.ShowPage("LevelMap");
        UIAssistant.main.StackPage("Permission", true);
        social.FBAllowPermission();

        Assert.Contains("publish_actions", AccessToken.CurrentAccessToken.Permissions);
        Assert.Contains("user_friends", AccessToken.CurrentAccessToken.Permissions);
        Assert.Equal("LevelMap", UIAssistant.main.GetCurrentPage());
    }

    /// <summary>
    /// Traced from the test data, 1002's level-2 score of 2400 comes from its Scores text, while
    /// slot 0 holds 5000 from its turn-1 tournament row. Of the three MessageBox rows, two are
    /// addressed to 1001, hence 2 messages.
    /// </summary>
    [Fact]
    public void PreProcessUsersLoadsThePlayerFriendsMessagesAndNPCs()
    {
        LoadPlayers();

        Assert.Equal("Ann", social.fbusers["1001"].name);
        Assert.Equal("ann@example.com", Profile.email);
        Assert.Equal(FriendType.GAMEFRIEND, social.fbusers["1003"].friendtype);
        Assert.Equal(2, social.gameusers["1002"].CurrentLevel);
        Assert.Equal(2400, social.gameusers["1002"].Scores[2]);
        Assert.Equal(5000, social.gameusers["1002"].Scores[0]);
        Assert.Equal(2, social.messages.Count);
        // NPCs are keyed 0 to 4, and each carries a score for every level key plus the
        // previous-tournament slot -1.
        var npcs = social.gameusers.Where(v => v.Value.fbUser.friendtype == FriendType.NPC).ToList();
        Assert.Equal(new[] { "0", "1", "2", "3", "4" }, npcs.Select(v => v.Key));
        Assert.All(npcs, v => Assert.Equal(Level.all.Keys.Append(-1).OrderBy(k => k), v.Value.Scores.Keys.OrderBy(k => k)));

        // Without a session the same routine still adds a Guest user, shown as YOU.
        FB.LogOut();
        social.StartCoroutine(social.PreProcessUsers());
        Run();
        Assert.Equal("YOU", social.fbusers["Guest"].name);
    }

    /// <summary>
    /// Only the two rows addressed to 1001 are read. The date stays the raw string, and the Message
    /// JSON is parsed into msg, which gives goodId hat.
    /// </summary>
    [Fact]
    public void RefreshMessageBoxReadsThePlayersMessages()
    {
        LogIn();
        social.RefreshMessageBox();
        Run();

        Assert.Equal(2, social.messages.Count);
        Assert.Equal(FBMessageType.AL, social.messages[0].msgType);
        Assert.Equal("1002", social.messages[0].senderFbId);
        Assert.Equal("2026-12-01T10:00:00.000Z", social.messages[0].datecreated);
        Assert.Equal("hat", social.messages[1].msg["goodId"]);
    }

    /// <summary>
    /// A new turn-1 row for 1003 becomes its current score. Its turn-0 row with 4200 stays in the
    /// previous slot, and the turn-5 row with 999 lands in neither slot.
    /// </summary>
    [Fact]
    public void RefreshTournamentInfoReadsTheScores()
    {
        LoadPlayers();
        ServerAssistant.main.server.Put("UserTournament", new Dictionary<string, string> { ["FbId"] = "1003", ["Turn"] = "1", ["TopScore"] = "7000" });
        social.RefreshTournamentInfo();
        Run();

        Assert.Equal(7000, social.gameusers["1003"].Scores[0]);
        Assert.Equal(4200, social.gameusers["1003"].Scores[-1]);
    }

    /// <summary>
    /// The NPC's current score is read first to show that neither reset touches NPCs.
    /// </summary>
    [Fact]
    public void TournamentResetsKeepNPCs()
    {
        LoadPlayers();
        Profile.SetScore(0, 300, true);
        Profile.SetScore(-1, 200, true);
        var npcScore = social.gameusers["0"].Scores[0];

        // InitTournamentScores clears both tournament slots, 0 and -1, for the profile and for the
        // real friends.
        social.InitTournamentScores();
        Assert.Equal(0, Profile.score[0] + Profile.score[-1]);
        Assert.Equal(0, social.gameusers["1002"].Scores[0]);
        Assert.Equal(0, social.gameusers["1003"].Scores[-1]);
        Assert.Equal(npcScore, social.gameusers["0"].Scores[0]);

        social.gameusers["1002"].Scores[0] = 5;
        social.gameusers["1002"].Scores[-1] = 6;
        // InitTournament clears only the current slot: 1002's 5 becomes 0, while its 6 in slot -1
        // stays.
        social.InitTournament();
        Assert.Equal(0, social.gameusers["1002"].Scores[0]);
        Assert.Equal(6, social.gameusers["1002"].Scores[-1]);
        Assert.Equal(npcScore, social.gameusers["0"].Scores[0]);
    }

    /// <summary>
    /// The invite opens an app request dialog, and its text appears in the logged line.
    /// </summary>
    [Fact]
    public void InviteSendsTheLocalisedText()
    {
        LogIn();
        social.FBInvite();

        Assert.Contains("FB dialog: app request to : Come and play with me!", output.ToString());
    }

    /// <summary>
    /// Two recipients give two SL rows, in the order given, and an achievement progress of 2. The
    /// cooldown for 1003 is stored as the binary form of Utils.GetMidnight, and the player's server
    /// row carries it in NextSendTime.
    /// </summary>
    [Fact]
    public void SendLivesStoresMessagesCooldownsAndTheEvent()
    {
        LogIn();
        Assert.True(Request(social.FBSendLives, new List<string> { "1002", "1003" }));

        Assert.Equal(new[] { "1002", "1003" }, Sent("SL").Select(r => r["ReceiverFbId"]));
        Assert.Equal(Utils.GetMidnight().ToBinary(), Profile.next_send_time["1003"]);
        Assert.Equal(2, AchievementsAssistant.main.progress[AchievementType.facebook_sendlife]);
        Assert.Contains("1003", ServerAssistant.main.server.tables["UserGameInfo"].Single(r => r["FbId"] == "1001")["NextSendTime"]);
    }

    /// <summary>
    /// Asking starts only the ask cooldown for 1002. Sending to 1002 is still allowed, so the two
    /// cooldowns are kept apart.
    /// </summary>
    [Fact]
    public void AskLivesStoresMessagesAndTheAskCooldown()
    {
        LogIn();
        Assert.True(Request(social.FBAskLives, new List<string> { "1002" }));

        Assert.Equal("1002", Sent("AL").Single()["ReceiverFbId"]);
        Assert.False(Profile.CanAskLife("1002"));
        Assert.True(Profile.CanSendLife("1002"));
    }

    /// <summary>
    /// Each of the two recipients gets an SI row whose Message names the costume as goodId, and the
    /// profile ends at 80 seeds.
    /// </summary>
    [Fact]
    public void SendGiftCarriesTheCostumeAndTakesItsSeeds()
    {
        LogIn();
        CostumeButton.costumeInfo = new CostumeInfo { goodId = "hat", seedsCount = 10 };
        Assert.True(Request(social.FBSendGift, new List<string> { "1002", "1003" }));

        Assert.Equal(2, Sent("SI").Count);
        Assert.All(Sent("SI"), r => Assert.Equal("{\"goodId\":\"hat\"}", r["Message"]));
        Assert.Equal(80, Profile.seeds);

        // A failed insert stores nothing and charges nothing.
        Application.internetReachability = NetworkReachability.NotReachable;
        // With no network the insert fails, so the request reports false.
        Assert.False(Request(social.FBSendGift, new List<string> { "1002" }));
        Assert.Equal(2, Sent("SI").Count);
        Assert.Equal(80, Profile.seeds);
    }

    /// <summary>
    /// Needs no login. AL is answered with SL and AU with SU, while a gift, SI, has no answer and
    /// maps to NA.
    /// </summary>
    [Fact]
    public void ReverseMsgTypeAnswersRequests()
    {
        Assert.Equal(FBMessageType.SL, social.ReverseMsgType(FBMessageType.AL));
        Assert.Equal(FBMessageType.SU, social.ReverseMsgType(FBMessageType.AU));
        Assert.Equal(FBMessageType.NA, social.ReverseMsgType(FBMessageType.SI));
    }

    /// <summary>
    /// With the player at 1000 on level 1, ranks hold all 8 users by descending score. The real
    /// list drops the NPCs, leaving 1002 at 1500, then 1001 at 1000, then 1003 at 500.
    /// </summary>
    [Fact]
    public void LevelRanksOrderByScore()
    {
        LoadPlayers();
        Profile.SetScore(1, 1000, false);

        var ranks = social.GetRankScoreList(1);
        Assert.Equal(8, ranks.Count);
        Assert.Equal(ranks.OrderByDescending(id => social.gameusers[id].Scores[1]), ranks);
        Assert.Equal(new[] { "1002", "1001", "1003" }, social.GetRankRealScoreList(1));
        Assert.Equal(ranks.IndexOf("1001") + 1, social.GetScoreRank("1001", 1));
        Assert.Equal(9999, social.GetScoreRank("1001", 5));
        // Returns 1003, the real friend whose 500 on level 1 is below the player's 1000, rather
        // than 1002 at 1500. Level 5 has no such friend, so it gives null and is not beatable.
        Assert.Equal("1003", social.GetBeatScoreFriend(1));
        Assert.Null(social.GetBeatScoreFriend(5));
        Assert.True(social.IsBeatableScore(1));
        Assert.False(social.IsBeatableScore(5));
    }

    /// <summary>
    /// The player's 3000 ranks below 1002's current 5000. In the previous turn only 1003 has a
    /// score, 4200, so the check for last scores holds, while 1001 gets 9999 there.
    /// </summary>
    [Fact]
    public void TournamentRanksOrderBothTurns()
    {
        LoadPlayers();
        Profile.SetScore(0, 3000, true);

        var current = social.GetTournamentRankList();
        var last = social.GetTournamentRankListLast();
        Assert.Equal(current.OrderByDescending(id => social.gameusers[id].Scores[0]), current);
        Assert.Equal(last.OrderByDescending(id => social.gameusers[id].Scores[-1]), last);
        Assert.True(current.IndexOf("1002") < current.IndexOf("1001"));
        Assert.Equal(current.IndexOf("1001") + 1, social.GetTournamentRank("1001"));
        Assert.Equal(last.IndexOf("1003") + 1, social.GetTournamentRankLast("1003"));
        Assert.Equal(9999, social.GetTournamentRankLast("1001"));
        Assert.Equal(5000, social.GetTournamentScore("1002"));
        Assert.True(social.IsExistTournamentLastScores());
    }

    /// <summary>
    /// 1003's CurrentLevel of 3 makes level 3 beatable and names 1003 for it; no friend is on level
    /// 4.
    /// </summary>
    [Fact]
    public void FriendsOnALevel()
    {
        LoadPlayers();

        Assert.True(social.IsBeatableLevel(3));
        Assert.Equal("1003", social.GetRankLevelList(3));
        Assert.False(social.IsBeatableLevel(4));
        Assert.Null(social.GetRankLevelList(4));
    }

    /// <summary>
    /// Level 1 is played to 1200. Sharing first fails and opens Permission until publish_actions is
    /// granted. After that, each of the seven stories posts games.celebrate once and adds one to
    /// the share progress.
    /// </summary>
    [Fact]
    public void StoriesNeedThePublishPermission()
    {
        LoadPlayers();
        LevelProfile.main = Level.all[1];
        SessionAssistant.main.score = 1200;
        Profile.SetScore(1, 1200, false);

        Assert.False(social.FBShareLevelComplete());
        Assert.Equal("Permission", UIAssistant.main.GetCurrentPage());
        social.FBAllowPermission();

        Assert.True(social.FBShareLevelComplete());
        Assert.Contains("I earned 2 stars with a score of 1200!", output.ToString());
        Assert.True(social.FBRewardComplete(new RewardBonus { type = RewardType.Seed, itemid = "7" }));
        Assert.True(social.FBAchievementComplete("Sweet", "Sweet tooth", "sweet"));
        Assert.True(social.FBBeatScore("Ben"));
        Assert.True(social.FBBeatLevel("Ben"));
        Assert.True(social.FBBecameChampion());
        Assert.True(social.FBGotRankTournament(2));
        Assert.Equal(7, AchievementsAssistant.main.progress[AchievementType.facebook_share]);
        Assert.Equal(7, output.ToString().Split("FB.API POST me/games.celebrate").Length - 1);

        // After logout a story call still returns true, but it adds no share progress, so the
        // count stays at 7.
        social.FBLogout();
        Run();
        Assert.True(social.FBRewardComplete(new RewardBonus()));
        Assert.Equal(7, AchievementsAssistant.main.progress[AchievementType.facebook_share]);
    }
}
