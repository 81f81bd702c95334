// The tests' common start: a fresh engine, empty PlayerPrefs and the example's scenes.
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

	protected static string TextOf(string name)
	{
		return GameObject.Find(name).GetComponent<Text>().text;
	}
}
