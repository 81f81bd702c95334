/*
 * Drives a menu button that gates one of three game modes behind a PlayerPrefs flag whose key
 * Awake picks from mode. Awake also shows the locked or unlocked sprite, hiding the first two
 * children when already unlocked. OnClickMain starts the mode only when the flag is 1.
 * OnClickUnlock either spends crystals or shows a rewarded video. If no video is ready, it sets
 * delay and Update waits for one before unlocking.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnlockScript : MonoBehaviour
{
	public Sprite lockedTexture;

	public Sprite unlockedTexture;

	private Sprite sprite;

	private GameObject myUnlockCoin;

	private GameObject myUnlockVideo;

	public Mode mode;

	public int price;

	private bool locked;

	public GameObject loadingScreen;

	private bool delay;

	private string unlockedKey;

	private void Awake()
	{
		// The first two children are the unlock controls; they are always shown or hidden
		// together.
		myUnlockCoin = transform.GetChild(0).gameObject;
		myUnlockVideo = transform.GetChild(1).gameObject;
		switch (mode)
		{
		case Mode.Normal:
			unlockedKey = "NormalUnlocked";
			// A missing key or 0 counts as locked; writing 0 creates the key so later reads agree.
			if (!PlayerPrefs.HasKey("NormalUnlocked") || PlayerPrefs.GetInt("NormalUnlocked") == 0)
			{
				PlayerPrefs.SetInt("NormalUnlocked", 0);
				sprite = lockedTexture;
			}
			else
			{
				sprite = unlockedTexture;
				myUnlockCoin.SetActive(false);
				myUnlockVideo.SetActive(false);
			}
			break;
		case Mode.Car:
			unlockedKey = "CarUnlocked";
			if (!PlayerPrefs.HasKey("CarUnlocked") || PlayerPrefs.GetInt("CarUnlocked") == 0)
			{
				PlayerPrefs.SetInt("CarUnlocked", 0);
				sprite = lockedTexture;
			}
			else
			{
				sprite = unlockedTexture;
				myUnlockCoin.SetActive(false);
				myUnlockVideo.SetActive(false);
			}
			break;
		case Mode.Tilt:
			unlockedKey = "TiltUnlocked";
			if (!PlayerPrefs.HasKey("TiltUnlocked") || PlayerPrefs.GetInt("TiltUnlocked") == 0)
			{
				PlayerPrefs.SetInt("TiltUnlocked", 0);
				sprite = lockedTexture;
			}
			else
			{
				sprite = unlockedTexture;
				myUnlockCoin.SetActive(false);
				myUnlockVideo.SetActive(false);
			}
			break;
		}
		GetComponent<Image>().sprite = sprite;
	}

	public void OnClickMain()
	{
		switch (mode)
		{
		case Mode.Normal:
			// Only a flag of 1 starts play; StartGameMode receives 1 for Normal, 3 for Car and 2
			// for Tilt, not the enum values.
			if (PlayerPrefs.GetInt("NormalUnlocked") == 1)
			{
				PlayerPrefs.SetInt("NormalPlayed", 1);
				GameObject.Find("Controller").GetComponent<MainMenu>().StartGameMode(1);
			}
			break;
		case Mode.Car:
			if (PlayerPrefs.GetInt("CarUnlocked") == 1)
			{
				PlayerPrefs.SetInt("CarPlayed", 1);
				GameObject.Find("Controller").GetComponent<MainMenu>().StartGameMode(3);
			}
			break;
		case Mode.Tilt:
			if (PlayerPrefs.GetInt("TiltUnlocked") == 1)
			{
				PlayerPrefs.SetInt("TiltPlayed", 1);
				GameObject.Find("Controller").GetComponent<MainMenu>().StartGameMode(2);
			}
			break;
		}
	}

	public void OnClickUnlock(bool crystal)
	{
		bool unlocked = false;
		switch (mode)
		{
		case Mode.Normal:
			if (crystal)
			{
				// Buying needs CrystalScore of at least price: with score 40 and price 50 it
				// returns with nothing changed, while 50 unlocks.
				if (PlayerPrefs.GetInt("CrystalScore") < price)
				{
					return;
				}
				PlayerPrefs.SetInt("NormalUnlocked", 1);
				unlocked = true;
			}
			else
			{
				// With no video ready the unlock is deferred to Update through delay instead of
				// being dropped.
				if (!AdManager.singleton.IsVideoAvailable())
				{
					AdManager.singleton.FetchVideo();
					delay = true;
					return;
				}
				AdManager.singleton.ShowVideo(true);
				PlayerPrefs.SetInt("NormalUnlocked", 1);
				unlocked = true;
			}
			break;
		case Mode.Car:
			if (crystal)
			{
				if (PlayerPrefs.GetInt("CrystalScore") < price)
				{
					return;
				}
				PlayerPrefs.SetInt("CarUnlocked", 1);
				unlocked = true;
			}
			else
			{
				if (!AdManager.singleton.IsVideoAvailable())
				{
					AdManager.singleton.FetchVideo();
					delay = true;
					return;
				}
				AdManager.singleton.ShowVideo(true);
				PlayerPrefs.SetInt("CarUnlocked", 1);
				unlocked = true;
			}
			break;
		case Mode.Tilt:
			if (crystal)
			{
				if (PlayerPrefs.GetInt("CrystalScore") < price)
				{
					return;
				}
				PlayerPrefs.SetInt("TiltUnlocked", 1);
				unlocked = true;
			}
			else
			{
				if (!AdManager.singleton.IsVideoAvailable())
				{
					AdManager.singleton.FetchVideo();
					delay = true;
					return;
				}
				PlayerPrefs.SetInt("TiltUnlocked", 1);
				AdManager.singleton.ShowVideo(true);
				unlocked = true;
			}
			break;
		}
		if (!unlocked)
		{
			return;
		}
		if (crystal)
		{
			// The price is deducted and saved, then the crystal display refreshes; the sprite
			// swaps at once here, while the video path waits in ChangeImage.
			GUIScript.instance.AddCrystal(-price);
			GUIScript.instance.SaveCrystalsToPlayerPrefs();
			GameObject.Find("Crystal_Score").GetComponent<GetCrystalUI>().UpdateMe();
			AudioManager.PlayClip(AudioManager.AudioClips.VideoWatched);
			GetComponent<Image>().sprite = unlockedTexture;
			myUnlockCoin.SetActive(false);
			myUnlockVideo.SetActive(false);
		}
		else
		{
			AdManager.singleton.FetchVideo();
			StartCoroutine(ChangeImage());
		}
	}

	private void Update()
	{
		if (delay)
		{
			// Polled every frame while delay is set, keeping the loading screen visible until a
			// video can be shown.
			if (!loadingScreen.activeSelf)
			{
				loadingScreen.SetActive(true);
			}
			if (AdManager.singleton.IsVideoAvailable())
			{
				loadingScreen.SetActive(false);
				AdManager.singleton.ShowVideo(true);
				AdManager.singleton.FetchVideo();
				// unlockedKey was set in Awake, so this writes the key for this button's mode.
				PlayerPrefs.SetInt(unlockedKey, 1);
				delay = false;
				StartCoroutine(ChangeImage());
			}
		}
	}

	private System.Collections.IEnumerator ChangeImage()
	{
		yield return new WaitForSeconds(0.25f);
		GetComponent<Image>().sprite = unlockedTexture;
		myUnlockCoin.SetActive(false);
		myUnlockVideo.SetActive(false);
		AudioManager.PlayClip(AudioManager.AudioClips.VideoWatched);
	}

	public enum Mode
	{
		Normal = 0,
		Car = 1,
		Tilt = 2
	}
}
