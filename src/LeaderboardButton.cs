/*
 * Opens the leaderboard view through LeaderboardManager when the button is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LeaderboardButton : MonoBehaviour 
{
	public void ClickLeaderboardButton()
	{	
		LeaderboardManager.singleton.ShowLeaderboard ();
	}
}
