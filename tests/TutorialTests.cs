// Tests of the tutorials: the intro screen, the guided stops, the end-tutorial button and
// the tutorial flags.
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
	/// <summary>
	/// On first play the intro screen holds time until a tap; an early tap only flashes;
	/// near the stop time slows down with the hand shown and freezes on the marker, where a tap
	/// is a perfect stop; after four stops the end-tutorial button leads to a normal run.
	/// </summary>
	[Fact]
	public void TutorialGuidesTheStopsAndEndsIntoANormalRun()
	{
		PlayerPrefs.SetInt("NormalUnlocked", 1);
		Boot();
		Press("Normal");
		EngineHost.Frame(Frame);
		Assert.NotNull(GameObject.Find("NormalTutorial"));
		Assert.Null(GameObject.Find("PauseButton"));
		Transform ball = GameObject.Find("Player").transform;
		Vector3 start = ball.position;
		EngineHost.Run(2);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(start, ball.position);

		EngineHost.Tap();
		EngineHost.Frame(Frame);
		Assert.Null(GameObject.Find("NormalTutorial"));
		EngineHost.Run(0.6f);
		EngineHost.Tap();
		EngineHost.Frame(Frame);
		Assert.Contains("Cut", EngineHost.Heard);
		Assert.Equal("0", TextOf("Count"));

		for (int stops = 1; stops <= 4; stops++)
		{
			bool slow = false;
			for (int f = 0; f < 600 && Time.timeScale != 0; f++)
			{
				EngineHost.Frame(Frame);
				slow |= Time.timeScale > 0 && Time.timeScale < 0.2f && GameObject.Find("TutorialHand") != null;
			}
			Assert.True(slow);
			Assert.NotNull(GameObject.Find("TutorialHand"));
			EngineHost.Tap();
			EngineHost.Frame(Frame);
			Assert.Equal(stops.ToString(), TextOf("Count"));
			Assert.Equal(0.8f, Time.timeScale);
			Assert.Null(GameObject.Find("TutorialHand"));
		}
		Assert.Contains("PerfectStop", EngineHost.Heard);
		Assert.Null(GameObject.Find("GameOver"));

		Press("EndTutorial");
		EngineHost.Frame(Frame);
		Assert.Equal(1, PlayerPrefs.GetInt("NormalModeTutorial"));
		Assert.NotNull(GameObject.Find("PauseButton"));
		Assert.Equal(0.6f, Time.timeScale);
		Assert.Equal("0", TextOf("Count"));
	}

	/// <summary>
	/// Starts the mode's tutorial without its intro screen and runs it until the hand shows.
	/// </summary>
	static void RunTutorialToTheHand(string mode)
	{
		PlayerPrefs.SetInt(mode + "Unlocked", 1);
		PlayerPrefs.SetInt(mode + "TutorialReset", 1);
		Boot();
		Press(mode);
		EngineHost.Frame(Frame);
		for (int f = 0; f < 600 && GameObject.Find("TutorialHand") == null; f++)
			EngineHost.Frame(Frame);
	}

	/// <summary>
	/// Near the stop the tilt tutorial eases time down to 0.1 and holds it there.
	/// </summary>
	[Fact]
	public void TiltSlowMotionSettlesAtATenth()
	{
		UnityEngine.Random.InitState(1);
		RunTutorialToTheHand("Tilt");
		EngineHost.Run(0.5f);
		Assert.Equal(0.1, Time.timeScale, 3);
	}

	/// <summary>
	/// The car tutorial's stop in slow motion brings time back to 0.8 for good, also after a
	/// pause.
	/// </summary>
	[Fact]
	public void GuidedStopEndsTheSlowMotionAlsoAfterAPause()
	{
		RunTutorialToTheHand("Car");
		EngineHost.Tap();
		EngineHost.Frame(Frame);
		Assert.Equal(0.8f, Time.timeScale);
		GUIScript.instance.PauseGame();
		GUIScript.instance.UnpauseGame();
		EngineHost.Run(1);
		Assert.Equal(0.8f, Time.timeScale);
	}

	/// <summary>
	/// Ending a mode's tutorial sets its "...ModeTutorial" flag to 1 and restarts it as a
	/// normal run; restoring it sets the flag to 0 and "...TutorialReset" to 1, so the tutorial
	/// comes back without the intro screen.
	/// </summary>
	[Fact]
	public void EndingAndRestoringATutorialWriteItsFlags()
	{
		string[] modes = { "Normal", "Tilt", "Car", "Easy" };
		foreach (string mode in modes)
			PlayerPrefs.SetInt(mode + "Unlocked", 1);
		Boot();
		foreach (string mode in modes)
		{
			Press(mode);
			EngineHost.Frame(Frame);
			Assert.NotNull(GameObject.Find(mode + "Tutorial"));
			GUIScript.instance.EndTutorialAndRestart();
			EngineHost.Frame(Frame);
			EngineHost.Frame(Frame);
			Assert.Equal(1, PlayerPrefs.GetInt(mode + "ModeTutorial"));
			Assert.NotNull(GameObject.Find("PauseButton"));

			GUIScript.instance.GetComponent<Instructions>().RestoreTutorial();
			EngineHost.Frame(Frame);
			EngineHost.Frame(Frame);
			Assert.Equal(0, PlayerPrefs.GetInt(mode + "ModeTutorial"));
			Assert.Equal(1, PlayerPrefs.GetInt(mode + "TutorialReset"));
			Assert.Null(GameObject.Find("PauseButton"));
			Assert.Null(GameObject.Find(mode + "Tutorial"));
			Assert.NotEqual(0f, Time.timeScale);
			GUIScript.instance.LoadMainMenu();
			EngineHost.Frame(Frame);
		}
	}
}
