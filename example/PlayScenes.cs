// The example host's play scenes: normal, tilt and easy, and car mode, with the geometry that
// makes them playable (12x3x12 blocks at y 0, balls resting above y 2.6, a start platform each).
using UnityEngine;

public static partial class Scenes
{
	// Pool objects wait here until a mode places them.
	static readonly Vector3 Parked = new Vector3(0, -100, 0);
	static readonly Vector3 CameraOffset = new Vector3(0, 157, 0);

	/// <summary>
	/// The ball of normal, tilt and easy mode: child 0 the camera, 1 its direction marker, 2 the mesh
	/// with its glass dome (child 0 of the ball once a fall has detached camera and marker).
	/// </summary>
	static GameObject Ball<T>(Vector3 position) where T : MonoBehaviour
	{
		GameObject ball = Make("Player", null, position);
		ball.AddComponent<Rigidbody>();
		ball.AddComponent<BoxCollider>().size = V(3, 3, 3);
		ball.AddComponent<T>();
		Decor(MainCamera(ball.transform, CameraOffset));
		Make("Direction", ball.transform);
		Visual("Dome", Visual("BallMesh", ball.transform, default, V(3, 3, 3)).transform);
		return ball;
	}

	/// <summary>
	/// The main camera, looking straight down from high above its parent: it sees 54 units to each
	/// side, so the stop zone is in view ahead and, with the ball up to ~48 behind, after a turn,
	/// while blocks that start 55 off to the side are not.
	/// </summary>
	static Transform MainCamera(Transform parent, Vector3 position)
	{
		GameObject cam = Make("Main Camera", parent, position);
		cam.tag = "MainCamera";
		cam.transform.localRotation = Quaternion.Euler(90, 0, 0);
		cam.AddComponent<Camera>();
		return cam.transform;
	}

	static Transform CrystalObject()
	{
		GameObject c = Box("Crystal", null, Parked, V(2, 2, 2), 8, true);
		c.GetComponent<MeshRenderer>().enabled = false;
		c.AddComponent<Crystal>();
		Make("Sparkle", c.transform, default, null, false);
		return c.transform;
	}

	// ---- scene 1: normal mode ----

	static void Normal()
	{
		PlayOverlay();
		// The ball starts one block behind the base block, on the start platform.
		Ball<BallScript1Rework>(V(0, 3, -12));
		Visual("Marker", null, V(0, 0, 12), V(12, 3, 12));
		Box("StartPlatform", null, V(0, 0, -33), V(12, 3, 54), 10);

		GameOneRework game = Make("GameManager", null).AddComponent<GameOneRework>();
		game.speed = 1;
		for (int i = 0; i < 20; i++)
		{
			// Block: solid ground, child 0 the highlight, child 1 a particle; the first is the base.
			GameObject block = Box("Block" + i, null, i == 0 ? Vector3.zero : Parked, V(12, 3, 12), 10);
			block.tag = "Tile";
			Visual("Highlight", block.transform);
			Make("Particle", block.transform);
			game.objectPool.Add(block.transform);
		}
		for (int i = 0; i < 6; i++)
			game.crystalPool.Add(CrystalObject());
	}

	// ---- scenes 2 and 4: tilt and easy mode ----

	static void Tilt(bool easy)
	{
		PlayOverlay();
		Ball<BallScriptRework>(V(0, 3, 0));
		// Holds the ball until the first tile, 36 ahead, crosses the path.
		Box("StartPlatform", null, V(0, 0, 0), V(12, 3, 62), 10);

		GameTwoRework game = Make("GameManager", null).AddComponent<GameTwoRework>();
		// Waves of n tiles restart spawning after n seconds, which fits one tile a second.
		game.speed = 1;
		game.easyMode = easy;
		for (int i = 0; i < 12; i++)
		{
			// The block is the flip pivot (x scale 12, so the tile's 0.5 shift reaches its edge).
			GameObject block = Make("Block" + i, null, Parked, V(12, 1, 12));
			GameObject tile = Box("Tile", block.transform, default, V(1, 3, 1), 10);
			tile.tag = "Tile";
			// A flipper stopped beside the path lands on it within 0.5 s, before the ball arrives.
			tile.AddComponent<FlipTile>().flipDuration = 0.5f;
			Visual("Arrow", tile.transform, default, null, false);
			Visual("Highlight", tile.transform);
			GameObject holder = Box("CrystalHolder", block.transform, V(0, 1.5f, 0), V(1 / 12f, 1, 1 / 12f), 8, true);
			holder.GetComponent<MeshRenderer>().enabled = false;
			holder.GetComponent<BoxCollider>().size = V(2, 2, 2);
			Make("Sparkle", holder.transform, default, null, false);
			Visual("Crystal", holder.transform).GetComponent<MeshRenderer>().enabled = false;
			game.objectPool.Add(block.transform);
		}
	}

	// ---- scene 3: car mode ----

	static void CarScene()
	{
		PlayOverlay();
		GameObject ball = Make("ZeBall", null, V(0, 3, -12));
		ball.layer = 11;
		ball.AddComponent<Rigidbody>();
		ball.AddComponent<BoxCollider>().size = V(2, 3, 2);
		BallScript_CarMode script = ball.AddComponent<BallScript_CarMode>();
		for (int i = 0; i < 13; i++)
			script.prefabs.Add(EngineHost.MakePrefab(CarModel("CarModel" + i)));
		// Child 0: the camera anchor (the mode pulls the camera onto it, so it holds the offset);
		// child 1: the body (crash particle, shadow, chassis with the shaken mesh and the headlights
		// that a fall, with the anchor detached, switches off); the car model is added as child 2.
		Decor(MainCamera(Make("CameraAnchor", ball.transform, CameraOffset).transform, Vector3.zero));
		Transform body = Make("Body", ball.transform).transform;
		Make("CrashParticle", body, default, null, false);
		Make("Shadow", body);
		Transform chassis = Make("Chassis", body).transform;
		Visual("PlayerMesh", chassis);
		Visual("Beams", Make("Headlights", chassis).transform);

		GameObject marker = Make("Marker", null, V(0, 0, 12));
		Visual("MarkerSmall", marker.transform, default, V(2.8f, 3.1f, 11.9f));
		Visual("MarkerLarge", marker.transform, default, V(12, 3.1f, 12));
		Box("StartPlatform", null, V(0, 0, -43), V(12, 3, 74), 10);

		GameObject manager = Make("GameManager", null);
		CarMode game = manager.AddComponent<CarMode>();
		// Slow enough that the slow turn slides keep the car in view of the stop zone.
		game.speed = 1;
		CarManager cars = manager.AddComponent<CarManager>();
		for (int i = 0; i < 20; i++)
		{
			// Road block: solid ground; child 2 the puncher that knocks cars while it moves. Its own
			// cars ride 4 off the centre along the slide axis, clear of the puncher (1.5 that way,
			// 3.4 across, which suits the x slides of the forward road).
			GameObject block = Visual("Block" + i, null, i == 0 ? Vector3.zero : Parked);
			block.layer = 10;
			block.tag = "Tile";
			block.AddComponent<BoxCollider>().size = V(12, 3, 12);
			block.AddComponent<TheGag>();
			Visual("Stripes", block.transform);
			Visual("Kerb", block.transform);
			GameObject puncher = Make("Puncher", block.transform, V(0, 3, 0));
			BoxCollider p = puncher.AddComponent<BoxCollider>();
			p.size = V(3, 3, 6.8f);
			p.isTrigger = true;
			game.objectPool.Add(block.transform);
		}
		for (int i = 0; i < 6; i++)
			game.crystalPool.Add(CrystalObject());
		// Enough cars that none is reused within the 10 s after which CarManager resets it.
		for (int i = 0; i < 24; i++)
			cars.cars.Add(TrafficCar(i));
	}

	/// <summary>
	/// A skin prefab for the player's car: child 2, its child 0, holds the two textured meshes.
	/// </summary>
	static GameObject CarModel(string name)
	{
		GameObject root = Make(name, null);
		Make("Wheels", root.transform);
		Make("Lights", root.transform);
		Transform shell = Make("Shell", Make("Model", root.transform).transform).transform;
		Visual("Paint", shell);
		Visual("Windows", shell);
		return root;
	}

	/// <summary>
	/// A traffic car: a 1x2x1 trigger on layer 9 (clear of a centred player 4 to the side),
	/// children 0 crash particle, 1 ground sensor in front, 2 mesh, 3 shadow holder.
	/// </summary>
	static Transform TrafficCar(int i)
	{
		GameObject car = Make("Car" + i, null, V(0, -1000, 0));
		car.layer = 9;
		BoxCollider box = car.AddComponent<BoxCollider>();
		box.size = V(1, 2, 1);
		box.isTrigger = true;
		car.AddComponent<Rigidbody>().isKinematic = true;
		Car c = car.AddComponent<Car>();
		c.speed = 30;
		c.carType = i == 3 ? Car.CarType.Ambulance : i == 7 ? Car.CarType.Police : Car.CarType.Normal;
		Make("CrashParticle", car.transform, default, null, false);
		Make("Sensor", car.transform, V(0, -0.5f, 1.5f));
		Visual("CarMesh", car.transform, default, V(2, 2, 2));
		Make("Shadow", Make("ShadowHolder", car.transform).transform);
		return car.transform;
	}
}
