/*
 * Checks the rules the social calls rest on, using the same fresh scene and data as the job tests.
 * It covers which tournament row fills which score slot, how friend data and tournament data
 * combine, how messages are parsed, which recipients a request drops, and what a cancelled login
 * leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selveza.Utils;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the social side's calls rest on.
/// </summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// With turn 1 and the end date tomorrow, 1002's turn-1 row is the current score and 1003's
    /// turn-0 row is the previous one.
    /// </summary>
    [Fact]
    public void TournamentScoresArePlacedByTurnAndEndDate()
    {
        LoadPlayers();
        Assert.Equal(5000, social.gameusers["1002"].Scores[0]);
        Assert.Equal(0, social.gameusers["1002"].Scores[-1]);
        Assert.Equal(4200, social.gameusers["1003"].Scores[-1]);
        Assert.Equal(0, social.gameusers["1003"].Scores[0]);

        // Once the end date has passed, the turn-1 row moves to the previous slot. 1003's slot is
        // cleared first, so its staying at 0 shows the turn-0 row is no longer used.
        ProjectParameters.main.tournament_endDate = DateTime.Now.AddDays(-1);
        social.gameusers["1003"].Scores[-1] = 0;
        social.RefreshTournamentInfo();
        Run();
        Assert.Equal(5000, social.gameusers["1002"].Scores[-1]);
        Assert.Equal(0, social.gameusers["1003"].Scores[-1]);
    }

    [Fact]
    public void FriendsDataZeroesTheTournamentSlotsAndLinksTheGraphFriend()
    {
        LoadPlayers();

        // 1003's Scores text carries 77 under key 0, yet slot 0 reads 0, so the friend data does
        // not fill the tournament slot.
        Assert.Equal(500, social.gameusers["1003"].Scores[1]);
        Assert.Equal(0, social.gameusers["1003"].Scores[0]);
        Assert.Same(social.fbusers["1002"], social.gameusers["1002"].fbUser);

        // The friends' data answering after the tournament scores keeps them.
        ServerAssistant.main.ReadFriendGameInfo((ServerAssistant.OnResponse)Delegate.CreateDelegate(typeof(ServerAssistant.OnResponse), social, "CBRequestFriendsData"));
        Run();
        Assert.Equal(5000, social.gameusers["1002"].Scores[0]);
        Assert.Equal(4200, social.gameusers["1003"].Scores[-1]);
    }

    [Fact]
    public void MessageBoxReadsUnknownTypesAsNAAndKeepsTheListOnAnError()
    {
        LogIn();
        social.RefreshMessageBox();
        Run();
        // The XX type becomes NA. Without a network, the error is logged and the two messages
        // already read are kept.
        Assert.Equal(FBMessageType.NA, social.messages[1].msgType);

        Application.internetReachability = NetworkReachability.NotReachable;
        social.RefreshMessageBox();
        Run();
        Assert.Equal(2, social.messages.Count);
        Assert.Contains("CBRequestMessageBox error", output.ToString());
    }

    [Fact]
    public void RequestsLeaveOutRecipientsInCooldownAndCutTo50()
    {
        LogIn();
        // This send puts 1002 in cooldown, so the next request sends only to 1003 yet reports
        // success, and a request left with no recipient reports false.
        Request(social.FBSendLives, new List<string> { "1002" });

        Assert.True(Request(social.FBSendLives, new List<string> { "1002", "1003" }));
        Assert.Equal(new[] { "1002", "1003" }, Sent("SL").Select(r => r["ReceiverFbId"]));

        Assert.False(Request(social.FBSendLives, new List<string> { "1003" }));
        Assert.Equal(2, Sent("SL").Count);

        // The 51 ids from 2000 are cut to 50 in the caller's own list, and 50 AL rows result.
        var many = Enumerable.Range(2000, 51).Select(i => i.ToString()).ToList();
        Assert.True(Request(social.FBAskLives, many));
        Assert.Equal(50, many.Count);
        Assert.Equal(50, Sent("AL").Count);
    }

    [Fact]
    public void CancelledLoginShowsFailLogin()
    {
        // A stored id with no account file makes the login fail: FailLogin shows and the id falls
        // back to Guest.
        PlayerPrefs.SetString("pf_facebookID", "1001");
        Environment.SetEnvironmentVariable("FACEBOOK_ACCOUNT", null);
        LoadPlayers();

        Assert.Equal("FailLogin", UIAssistant.main.GetCurrentPage());
        Assert.Equal("Guest", SelvezaPrefs.GetString("pf_facebookID", ""));
        Assert.False(SocialAssistant.FBLoginCheckLocal());
    }
}
