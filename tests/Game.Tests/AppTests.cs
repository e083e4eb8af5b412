using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests
{
	static AudioSource Music()
	{
		return SoundManager.Instance.GetComponents<AudioSource>().FirstOrDefault(a => a.isPlaying && a.clip != null && a.clip.name == RunnerController.VillageBG);
	}

	[Fact]
	public void TheMusicIsQuietAtHomeFullInTheRunStopsOnPauseAndFadesAtTheEnd()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("CoinLine", "JumpObstacle")))
		{
			Assert.Equal(0.1f, Music().volume, 2);
			game.Play("tap", "wait 1");
			Assert.Equal(0.5f, Music().volume, 2);
			game.Play("click PauseButton", "wait 0.5");
			Assert.Null(Music());
			game.Play("click ResumeButton", "wait 4");
			Assert.NotNull(Music());
			SoundManager.Instance.PauseBGM();
			SoundManager.Instance.ResumeBGM(0.5f);
			Assert.True(SoundManager.Instance.IsPlayingBGM());
			game.RunUntilCrash(600);
			game.Play("wait 1");
			Assert.InRange(Music().volume, 0.01f, 0.4f);
			game.Play("wait 1.5");
			Assert.Null(Music());
		}
	}
}

public class SettingsTests
{
	[Fact]
	public void TheCheckboxesSwitchAndSaveMusicAndEffectsAndTheBuildNumberShows()
	{
		using (var game = new Game())
		{
			game.Play("click SettingsButton");
			Assert.Equal("Settings", game.State);
			Assert.Equal(RunnerApp.BuildNumber, game.Find<UILabel>("BuildNumber").text);
			Assert.False(game.Active("FacebookLogoutButton"));
			game.Play("click MusicCheckbox", "click SfxCheckbox");
			Assert.Contains("MusicCheckbox: off", game.Screen);
			Assert.False(SoundManager.Instance.IsPlayingBGM());
			Assert.False(SoundManager.Instance.EnableSFX);
			game.Play("click SettingsCloseButton", "wait 0.5");
			Assert.Equal("Home", game.State);

			game.Restart();
			Assert.False(SoundManager.Instance.IsPlayingBGM());
			Assert.False(SoundManager.Instance.EnableSFX);
			game.Play("click SettingsButton", "click MusicCheckbox");
			Assert.True(SoundManager.Instance.IsPlayingBGM());
			Assert.True(game.Find<UICheckbox>("MusicCheckbox").isChecked);
		}
	}
}

public class RemoteConfigTests
{
	[Fact]
	public void TheConfigFileLandsInThePrefsAndAFailedFetchKeepsThem()
	{
		using (var game = new Game())
		{
			Assert.Equal("Enjoying Ninja Run? Rate it!", PlayerPrefs.GetString("rateAppServerMessage"));
			Assert.Equal("admob-config-id", PlayerPrefs.GetString(AdController.AdMobAppIdSaveKey));
			Assert.Equal("inmobi-config-id", PlayerPrefs.GetString(RunnerApp.InMobiAppIdSaveKey));
			System.Environment.SetEnvironmentVariable("RUNNER_HOST_MAP", "config.example=127.0.0.1:9");
			game.Play("pause", "resume", "wait 1");
			Assert.Contains(game.Log, line => line.StartsWith("ServerFileLoader: https://config.example/ninjakidrun/config_android.json"));
			Assert.Equal("Enjoying Ninja Run? Rate it!", PlayerPrefs.GetString("rateAppServerMessage"));
		}
	}
}

public class RateMeTests
{
	[Fact]
	public void AfterTheConfiguredRunsTheLikeAndReviewPopupsShowAndYesOpensTheStorePage()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			game.Play("tap");
			for (int run = 1; run <= 3; run++)
			{
				game.CrashAndContinue();
				if (run < 3)
					game.Play("click EndRestartButton", "wait 1");
			}
			game.Play("wait 1");
			Assert.Equal("Do you like Ninja Run?", game.Find<UILabel>("PopupTitle").text);
			Assert.Equal("Tell us!", game.Find<UILabel>("PopupText").text);
			game.Play("click PopupRightButton", "wait 0.5");
			Assert.Equal("Rate Ninja Run", game.Find<UILabel>("PopupTitle").text);
			Assert.Equal("Enjoying Ninja Run? Rate it!", game.Find<UILabel>("PopupText").text);
			game.Play("click PopupRightButton", "wait 0.5");
			Assert.Contains("Application.OpenURL market://details?id=com.example.ninjarunfree", game.Log);
			game.Restart();
			Assert.Equal(1, PlayerPrefs.GetInt("RateMeSaveKey"));
		}
	}
}

public class AdsTests
{
	[Fact]
	public void TheBannerShowsAtTheResultsAndInterstitialsOnlyWhenAllowed()
	{
		using (var game = new Game(setup: g => g.OnlyChunks("JumpObstacle")))
		{
			int shown = AdNetwork.InterstitialsShown;
			game.Play("tap");
			game.CrashAndContinue();
			Assert.True(AdNetwork.BannerVisible);
			game.Play("click EndHomeButton", "wait 2");
			Assert.False(AdNetwork.BannerVisible);
			Assert.Equal(shown, AdNetwork.InterstitialsShown);

			game.Restart();
			Assert.Equal(shown + 1, AdNetwork.InterstitialsShown);
			game.Play("tap");
			game.CrashAndContinue();
			Assert.Equal(shown + 1, AdNetwork.InterstitialsShown);
			game.Play("click EndRestartButton", "wait 1");
			Assert.False(AdNetwork.BannerVisible);
		}
	}
}

public class ExitTests
{
	[Fact]
	public void TheBackKeyAtHomeAsksToConfirmAndYesEndsTheProgram()
	{
		using (var game = new Game())
		{
			game.Play("key escape");
			Assert.Equal("Do you want to leave the game?", game.Find<UILabel>("PopupText").text);
			Assert.False(Engine.QuitRequested);
			game.Play("click PopupRightButton");
			Assert.True(Engine.QuitRequested);
		}
	}

	[Fact]
	public void WhatThePlayerEarnedIsSavedAtQuitAndInTheBackground()
	{
		using (var game = new Game("{\"id\":\"1001\",\"name\":\"Player\",\"friends\":[]}"))
		{
			game.Play("click FacebookLoginButton", "wait 1");
			game.Restart();
			Assert.Equal(1000, game.Profile.SoftCurrency);
			game.Play("tap", "wait 5", "pause");
			int coins = game.Profile.SoftCurrency;
			game.Start();
			Assert.True(coins > 1000);
			Assert.Equal(coins, game.Profile.SoftCurrency);
		}
	}
}
