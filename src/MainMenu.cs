using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts a game mode from the main menu.
/// </summary>
public class MainMenu : MonoBehaviour
{
	/// <summary>
	/// Loads the scene with this build index: 1 normal, 2 tilt, 3 car, 4 easy.
	/// </summary>
	public void StartGameMode(int mode)
	{
		AudioManager.PlayClip(AudioManager.AudioClips.Tap);
		SceneManager.LoadScene(mode);
	}
}
