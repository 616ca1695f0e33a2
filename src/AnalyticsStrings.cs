/// <summary>
/// Holds the event names and parameter keys that analytics calls share, so every event uses the
/// same spelling. For example, AddSessionParameters and AddTimeParameters key their entries by
/// session_id, is_first_session, is_subscribed, time_spent, time_spent_bin and timestamp. Event
/// names are upper case and parameter keys are lower snake case, and each value is the same as its
/// field name. The fields are public static, not const or readonly, so any code can reassign one at
/// run time, and that changes the key or name for every later event.
/// </summary>
public static class AnalyticsStrings
{
	//--------------------------------------------------------------------
	// EVENT NAMES
	public static string SESSION = "SESSION";
	public static string SESSION_COUNTS = "SESSION_COUNTS";
	
	public static string LOCATION_ENTERED = "LOCATION_ENTERED";
	public static string LOCATION_EXITED = "LOCATION_EXITED";

	public static string MINI_GAME_PLAYED = "MINI_GAME_PLAYED";
	
	public static string REWARD_EARNED = "REWARD_EARNED";
	public static string REWARD_USED = "REWARD_USED";
	public static string COLOR_USED = "COLOR_USED";
	public static string PATTERN_USED = "PATTERN_USED";
	public static string STAMP_USED = "STAMP_USED";
	public static string STICKER_USED = "STICKER_USED";
	public static string TOOL_USED = "TOOL_USED";

	//--------------------------------------------------------------------
	// PARAMETER NAMES
	public static string session_id = "session_id";
	public static string is_subscribed = "is_subscribed";
	public static string is_first_session = "is_first_session";
	public static string time_spent = "time_spent";
	public static string time_spent_bin = "time_spent_bin";
	public static string timestamp = "timestamp";
	public static string name = "name";
	public static string type = "type";
	public static string value = "value";
	public static string load_time = "load_time";
	public static string game_id = "game_id";
	public static string completed = "completed";
	public static string rounds_completed = "rounds_completed";
	public static string creativity_points_awarded = "creativity_points_awarded";

	//-------------------------------
	// aggregate event params
	public static string reward_count = "reward_count";
    public static string coloring_activity_count = "coloring_activity_count";
    public static string pet_activity_count = "pet_activity_count";
    public static string lab_activity_count = "lab_activity_count";
    public static string arcade_activity_count = "arcade_activity_count";
    public static string learning_activity_count = "learning_activity_count";
}
