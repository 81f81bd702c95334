// Tests of car mode: stops and misses, traffic, knocks and crashes, and its difficulty
// steps.
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Xunit;

public class CarModeTests : GameTest
{
	static Transform Marker => GameObject.Find("Marker").transform;

	/// <summary>
	/// Holds the block at an offset from the marker and taps.
	/// </summary>
	static void StopAt(Transform block, Vector3 offset)
	{
		block.DOPause();
		block.position = Marker.position + offset;
		EngineHost.Tap();
		EngineHost.Frame(Frame);
	}

	/// <summary>
	/// A player who taps as each block passes the marker scores every stop; the car turns
	/// with the road, the cars on stopped blocks drive off and some fall where the road ends; a
	/// missing tap ends the run.
	/// </summary>
	[Fact]
	public void TapsStopTheRoadTheCarTurnsAndTrafficDrivesOff()
	{
		UnityEngine.Random.InitState(2);
		StartMode("Car");
		Transform ball = GameObject.Find("ZeBall").transform;
		Transform firstCar = null;
		for (int stops = 1; stops <= 12; stops++)
		{
			Transform block = FrontBlock<CarMode>("blockOrder");
			if (firstCar == null)
				firstCar = block.GetComponentInChildren<Car>().transform;
			// Fine frames near the marker, as a quick player's timing.
			for (int f = 0; f < 3000 && Vector3.Distance(block.position, Marker.position) > 0.4f; f++)
				EngineHost.Frame(Vector3.Distance(block.position, Marker.position) < 3 ? Frame / 10 : Frame);
			EngineHost.Tap();
			EngineHost.Frame(Frame / 10);
			Assert.Equal(stops.ToString(), TextOf("Count"));
		}
		Assert.NotEqual(0f, ball.position.x);
		Assert.Null(firstCar.parent);
		Assert.True(firstCar.position.z < 0);
		List<Transform> cars = GameObject.Find("GameManager").GetComponent<CarManager>().cars;
		Assert.Contains(cars, car => car.position.y < 0 && car.position.y > -600);

		EngineHost.Run(4);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("12", TextOf("Score"));
	}

	/// <summary>
	/// A stop counts up to 6 off the marker across the road and up to the block's width
	/// (12) away; beyond either the run ends.
	/// </summary>
	[Fact]
	public void StopMissesMoreThanSixOffOrBeyondTheWidth()
	{
		StartMode("Car");
		foreach ((Vector3 hit, Vector3 miss) in new[] { (new Vector3(5.9f, 0, 0), new Vector3(-6.1f, 0, 0)), (new Vector3(0, 0, 11.5f), new Vector3(0, 0, 12.5f)) })
		{
			StopAt(FrontBlock<CarMode>("blockOrder"), hit);
			Assert.Equal("1", TextOf("Count"));
			StopAt(FrontBlock<CarMode>("blockOrder"), miss);
			Assert.Equal("1", TextOf("Count"));
			EngineHost.Run(4);
			Assert.NotNull(GameObject.Find("GameOver"));
			Assert.Equal("1", TextOf("Score"));
			Press("TryAgain");
			EngineHost.Frame(Frame);
		}
	}

	/// <summary>
	/// A moving block's puncher (layer 12) knocks a car off the road, to be parked below it;
	/// a stopped block's does not.
	/// </summary>
	[Fact]
	public void MovingBlockKnocksACarAwayAndAStoppedOneDoesNot()
	{
		StartMode("Car");
		Transform first = FrontBlock<CarMode>("blockOrder");
		Transform car = first.GetComponentInChildren<Car>().transform;
		StopAt(first, Vector3.zero);
		// The car now drives off; it is held just ahead of the next block on its way in.
		Transform block = FrontBlock<CarMode>("blockOrder");
		car.DOPause();
		car.position = block.position + new Vector3(Mathf.Sign(Marker.position.x - block.position.x) * 3, 3, 0);
		Vector3 start = car.position;
		EngineHost.Heard.Clear();
		EngineHost.Run(0.5f);
		Assert.Contains("Crash", EngineHost.Heard);
		Assert.True(Vector3.Distance(car.position, start) > 20);
		// Once thrown the car is parked below the road, and it stays there.
		EngineHost.Run(5);
		Assert.Equal(new Vector3(0, -1000, 0), car.position);
		EngineHost.Run(3);
		Assert.Equal(new Vector3(0, -1000, 0), car.position);

		// An idle car of the pool, set down on the stopped block's puncher.
		List<Transform> cars = GameObject.Find("GameManager").GetComponent<CarManager>().cars;
		car = cars[cars.Count - 1];
		car.position = first.position + new Vector3(0, 3, 0);
		start = car.position;
		EngineHost.Heard.Clear();
		EngineHost.Run(0.3f);
		Assert.DoesNotContain("Crash", EngineHost.Heard);
		Assert.Equal(start, car.position);
	}

	/// <summary>
	/// A block stopped with its car in the player's lane sends that car into the player: the
	/// crash (layer 9) ends the run, and a crash after a miss does not end it again.
	/// </summary>
	[Fact]
	public void CrashWithACarEndsTheRun()
	{
		StartMode("Car");
		Transform ball = GameObject.Find("ZeBall").transform;
		Transform block = FrontBlock<CarMode>("blockOrder");
		Transform car = block.GetComponentInChildren<Car>().transform;
		StopAt(block, new Vector3(-car.localPosition.x, 0, 0));
		Assert.Equal(ball.position.x, car.position.x);
		GameObject crash = ball.GetChild(1).GetChild(0).gameObject;
		for (int f = 0; f < 300 && !crash.activeSelf; f++)
			EngineHost.Frame(Frame);
		Assert.True(crash.activeSelf);
		Assert.Contains("Crash", EngineHost.Heard);
		Assert.Null(GameObject.Find("PauseButton"));
		EngineHost.Run(1.5f);
		Assert.NotNull(GameObject.Find("GameOver"));
		Assert.Equal("1", TextOf("Score"));

		// After a miss a car that reaches the ball crashes it, but the run ends only once.
		EngineHost.Run(2);
		Press("TryAgain");
		EngineHost.Frame(Frame);
		StopAt(FrontBlock<CarMode>("blockOrder"), new Vector3(-6.5f, 0, 0));
		ball = GameObject.Find("ZeBall").transform;
		List<Transform> cars = GameObject.Find("GameManager").GetComponent<CarManager>().cars;
		cars[cars.Count - 1].position = ball.position;
		EngineHost.Run(3);
		Assert.True(ball.GetChild(1).GetChild(0).gameObject.activeSelf);
		Assert.Equal(2, AdManager.singleton.GetGameOverCounter());
	}

	/// <summary>
	/// The time scale rises from 0.6 by 8.5% below 0.8, by 0.75% up to 1 and by 0.5% above,
	/// and stops once it reaches 1.2.
	/// </summary>
	[Fact]
	public void DifficultyStepsUpToOnePointTwo()
	{
		List<float> steps = Steps(0.6f, 1.2f, t => t < 0.8f ? 0.085f : t < 1 ? 0.0075f : 0.005f);
		StartMode("Car");
		// No tap: the run ends at once, and the steps go on to the cap (the end stops only the spawning).
		Assert.Equal(steps, TimeScalesSeen(800, 0.1f));
	}
}
