using FyberPlugin;
using UnityEngine;

/// <summary>
/// Persistent singleton that shows the banner, interstitials and rewarded videos through the ad
/// network and counts refreshes, game overs and gifts for the session.
/// </summary>
public class AdManager : MonoBehaviour
{
	public static AdManager singleton;

	Fyber fyber = new Fyber();

	int refreshCounter;
	int gameOverCounter;
	int giftCounter;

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

	void Start()
	{
		// Instructions hides the banner only while they are open, so it is up the rest of the time.
		ShowBanner();
		// GUIScript offers a video on an end screen only when one is already ready and never asks
		// for one itself, so one is requested now and another after each video shown.
		FetchVideo();
	}

	public void ShowBanner()
	{
		fyber.ShowBanner();
	}

	public void HideBanner()
	{
		fyber.HideBanner();
	}

	public void RefreshBanner()
	{
		fyber.RefreshBanner();
	}

	public void ShowInterstitial()
	{
		fyber.ShowInterstitial();
	}

	public bool IsVideoAvailable()
	{
		return fyber.IsVideoAvailable();
	}

	/// <summary>
	/// Requests a rewarded video; it is ready some frames later.
	/// </summary>
	public void FetchVideo()
	{
		fyber.RequestVideo();
	}

	/// <summary>
	/// Shows the ready video when value is true (every caller passes true), then requests the next.
	/// </summary>
	public void ShowVideo(bool value)
	{
		if (value && fyber.ShowVideo())
		{
			FetchVideo();
		}
	}

	public void IncreaseRefreshCounter()
	{
		refreshCounter++;
	}

	public int GetRefreshCounter()
	{
		return refreshCounter;
	}

	public void ResetRefreshCounter()
	{
		refreshCounter = 0;
	}

	public void IncreaseGameOverCounter()
	{
		gameOverCounter++;
	}

	public int GetGameOverCounter()
	{
		return gameOverCounter;
	}

	public void IncreaseGiftCounter()
	{
		giftCounter++;
	}

	public int GetGiftCounter()
	{
		return giftCounter;
	}

	public void ResetGiftCounter()
	{
		giftCounter = 0;
	}

	public void DecreaseGiftCounter()
	{
		giftCounter--;
	}

	/// <summary>
	/// True until GUIScript has stored "GiftFirstTime" = 1 with the first gift.
	/// </summary>
	public bool GiftFirstTime()
	{
		return PlayerPrefs.GetInt("GiftFirstTime") != 1;
	}
}
