/*
 * Runs the in-game score display and the game-over screen as one object kept across scene loads.
 * It tracks the round score and the crystal count. On each scene load it clears its flags, hides
 * the reward buttons and switches between the menu layout (scene 0) and the play layout. When a
 * round ends, ShowEndScreen either schedules a rate dialogue or starts Show. Show saves the
 * highscore, posts the score and reads AdManager's counters to choose interstitials, a rewarded
 * video, a gift or an unlock offer. Crystals are held in a field and written to the CrystalScore
 * key at scene load, on highscore save and after each reward.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FyberPlugin;
using UnityEngine.UI;
using System.Collections;

public class GUIScript : MonoBehaviour 
{
	/// <summary>
	/// The first GUIScript to wake; any later copy destroys itself in Awake.
	/// </summary>
	public static GUIScript instance;
	private int count;
	public Text countText;
	public GameObject gameOver;
	public Text gameOverScoreText;
	public Text gameOverHighscoreText;
	public Text crystalScoreText;
	private int highScore;
	private int crystalScore;
	public GameObject pauseButton;

	public GameObject UnlockButton;
	public GameObject VideoButton;

	public GameObject UnlockCircle;
	public GameObject VideoCircle;

	GameObject like;
	GameObject ranking;
	GameObject userButtons;
	GameObject navButtons;

	/// <summary>
	/// Set once DelayUI has run for the current end screen, so a second offer in the same round
	/// does not start another hide; cleared on scene load.
	/// </summary>
	bool delayedUI;

	/// <summary>
	/// True while the end screen or pause is up, which is when Update lets Escape go to the main
	/// menu; cleared on scene load and on unpause.
	/// </summary>
	bool showed;

	private float currentTimeScale = 1f; //variable for recalling current timescale after pausing

	public Sprite videoWatchedTexture;
	public Sprite videoSprite;
    public Sprite giftSprite;
    public Sprite gift10;
    public Sprite gift15;
    public Sprite gift20;

	/// <summary>
	/// True while the video button shows a gift, so ClickVideo hands the click to ClickGift.
	/// </summary>
	bool gift;
	/// <summary>
	/// Set when the unlock offer appears; ShowVideo and ShowGift then skip their sound, because
	/// ShowUnlock runs first in Show and has already played it.
	/// </summary>
	bool unlock;

	public GameObject normalTutorialScreen;
	public GameObject carTutorialScreen;
	public GameObject tiltTutorialScreen;
	public GameObject easyTutorialScreen;
	public GameObject tutorialEndButton;

	public GameObject image;
	public GameObject pause;
	public GameObject crystalGroup;
    void Awake ()
	{	
		if (!instance) 
		{
			instance = this;
		} 
		else 
		{
			// Destroy takes effect at the end of the frame, so the rest of Awake still runs on the
			// copy being removed.
			DestroyObject (this.gameObject);
		}

		DontDestroyOnLoad (this.gameObject);

		// GameObject.Find sees only active objects, so these must be active when this object first
		// wakes; they are not looked up again later.
		userButtons = GameObject.Find ("UserButtons");
		navButtons = GameObject.Find ("NavigationMoves");
		
		// Loaded once; from here on the field is the working value, and SaveCrystalsToPlayerPrefs
		// writes it out.
		crystalScore = PlayerPrefs.GetInt ("CrystalScore");
		like = GameObject.Find ("Like");
		ranking = GameObject.Find ("Rankings");
	}

	void OnEnable ()
	{
		// Only the kept instance follows scene loads, so a copy on its way out saves nothing.
		if (instance == this)
		{
			SceneManager.sceneLoaded += OnLevelFinishedLoading;
		}
	}

	/// <summary>
	/// Removing a handler that was never added is harmless, so a copy that never subscribed can
	/// still run this.
	/// </summary>
	void OnDisable ()
	{
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}

	void OnLevelFinishedLoading (Scene scene, LoadSceneMode mode) 
	{
		// A gift offer still unclaimed when the scene changes resets AdManager's gift counter.
		if (gift) 
		{
			AdManager.singleton.ResetGiftCounter ();
		}

		delayedUI = false;
		showed = false;
		unlock = false;
		gift = false;
		HideVideo ();
		HideUnlock ();

		// GetInt already returns 0 for a missing key, so these blocks only create the keys with
		// that value.
		if (!PlayerPrefs.HasKey ("UnlockTime")) 
		{
			PlayerPrefs.SetInt ("UnlockTime", 0);
		}

		if (!PlayerPrefs.HasKey ("RateDialogueShown")) 
		{
			PlayerPrefs.SetInt ("RateDialogueShown", 0);
		}

		if (!PlayerPrefs.HasKey ("RateDialogueRoundsPlayed")) 
		{
			PlayerPrefs.SetInt ("RateDialogueRoundsPlayed", 0);
		}
			
		// Saves before the display refreshes, so crystals earned in the last round persist through
		// the load.
		SaveCrystalsToPlayerPrefs ();
		UnlockManager.singleton.HideSlider ();
		UpdateCrystalScoreGUI ();

		// Scene 0 is the main menu: the game-over screen and the first child object are hidden,
		// and the crystal text is read from the stored value.
		if (scene.buildIndex == 0)
		{
            crystalScoreText.text = GetCurrentCrystalScore ().ToString();
			gameOver.SetActive (false);
			transform.GetChild (0).gameObject.SetActive (false);
		} 
		else 
		{
			if (gameOver.activeSelf) 
			{
				gameOver.SetActive (false);
			}

			if (pause.activeSelf) 
			{
				pause.SetActive (false);
			}

			ranking.SetActive (false);
			like.SetActive (false);
			countText.gameObject.SetActive (true);
			pauseButton.SetActive (true);
			// Turning image off and on again re-runs OnDisable and OnEnable on its components.
			image.SetActive (false);
			image.SetActive (true);

			countText.text = "0";
			count = 0;

			transform.GetChild (0).gameObject.SetActive (true);
		}
	}
		
	/// <summary>
	/// Wipes every saved key, including highscores, tutorial flags and rate-dialogue counters, and
	/// zeroes the crystal field so the next save does not write the old count back.
	/// </summary>
	public void DelPlayerPrefs()
	{
		PlayerPrefs.DeleteAll ();
		crystalScore = 0;
	}

	public void DisableHeader()
	{
		like.SetActive (false);
		ranking.SetActive (false);
		crystalGroup.SetActive (false);
	}

	public void EnableHeader()
	{
		crystalGroup.SetActive (true);
		like.SetActive (true);
		ranking.SetActive (true);

	}

	public void DisableImage()
	{
		image.SetActive (false);
	}

	public void EnableImage()
	{
		image.SetActive (true);
	}

	public void DisableEndScreen()
	{
		userButtons.SetActive (false);
		like.gameObject.SetActive (false);
		ranking.gameObject.SetActive (false);
		gameOver.gameObject.SetActive (false);
	}

	public void EnableEndScreen()
	{
		userButtons.SetActive (true);
		like.gameObject.SetActive (true);
		ranking.gameObject.SetActive (true);
		gameOver.gameObject.SetActive (true);
	}

	void Update () 
	{
		// Escape works only while showed is set, so it cannot leave a round that is still running.
		if (showed)
		{
			if (Input.GetKey (KeyCode.Escape)) 
			{
				// An open instruction screen is closed first, so it does not stay up over the menu.
				Instructions.instance.HideOpenInstructions ();
				LoadMainMenu ();
			}
		}
	}

	/// <summary>
	/// timeScale carries over scene loads, so it is reset to 1 here in case a pause left it at 0.
	/// </summary>
	public void LoadMainMenu()
	{					
		AudioManager.PlayClip(AudioManager.AudioClips.Tap);
		Time.timeScale = 1f;
		SceneManager.LoadScene(0);
	}

	public void ReloadLevel()
	{		
		AudioManager.PlayClip(AudioManager.AudioClips.Tap);
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);	
	}

	public void AddCount(int i)
	{
		count += i;
		countText.text = count.ToString();
	}

	public void UpdateCrystalScoreGUI()
	{
		crystalScoreText.text = crystalScore.ToString();
	}

	public void AddCrystal(int i)
	{
		crystalScore += i;
        UpdateCrystalScoreGUI();
    }

	/// <summary>
	/// Reads the stored crystal count, first creating the key as 0 if it is missing.
	/// </summary>
	int GetCurrentCrystalScore()
	{
		if (!PlayerPrefs.HasKey ("CrystalScore")) 
		{
			PlayerPrefs.SetInt ("CrystalScore", 0);
		}
		return PlayerPrefs.GetInt ("CrystalScore");
	}

	public void SaveCrystalsToPlayerPrefs()
	{
		PlayerPrefs.SetInt ("CrystalScore", crystalScore);
	}
			
	/// <summary>
	/// Rounds are counted toward the rate dialogue until it has been shown once; for example a
	/// stored 29 becomes 30, which passes rounds &gt; 29. From then on the dialogue appears only in
	/// a round that beats the stored highscore, and that round starts ShowDialogue instead of Show.
	/// </summary>
	public void ShowEndScreen(float delay)
	{
		pauseButton.SetActive (false);

		bool decideDialogue = false;

		if (PlayerPrefs.GetInt ("RateDialogueShown") == 0) 
		{
			int rounds = PlayerPrefs.GetInt ("RateDialogueRoundsPlayed");
			rounds += 1;
			if (rounds > 29) 
			{
				decideDialogue = true;
			}
			PlayerPrefs.SetInt ("RateDialogueRoundsPlayed", rounds);
		}
			
		if (decideDialogue) 
		{			
			string highScoreString = string.Empty;

			// Build indexes 1 to 4 choose the mode's highscore key; SaveHighscore uses the same
			// mapping.
			switch (SceneManager.GetActiveScene ().buildIndex)
			{
			case 1:
				highScoreString = "NormalModeHighScore";
				break;
			case 2:
				highScoreString = "TiltModeHighscore";
				break;
			case 3:
				highScoreString = "CarModeHighscore";
				break;
			case 4:
				highScoreString = "EasyModeHighscore";
				break;
			}

			if (!PlayerPrefs.HasKey (highScoreString)) 
			{
				PlayerPrefs.SetInt (highScoreString, 0);
			}

			highScore = PlayerPrefs.GetInt (highScoreString);

			if (count > highScore) 
			{
				GameObject go = Instantiate(Resources.Load("RateDialogue") as GameObject);
				go.SetActive (false);				
				// Marked as shown as soon as the dialogue is created, so it is offered at most
				// once.
				PlayerPrefs.SetInt ("RateDialogueShown", 1);

				StartCoroutine (ShowDialogue (go, delay));
			}

			else 
			{
				StartCoroutine (Show (delay));
			}
		} 

		else 
		{
			StartCoroutine (Show (delay));
		}
	}

	/// <summary>
	/// Waits for the end delay and the end of that frame before showing the dialogue.
	/// </summary>
	IEnumerator ShowDialogue(GameObject dialogue, float delay)
	{
		yield return new WaitForSeconds (delay);
		yield return new WaitForEndOfFrame ();
		dialogue.SetActive (true);	
	}

	IEnumerator Show(float delay)
	{
		yield return new WaitForSeconds(delay);

		yield return new WaitForEndOfFrame ();
		// Every tenth end screen refreshes the banner: the counter is raised, and on reaching 10
		// it is reset and the banner is refreshed.
		AdManager.singleton.IncreaseRefreshCounter ();
		if (AdManager.singleton.GetRefreshCounter () >= 10) 
		{
			AdManager.singleton.ResetRefreshCounter ();
			AdManager.singleton.RefreshBanner ();
		}
		countText.gameObject.SetActive (false);
		like.SetActive (true);
		ranking.SetActive (true);
		gameOver.SetActive (true);

		// SaveHighscore also sets highScore, which the highscore text below shows, so it must run
		// first.
		SaveHighscore ();

		gameOverScoreText.text = count.ToString ();
		gameOverHighscoreText.text = highScore.ToString ();

        UnlockManager.singleton.ShowSlider ();

        // ShowUnlock runs before the gift and video checks so that its unlock flag can silence
        // their sound.
        ShowUnlock ();
        PostScore(count);

        AdManager.singleton.IncreaseGameOverCounter ();
        AdManager.singleton.IncreaseGiftCounter();

        bool videoAvailable = AdManager.singleton.IsVideoAvailable ();

        // First gift: when the gift counter has just reached 1 and AdManager reports the first
        // time, the gift is shown and the counter is reset.
        if (AdManager.singleton.GetGiftCounter() == 1 && AdManager.singleton.GiftFirstTime()) 
		{		
			PlayerPrefs.SetInt("GiftFirstTime", 1);
			ShowGift ();
			DelayUI ();
			AdManager.singleton.ResetGiftCounter ();
		}

		// Game-over counter values 3, 6, 9 and so on show an interstitial.
		if (AdManager.singleton.GetGameOverCounter() % 3 == 0) 
		{
            AdManager.singleton.ShowInterstitial();
		}

		bool rewarded = false;

		// Values 2, 5, 8 and so on offer a rewarded video if one is available, so a video and an
		// interstitial never fall on the same end screen.
		if (AdManager.singleton.GetGameOverCounter() % 3 == 2 && videoAvailable) 
		{
			rewarded = true;
			ShowVideo ();
			DelayUI ();
		}

		// At a gift counter of 15 the gift is shown and the counter reset; if a video was offered
		// this time, the counter is decreased instead, which puts the gift off.
		if (AdManager.singleton.GetGiftCounter () == 15) 
		{
			if (rewarded) 
			{
				AdManager.singleton.DecreaseGiftCounter ();
			} 

			else 
			{
				ShowGift ();
				DelayUI ();
				AdManager.singleton.ResetGiftCounter ();
			}
		}					
			
		showed = true;
	}

	/// <summary>
	/// Hides the user and navigation buttons and restores them one second later; the delayedUI
	/// guard lets only the first offer in a round start the coroutine.
	/// </summary>
	void DelayUI()
	{
        if (delayedUI)
        {
            return;
        }
        delayedUI = true;
		userButtons.SetActive (false);
		navButtons.SetActive (false);
		StartCoroutine (EnableUserButtons ());
	}

	IEnumerator EnableUserButtons()
	{
		// WaitForSeconds uses scaled time, so while timeScale is 0 the buttons stay hidden.
		yield return new WaitForSeconds (1f);
		userButtons.SetActive (true);
		navButtons.SetActive (true);
		showed = true;
	}

	/// <summary>
	/// Reports the score to the current mode's leaderboard; build indexes other than 1 to 4 post
	/// nothing.
	/// </summary>
	void PostScore(int score)
	{
        int scene = SceneManager.GetActiveScene().buildIndex;

        switch (scene)
        {
            case 1:
                LeaderboardManager.singleton.ReportHighScore(score, "LEADERBOARD_ID_NORMAL");
                break;
            case 2:
                LeaderboardManager.singleton.ReportHighScore(score, "LEADERBOARD_ID_TILT");
                break;
            case 3:
                LeaderboardManager.singleton.ReportHighScore(score, "LEADERBOARD_ID_CAR_RACING");
                break;
            case 4:
                LeaderboardManager.singleton.ReportHighScore(score, "LEADERBOARD_ID_EASY");
                break;
        }
    }

	bool TimeForVideo()
	{
		// Integer Random.Range excludes 100, so the values 0 to 30 pass: a 31 percent chance.
		if (Random.Range (0, 100) <= 30) 
		{
			return true;
		} 
		return false;
	}
		
	bool TimeForUnlock()
	{
		// At least 100 crystals are needed, and ShowUnlock also asks UnlockManager before it
		// offers anything.
		if (crystalScore >= 100) 
		{
			return true;
		} 
		return false;
	}

	/// <summary>
	/// Video and gift share VideoButton and VideoCircle; only the sprite and the gift flag differ,
	/// and ClickVideo tells them apart by that flag.
	/// </summary>
	void ShowVideo()
	{
		if (!unlock) 
		{
			AudioManager.PlayClip(AudioManager.AudioClips.SpecialButton);
		}
		VideoButton.SetActive (true);
		VideoCircle.SetActive (true);
		VideoCircle.GetComponent<Image> ().sprite = videoSprite;
		// The pulsing animator sits on VideoCircle's parent and is switched off again once the
		// reward is taken.
		VideoCircle.transform.parent.GetComponent<Animator> ().enabled = true;
        VideoCircle.GetComponent<Button>().enabled = true;
    }

	void HideVideo()
	{
		VideoButton.SetActive (false);
		VideoCircle.SetActive (false);
	}
    void ShowGift()
    {
        gift = true;

        if (!unlock)
        {
            AudioManager.PlayClip(AudioManager.AudioClips.SpecialButton);
        }

        VideoButton.SetActive(true);
        VideoCircle.SetActive(true);
        VideoCircle.GetComponent<Image>().sprite = giftSprite;
        VideoCircle.transform.parent.GetComponent<Animator>().enabled = true;
        VideoCircle.GetComponent<Button>().enabled = true;
    }
	/// <summary>
	/// If UnlockManager refuses, the early return leaves unlock false and the buttons are not
	/// delayed.
	/// </summary>
	void ShowUnlock()
	{
		if (TimeForUnlock ()) 
		{	
			if (!UnlockManager.singleton.UnlockPossible (crystalScore)) 
			{
				return;
			}

			unlock = true;

			DelayUI ();

			AudioManager.PlayClip(AudioManager.AudioClips.SpecialButton);
			UnlockButton.SetActive (true);
			UnlockCircle.SetActive (true);
		} 
	}

	public void HideUnlock()
	{
		UnlockButton.SetActive (false);
		UnlockCircle.SetActive (false);
	}

	public void ClickVideo()
	{
        if (gift)
        {
            ClickGift();
            return;
        }
        // Disabling the button blocks repeat rewards; the 30 crystals are added and saved before
        // the video is shown.
        VideoCircle.GetComponent<Button> ().enabled = false;		
		AddCrystal (30);
		SaveCrystalsToPlayerPrefs ();
        AdManager.singleton.ShowVideo(true);
		// ChangeImage swaps in the watched sprite after 0.25 seconds of scaled time.
		StartCoroutine (ChangeImage ());
	}

    public void ClickGift()
    {
        // Integer Random.Range(0, 3) gives 0, 1 or 2, which maps to 10, 15 or 20 crystals with the
        // matching sprite; each branch disables the button and the animator, so the gift can be
        // claimed only once.
        int rand = Random.Range(0, 3);

        int reward = 0;

        if (rand == 0)
        {
            reward = 10;
            VideoCircle.GetComponent<Image>().sprite = gift10;
            VideoCircle.GetComponent<Button>().enabled = false;
            VideoCircle.transform.parent.GetComponent<Animator>().enabled = false;
        }

        else if (rand == 1)
        {
            reward = 15;
            VideoCircle.GetComponent<Image>().sprite = gift15;
            VideoCircle.GetComponent<Button>().enabled = false;
            VideoCircle.transform.parent.GetComponent<Animator>().enabled = false;
        }

        else if (rand == 2)
        {
            reward = 20;
            VideoCircle.GetComponent<Image>().sprite = gift20;
            VideoCircle.GetComponent<Button>().enabled = false;
            VideoCircle.transform.parent.GetComponent<Animator>().enabled = false;
        }
        AddCrystal(reward);
        SaveCrystalsToPlayerPrefs();

        // Clearing gift sends the next click to the video path, although the button stays disabled
        // here.
        gift = false;

        AudioManager.PlayClip(AudioManager.AudioClips.VideoWatched);
    }
    	
	IEnumerator ChangeImage()
	{
		yield return new WaitForSeconds (0.25f);
		VideoCircle.GetComponent<Image> ().sprite = videoWatchedTexture;
		VideoCircle.transform.parent.GetComponent<Animator> ().enabled = false;

		AudioManager.PlayClip(AudioManager.AudioClips.VideoWatched);
	}

	public void ClickUnlock()
	{
		// Hides the offer first, so it cannot be tapped a second time.
		HideUnlock ();
		UnlockManager.singleton.UnlockRandomItem (crystalScore);
		AudioManager.PlayClip(AudioManager.AudioClips.VideoWatched);
	}

	/// <summary>
	/// Raises this mode's stored highscore when count beats it and leaves highScore holding the
	/// best value; for example, stored 12 and count 15 both become 15.
	/// </summary>
	void SaveHighscore()
	{
		string highScoreString = string.Empty;

		switch (SceneManager.GetActiveScene ().buildIndex)
		{
		case 1:
			highScoreString = "NormalModeHighScore";
			break;
		case 2:
			highScoreString = "TiltModeHighscore";
			break;
		case 3:
			highScoreString = "CarModeHighscore";
			break;
		case 4:
			highScoreString = "EasyModeHighscore";
			break;
		}

		if (!PlayerPrefs.HasKey (highScoreString)) 
		{
			PlayerPrefs.SetInt (highScoreString, 0);
		}

		highScore = PlayerPrefs.GetInt (highScoreString);

		if (highScore < count) 
		{
			highScore = count;
			PlayerPrefs.SetInt (highScoreString, highScore);
		}

		SaveCrystalsToPlayerPrefs ();
	}

	public void TryAgainClick()
	{
		AudioManager.PlayClip(AudioManager.AudioClips.Tap);
		SceneManager.LoadScene (SceneManager.GetActiveScene ().buildIndex);	
	}
		
	public void PauseGame() 
	{
		AudioManager.PlayClip(AudioManager.AudioClips.Tap);
		//setting new timescale to current timescale for next use
		currentTimeScale = Time.timeScale;	
		//setting timescale to zero to "pause game"
		Time.timeScale = 0f;	
		// showed lets Escape go to the main menu while paused, and LoadMainMenu puts timeScale
		// back to 1.
		showed = true;
		//call pause script of currently running game
		switch (SceneManager.GetActiveScene ().buildIndex) 
		{
		case 1:
			GameObject.Find ("GameManager").GetComponent<GameOneRework> ().Pause ();
			break;
		case 2:
			GameObject.Find ("GameManager").GetComponent<GameTwoRework> ().Pause ();
			break;
		case 3:
			GameObject.Find ("GameManager").GetComponent<CarMode> ().Pause ();
			break;
		// Scenes 2 and 4 both use the GameTwoRework controller.
		case 4:
			GameObject.Find ("GameManager").GetComponent<GameTwoRework> ().Pause ();
			break;
		}
	}

	/// <summary>
	/// Restores the timescale saved by PauseGame; without an earlier pause this is the starting
	/// value of 1.
	/// </summary>
	public void UnpauseGame() 
	{		
		showed = false;
		AudioManager.PlayClip (AudioManager.AudioClips.Tap);
		//setting timescale back to current timescale as above
		Time.timeScale = currentTimeScale;
		//call unpause script of currently running game, for better understanding see PauseGame
		switch (SceneManager.GetActiveScene ().buildIndex) 
		{
		case 1:
			GameObject.Find ("GameManager").GetComponent<GameOneRework> ().Unpause ();
			break;
		case 2:
			GameObject.Find ("GameManager").GetComponent<GameTwoRework> ().Unpause ();
			break;
		case 3:
			GameObject.Find ("GameManager").GetComponent<CarMode> ().Unpause ();
			break;
		case 4:
			GameObject.Find ("GameManager").GetComponent<GameTwoRework> ().Unpause ();
			break;
		}
	}

	public void EndTutorialAndRestart()
	{
		// Marks the current mode's tutorial as done, then reloads the same scene.
		int buildIndex = SceneManager.GetActiveScene ().buildIndex;
		switch (buildIndex) 
		{
		case 1:
			PlayerPrefs.SetInt ("NormalModeTutorial", 1);
			break;
		case 2:
			PlayerPrefs.SetInt ("TiltModeTutorial", 1);
			break;
		case 3:
			PlayerPrefs.SetInt ("CarModeTutorial", 1);
			break;
		case 4:
			PlayerPrefs.SetInt ("EasyModeTutorial", 1);
			break;
		}		
		AudioManager.PlayClip (AudioManager.AudioClips.Tap);
		SceneManager.LoadScene (buildIndex);		
	}
}
