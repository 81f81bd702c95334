// The tests' common start: a fresh engine, empty PlayerPrefs and the example's scenes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is global, as the engine is, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh engine and empty PlayerPrefs, with the example's scenes registered.
/// </summary>
public abstract class GameTest
{
	protected const float Frame = 1f / 60f;

	protected GameTest()
	{
		EngineHost.Reset();
		Scenes.Register();
	}

	/// <summary>
	/// Boots scene 0 and runs its first frame, as the example host does.
	/// </summary>
	protected static void Boot()
	{
		EngineHost.LoadFirstScene();
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// Clicks the active button named name, as a player does, and runs a frame.
	/// </summary>
	protected static void Press(string name)
	{
		Assert.True(EngineHost.Press(name), "no button " + name);
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// Boots with the mode ("Normal", "Tilt", "Car" or "Easy") unlocked and its tutorial done, and
	/// starts it from its menu button.
	/// </summary>
	protected static void StartMode(string mode)
	{
		PlayerPrefs.SetInt(mode + "Unlocked", 1);
		PlayerPrefs.SetInt(mode + "ModeTutorial", 1);
		Boot();
		Press(mode);
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// Runs frames until the game manager's queue of blocks (its private list named list) holds
	/// one, and returns the first.
	/// </summary>
	protected static Transform FrontBlock<T>(string list) where T : MonoBehaviour
	{
		T game = GameObject.Find("GameManager").GetComponent<T>();
		var blocks = (List<Transform>)typeof(T).GetField(list, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
		for (int f = 0; f < 600 && blocks.Count == 0; f++)
			EngineHost.Frame(Frame);
		return blocks[0];
	}

	/// <summary>
	/// The time scales of a mode's difficulty steps: from start, each step adds rate(t) of the
	/// current value t, until the cap is reached.
	/// </summary>
	protected static List<float> Steps(float start, float cap, Func<float, float> rate)
	{
		var steps = new List<float> { start };
		for (float t = start; t < cap; steps.Add(t))
			t += t * rate(t);
		return steps;
	}

	/// <summary>
	/// Runs frames of dt seconds and returns the time scales seen, each change once, in order.
	/// </summary>
	protected static List<float> TimeScalesSeen(int frames, float dt)
	{
		var seen = new List<float> { Time.timeScale };
		for (int f = 0; f < frames; f++)
		{
			EngineHost.Frame(dt);
			if (Time.timeScale != seen[seen.Count - 1])
				seen.Add(Time.timeScale);
		}
		return seen;
	}

	protected static string TextOf(string name)
	{
		return GameObject.Find(name).GetComponent<Text>().text;
	}
}
