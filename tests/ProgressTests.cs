// Tests of the jobs around the play: leaderboards, pause, weather, colour cycling, skins, inside-out
// meshes and the vignette, with the rules of the weather timer, the skin ranges, UnlockManager and
// CarManager.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressTests : GameTest
{
	readonly Dictionary<Transform, float> lastX = new Dictionary<Transform, float>();

	/// <summary>
	/// True when a tile of easy mode moves across the path (within 3 of its centre) this frame: the
	/// moment a player taps.
	/// </summary>
	bool TileCrossing()
	{
		bool crossing = false;
		foreach (GameObject go in EngineHost.ActiveObjects())
			if (go.name.StartsWith("Block"))
			{
				float x = go.transform.position.x;
				crossing |= lastX.TryGetValue(go.transform, out float was) && was != x && Mathf.Abs(x) < 3;
				lastX[go.transform] = x;
			}
		return crossing;
	}

	static string TextureOf(string name)
	{
		return GameObject.Find(name).GetComponent<MeshRenderer>().material.GetTexture("_MainTex").name;
	}

	/// <summary>
	/// The end screen reports the score to the mode's board and unlocks the point
	/// achievements it reaches; the leaderboard button shows them.
	/// </summary>
	[Fact]
	public void EndScreenReportsTheScoreAndItsAchievements()
	{
		UnityEngine.Random.InitState(1);
		StartMode("Easy");
		for (int f = 0; f < 3600 && TextOf("Count") != "10"; f++)
		{
			if (TileCrossing())
				EngineHost.Tap();
			EngineHost.Frame(Frame);
		}
		EngineHost.Run(8);
		Assert.Equal("10", TextOf("Score"));
		Press("Leaderboard");
		Assert.Contains("Leaderboard LEADERBOARD_EASY_MODE_ID: 10", EngineHost.Printed);
		Assert.Contains("Achievement ACHIEVEMENT_10_POINTS_ID: 100", EngineHost.Printed);
		Assert.DoesNotContain("Achievement ACHIEVEMENT_25_POINTS_ID: 100", EngineHost.Printed);
	}

	/// <summary>
	/// Pause freezes time and the mode ignores taps; resume restores the time scale and
	/// the mode takes taps again.
	/// </summary>
	[Fact]
	public void PauseFreezesTheModeAndResumeRestoresIt()
	{
		UnityEngine.Random.InitState(1);
		StartMode("Easy");
		for (int f = 0; f < 600 && !TileCrossing(); f++)
			EngineHost.Frame(Frame);
		float scale = Time.timeScale;
		Press("PauseButton");
		Assert.Equal(0f, Time.timeScale);
		Assert.NotNull(GameObject.Find("Pause"));
		EngineHost.Tap();
		EngineHost.Frame(Frame);
		Assert.Equal("0", TextOf("Count"));

		Press("Resume");
		Assert.Equal(scale, Time.timeScale);
		Assert.Null(GameObject.Find("Pause"));
		EngineHost.Tap();
		EngineHost.Frame(Frame);
		Assert.Equal("1", TextOf("Count"));
	}

	/// <summary>
	/// After 120 s the first storm comes: thunder and lightning, rain a second later, rain
	/// on the camera for 23 s, then clear weather.
	/// </summary>
	[Fact]
	public void StormComesAfterTwoMinutes()
	{
		Boot();
		Animator weather = GameObject.Find("Weather").GetComponent<Animator>();
		EngineHost.Run(119.5f);
		Assert.DoesNotContain("Thunder", EngineHost.Heard);
		Assert.Null(GameObject.Find("Lightning"));

		EngineHost.Run(1);
		Assert.Contains("Thunder", EngineHost.Heard);
		Assert.NotNull(GameObject.Find("Lightning"));
		Assert.Equal(1, weather.GetInteger("New Int"));
		EngineHost.Run(2.5f);
		Assert.Contains("Rain", EngineHost.Heard);
		Assert.NotNull(GameObject.Find("Camera_Rain"));

		EngineHost.Run(23);
		Assert.Null(GameObject.Find("Camera_Rain"));
		Assert.Null(GameObject.Find("Lightning"));
		Assert.Equal(2, weather.GetInteger("New Int"));
	}

	/// <summary>
	/// The weather timer counts real time, so a paused game gets its first storm at 120 s
	/// too; each next storm follows after a whole 120 to 359 s.
	/// </summary>
	[Fact]
	public void WeatherTimerCountsRealTimeThenWaits120To359Seconds()
	{
		UnityEngine.Random.InitState(3);
		StartMode("Easy");
		Press("PauseButton");
		var storms = new List<float>();
		for (int f = 0; f < 6000 && storms.Count < 8; f++)
		{
			EngineHost.Frame(0.5f);
			if (EngineHost.Heard.Remove("Thunder"))
				storms.Add(Time.realtimeSinceStartup);
		}
		Assert.Equal(0f, Time.timeScale);
		Assert.InRange(storms[0], 120f, 121f);
		// A storm is heard one frame (0.5 s) after its wait ends.
		var waits = new List<int>();
		for (int i = 1; i < storms.Count; i++)
			waits.Add(Mathf.FloorToInt(storms[i] - storms[i - 1] - 0.25f));
		Assert.All(waits, wait => Assert.InRange(wait, 120, 359));
		Assert.True(waits.Distinct().Count() > 1, "the waits do not vary: " + string.Join(" ", waits));
	}

	/// <summary>
	/// The tiles' colour goes through the colours in turn, every 8 s, starting over after
	/// the last, and the tiles and the background blend towards the current colours.
	/// </summary>
	[Fact]
	public void ColoursCycleOnTilesAndBackground()
	{
		PlayerPrefs.SetInt("EasyModeTutorial", 1);
		Boot();
		MaterialBlender blender = GameObject.Find("ColourCycle").GetComponent<MaterialBlender>();
		Material background = GameObject.Find("BackgroundImage").GetComponent<Image>().material;
		Color dusk = blender.inputBackgroundMaterials[0].color, dawn = blender.inputBackgroundMaterials[1].color;
		var colours = new List<Color>();
		var backgrounds = new List<Color> { background.color };
		for (int i = 0; i < 4; i++)
		{
			colours.Add(blender.outputMaterial.color);
			EngineHost.Run(8);
			backgrounds.Add(background.color);
		}
		Color[] input = blender.inputMaterials.Select(m => m.color).ToArray();
		Assert.Equal(new[] { input[0], input[1], input[2], input[0] }, colours);
		Assert.True(Distance(backgrounds[1], dusk) < Distance(backgrounds[0], dusk));
		Assert.True(Distance(backgrounds[2], dawn) < Distance(backgrounds[1], dawn));
		Assert.True(Distance(backgrounds[3], dusk) < Distance(backgrounds[2], dusk));

		Press("Easy");
		EngineHost.Run(4);
		Color tile = GameObject.FindGameObjectsWithTag("Tile")[0].GetComponent<MeshRenderer>().material.color;
		Assert.True(Distance(tile, input[0]) < Distance(Color.white, input[0]) * 0.8f);
	}

	static float Distance(Color a, Color b)
	{
		return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b);
	}

	/// <summary>
	/// The ball skin that an end-screen unlock selects (every car is owned, so it picks a
	/// ball) is the one the next run loads.
	/// </summary>
	[Fact]
	public void UnlockedBallSkinIsLoadedOnTheNextRun()
	{
		UnityEngine.Random.InitState(1);
		for (int i = 1; i <= 35; i++)
			PlayerPrefs.SetInt("OwnedCar" + i, 1);
		PlayerPrefs.SetInt("CrystalScore", 100);
		StartMode("Easy");
		Assert.Equal("BallsyState0", TextureOf("BallMesh"));
		EngineHost.Run(8);
		Press("UnlockCircle");
		Assert.Equal(0, PlayerPrefs.GetInt("CrystalScore"));
		int ball = PlayerPrefs.GetInt("SelectedBall");
		Assert.InRange(ball, 1, 53);
		Assert.Equal(1, PlayerPrefs.GetInt("OwnedBall" + ball));
		Press("TryAgain");
		EngineHost.Frame(Frame);
		Assert.Equal("BallsyState" + ((ball - 1) / 10 + 1) + "." + (ball - 1) % 10, TextureOf("BallMesh"));
	}

	/// <summary>
	/// The sky mesh is turned inside out (normals and winding flipped, collider included),
	/// and resuming a paused run restarts the vignette (off for a frame, then on again).
	/// </summary>
	[Fact]
	public void SkyIsInsideOutAndResumeRestartsTheVignette()
	{
		StartMode("Easy");
		GameObject sky = GameObject.Find("Skydome");
		Mesh mesh = sky.GetComponent<MeshFilter>().mesh;
		Assert.Equal(new[] { new Vector3(0, -1, 0), new Vector3(-1, 0, 0), new Vector3(0, 0, -1) }, mesh.normals);
		Assert.Equal(new[] { 1, 0, 2 }, mesh.triangles);
		Assert.Same(mesh, sky.GetComponent<MeshCollider>().sharedMesh);

		Press("PauseButton");
		Animator vignette = GameObject.Find("Vignette").GetComponent<Animator>();
		// As a tutorial stop leaves it, so the restart's value shows.
		vignette.SetInteger("New Int", 1);
		Assert.True(EngineHost.Press("Resume"));
		Assert.Null(GameObject.Find("Vignette"));
		EngineHost.Frame(Frame);
		Assert.NotNull(GameObject.Find("Vignette"));
		Assert.Equal(2, vignette.GetInteger("New Int"));
	}

	/// <summary>
	/// LoadTexture maps SelectedBall 0 to the default skin and each range of ten to its set
	/// (1-10 set 1, ... 51-53 set 6) on the ball's mesh.
	/// </summary>
	[Fact]
	public void BallSkinRanges()
	{
		StartMode("Easy");
		var expected = new Dictionary<int, string>
		{
			[0] = "BallsyState0", [1] = "BallsyState1.0", [10] = "BallsyState1.9", [11] = "BallsyState2.0",
			[20] = "BallsyState2.9", [21] = "BallsyState3.0", [30] = "BallsyState3.9", [31] = "BallsyState4.0",
			[40] = "BallsyState4.9", [41] = "BallsyState5.0", [50] = "BallsyState5.9", [51] = "BallsyState6.0",
			[53] = "BallsyState6.2",
		};
		foreach (var skin in expected)
		{
			PlayerPrefs.SetInt("SelectedBall", skin.Key);
			Press("PauseButton");
			Press("Restart");
			EngineHost.Frame(Frame);
			Assert.Equal(skin.Value, TextureOf("BallMesh"));
		}
	}

	/// <summary>
	/// LoadCar maps SelectedCar to its model (prefab) and texture, both meshes textured, at
	/// the edges of each range from 0 to 35.
	/// </summary>
	[Fact]
	public void CarSkinRanges()
	{
		StartMode("Car");
		var expected = new (int car, int model, string texture)[]
		{
			(0, 0, "Car_0_0_NormalCar"), (3, 0, "Car_0_3_NormalCar"), (4, 1, "Car_0_4_Combi"), (7, 1, "Car_0_7_Combi"),
			(8, 2, "Car_2_8_Van"), (11, 2, "Car_2_11_Van"), (12, 3, "Car_3_12_Truck"), (15, 3, "Car_3_15_Truck"),
			(16, 4, "Car_4_16_LKW"), (19, 4, "Car_4_19_LKW"), (20, 5, "Car_5_20_Limo"), (23, 5, "Car_5_23_Limo"),
			(24, 6, "Car_6_24_Taxi"), (25, 7, "Car_7_25_Walze"), (26, 7, "Car_7_26_Walze"), (27, 8, "Car_8_27_Ambulance"),
			(28, 9, "Car_9_28_Police"), (29, 10, "Car_10_29_Lambo"), (32, 10, "Car_10_32_Lambo"), (33, 11, "Car_999_33_Rolls"),
			(34, 11, "Car_999_34_Rolls"), (35, 12, "Car_999_35_Tank"),
		};
		foreach (var skin in expected)
		{
			PlayerPrefs.SetInt("SelectedCar", skin.car);
			Press("PauseButton");
			Press("Restart");
			Transform model = GameObject.Find("ZeBall").transform.GetChild(2);
			Assert.Equal("CarModel" + skin.model + "(Clone)", model.name);
			Assert.Equal(skin.texture, TextureOf("Paint"));
			Assert.Equal(skin.texture, TextureOf("Windows"));
			EngineHost.Frame(Frame);
		}
	}

	/// <summary>
	/// With every ball and car owned, 100 crystals bring no unlock prompt and nothing is taken.
	/// </summary>
	[Fact]
	public void NoUnlockWhenEveryItemIsOwned()
	{
		for (int i = 1; i <= 53; i++)
			PlayerPrefs.SetInt("OwnedBall" + i, 1);
		for (int i = 1; i <= 35; i++)
			PlayerPrefs.SetInt("OwnedCar" + i, 1);
		PlayerPrefs.SetInt("CrystalScore", 150);
		StartMode("Easy");
		EngineHost.Run(8);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Null(GameObject.Find("UnlockCircle"));
		Assert.Equal(150, PlayerPrefs.GetInt("CrystalScore"));
		Assert.False(PlayerPrefs.HasKey("SelectedBall") || PlayerPrefs.HasKey("SelectedCar"));
	}

	/// <summary>
	/// CarManager shuffles its cars once (seeded) and then takes them in that order, round and
	/// round, so a car comes again only after all the others. Played as the car tutorial.
	/// </summary>
	[Fact]
	public void TrafficCarsComeInAShuffledCycle()
	{
		UnityEngine.Random.InitState(1);
		PlayerPrefs.SetInt("CarUnlocked", 1);
		Boot();
		Press("Car");
		Transform[] cars = Enumerable.Range(0, 10).Select(i => GameObject.Find("Car" + i).transform).ToArray();
		Vector3[] was = cars.Select(c => c.position).ToArray();
		var taken = new List<string>();
		for (int f = 0; f < 60 * 60 && taken.Count < 13; f++)
		{
			// The tutorial takes any tap in slow motion (and the first one on its intro screen).
			if (Time.timeScale < 0.8f)
				EngineHost.Tap();
			EngineHost.Frame(Frame);
			// A car is taken when it jumps onto the road; one put on a block comes before one put
			// behind the ball in the same frame.
			var now = new List<Transform>();
			for (int i = 0; i < cars.Length; i++)
			{
				Vector3 move = cars[i].position - was[i];
				if (new Vector2(move.x, move.z).magnitude > 5 || move.y > 5)
					now.Add(cars[i]);
				was[i] = cars[i].position;
			}
			taken.AddRange(now.OrderBy(c => c.parent == null).Select(c => c.name));
		}
		Assert.True(taken.Count >= 13, string.Join(" ", taken));
		Assert.Equal(10, taken.Take(10).Distinct().Count());
		Assert.NotEqual(cars.Select(c => c.name), taken.Take(10));
		for (int i = 10; i < taken.Count; i++)
			Assert.Equal(taken[i - 10], taken[i]);
	}
}
