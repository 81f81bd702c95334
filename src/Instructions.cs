/*
 * Shows and hides the instruction screen for the current scene as one object kept across loads.
 * Each scene load picks the current instruction object and, in scene 0, finds the menu canvas and
 * particle effect. Showing hides the banner and the menu or end-screen parts through GUIScript;
 * outside the menu it also makes the camera draw only the UI layer over a static background.
 * Hiding undoes each of these steps. RestoreTutorial clears a mode's tutorial flag and reloads the
 * scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class Instructions : MonoBehaviour 
{
	public GameObject staticBackground;
	public GameObject crystal;
	GameObject crystalCanvas;
	GameObject mainMenuCanvas;
	GameObject instructionsCanvas;
	GameObject instructionsCanvas2;

	GameObject userButtons;
	GameObject gameOver;
	GameObject rankings;
	GameObject like;

	GameObject particle;

	public GameObject menuIns;
	public GameObject normalIns;
	public GameObject carIns;
	public GameObject flipIns;
	public GameObject ezIns;


	/// <summary>
	/// Set on each scene load from the build index; an index above 4 keeps the previous choice.
	/// </summary>
	GameObject currentIns;

	public static Instructions instance;

	void Awake()
	{
		// Lives across scenes, so references are re-found on each load; a second copy arriving
		// with a reloaded menu destroys itself.
		if (!instance)
		{
			instance = this;
		}
		else
		{
			DestroyObject (this.gameObject);
		}
		DontDestroyOnLoad (this.gameObject);
	}

	void OnEnable ()
	{
		SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}

	void OnDisable ()
	{
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}

	void OnLevelFinishedLoading (Scene scene, LoadSceneMode mode) 
	{
		if (SceneManager.GetActiveScene ().buildIndex == 0) 
		{
			// Looked up only while null; a destroyed object compares equal to null in Unity, so a
			// reloaded menu gets fresh references.
			if (mainMenuCanvas == null) 
			{
				mainMenuCanvas = GameObject.Find ("StartScreen");
			}

			if (particle == null) 
			{
				particle = GameObject.Find ("BackgroundParticleEffects");
			}
		}

		switch (scene.buildIndex) 
		{
		case 0:
			currentIns = menuIns;
			break;
		case 1:
			currentIns = normalIns;
			break;
		case 2:
			currentIns = flipIns;
			break;
		case 3:
			currentIns = carIns;
			break;
		case 4:
			currentIns = ezIns;
			break;
		}			
	}

	/// <summary>
	/// Sets the mode's tutorial flag to 0 and its reset flag to 1, restores the hidden interface
	/// and the banner, and then reloads the same scene.
	/// </summary>
	public void RestoreTutorial()
	{
		int buildIndex = SceneManager.GetActiveScene ().buildIndex;
		switch (buildIndex) 
		{
		case 1:
			PlayerPrefs.SetInt ("NormalModeTutorial", 0);
			PlayerPrefs.SetInt ("NormalTutorialReset", 1);
			break;
		case 2:
			PlayerPrefs.SetInt ("TiltModeTutorial", 0);
			PlayerPrefs.SetInt ("TiltTutorialReset", 1);
			break;
		case 3:
			PlayerPrefs.SetInt ("CarModeTutorial", 0);
			PlayerPrefs.SetInt ("CarTutorialReset", 1);
			break;
		case 4:
			PlayerPrefs.SetInt ("EasyModeTutorial", 0);
			PlayerPrefs.SetInt ("EasyTutorialReset", 1);
			break;
		}

		HideInstructions ();

		AdManager.singleton.ShowBanner ();

		SceneManager.LoadScene (buildIndex);
	}

	public void ShowInstructions()
	{
		// In the menu, the header, the start screen and the particles are hidden to make room for
		// the instructions.
		if (SceneManager.GetActiveScene ().buildIndex == 0) 
		{
			GUIScript.instance.DisableHeader ();		
			mainMenuCanvas.SetActive (false);
			particle.SetActive (false);
		}

		currentIns.SetActive (true);

		AdManager.singleton.HideBanner ();

		// In a play scene, the slider, header and end screen are hidden, and the camera is limited
		// to the UI layer.
		if (SceneManager.GetActiveScene ().buildIndex != 0) 
		{
			UnlockManager.singleton.HideSlider ();
			EnableStaticBackground ();
			GUIScript.instance.DisableHeader ();
			GUIScript.instance.DisableEndScreen ();
		}
	}

	public void HideInstructions()
	{
		if (SceneManager.GetActiveScene ().buildIndex == 0) 
		{
			GUIScript.instance.EnableHeader ();
			mainMenuCanvas.SetActive (true);
			AudioManager.PlayClip(AudioManager.AudioClips.MainMenu);
			particle.SetActive (true);
		}

		currentIns.SetActive (false);

		AdManager.singleton.ShowBanner ();

		if (SceneManager.GetActiveScene ().buildIndex != 0) 
		{
			UnlockManager.singleton.ShowSlider ();
			DisableStaticBackground ();
			GUIScript.instance.EnableHeader ();
			GUIScript.instance.EnableEndScreen ();
		}
	}

	/// <summary>
	/// Hides the instruction screen if one is up, so that leaving the scene does not leave it
	/// open.
	/// </summary>
	public void HideOpenInstructions()
	{
		if (currentIns.activeSelf) 
		{
			HideInstructions ();
		}
	}

	void DisableStaticBackground()
	{
		// -1 sets every bit, so all layers render again.
		Camera.main.cullingMask = -1;
		staticBackground.SetActive (false);
	}

	void EnableStaticBackground()
	{
		// A single bit for the UI layer, for example layer 5 gives 1 << 5 = 32, so the camera
		// draws only UI over the static background.
		Camera.main.cullingMask = 1 << LayerMask.NameToLayer ("UI");
		staticBackground.SetActive (true);
	}
}
