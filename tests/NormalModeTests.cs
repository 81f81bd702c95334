// Tests of normal mode: stops, cuts and misses, and its difficulty steps.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Xunit;

public class NormalModeTests : GameTest
{
	static Transform Marker => GameObject.Find("Marker").transform;

	/// <summary>
	/// Holds the block at an offset from the marker along x and taps.
	/// </summary>
	static void StopAt(Transform block, float offset)
	{
		block.DOPause();
		block.position = Marker.position + new Vector3(offset, 0, 0);
		EngineHost.Tap();
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// A player who taps as each block passes the marker scores every stop with a perfect
	/// stop, the path turns, the ball collects the crystals; a missing tap ends the run.
	/// </summary>
	[Fact]
	public void TapsOnTheMarkerScoreTurnAndCollectCrystals()
	{
		UnityEngine.Random.InitState(1);
		StartMode("Normal");
		Transform ball = GameObject.Find("Player").transform;
		for (int stops = 1; stops <= 13; stops++)
		{
			Transform block = FrontBlock<GameOneRework>("blockOrder");
			// Fine frames near the marker, as a quick player's timing.
			for (int f = 0; f < 3000 && Vector3.Distance(block.position, Marker.position) > 0.3f; f++)
				EngineHost.Frame(Vector3.Distance(block.position, Marker.position) < 8 ? Frame / 10 : Frame);
			EngineHost.Tap();
			EngineHost.Frame(Frame / 10);
			Assert.Equal(stops.ToString(), TextOf("Count"));
			Assert.Equal(new Vector3(12, 3, 12), block.localScale);
		}
		EngineHost.Run(1);
		Assert.Contains("PerfectStop", EngineHost.Heard);
		Assert.NotEqual(0f, ball.position.x);
		Assert.True(int.Parse(TextOf("Crystals")) > 0);

		EngineHost.Run(4);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("13", TextOf("Score"));
	}

	/// <summary>
	/// A stop under 0.95 from the marker is perfect (snapped, full width, melody); one at 1
	/// cuts the block to the width less the overlap; one beyond that new width misses and ends
	/// the run.
	/// </summary>
	[Fact]
	public void StopIsPerfectUnder095CutsBeyondAndMissesPastTheWidth()
	{
		StartMode("Normal");
		Transform block = FrontBlock<GameOneRework>("blockOrder");
		StopAt(block, 0.9f);
		Assert.Equal(new Vector3(12, 3, 12), block.localScale);
		Assert.Equal(0f, block.position.x);
		Assert.Contains("PerfectStop", EngineHost.Heard);
		Assert.Equal("1", TextOf("Count"));

		EngineHost.Heard.Clear();
		block = FrontBlock<GameOneRework>("blockOrder");
		StopAt(block, 1f);
		Assert.Equal(new Vector3(11, 3, 12), block.localScale);
		Assert.DoesNotContain("PerfectStop", EngineHost.Heard);
		Assert.Equal("2", TextOf("Count"));

		block = FrontBlock<GameOneRework>("blockOrder");
		StopAt(block, 11.5f);
		Assert.Equal("2", TextOf("Count"));
		EngineHost.Run(3);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("2", TextOf("Score"));
	}

	/// <summary>
	/// The time scale rises from 0.6 by 15% below 0.8, by 7.5% up to 1 and by 2.5% above,
	/// and stops once it reaches 2.
	/// </summary>
	[Fact]
	public void DifficultyStepsUpToTwo()
	{
		List<float> steps = Steps(0.6f, 2, t => t < 0.8f ? 0.15f : t < 1 ? 0.075f : 0.025f);
		StartMode("Normal");
		// No tap: the run ends at once, and the steps go on to the cap (the end stops only the spawning).
		Assert.Equal(steps, TimeScalesSeen(1200, 0.05f));
	}
}
