/// <summary>
/// Holds, as public string constants, the identifiers of four mode leaderboards and five
/// point-milestone achievements, so other code refers to each by name.
/// </summary>
public static class LeaderboardIOS {

	// Mode Leaderboards
	public const string leaderboard_normal_mode = "LEADERBOARD_NORMAL_MODE_ID";
	public const string leaderboard_car_mode = "LEADERBOARD_CAR_MODE_ID";
	public const string leaderboard_easy_mode = "LEADERBOARD_EASY_MODE_ID";
	public const string leaderboard_flip_mode = "LEADERBOARD_FLIP_MODE_ID";

	// Achievements
	public const string achievement_10_points = "ACHIEVEMENT_10_POINTS_ID";	
	/// <summary>
	/// Const values are copied into every assembly that uses them at compile time, so editing an
	/// identifier needs those assemblies rebuilt.
	/// </summary>
	public const string achievement_25_points = "ACHIEVEMENT_25_POINTS_ID";
	public const string achievement_50_points = "ACHIEVEMENT_50_POINTS_ID";	
	public const string achievement_100_points = "ACHIEVEMENT_100_POINTS_ID";	
	public const string achievement_200_points = "ACHIEVEMENT_200_POINTS_ID";	
}
