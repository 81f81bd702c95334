// Tests of tilt mode and easy mode: the tap windows of plain tiles and flippers,
// the ball's fall and the difficulty steps.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Xunit;

public class TiltModeTests : GameTest
{
	/// <summary>
	/// Where the block lands the tile on the path: 6 for a right flipper, -6 for a left one, 0 for
	/// a plain tile (the tile sits half a block off the pivot towards its flip side).
	/// </summary>
	static float Target(Transform block)
	{
		return block.GetChild(0).localPosition.x * 12;
	}

	/// <summary>
	/// Holds the block at x and taps.
	/// </summary>
	static void StopAt(Transform block, float x)
	{
		block.DOPause();
		block.position = new Vector3(x, block.position.y, block.position.z);
		EngineHost.Tap();
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// Taps as the block passes its target, with fine frames near it as a quick player's timing.
	/// </summary>
	static void TapOnTarget(Transform block)
	{
		float target = Target(block);
		for (int f = 0; f < 3000 && Mathf.Abs(block.position.x - target) > 0.3f; f++)
			EngineHost.Frame(Mathf.Abs(block.position.x - target) < 8 ? Frame / 10 : Frame);
		EngineHost.Tap();
		EngineHost.Frame(Frame / 10);
	}

	/// <summary>
	/// Stops the tiles of other kinds on the path until one of this kind comes.
	/// </summary>
	static Transform NextTileOfKind(float kind)
	{
		Transform block = FrontBlock<GameTwoRework>("activeBlocks");
		for (int i = 0; i < 20 && Target(block) != kind; i++)
		{
			StopAt(block, Target(block));
			EngineHost.Run(0.6f);
			block = FrontBlock<GameTwoRework>("activeBlocks");
		}
		Assert.Equal(kind, Target(block));
		return block;
	}

	/// <summary>
	/// A player who taps as each tile crosses the path scores each one, flippers after
	/// their flip; a missing tap ends the run.
	/// </summary>
	[Fact]
	public void TapsOnThePathScoreTilesAndFlippers()
	{
		UnityEngine.Random.InitState(1);
		StartMode("Tilt");
		int flippers = 0;
		for (int tiles = 1; tiles <= 8; tiles++)
		{
			Transform block = FrontBlock<GameTwoRework>("activeBlocks");
			if (Target(block) != 0)
				flippers++;
			TapOnTarget(block);
			EngineHost.Run(0.8f);
			Assert.Equal(tiles.ToString(), TextOf("Count"));
		}
		Assert.True(flippers > 0);
		Assert.Contains("Rotation", EngineHost.Heard);
		Assert.Contains("TiltStop", EngineHost.Heard);

		EngineHost.Run(6);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("8", TextOf("Score"));
	}

	/// <summary>
	/// Easy mode has no flippers, and crystals on about one tile in four (tilt mode: one in
	/// two); the ball collects them.
	/// </summary>
	[Fact]
	public void EasyModeHasNoFlippersAndRarerCrystals()
	{
		UnityEngine.Random.InitState(1);
		StartMode("Easy");
		int crystals = 0;
		for (int tiles = 1; tiles <= 16; tiles++)
		{
			Transform block = FrontBlock<GameTwoRework>("activeBlocks");
			Assert.Equal(0f, Target(block));
			if (block.GetChild(1).GetChild(1).GetComponent<MeshRenderer>().enabled)
				crystals++;
			TapOnTarget(block);
			Assert.Equal(tiles.ToString(), TextOf("Count"));
		}
		EngineHost.Run(3);
		Assert.Equal(crystals.ToString(), TextOf("Crystals"));
		Assert.InRange(crystals, 1, 6);
	}

	/// <summary>
	/// A plain tile scores within 6.1 of the path, a right flipper from -0.1 to 12.1 and a
	/// left one from -12.1 to 0.1, the flippers half a second after the tap; a tap outside ends the
	/// run. Tiles of other kinds are stopped on the path.
	/// </summary>
	[Fact]
	public void TapWindowsOfPlainTilesAndFlippers()
	{
		UnityEngine.Random.InitState(2);
		StartMode("Tilt");
		foreach ((float kind, float hit, float miss) in new[] { (0f, 5.9f, -6.2f), (6f, 11.9f, -0.2f), (-6f, -11.9f, 0.2f) })
		{
			Transform block = NextTileOfKind(kind);
			int count = int.Parse(TextOf("Count"));
			StopAt(block, hit);
			if (kind != 0)
			{
				Assert.Equal(count.ToString(), TextOf("Count"));
				EngineHost.Run(0.7f);
			}
			Assert.Equal((count + 1).ToString(), TextOf("Count"));

			block = NextTileOfKind(kind);
			string score = TextOf("Count");
			StopAt(block, miss);
			EngineHost.Run(4);
			Assert.NotNull(GameObject.Find("GameOver"));
			Assert.Equal(score, TextOf("Score"));
			Press("TryAgain");
			EngineHost.Frame(Frame);
		}
	}

	/// <summary>
	/// The ball rolls on over a stopped tile and falls where the next tile was not stopped,
	/// which ends the run while that tile is still on its way.
	/// </summary>
	[Fact]
	public void BallFallsWhereNoTileHoldsIt()
	{
		StartMode("Easy");
		Transform ball = GameObject.Find("Player").transform;
		Transform first = FrontBlock<GameTwoRework>("activeBlocks");
		StopAt(first, 0);
		Transform second = FrontBlock<GameTwoRework>("activeBlocks");
		for (int f = 0; f < 600 && ball.position.z < first.position.z + 5; f++)
		{
			EngineHost.Frame(Frame);
			Assert.True(ball.position.y > 2.6f);
		}
		Assert.NotNull(GameObject.Find("PauseButton"));
		for (int f = 0; f < 120 && GameObject.Find("PauseButton") != null; f++)
			EngineHost.Frame(Frame);
		Assert.Null(GameObject.Find("PauseButton"));
		Assert.True(ball.position.y < 2.6f);
		Assert.InRange(second.position.x, -60f, 60f);
		EngineHost.Run(2);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("1", TextOf("Score"));
	}

	/// <summary>
	/// Every 5 s of game time the time scale rises from 0.8 by 10% below 1 and by 2.5%
	/// above, and stops once it reaches 2.
	/// </summary>
	[Fact]
	public void DifficultyStepsEveryFiveSecondsUpToTwo()
	{
		List<float> steps = Steps(0.8f, 2, t => t < 1 ? 0.1f : 0.025f);
		StartMode("Tilt");
		// No tap: the run ends at once, and the steps go on to the cap (the end stops only the spawning).
		var seen = new List<float> { Time.timeScale };
		var times = new List<float>();
		for (int f = 0; f < 1500; f++)
		{
			EngineHost.Frame(0.1f);
			if (Time.timeScale != seen[seen.Count - 1])
			{
				seen.Add(Time.timeScale);
				times.Add(Time.time);
			}
		}
		Assert.Equal(steps, seen);
		for (int i = 1; i < times.Count; i++)
			Assert.InRange(times[i] - times[i - 1], 4.8f, 5.2f);
	}
}
