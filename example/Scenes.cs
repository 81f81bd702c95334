// The example host's scenes: builds the menu (with the persistent objects) and the four modes in
// code, as the engine would load them, plus the RateDialogue prefab.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Registers the five scenes (build indexes 0 to 4) and the "RateDialogue" prefab with the engine
/// stand-in. Callable again after EngineHost.Reset.
/// </summary>
public static partial class Scenes
{
	public static void Register()
	{
		EngineHost.RegisterScene(0, "MainMenu", Menu);
		EngineHost.RegisterScene(1, "NormalMode", Normal);
		EngineHost.RegisterScene(2, "TiltMode", () => Tilt(false));
		EngineHost.RegisterScene(3, "CarMode", CarScene);
		EngineHost.RegisterScene(4, "EasyMode", () => Tilt(true));
		EngineHost.RegisterPrefab("RateDialogue", RateDialogue);
	}

	// ---- helpers ----

	static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);

	/// <summary>
	/// A new object under parent (null for a root) at a local position and scale.
	/// </summary>
	static GameObject Make(string name, Transform parent, Vector3 pos = default, Vector3? scale = null, bool active = true)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = pos;
		if (scale != null)
			go.transform.localScale = scale.Value;
		go.SetActive(active);
		return go;
	}

	static GameObject Ui(string name, Transform parent, bool active = true) => Make(name, parent, default, null, active);

	static Text Label(string name, Transform parent, string text)
	{
		Text t = Ui(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	/// <summary>
	/// A button (Image with a sprite named after it unless given, and a Button wired to onClick).
	/// </summary>
	static GameObject Btn(string name, Transform parent, UnityAction onClick, string sprite = null, bool active = true)
	{
		GameObject go = Ui(name, parent, active);
		go.AddComponent<Image>().sprite = new Sprite(sprite ?? name);
		Button b = go.AddComponent<Button>();
		if (onClick != null)
			b.onClick.AddListener(onClick);
		return go;
	}

	static void OnClick(Component button, UnityAction action) => button.GetComponent<Button>().onClick.AddListener(action);

	/// <summary>
	/// A visible box with a box collider of the object's own size (1 before scaling).
	/// </summary>
	static GameObject Box(string name, Transform parent, Vector3 pos, Vector3 scale, int layer = 0, bool trigger = false)
	{
		GameObject go = Make(name, parent, pos, scale);
		go.layer = layer;
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>().isTrigger = trigger;
		return go;
	}

	static GameObject Visual(string name, Transform parent, Vector3 pos = default, Vector3? scale = null, bool active = true)
	{
		GameObject go = Make(name, parent, pos, scale, active);
		go.AddComponent<MeshRenderer>();
		return go;
	}

	static Material Mat(string name, Color color)
	{
		var m = new Material(Shader.Find("Standard")) { name = name };
		m.color = color;
		m.SetColor("_MainColor", color);
		return m;
	}

	static Instructions Ins => GUIScript.instance.GetComponent<Instructions>();

	// ---- scene 0: persistent objects and the menu ----

	static void Menu()
	{
		Persistent();

		GameObject cam = Make("Main Camera", null, V(0, 10, -20));
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		Decor(cam.transform);

		var controller = Make("Controller", null).AddComponent<MainMenu>();
		Make("BackgroundParticleEffects", null);
		GameObject loading = Ui("LoadingScreen", null, false);
		Label("Loading", loading.transform, "Waiting for a video...");

		Transform start = Ui("StartScreen", null).transform;
		Label("Crystal_Score", start, "0").gameObject.AddComponent<GetCrystalUI>();
		Btn("Easy", start, () => controller.StartGameMode(4), "EasyMode");
		LockedMode("Normal", UnlockScript.Mode.Normal, 50, start, loading);
		LockedMode("Tilt", UnlockScript.Mode.Tilt, 75, start, loading);
		LockedMode("Car", UnlockScript.Mode.Car, 100, start, loading);

		AudioButton audio = Btn("Sound", start, null).AddComponent<AudioButton>();
		audio.AudioOn = new Sprite("AudioOn");
		audio.AudioOff = new Sprite("AudioOff");
		OnClick(audio, audio.ToggleAudio);
		RateApp rate = Btn("Rate", start, null).AddComponent<RateApp>();
		OnClick(rate, rate.Rate);
		SelvivelLink web = Btn("Website", start, null).AddComponent<SelvivelLink>();
		OnClick(web, web.LinkToSelvivel);
		// The persistent Instructions and GUIScript are the first copies, found when clicked.
		Btn("Instructions", start, () => Ins.ShowInstructions());
		Btn("ResetProgress", start, () => GUIScript.instance.DelPlayerPrefs());
	}

	/// <summary>
	/// A locked mode's button (UnlockScript.OnClickMain) with its crystal unlock (child 0) and video
	/// unlock (child 1) buttons.
	/// </summary>
	static void LockedMode(string name, UnlockScript.Mode mode, int price, Transform parent, GameObject loading)
	{
		UnlockScript u = Btn(name, parent, null).AddComponent<UnlockScript>();
		u.mode = mode;
		u.price = price;
		u.lockedTexture = new Sprite(name + "Locked");
		u.unlockedTexture = new Sprite(name + "Mode");
		u.loadingScreen = loading;
		OnClick(u, u.OnClickMain);
		Btn(name + "Unlock", u.transform, () => u.OnClickUnlock(true), "Crystals" + price);
		Btn(name + "Video", u.transform, () => u.OnClickUnlock(false), "Video");
	}

	/// <summary>
	/// The objects that live across scenes; a copy built again with scene 0 removes itself.
	/// </summary>
	static void Persistent()
	{
		GameObject root = Ui("GUI", null);
		GUIScript gui = root.AddComponent<GUIScript>();
		Instructions ins = root.AddComponent<Instructions>();
		Transform canvas = root.transform;

		// Child 0: the in-game HUD with the pause panel.
		Transform hud = Ui("HUD", canvas).transform;
		gui.countText = Label("Count", hud, "0");
		gui.image = Ui("HudImage", hud);
		gui.image.AddComponent<Image>();
		gui.tutorialEndButton = Btn("EndTutorial", hud, gui.EndTutorialAndRestart, null, false);
		gui.pause = Ui("Pause", hud, false);
		gui.pauseButton = Btn("PauseButton", hud, () => { gui.PauseGame(); gui.pause.SetActive(true); gui.pauseButton.SetActive(false); });
		Btn("Resume", gui.pause.transform, () =>
		{
			gui.pause.SetActive(false);
			gui.pauseButton.SetActive(true);
			gui.UnpauseGame();
			Object.FindObjectOfType<VignetteFix>()?.Disable();
		});
		Btn("Menu", gui.pause.transform, gui.LoadMainMenu);
		Btn("Restart", gui.pause.transform, gui.ReloadLevel);

		// The header: crystals, Like and Rankings (shown on the menu and the end screen).
		Transform header = Ui("Header", canvas).transform;
		gui.crystalGroup = Ui("CrystalGroup", header);
		gui.crystalGroup.AddComponent<Image>().sprite = new Sprite("Crystal");
		gui.crystalScoreText = Label("Crystals", gui.crystalGroup.transform, "0");
		GameObject like = Ui("Like", header);
		Btn("Facebook", like.transform, like.AddComponent<RateApp>().Facebook);
		GameObject rankings = Ui("Rankings", header);
		Btn("Leaderboard", rankings.transform, rankings.AddComponent<LeaderboardButton>().ClickLeaderboardButton);

		// The end screen (hidden by GUIScript when scene 0 loads).
		gui.gameOver = Ui("GameOver", canvas);
		Transform over = gui.gameOver.transform;
		gui.gameOverScoreText = Label("Score", over, "0");
		gui.gameOverHighscoreText = Label("Best", over, "0");
		Transform user = Ui("UserButtons", over).transform;
		Btn("TryAgain", user, gui.TryAgainClick);
		Btn("Instructions", user, ins.ShowInstructions);
		Btn("Menu", Ui("NavigationMoves", over).transform, gui.LoadMainMenu);
		gui.VideoButton = Ui("VideoButton", over);
		gui.VideoButton.AddComponent<Animator>();
		gui.VideoCircle = Btn("VideoCircle", gui.VideoButton.transform, gui.ClickVideo, "Video");
		gui.UnlockButton = Ui("UnlockButton", over);
		gui.UnlockButton.AddComponent<Animator>();
		gui.UnlockCircle = Btn("UnlockCircle", gui.UnlockButton.transform, gui.ClickUnlock, "Unlock");
		gui.videoSprite = new Sprite("Video");
		gui.videoWatchedTexture = new Sprite("VideoWatched");
		gui.giftSprite = new Sprite("Gift");
		gui.gift10 = new Sprite("Gift10");
		gui.gift15 = new Sprite("Gift15");
		gui.gift20 = new Sprite("Gift20");
		Slider slider = Ui("UnlockSlider", over).AddComponent<Slider>();

		gui.normalTutorialScreen = Tutorial("NormalTutorial", canvas, "Tap to start. Tap when the block slides under the marker.");
		gui.tiltTutorialScreen = Tutorial("TiltTutorial", canvas, "Tap to start. Stop each tile on the path; arrows flip the tile over.");
		gui.carTutorialScreen = Tutorial("CarTutorial", canvas, "Tap to start. Stop the road under the car and mind the traffic.");
		gui.easyTutorialScreen = Tutorial("EasyTutorial", canvas, "Tap to start. Tap when the tile crosses the path.");

		ins.staticBackground = Ui("StaticBackground", canvas, false);
		ins.staticBackground.AddComponent<Image>();
		ins.crystal = gui.crystalGroup;
		ins.menuIns = Panel("MenuInstructions", canvas, ins, "Unlock modes with crystals or a video, then tap to stop the blocks.");
		ins.normalIns = Panel("NormalInstructions", canvas, ins, "Stop each block under the marker; a near stop keeps its full width.");
		ins.carIns = Panel("CarInstructions", canvas, ins, "Stop the road under the car; cars in your lane crash.");
		ins.flipIns = Panel("TiltInstructions", canvas, ins, "Stop each tile on the path; a tile with an arrow flips to that side.");
		ins.ezIns = Panel("EasyInstructions", canvas, ins, "Stop each tile on the path before the ball gets there.");

		GameObject sound = Make("PermanentAudioSource", null);
		sound.AddComponent<AudioSource>();
		foreach (string n in new[] { "Pitched", "Looped", "Background" })
			Make(n, sound.transform).AddComponent<AudioSource>();
		sound.AddComponent<AudioManager>();
		Make("AdManager", null).AddComponent<AdManager>();
		Make("UnlockManager", null).AddComponent<UnlockManager>().slider = slider;
		Make("LeaderboardManager", null).AddComponent<LeaderboardManager>();
		Make("WeatherControl", null).AddComponent<WeatherControl>();
	}

	static GameObject Tutorial(string name, Transform parent, string text)
	{
		GameObject go = Label(name, parent, text).gameObject;
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// An instruction panel with its close and restore-tutorial buttons (the latter hidden on the menu).
	/// </summary>
	static GameObject Panel(string name, Transform parent, Instructions ins, string text)
	{
		GameObject go = Tutorial(name, parent, text);
		Btn("CloseInstructions", go.transform, ins.HideInstructions);
		Btn("RestoreTutorial", go.transform, ins.RestoreTutorial).AddComponent<HideRestore>();
		return go;
	}

	/// <summary>
	/// The one-time rate dialogue; closing it shows the end screen it stood in for.
	/// </summary>
	static GameObject RateDialogue()
	{
		GameObject root = Ui("RateDialogue", null);
		RateApp rate = root.AddComponent<RateApp>();
		Label("RateText", root.transform, "Enjoying the game? Please rate it!");
		Btn("RateNow", root.transform, () => { rate.Rate(); CloseDialogue(root); });
		Btn("Later", root.transform, () => CloseDialogue(root));
		return root;
	}

	static void CloseDialogue(GameObject dialogue)
	{
		Object.Destroy(dialogue);
		GUIScript.instance.ShowEndScreen(0f);
	}

	// ---- shared by every scene ----

	/// <summary>
	/// Rain on the camera, the weather, the background with its colour cycling and an inside-out
	/// sky mesh.
	/// </summary>
	static void Decor(Transform camera)
	{
		Make("Camera_Rain", camera);
		GameObject weather = Make("Weather", null);
		weather.AddComponent<Animator>();
		weather.AddComponent<Weather>();
		foreach (string n in new[] { "Clouds", "Fog", "Drops", "Splashes", "Dark", "Lightning" })
			Make(n, weather.transform);

		Make("BackgroundImage", null).AddComponent<Image>();
		MaterialBlender blender = Make("ColourCycle", null).AddComponent<MaterialBlender>();
		blender.duration = 8;
		blender.inputMaterials = new[] { Mat("Teal", new Color(0.2f, 0.7f, 0.7f, 1)), Mat("Orange", new Color(1, 0.6f, 0.2f, 1)), Mat("Violet", new Color(0.6f, 0.3f, 0.9f, 1)) };
		blender.outputMaterial = Mat("Tiles", Color.white);
		blender.inputBackgroundMaterials = new[] { Mat("Dusk", new Color(0.1f, 0.1f, 0.3f, 1)), Mat("Dawn", new Color(0.9f, 0.5f, 0.4f, 1)) };

		GameObject sky = Make("Skydome", null, default, V(400, 400, 400));
		var mesh = new Mesh { name = "Dome" };
		mesh.vertices = new[] { V(0, 1, 0), V(1, 0, 0), V(0, 0, 1) };
		mesh.normals = new[] { V(0, 1, 0), V(1, 0, 0), V(0, 0, 1) };
		mesh.triangles = new[] { 0, 1, 2 };
		sky.AddComponent<MeshFilter>().sharedMesh = mesh;
		sky.AddComponent<MeshCollider>();
		sky.AddComponent<ReverseNormals>();
	}

	/// <summary>
	/// The vignette (its parent restarts it) and the tutorial hand of a play scene (a text here, so
	/// that `show` tells when the tutorial waits for a tap).
	/// </summary>
	static void PlayOverlay()
	{
		GameObject fix = Ui("VignetteCanvas", null);
		fix.AddComponent<VignetteFix>();
		Ui("Vignette", fix.transform).AddComponent<Animator>();
		Label("TutorialHand", null, "Tap now!");
	}
}
