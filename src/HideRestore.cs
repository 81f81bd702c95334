/*
 * Deactivates its object at start whenever the main menu (scene 0) is the active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class HideRestore : MonoBehaviour 
{
	void Start()
	{
		if (SceneManager.GetActiveScene().buildIndex == 0) {
			this.gameObject.SetActive (false);
		}
	}
}
