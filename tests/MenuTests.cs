// Tests of the main menu's jobs: crystals, unlocking and starting modes, instructions, sound, links
// and resetting progress.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
	static int Scene => SceneManager.GetActiveScene().buildIndex;

	static string SpriteOf(string name)
	{
		return GameObject.Find(name).GetComponent<Image>().sprite.name;
	}

	/// <summary>
	/// The menu shows the saved crystals and the mode buttons; Easy starts scene 4.
	/// </summary>
	[Fact]
	public void MenuShowsSavedCrystalsAndStartsEasyMode()
	{
		PlayerPrefs.SetInt("CrystalScore", 42);
		Boot();
		Assert.Equal(0, Scene);
		Assert.Equal("42", TextOf("Crystal_Score"));
		Assert.Equal("42", TextOf("Crystals"));
		Assert.Equal("NormalLocked", SpriteOf("Normal"));
		Assert.Equal("TiltLocked", SpriteOf("Tilt"));
		Assert.Equal("CarLocked", SpriteOf("Car"));
		Press("Easy");
		Assert.Equal(4, Scene);
		Assert.DoesNotContain(EngineHost.Printed, line => line.Contains("Exception:"));
	}

	/// <summary>
	/// A crystal unlock takes the price, saves the rest and shows it; with fewer crystals
	/// than the price nothing happens.
	/// </summary>
	[Fact]
	public void CrystalUnlockTakesThePriceOnlyWhenAffordable()
	{
		PlayerPrefs.SetInt("CrystalScore", 80);
		Boot();
		Press("TiltUnlock");
		Assert.Equal(1, PlayerPrefs.GetInt("TiltUnlocked"));
		Assert.Equal(5, PlayerPrefs.GetInt("CrystalScore"));
		Assert.Equal("5", TextOf("Crystal_Score"));
		Assert.Equal("5", TextOf("Crystals"));
		Assert.Equal("TiltMode", SpriteOf("Tilt"));
		Assert.Null(GameObject.Find("TiltUnlock"));

		Press("NormalUnlock");
		Assert.Equal(0, PlayerPrefs.GetInt("NormalUnlocked"));
		Assert.Equal(5, PlayerPrefs.GetInt("CrystalScore"));
		Assert.Equal("NormalLocked", SpriteOf("Normal"));
		Assert.NotNull(GameObject.Find("NormalUnlock"));
	}

	/// <summary>
	/// Crystals equal to the price are enough; the mode then starts from its button.
	/// </summary>
	[Fact]
	public void PriceEqualToTheCrystalsUnlocksTheMode()
	{
		PlayerPrefs.SetInt("CrystalScore", 100);
		Boot();
		Press("CarUnlock");
		Assert.Equal(1, PlayerPrefs.GetInt("CarUnlocked"));
		Assert.Equal(0, PlayerPrefs.GetInt("CrystalScore"));
		Press("Car");
		Assert.Equal(3, Scene);
	}

	/// <summary>
	/// With no video ready the loading screen shows until the ad network has one, then the
	/// video plays and the mode unlocks; so too on a menu reached from a paused run.
	/// </summary>
	[Fact]
	public void VideoUnlockWaitsOnTheLoadingScreen()
	{
		PlayerPrefs.SetInt("EasyModeTutorial", 1);
		Boot();
		Press("NormalVideo");
		Assert.NotNull(GameObject.Find("LoadingScreen"));
		Assert.Equal(0, PlayerPrefs.GetInt("NormalUnlocked"));
		Assert.DoesNotContain("Ad: rewarded video shown", EngineHost.Printed);

		EngineHost.Run(1);
		Assert.Null(GameObject.Find("LoadingScreen"));
		Assert.Contains("Ad: rewarded video shown", EngineHost.Printed);
		Assert.Equal(1, PlayerPrefs.GetInt("NormalUnlocked"));
		Assert.Equal("NormalMode", SpriteOf("Normal"));
		Assert.Null(GameObject.Find("NormalVideo"));

		Press("Easy");
		EngineHost.Run(1);
		Press("PauseButton");
		Press("Menu");
		EngineHost.Run(0.5f);
		Press("TiltVideo");
		EngineHost.Run(1);
		Assert.Equal(1, PlayerPrefs.GetInt("TiltUnlocked"));
		Assert.Equal("TiltMode", SpriteOf("Tilt"));
	}

	/// <summary>
	/// A locked mode's button does nothing; once unlocked, Normal, Tilt and Car start scenes
	/// 1, 2 and 3.
	/// </summary>
	[Fact]
	public void UnlockedModesStartAndLockedOnesDoNot()
	{
		foreach (string mode in new[] { "Normal", "Tilt", "Car" })
			PlayerPrefs.SetInt(mode + "ModeTutorial", 1);
		Boot();
		int scene = 1;
		foreach (string mode in new[] { "Normal", "Tilt", "Car" })
		{
			Press(mode);
			Assert.Equal(0, Scene);
			PlayerPrefs.SetInt(mode + "Unlocked", 1);
			Press(mode);
			Assert.Equal(scene++, Scene);
			Assert.Equal(1, PlayerPrefs.GetInt(mode + "Played"));
			EngineHost.Frame(Frame);
			Press("PauseButton");
			Press("Menu");
		}
	}

	/// <summary>
	/// Instructions show and hide on the menu (without the restore button) and on each
	/// mode's end screen, where the restore button brings the mode's tutorial back.
	/// </summary>
	[Fact]
	public void InstructionsShowHideAndRestoreTheTutorial()
	{
		foreach (string mode in new[] { "Normal", "Tilt", "Car", "Easy" })
		{
			PlayerPrefs.SetInt(mode + "Unlocked", 1);
			PlayerPrefs.SetInt(mode + "ModeTutorial", 1);
		}
		Boot();
		Press("Instructions");
		Assert.NotNull(GameObject.Find("MenuInstructions"));
		Assert.Null(GameObject.Find("StartScreen"));
		Assert.Null(GameObject.Find("RestoreTutorial"));
		Press("CloseInstructions");
		Assert.Null(GameObject.Find("MenuInstructions"));
		Assert.NotNull(GameObject.Find("StartScreen"));

		foreach (string mode in new[] { "Normal", "Tilt", "Car", "Easy" })
		{
			Press(mode);
			EngineHost.Run(8);
			Press("Instructions");
			Assert.NotNull(GameObject.Find(mode + "Instructions"));
			Assert.Null(GameObject.Find("GameOver"));
			Press("CloseInstructions");
			Assert.Null(GameObject.Find(mode + "Instructions"));
			Assert.NotNull(GameObject.Find("GameOver"));
			if (mode != "Easy")
				Press("Menu");
		}

		Press("Instructions");
		Press("RestoreTutorial");
		Assert.Equal(0, PlayerPrefs.GetInt("EasyModeTutorial"));
		Assert.Equal(1, PlayerPrefs.GetInt("EasyTutorialReset"));
		Assert.Equal(4, Scene);
		Assert.Null(GameObject.Find("EasyInstructions"));
		// The tutorial run offers no pause.
		EngineHost.Frame(Frame);
		Assert.Null(GameObject.Find("PauseButton"));
	}

	/// <summary>
	/// The sound button mutes all four sources of "PermanentAudioSource" and unmutes them.
	/// </summary>
	[Fact]
	public void SoundButtonMutesAndUnmutesAllFourSources()
	{
		Boot();
		AudioSource[] sources = GameObject.Find("PermanentAudioSource").GetComponentsInChildren<AudioSource>();
		Assert.Equal(4, sources.Length);

		Press("Sound");
		Assert.All(sources, s => Assert.True(s.mute));
		Assert.Equal("AudioOff", SpriteOf("Sound"));
		Press("Instructions");
		Press("CloseInstructions");
		Assert.Empty(EngineHost.Heard);

		Press("Sound");
		Assert.All(sources, s => Assert.False(s.mute));
		Assert.Equal("AudioOn", SpriteOf("Sound"));
		Press("Instructions");
		Press("CloseInstructions");
		Assert.Equal(new[] { "MainMenu" }, EngineHost.Heard);
	}

	/// <summary>
	/// The rate, Facebook and website buttons open their addresses.
	/// </summary>
	[Fact]
	public void LinksOpenTheirAddresses()
	{
		Boot();
		Press("Rate");
		Press("Facebook");
		Press("Website");
		Assert.Equal(new[]
		{
			"Open URL: http://play.google.com/store/apps/details?id=com.callazo.stopandroid",
			"Open URL: https://www.facebook.com/callazo/",
			"Open URL: http://www.selvivel.example",
		}, EngineHost.Printed.FindAll(line => line.StartsWith("Open URL: ")));
	}

	/// <summary>
	/// Resetting progress deletes what was saved, crystals included, so an unlocked mode is locked again.
	/// </summary>
	[Fact]
	public void ResetProgressDeletesTheSavedProgress()
	{
		PlayerPrefs.SetInt("CrystalScore", 80);
		PlayerPrefs.SetInt("NormalUnlocked", 1);
		PlayerPrefs.SetInt("NormalModeTutorial", 1);
		Boot();
		Press("ResetProgress");
		Assert.False(PlayerPrefs.HasKey("CrystalScore"));
		Assert.False(PlayerPrefs.HasKey("NormalModeTutorial"));
		Assert.Equal(0, PlayerPrefs.GetInt("NormalUnlocked"));
		Press("Normal");
		Assert.Equal(0, Scene);
		// The crystals kept in memory are gone too: the next scene load saves none back.
		Press("Easy");
		Assert.Equal(0, PlayerPrefs.GetInt("CrystalScore"));
	}
}
