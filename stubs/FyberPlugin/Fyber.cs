// Stand-in for the Fyber ad network SDK: a banner, interstitials and rewarded videos, with only
// the calls AdManager makes. Nothing is drawn or paid; each ad shown prints one line.
using UnityEngine;

namespace FyberPlugin
{
	/// <summary>
	/// One ad network session. A requested video is ready some frames later; showing it uses it up.
	/// </summary>
	public class Fyber
	{
		// About half a second at 60 frames a second, so a wait for a video can be seen.
		const int VideoReadyAfterFrames = 30;

		bool bannerShown;
		bool videoRequested;
		int videoReadyFrame;

		public void ShowBanner()
		{
			if (bannerShown)
			{
				return;
			}
			bannerShown = true;
			Debug.Log("Ad: banner shown");
		}

		public void HideBanner()
		{
			if (!bannerShown)
			{
				return;
			}
			bannerShown = false;
			Debug.Log("Ad: banner hidden");
		}

		/// <summary>
		/// Loads a new ad into the banner while it is shown.
		/// </summary>
		public void RefreshBanner()
		{
			if (bannerShown)
			{
				Debug.Log("Ad: banner refreshed");
			}
		}

		public void ShowInterstitial()
		{
			Debug.Log("Ad: interstitial shown");
		}

		/// <summary>
		/// Asks for a rewarded video, unless one is already asked for or ready.
		/// </summary>
		public void RequestVideo()
		{
			if (videoRequested)
			{
				return;
			}
			videoRequested = true;
			videoReadyFrame = Time.frameCount + VideoReadyAfterFrames;
		}

		public bool IsVideoAvailable()
		{
			return videoRequested && Time.frameCount >= videoReadyFrame;
		}

		/// <summary>
		/// Shows the ready video and uses it up; returns false when none is ready.
		/// </summary>
		public bool ShowVideo()
		{
			if (!IsVideoAvailable())
			{
				return false;
			}
			videoRequested = false;
			Debug.Log("Ad: rewarded video shown");
			return true;
		}
	}
}
