// The example host's entry point: boots scene 0 and plays it from typed commands on standard input.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Reads `wait S`, `tap`, `press NAME`, `key NAME` and `show`, one a line, until the input ends.
/// PlayerPrefs are kept in playerprefs.txt in the working directory.
/// </summary>
public static class Program
{
	const float Frame = 1f / 60f;

	public static void Main()
	{
		EngineHost.PlayerPrefsFile = "playerprefs.txt";
		Scenes.Register();
		EngineHost.LoadFirstScene();
		// One frame, so that the menu has started (Start) before the first command.
		EngineHost.Frame(Frame);
		string line;
		while ((line = Console.ReadLine()) != null)
			Console.Write(Command(line));
	}

	/// <summary>
	/// Runs one command line and returns what it prints.
	/// </summary>
	public static string Command(string line)
	{
		string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts.Length == 0 ? "" : parts[0])
		{
			case "":
				return "";
			case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
				EngineHost.Run(seconds);
				return "";
			case "tap":
				EngineHost.Tap();
				Step();
				return "";
			case "press" when arg != "":
				bool found = EngineHost.Press(arg);
				Step();
				return found ? "" : "no button " + arg + "\n";
			case "key" when Enum.TryParse(arg, true, out KeyCode key):
				EngineHost.Key(key);
				Step();
				return "";
			case "show":
				return Show();
			default:
				return "usage: wait SECONDS | tap | press NAME | key NAME | show\n";
		}
	}

	static bool loaded;

	/// <summary>
	/// One frame, and one more when it loaded a scene, so that the new scene has started.
	/// </summary>
	static void Step()
	{
		loaded = false;
		SceneManager.sceneLoaded += OnLoaded;
		EngineHost.Frame(Frame);
		SceneManager.sceneLoaded -= OnLoaded;
		if (loaded)
			EngineHost.Frame(Frame);
	}

	static void OnLoaded(Scene scene, LoadSceneMode mode)
	{
		loaded = true;
	}

	/// <summary>
	/// The scene, each active text, each active button with its sprite, and the sounds heard since
	/// the last show.
	/// </summary>
	public static string Show()
	{
		var sb = new StringBuilder("scene: " + SceneManager.GetActiveScene().name + "\n");
		foreach (GameObject go in EngineHost.ActiveObjects())
		{
			Text text = go.GetComponent<Text>();
			if (text != null && text.enabled)
				sb.Append(go.name + ": " + text.text + "\n");
			Button button = go.GetComponent<Button>();
			if (button != null && button.enabled && button.interactable)
				sb.Append("[button] " + go.name + " (" + go.GetComponent<Image>()?.sprite?.name + ")\n");
		}
		sb.Append("heard: " + (EngineHost.Heard.Count == 0 ? "nothing" : string.Join(", ", EngineHost.Heard)) + "\n");
		EngineHost.Heard.Clear();
		return sb.ToString();
	}
}
