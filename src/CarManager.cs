/*
 * Runs a fixed set of car Transforms as a reusable pool. The set is shuffled once at start and
 * then handed out in turn, wrapping around. Cars are placed 4 units to one side of a road block
 * and queued until StartCar launches the oldest one. Cars spawned behind the player launch at
 * once. After 10 seconds, each launched car's Car component is reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CarManager : MonoBehaviour {

	private int carListIndex;
	/// <summary>
	/// Holds the direction from the latest SpawnCar or SpawnTutorialCar call, and StartCar uses it
	/// for whichever queued car it launches.
	/// </summary>
	private int moveDirection;

	public List<Transform> cars = new List<Transform>();
	private List<Transform> carOrder = new List<Transform>();

	// Use this for initialization
	void Start () {
		ShuffleCarList();
	}

	private void ShuffleCarList () {
		// Swaps each slot with a random slot at or after it (Random.Range excludes the upper
		// bound), so every ordering is equally likely.
		for (int i = 0; i < cars.Count; i++)
		{
			Transform t = cars[i];
			
			// NOTE: The second operand, cars.Count,
			// is more elegant than "hardcoding" the value.
			int r = Random.Range(i, cars.Count);
			cars[i] = cars[r];
			cars[r] = t;
		}
	}

	/// <summary>
	/// Assumes cars is non-empty. The index wraps, so with 3 cars the indices run 0, 1, 2, 0 and a
	/// car is reused without checking whether it is still driving.
	/// </summary>
	private Transform GetCarFromList () {
		Transform t = cars[carListIndex];
		carListIndex++;
		if (carListIndex == cars.Count)
			carListIndex = 0;
		return t;
	}

	public void SpawnCar (Transform block, int direction) {
		moveDirection = direction;
		
		int position = 0;
		int i = Random.Range(0, 2);
		if (i == 0)
			position = 4;
		else
			position = -4;

		Transform car = GetCarFromList();
		car.parent = block;

		// Direction 1 offsets the car along x; any other direction offsets it along z. In both
		// cases it is raised 3 units above the block.
		if (direction == 1) {
			car.position = new Vector3(block.position.x - position, block.position.y + 3, block.position.z);	
			car.rotation = Quaternion.Euler(Vector3.zero);
			car.GetChild(2).localRotation = Quaternion.Euler(Vector3.zero);
		}
		else {
			int yRot = 0;
			if (direction == -2)
				yRot = -90;
			else
				yRot = 90;

			car.position = new Vector3(block.position.x, block.position.y + 3, block.position.z - position);	
			car.rotation = Quaternion.Euler(0, yRot, 0);
			car.GetChild(2).localRotation = Quaternion.Euler(Vector3.zero);
		}
		carOrder.Add (car);
	}

	public void SpawnCarBehind (Transform player, int direction, bool rowdy) {
		int position = 0;
		// A rowdy car keeps position 0, so it sits directly behind the player rather than 4 units
		// to the side.
		if (!rowdy) {	
			int i = Random.Range(0, 2);
			if (i == 0)
				position = 4;
			else
				position = -4;
		}

		Transform car = GetCarFromList();

		if (direction == 1) {
			car.position = new Vector3(player.position.x - position, player.position.y, player.position.z - 36);	
			car.rotation = Quaternion.Euler(0, -180, 0);
			car.GetChild(2).localRotation = Quaternion.Euler(Vector3.zero);
		}
		else {
			int yRot = 0;
			int zPos = 0;
			if (direction == -2) {
				yRot = 90;
				zPos = -36;
			}
			else {
				yRot = -90;
				zPos = 36;
			}

			// The car is 36 units behind along x. For direction -2 with the player at x=10, x = 10
			// - (-36) = 46.
			car.position = new Vector3(player.position.x - zPos, player.position.y, player.position.z - position);	
			car.rotation = Quaternion.Euler(0, yRot, 0);
			car.GetChild(2).localRotation = Quaternion.Euler(Vector3.zero);
		}

		Car c = car.GetComponent<Car>();
		c.StartCar(direction, true, rowdy);
		StartCoroutine(ReturnCarToPool(car));
	}

	public void SpawnTutorialCar (Transform block, int direction, bool fromRight) {
		moveDirection = direction;
		
		int position = 0;
		if (fromRight)
			position = 4;
		else
			position = -4;

		Transform car = GetCarFromList();
		car.parent = block;
		
		if (direction == 1) {
			car.position = new Vector3(block.position.x - position, block.position.y + 3, block.position.z);	
			car.rotation = Quaternion.Euler(Vector3.zero);
			car.GetChild(2).localRotation = Quaternion.Euler(Vector3.zero);
		}
		else {
			int yRot = 0;
			if (direction == -2)
				yRot = -90;
			else {
				// For directions other than 1 and -2, the side is mirrored, so fromRight still
				// means the same side relative to the car's heading.
				position *= -1;
				yRot = 90;
			}

			car.position = new Vector3(block.position.x, block.position.y + 3, block.position.z - position);	
			car.rotation = Quaternion.Euler(0, yRot, 0);
			car.GetChild(2).localRotation = Quaternion.Euler(Vector3.zero);
		}
		carOrder.Add (car);
	}

	public void StartCar () {
		// Launches queued cars first-in, first-out and does nothing when the queue is empty.
		if (carOrder.Count == 0)
			return;
		Car c = carOrder[0].GetComponent<Car>();
		c.StartCar(moveDirection, false, false);
		StartCoroutine(ReturnCarToPool(carOrder[0]));
		carOrder.Remove(carOrder[0]);
	}

	IEnumerator ReturnCarToPool (Transform car) {
		yield return new WaitForSeconds (10);
		Car carScript = car.GetComponent<Car>();
		carScript.Reset();
	}
}
