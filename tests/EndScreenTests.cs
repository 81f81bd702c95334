// Tests of the end screen: score and best, the ways back, ads, rewards and the
// rate dialogue.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class EndScreenTests : GameTest
{
	static int Scene => SceneManager.GetActiveScene().buildIndex;

	static string Circle => GameObject.Find("VideoCircle")?.GetComponent<Image>().sprite.name;

	static int Printed(string line) => EngineHost.Printed.Count(l => l == line);

	/// <summary>
	/// Plays a run that scores score and ends with no tap (the ball falls), until the end screen's
	/// buttons are up.
	/// </summary>
	static void PlayRun(int score)
	{
		GUIScript.instance.AddCount(score);
		EngineHost.Run(7);
	}

	/// <summary>
	/// Shows the end screen of a run that scored score, as a mode does when its run ends, and
	/// returns what it offers: "Ad" for an interstitial, then the reward circle's sprite.
	/// </summary>
	static string EndScreen(int score = 0)
	{
		int ads = Printed("Ad: interstitial shown");
		GUIScript.instance.AddCount(score);
		GUIScript.instance.ShowEndScreen(0);
		EngineHost.Run(1.1f);
		return ((Printed("Ad: interstitial shown") > ads ? "Ad " : "") + Circle).Trim();
	}

	static void TryAgain()
	{
		Press("TryAgain");
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// The end screen shows the score and the best, which is saved only when
	/// beaten; try again starts a new run; the menu button and Escape lead back to the menu, Escape
	/// also from the instructions, which it closes; the third end screen shows an interstitial.
	/// </summary>
	[Fact]
	public void EndScreenShowsScoreAndBestAndLeadsOn()
	{
		StartMode("Easy");
		PlayRun(2);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("2", TextOf("Score"));
		Assert.Equal("2", TextOf("Best"));
		Assert.Equal(2, PlayerPrefs.GetInt("EasyModeHighscore"));

		TryAgain();
		Assert.Equal(4, Scene);
		Assert.Null(GameObject.Find("GameOver"));
		Assert.Equal("0", TextOf("Count"));
		PlayRun(1);
		Assert.Equal("1", TextOf("Score"));
		Assert.Equal("2", TextOf("Best"));
		Assert.Equal(2, PlayerPrefs.GetInt("EasyModeHighscore"));
		Assert.Equal(0, Printed("Ad: interstitial shown"));

		Press("Menu");
		Assert.Equal(0, Scene);
		Press("Easy");
		EngineHost.Frame(Frame);
		PlayRun(0);
		Assert.Equal(1, Printed("Ad: interstitial shown"));
		Press("Instructions");
		EngineHost.Key(KeyCode.Escape);
		EngineHost.Frame(Frame);
		Assert.Equal(0, Scene);
		Assert.Null(GameObject.Find("EasyInstructions"));
		Assert.NotNull(GameObject.Find("CrystalGroup"));
	}

	/// <summary>
	/// The first end screen offers a gift of 10, 15 or 20 crystals, the second a video
	/// worth 30, each saved at once; with 100 crystals the third offers an unlock, which takes 100
	/// for a random skin.
	/// </summary>
	[Fact]
	public void EndScreenRewardsGiftVideoAndUnlock()
	{
		UnityEngine.Random.InitState(1);
		PlayerPrefs.SetInt("CrystalScore", 70);
		StartMode("Easy");
		PlayRun(0);
		Assert.Equal("Gift", Circle);
		Press("VideoCircle");
		int gift = int.Parse(TextOf("Crystals")) - 70;
		Assert.Contains(gift, new[] { 10, 15, 20 });
		Assert.Equal("Gift" + gift, Circle);
		Assert.Equal(70 + gift, PlayerPrefs.GetInt("CrystalScore"));

		TryAgain();
		PlayRun(0);
		Assert.Equal("Video", Circle);
		Assert.Null(GameObject.Find("UnlockCircle"));
		Press("VideoCircle");
		EngineHost.Run(0.5f);
		Assert.Contains("Ad: rewarded video shown", EngineHost.Printed);
		Assert.Equal((100 + gift).ToString(), TextOf("Crystals"));
		Assert.Equal(100 + gift, PlayerPrefs.GetInt("CrystalScore"));
		Assert.Equal("VideoWatched", Circle);

		TryAgain();
		PlayRun(0);
		Press("UnlockCircle");
		Assert.Equal(gift, PlayerPrefs.GetInt("CrystalScore"));
		Assert.Equal(gift.ToString(), TextOf("Crystals"));
		Assert.True(PlayerPrefs.GetInt("OwnedBall" + PlayerPrefs.GetInt("SelectedBall")) == 1 || PlayerPrefs.GetInt("OwnedCar" + PlayerPrefs.GetInt("SelectedCar")) == 1);
	}

	/// <summary>
	/// The end screens of a session show an interstitial on every third, offer the ready
	/// video on the second of three, a gift on the first and on the fifteenth after a gift, and
	/// refresh the banner on the tenth; when the video holds the circle at fifteen, the gift comes
	/// one end screen later.
	/// </summary>
	[Fact]
	public void EndScreenCadenceOfAdsVideosAndGifts()
	{
		StartMode("Easy");
		var shown = new List<string>();
		for (int i = 1; i <= 16; i++)
		{
			shown.Add(EndScreen());
			Assert.Equal(i < 10 ? 0 : 1, Printed("Ad: banner refreshed"));
			TryAgain();
		}
		Assert.Equal(new[] { "Gift", "Video", "Ad", "", "Video", "Ad", "", "Video", "Ad", "", "Video", "Ad", "", "Video", "Ad", "Gift" }, shown);

		// The gift counter set to reach fifteen on a video's end screen.
		for (int i = 0; i < 14; i++)
			AdManager.singleton.IncreaseGiftCounter();
		Assert.Equal("Video", EndScreen());
		TryAgain();
		Assert.Equal("Ad Gift", EndScreen());
	}

	/// <summary>
	/// The rate dialogue stands in for the end screen once, from the thirtieth round on, on
	/// a new best score.
	/// </summary>
	[Fact]
	public void RateDialogueFromTheThirtiethRoundOnANewBestOnce()
	{
		PlayerPrefs.SetInt("RateDialogueRoundsPlayed", 28);
		StartMode("Easy");
		// Round 29, a new best; round 30, none.
		EndScreen(1);
		Assert.Null(GameObject.Find("RateNow"));
		TryAgain();
		EndScreen(0);
		Assert.Null(GameObject.Find("RateNow"));
		Assert.NotNull(GameObject.Find("GameOver"));
		TryAgain();

		// Round 30 again, now with a new best.
		PlayerPrefs.SetInt("RateDialogueRoundsPlayed", 29);
		EndScreen(2);
		Assert.NotNull(GameObject.Find("RateNow"));
		Assert.Null(GameObject.Find("GameOver"));
		Assert.Equal(1, PlayerPrefs.GetInt("RateDialogueShown"));
		Press("Later");
		EngineHost.Frame(Frame);
		Assert.Null(GameObject.Find("RateNow"));
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("2", TextOf("Best"));

		TryAgain();
		EndScreen(3);
		Assert.Null(GameObject.Find("RateNow"));
		Assert.NotNull(GameObject.Find("GameOver"));
	}
}
