/*
 * Signs in through FacebookLoginButton with the account JSON that Game writes for the run. It
 * checks authentication, the one-time login prize, friends' rankings on the home, in-run and
 * results screens, score reporting to the local server, the score conflict popup and invites.
 * OnlineScore queries the server's scores endpoint directly, so it sees what the server holds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Xunit;

public class SocialTests
{
	/// <summary>
	/// The account has id 1001, two friends and one invitable id. Game writes it to a file in the
	/// data folder before the game starts.
	/// </summary>
	const string Account = "{\"id\":\"1001\",\"name\":\"Player\",\"friends\":[{\"id\":\"1002\",\"name\":\"Ana\"},{\"id\":\"1003\",\"name\":\"Bo\"}],\"invitable\":[\"2001\"]}";

	[Fact]
	public void TheLoginButtonSignsInGivesThePrizeOnceAndLogoutShowsItAgain()
	{
		using (var game = new Game(Account))
		{
			Assert.Contains("FB.Init Player", game.Log);
			Assert.False(RunnerSocialManager.Instance.IsAuthenticated());
			Assert.True(game.Active("FacebookLoginButton"));
			int coins = game.Profile.SoftCurrency;
			game.Play("click FacebookLoginButton", "wait 1");
			Assert.True(RunnerSocialManager.Instance.IsAuthenticated());
			Assert.False(game.Active("FacebookLoginButton"));
			Assert.True(game.Active("ProfileImage"));
			Assert.Equal(32, game.Find<UITexture>("ProfileImage").mainTexture.width);
			// The first sign-in adds 1000 coins. Signing out and back in leaves the total at that,
			// so the prize comes only once.
			Assert.Equal(coins + 1000, game.Profile.SoftCurrency);

			game.Play("click SettingsButton", "click FacebookLogoutButton", "wait 1");
			Assert.False(RunnerSocialManager.Instance.IsAuthenticated());
			game.Play("click SettingsCloseButton", "wait 0.5");
			Assert.True(game.Active("FacebookLoginButton"));
			game.Play("click FacebookLoginButton", "wait 1");
			Assert.True(RunnerSocialManager.Instance.IsAuthenticated());
			Assert.Equal(coins + 1000, game.Profile.SoftCurrency);
			game.Play("tap", "wait 0.5");
			// The run's coin label starts at 0, not at the profile's balance.
			Assert.Equal("0", game.Find<UILabel>("Coins").text);
			Assert.Empty(game.Errors);
		}
	}
}

public class LeaderboardTests
{
	/// <summary>The stand-in account: the player (id), with Ana (id + 1) and Bo (id + 2) as friends.</summary>
	static string Account(int id)
	{
		// Account(3001) gives friends 3002 and 3003, which match the keys in that test's scores
		// file.
		return "{\"id\":\"" + id + "\",\"name\":\"Player\",\"friends\":[{\"id\":\"" + (id + 1) + "\",\"name\":\"Ana\"},{\"id\":\"" + (id + 2)
			+ "\",\"name\":\"Bo\"}],\"invitable\":[\"4001\",\"4002\",\"4003\"]}";
	}

	static string Label(Game game, string name) { return game.Find<UILabel>(name).text; }

	static int OnlineScore(GameServers server, string id)
	{
		using (var client = new System.Net.Http.HttpClient())
		{
			string json = client.GetStringAsync("http://127.0.0.1:" + server.Port + "/api/v1/scores?facebookIds=" + id).Result;
			var list = (System.Collections.Generic.List<object>)Facebook.MiniJSON.Json.Deserialize(json);
			// Returns -1 when the server has no entry for the id; otherwise it converts the first
			// entry's score to int.
			return list.Count == 0 ? -1 : System.Convert.ToInt32(((System.Collections.Generic.Dictionary<string, object>)list[0])["score"]);
		}
	}

	[Fact]
	public void FriendsScoresLoadIntoTheRankingTheHudAndTheResultsAndANewBestIsReported()
	{
		// The scores file gives the friends 500 and 30, so the player, with no best yet, is third
		// in the ranking popup.
		using (var game = new Game(Account(3001), setup: g => g.OnlyChunks("JumpObstacle"), scores: "{\"3002\":500,\"3003\":30}"))
		{
			game.Play("click FacebookLoginButton", "wait 1", "click RankingButton", "wait 0.5");
			Assert.Equal("Ana", Label(game, "LeaderboardRow1Name"));
			Assert.Equal("500", Label(game, "LeaderboardRow1Score"));
			Assert.Equal("2", Label(game, "LeaderboardRow2Rank"));
			Assert.Equal("Player", Label(game, "LeaderboardRow3Name"));
			game.Play("click LeaderboardCloseButton", "tap", "wait 2");
			// Two seconds into the run the next-friend label shows the lower-scoring friend, and
			// two seconds later the higher-scoring one.
			Assert.Equal("Bo", Label(game, "NextFriendName"));
			game.Play("wait 2");
			Assert.Equal("Ana", Label(game, "NextFriendName"));
			game.CrashAndContinue();
			int score = game.Profile.Score;
			Assert.True(score > 30);
			Assert.Equal("Player", Label(game, "EndFriendsRow2Name"));
			Assert.Equal(score.ToString(), Label(game, "EndFriendsRow2Score"));
			// After the run the player's score sits in row 2 of the results, between the two
			// friends.
			Assert.Equal(new[] { "1", "2", "3" }, new[] { 1, 2, 3 }.Select(row => Label(game, "EndFriendsRow" + row + "Rank")));
			Assert.Equal(score, OnlineScore(game.Server, "3001"));
			// A second GameServers instance also returns the reported score.
			using (var restarted = new GameServers())
				Assert.Equal(score, OnlineScore(restarted, "3001"));

			// Through the Social API, a one-row page loads the player at rank 2, and reporting 10,
			// which is below the best, completes with false.
			ILeaderboard page = Social.CreateLeaderboard();
			page.range = new Range(1, 1);
			bool? loaded = null, reported = null;
			page.LoadScores(success => loaded = success);
			Social.ReportScore(10, page.id, success => reported = success);
			game.Play("wait 1");
			Assert.Equal(new bool?[] { true, false, false }, new bool?[] { loaded, page.loading, reported });
			Assert.Equal("3001 2", string.Join(",", page.scores.Select(s => s.userID + " " + s.rank)));
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void AScoreConflictOffersToKeepTheOnlineOrTheLocalBest()
	{
		using (var game = new Game(Account(5001), scores: "{\"5001\":300}"))
		{
			game.Profile.Score = 100;
			game.Play("click FacebookLoginButton", "wait 1");
			// A local best of 100 against 300 online opens the popup, and the left button keeps
			// the online 300.
			Assert.Equal("Your best score here is 100, online it is 300. Which one do you keep?", Label(game, "PopupText"));
			game.Play("click PopupLeftButton", "wait 0.5");
			Assert.Equal(300, game.Profile.Score);
			Assert.Equal("300", Label(game, "BestScore"));
		}
		using (var game = new Game(Account(5001), scores: "{\"5001\":300}"))
		{
			// With 700 locally, the right button keeps the local best and sends it to the server.
			game.Profile.Score = 700;
			game.Play("click FacebookLoginButton", "wait 1", "click PopupRightButton", "wait 1");
			Assert.Equal(700, game.Profile.Score);
			Assert.Equal(700, OnlineScore(game.Server, "5001"));
		}
	}

	[Fact]
	public void InvitingFriendsSendsAnAppRequestCountedByAnalytics()
	{
		using (var game = new Game(Account(6001)))
		{
			game.Play("click FacebookLoginButton", "wait 1", "click InviteButton", "wait 0.5");
			// The invite goes to all three invitable ids, and analytics logs that count with Home
			// as the source.
			Assert.Contains("FB.AppRequest 'Lets Play ninja' to 3", game.Log);
			Assert.Contains("Analytics: UserSocialFriendsInvited(3, Home)", game.Log);
		}
	}
}
