using UnityEngine;

/// <summary>
/// Persistent singleton that signs the local user in, reports each mode's scores to its
/// leaderboard, unlocks the point achievements and opens the leaderboard view.
/// </summary>
public class LeaderboardManager : MonoBehaviour
{
	public static LeaderboardManager singleton;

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
		Social.localUser.Authenticate(success => { });
	}

	/// <summary>
	/// Reports the score to the board that GUIScript's id names, then unlocks every point
	/// achievement the score reaches.
	/// </summary>
	public void ReportHighScore(int score, string id)
	{
		string board;
		switch (id)
		{
		case "LEADERBOARD_ID_NORMAL":
			board = LeaderboardIOS.leaderboard_normal_mode;
			break;
		case "LEADERBOARD_ID_TILT":
			board = LeaderboardIOS.leaderboard_flip_mode;
			break;
		case "LEADERBOARD_ID_CAR_RACING":
			board = LeaderboardIOS.leaderboard_car_mode;
			break;
		case "LEADERBOARD_ID_EASY":
			board = LeaderboardIOS.leaderboard_easy_mode;
			break;
		default:
			return;
		}
		Social.ReportScore(score, board, success => { });

		if (score >= 10)
			Social.ReportProgress(LeaderboardIOS.achievement_10_points, 100.0, success => { });
		if (score >= 25)
			Social.ReportProgress(LeaderboardIOS.achievement_25_points, 100.0, success => { });
		if (score >= 50)
			Social.ReportProgress(LeaderboardIOS.achievement_50_points, 100.0, success => { });
		if (score >= 100)
			Social.ReportProgress(LeaderboardIOS.achievement_100_points, 100.0, success => { });
		if (score >= 200)
			Social.ReportProgress(LeaderboardIOS.achievement_200_points, 100.0, success => { });
	}

	public void ShowLeaderboard()
	{
		Social.ShowLeaderboardUI();
	}
}
