using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent singleton that fills the end screen's unlock slider and unlocks a random ball or car
/// skin for crystals. Skin 0 of each is owned from the start; the others are owned once
/// "OwnedBall" + i or "OwnedCar" + i is 1 in PlayerPrefs.
/// </summary>
public class UnlockManager : MonoBehaviour
{
	public static UnlockManager singleton;

	// The end screen's unlock slider, set by the scene.
	public Slider slider;

	// The threshold of GUIScript.TimeForUnlock.
	const int price = 100;
	// The last skins that BallScriptRework.LoadTexture and BallScript_CarMode.LoadCar load.
	const int lastBall = 53;
	const int lastCar = 35;

	void Awake()
	{
		if (!singleton)
		{
			singleton = this;
		}
		else
			DestroyObject(gameObject);
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Shows the slider filled by the saved crystals toward the price.
	/// </summary>
	public void ShowSlider()
	{
		slider.gameObject.SetActive(true);
		slider.minValue = 0;
		slider.maxValue = price;
		slider.value = PlayerPrefs.GetInt("CrystalScore");
	}

	public void HideSlider()
	{
		slider.gameObject.SetActive(false);
	}

	public bool UnlockPossible(int crystals)
	{
		return crystals >= price && LockedSkins("OwnedBall", lastBall).Count + LockedSkins("OwnedCar", lastCar).Count > 0;
	}

	/// <summary>
	/// Unlocks and selects a random locked skin, then takes the price and saves the crystals.
	/// </summary>
	public void UnlockRandomItem(int crystals)
	{
		if (!UnlockPossible(crystals))
		{
			return;
		}

		List<int> balls = LockedSkins("OwnedBall", lastBall);
		List<int> cars = LockedSkins("OwnedCar", lastCar);
		int pick = Random.Range(0, balls.Count + cars.Count);
		if (pick < balls.Count)
		{
			PlayerPrefs.SetInt("OwnedBall" + balls[pick], 1);
			PlayerPrefs.SetInt("SelectedBall", balls[pick]);
		}
		else
		{
			PlayerPrefs.SetInt("OwnedCar" + cars[pick - balls.Count], 1);
			PlayerPrefs.SetInt("SelectedCar", cars[pick - balls.Count]);
		}

		GUIScript.instance.AddCrystal(-price);
		GUIScript.instance.SaveCrystalsToPlayerPrefs();
		HideSlider();
	}

	/// <summary>
	/// The skins 1 to last whose ownership key is not 1.
	/// </summary>
	List<int> LockedSkins(string key, int last)
	{
		List<int> locked = new List<int>();
		for (int i = 1; i <= last; i++)
		{
			if (PlayerPrefs.GetInt(key + i) != 1)
			{
				locked.Add(i);
			}
		}
		return locked;
	}
}
