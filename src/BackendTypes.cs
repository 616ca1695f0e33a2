using GameTools;

/// <summary>
/// The records of the save. The name of a player record is also its key on the server
/// (FirebaseBackendManager writes it under type.ToString()), so names must not change.
/// </summary>
public enum SaveRecordType
{
	Global,
	Admin,
	Player,
	Session,
	Onboarding,
	Rewards,
	Trophies,
	Games
}

/// <summary>How the signed-in account was authenticated; None when nobody is signed in.</summary>
public enum AuthenticationType
{
	None,
	Anonymous,
	Email,
	Google
}

/// <summary>Answer of a backend request: its status and a message.</summary>
public delegate void ServerResponse(BackendManager.StatusCode status, string message);

/// <summary>Answer of a player data request: the save file (null when none came) and the status.</summary>
public delegate void PlayerDataReturn(EvmevanSaveFile data, BackendManager.StatusCode status, string message);

/// <summary>Answer of a global data request: the global data (null when none came) and the status.</summary>
public delegate void GlobalDataReturn(GlobalData data, BackendManager.StatusCode status, string message);

/// <summary>Answer of an admin (parent account) data request: the data (null when none came) and the status.</summary>
public delegate void AdminDataReturn(AdminData data, BackendManager.StatusCode status, string message);
