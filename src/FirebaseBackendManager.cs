using System;
using System.Collections;
using System.Collections.Generic;

using Firebase;
using Firebase.Auth;
using Firebase.Database;

using Firebase.RemoteConfig;

using UnityEngine;
using UnityEngine.Analytics;

using GameTools;

using SimpleJSON;

public class FirebaseBackendManager : BackendManager
{
	private const float kTimeOut = 2.0f;

	public static string s_RemoteConfigABTestTag = "ABTestTag";
	public static string s_RemoteConfigFreeTrialTag = "FreeTrial";

	private StatusCode m_authenticationStatus;
	private FirebaseAuth m_auth;
	private FirebaseUser m_user;
	private FirebaseApp m_app;

	private bool m_active = false;

	// The initialization is handled seperately from the start function since we are waiting on
	// a callback from DetermineDependencies for initialization.
	private bool m_initComplete = false;
	private float m_initTimer = 0.0f;

	// Data Caches
	private GlobalData m_CachedGlobalData = null;
	private AdminData m_CachedAdminData = null;
	private EvmevanSaveFile m_CachedPlayerData = null;

	#region PROPERTIES

	public StatusCode SocialAuthStatusCode { get; set; }

	public AuthenticationType CurrentAuthType
	{
		get
		{
			if (m_user == null)
				return AuthenticationType.None;
			 
			if (m_user.IsAnonymous)
				return AuthenticationType.Anonymous;
			if (String.IsNullOrEmpty (m_user.Email))
				return AuthenticationType.Google;

			return AuthenticationType.Email;
		}
		
	}

	public bool HasAuthenticatedUser { get { return m_user != null; } }

	public bool FirebaseActive
	{
		get
		{
			if (!m_active)
				return false;

			return true;
		}
	}
	#endregion

	#region SETUP

	override public IEnumerator RunInitialization()
	{
		Log ("Initializing Firebase Backend Manager");

		m_initComplete = false;
		InitializeFirebase ();

		while (!m_initComplete)
		{
			m_initTimer += Time.deltaTime;

			if (m_initTimer >= 4.0f)
			{
				m_active = false;
				m_initComplete = true;
			}

			yield return null;
		}

		InitState = InitState.Initialized;
	}
		
	override public IEnumerator RunSetup()
	{
		InitState = InitState.Complete;
		yield return null;
	}
		
	private void InitializeFirebase()
	{
		Debug.Log ("Setting up Firebase Auth");

		Firebase.FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {

			if (m_initComplete != false)
				return;

			var dependencyStatus = task.Result;
			if (dependencyStatus == Firebase.DependencyStatus.Available)
			{
				Debug.Log ("Passed Check and Fix Dependencies.");

				// Get Firebase App
				m_app = Firebase.FirebaseApp.DefaultInstance;

#if (UNITY_IOS || UNITY_ANDROID)
				Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, "https://game-backend.example/");
#else
				FirebaseApp.DefaultInstance.SetEditorDatabaseUrl ("https://game-backend.example/");
#endif
				// Set a flag here to indicate whether Firebase is ready to use by your app.
				m_auth = FirebaseAuth.DefaultInstance;
				m_auth.StateChanged += AuthStateChanged;
				AuthStateChanged (this, null);

				m_active = true;

				// Setup RemoteConfig
				InitializeRemoteConfig(); 

			} else 
			{
				Debug.LogError(System.String.Format(
					"Could not resolve all Firebase dependencies: {0}", dependencyStatus));
				// Firebase Unity SDK is not safe to use here.
			}

			m_initComplete = true;

		});
	}

	private void InitializeRemoteConfig()
	{
		// Set some defaults for remote config
		System.Collections.Generic.Dictionary<string, object> defaults =
			new System.Collections.Generic.Dictionary<string, object> ();

		// These are the values that are used if we haven't fetched data from the
		// server
		// yet, or if we ask for values that the server doesn't have:

		defaults.Add(s_RemoteConfigABTestTag, string.Empty);
		defaults.Add(s_RemoteConfigFreeTrialTag, string.Empty);

		FirebaseRemoteConfig.SetDefaults (defaults);
	}

	void AuthStateChanged(object sender, System.EventArgs eventArgs) {
		if (m_auth.CurrentUser != m_user) {
			bool signedIn = m_user != m_auth.CurrentUser && m_auth.CurrentUser != null;
			if (!signedIn && m_user != null) {

				Log("*** Signed out " + m_user.UserId);
			}
			m_user = m_auth.CurrentUser;
			if (signedIn) {
				Log("*** Signed in " + m_user.UserId + (m_user.IsAnonymous ? "Anonymously" : string.Empty));
			}
		}
	}

	void OnDestroy() 
	{
		if (m_auth != null)
			m_auth.StateChanged -= AuthStateChanged;
		m_auth = null;
	}
	#endregion

	#region BACKEND INTERFACE
	public override string GetUserID ()
	{
		if (m_user != null)
			return m_user.UserId;

		return string.Empty;
	}

	public override void AuthenticateAnonymously ()
	{
		// The AuthenticateAnonymously(ServerResponse) overload handles this
	}

	public void ResolveGlobalData(Action<StatusCode, string> action)
	{
		// SaveManager keeps the global data that the remote data-version check reads.
		StartCoroutine (GetData (SaveRecordType.Global, delegate(StatusCode iStatus, string iMessage) 
		{
			Managers.SaveManager.Global = m_CachedGlobalData;
			action(iStatus, iMessage);
		}));
	}

	public IEnumerator WriteAdminData(ServerResponse onComplete = null)
	{
		yield return WriteData (SaveRecordType.Admin, onComplete);

		Debug.Log ("WriteAdminData Complete");
	}

	public IEnumerator WritePlayerData(ServerResponse onComplete = null)
	{
		yield return WriteData (SaveRecordType.Player, onComplete);

		Debug.Log ("WritePlayerData Complete");
	}

	public IEnumerator WritePlayerRecord(SaveRecordType type, ServerResponse onComplete = null)
	{
		yield return WriteData (type, onComplete);

		Debug.Log ("WritePlayerData Complete");
	}

	public void GetGlobalData (GlobalDataReturn callback)
	{
		if (callback == null)
		{
			Debug.LogError ("GetGlobalData: Callback cannot be null.");
			return;
		}

		StartCoroutine (GetData (SaveRecordType.Global, delegate(StatusCode iStatus, string iMessage) 
		{
			callback(m_CachedGlobalData, iStatus, iMessage);

			Debug.Log ("BackendManager: GetGlobalData Complete" );
		}));
	}

	public void GetAdminData (AdminDataReturn callback)
	{
		if (callback == null)
		{
			Debug.LogError ("GetAdminData: Callback cannot be null.");
			return;
		}

		StartCoroutine (GetData (SaveRecordType.Admin, delegate(StatusCode iStatus, string iMessage) 
			{
				callback(m_CachedAdminData, iStatus, iMessage);

				Debug.Log ("BackendManager: GetGlobalData Complete" );
			}));
	}

	public void GetPlayerData (PlayerDataReturn callback)
	{
		if (callback == null)
		{
			Debug.LogError ("GetPlayerData: Callback cannot be null.");
			return;
		}

		StartCoroutine (GetData (SaveRecordType.Player, delegate(StatusCode iStatus, string iMessage) 
			{
				callback(m_CachedPlayerData, iStatus, iMessage);

				Debug.Log ("BackendManager: GetGlobalData Complete" );
			}));
	}

	public void FetchRemoteConfigData(ServerResponse onComplete = null)
	{
		// FetchAsync only fetches new data if the current data is older than the provided
		// timespan.  Otherwise it assumes the data is "recent enough", and does nothing.
		System.TimeSpan fetchTime = FirebaseRemoteConfig.DefaultCacheExpiration;

		FirebaseRemoteConfig.FetchAsync(fetchTime).ContinueWith(task => 
		{
			if (task.IsCanceled)
			{
				Debug.Log ("FetchRemoteConfigData: Fetch cancelled.");
			}
			else if (task.IsFaulted)
			{
				Debug.Log ("FetchRemoteConfigData: Fetch encountered an error.");
			}
			else if (task.IsCompleted)
			{
				Debug.Log ("FetchRemoteConfigData: Fetch succeeded.");
			}

			StatusCode status = StatusCode.eError;
			string message = null;

			var info = FirebaseRemoteConfig.Info;
			switch(info.LastFetchStatus) {
			case LastFetchStatus.Success:
				FirebaseRemoteConfig.ActivateFetched ();

				status = StatusCode.eSuccess;
				message = string.Format("FetchRemoteConfigData: Remote data loaded and ready (last fetch time {0}).", info.FetchTime);
				break;
			case LastFetchStatus.Failure:
				{
					status = StatusCode.eError;
					switch(info.LastFetchFailureReason) {
					case FetchFailureReason.Throttled:
						message = "FetchRemoteConfigData: Fetch throttled until " + info.ThrottledEndTime;
						break;
					case FetchFailureReason.Error:
					default:
						message = "FetchRemoteConfigData: Fetch failed for unknown reason";
						break;
					}
				}
				break;
			case LastFetchStatus.Pending:
				status = StatusCode.eError;
				message = "FetchRemoteConfigData: Latest Fetch call still pending.";
				break;
			}

			if (onComplete != null)
			{
				onComplete(status, message);
			}

		});

	}

	public string GetRemoteConfigValueString(string key)
	{
		return FirebaseRemoteConfig.GetValue (key).StringValue;
	}

	public void AuthenticateAnonymously (ServerResponse response)
	{
		if (response == null)
		{
			Debug.LogError ("AuthenticateAnonymously Error: callback cannont be null");
			return;
		}

		StartCoroutine (AuthenticateUser(AuthenticationType.Anonymous, false, response));
	}

	public void AuthenticateWithEmail (ServerResponse response)
	{
		if (response == null)
		{
			Debug.LogError ("AuthenticateAnonymously Error: callback cannont be null");
			return;
		}

		StartCoroutine (AuthenticateUser (AuthenticationType.Email, false, response));
	}

	public void AuthenticateWithGoogle (ServerResponse response)
	{
		if (response == null)
		{
			Debug.LogError ("AuthenticateAnonymously Error: callback cannont be null");
			return;
		}

		StartCoroutine (AuthenticateUser (AuthenticationType.Google, false, response));
	}

	public void CreateNewEmailUser (ServerResponse response)
	{
		if (response == null)
		{
			Debug.LogError ("AuthenticateAnonymously Error: callback cannont be null");
			return;
		}

		StartCoroutine (AuthenticateUser (AuthenticationType.Email, true, response));
	}

	public IEnumerator AutoAuthenticateWithEmail(string email, string pass)
	{
		if (!VerifyAuthenticateCall()) 
			yield break;

		m_authenticationStatus = StatusCode.eWorking;

		StatusCode status = StatusCode.eWorking;
		ServerResponse response = delegate(StatusCode iStatus, string iMessage) 
		{
			if (status != StatusCode.eWorking )
				return;

			status = iStatus;
			Debug.Log(("Auto Authenticate WithEmail: " + status.ToString() + " - " + iMessage));
		};
		InternalAuthenticateWithEmail (email, pass, response);

		float processTime = 0.0f;
		while(status == StatusCode.eWorking)
		{
			processTime += Time.deltaTime;
			if (processTime >= kTimeOut)
			{
				status = StatusCode.eCanceled;
				Debug.Log ("Auto Authenticate WithEmail: Server Timed Out!");
			}

			yield return null;
		}

		// Cleanup
		m_authenticationStatus = StatusCode.eNone;

		// success
		yield return null;
	}
		
	public void SignOutCurrentUser()
	{
		if (m_auth.CurrentUser == null)
		{
			Debug.Log ("There is no current user to sign out.");
			return;
		}

		m_auth.SignOut ();
		m_user = null;
	}

	#endregion

	#region INTERNAL METHODS

	private bool VerifyDataCall()
	{
		if (!m_active)
			return false;

		if (m_auth == null)
		{
			m_auth = FirebaseAuth.DefaultInstance;

			if (m_auth == null)
			{
				Debug.LogWarning ("Firebase Auth Instance is Null");
				return false;
			}
		}

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;

		if (root == null)
		{
			Debug.LogWarning ("Firebase Database Reference is Null");
			return false;
		}

		if (m_user == null) 
		{
			Debug.LogWarning ("Database Access Canceled. Current User is Null");
			return false;
		}

		return true;
	}

	private IEnumerator WriteData(SaveRecordType type, ServerResponse response)
	{
		if (!VerifyDataCall ())
		{
			if (response != null)
			{
				response (StatusCode.eError, "Write Data Failed. Requirements not met.");
			}

			yield break;
		}

		// Helper function to handle return of data 
		StatusCode status = StatusCode.eWorking;
		string message = string.Empty;
		Action<StatusCode, string> statusAction = delegate(StatusCode iStatus, string iMessage) 
		{
			// StatusCode can only be set only if it's currently eWorking
			if (status != StatusCode.eWorking )
				return;

			Debug.Log(("WriteData: " + iMessage));
			status = iStatus;
			message = iMessage;
		};

		if (type == SaveRecordType.Admin)
		{
			InternalWriteAdminData(statusAction);
		} 
		else if (type == SaveRecordType.Player)
		{
			InternalWritePlayerData(statusAction);
		}
		else
		{
			BaseRecord record = Managers.SaveManager.GetRecord (type);

			if (record == null) 
			{
				// not sure we want to write empty data to the player's account
				if (response != null)
					response (StatusCode.eError, "Write Data Failed: Unable to retrieve Data Record - " + type.ToString());
				yield break;
			}

			InternalWritePlayerRecord (record, type, statusAction);
		}

		float processTime = 0.0f;
		while(status == StatusCode.eWorking)
		{
			processTime += Time.deltaTime;
			if (processTime >= kTimeOut)
			{
				status = StatusCode.eCanceled;
				Debug.Log ("Write Data Time Out.");
			}

			yield return null;
		}

		if (response != null)
		{
			response(status, message);
		}

		Debug.Log ("WriteAdminDataComplete");

	}

	private IEnumerator GetData(SaveRecordType type, Action<StatusCode, string> endAction)
	{
		if (!VerifyDataCall ()) 
		{
			endAction (StatusCode.eCanceled, "Requirements for Getting Firebase Data not met.");
			yield break;
		}
			
		// Helper function to handle callback of data resolution
		StatusCode status = StatusCode.eWorking;
		string serverMesssage = string.Empty;
		ServerResponse action = delegate(StatusCode iStatus, string iMessage) 
		{
			// StatusCode can only be set only if it's currently eWorking
			if (status != StatusCode.eWorking )
				return;

			Debug.Log(("GetData Response: " + iMessage));
			status = iStatus;
			serverMesssage = iMessage;

		};

		if (type == SaveRecordType.Global)
		{
			InternalGetGlobalData (action); 
		} 
		else if (type == SaveRecordType.Admin)
		{
			InternalGetAdminData (action);
		} 
		else if (type == SaveRecordType.Player)
		{
			InternalGetPlayerData (action);
		}
		else
		{
			endAction (StatusCode.eError, "Trying to get an unsupported Data type.");
		}

		// Wait For Action or Timeout
		float processTime = 0.0f;
		while(status == StatusCode.eWorking)
		{
			processTime += Time.deltaTime;
			if (processTime >= kTimeOut)
			{
				status = StatusCode.eCanceled;
				serverMesssage = "Get Data for " + type.ToString() + " Failed: Server Timed Out!";
			}
			yield return null;
		}

		// Complete
		Debug.Log ("GetDataDataComplete");
		endAction (status, serverMesssage);
	}

	private void InternalGetGlobalData(ServerResponse callback)
	{
		// Make sure we don't have stale data
		m_CachedGlobalData = null;
		GlobalData data = new GlobalData ();

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;

		string platform = "IOS"; // unity editor will return IOS
		if (Application.platform == RuntimePlatform.Android)
			platform = "ANDROID";

		DatabaseReference versionRef = root.Child ("GLOBAL").Child ("DATA_VERSIONS").Child(platform);

		versionRef.GetValueAsync ().ContinueWith (task => 
			{
				if (task.IsFaulted || task.IsCanceled) 
				{
					// Handle Failure
					callback(StatusCode.eError, "ResolveGlobalData ERROR: " + platform + " - Getting DB Data either it doesn't exist or there was no connection");
					return;
				}

				{
					// Handle Success
					DataSnapshot snapshot = task.Result;

					// From here we can handle break downs since we know what 
					// our data looks like.
					foreach (DataSnapshot child in snapshot.Children)
					{
						// Since {.} is not allowed in data keys, 
						// we are replacing our {_} with {.} where it is supposed to be
						string isaversion = child.Key.Replace('_', '.');
						string version = child.Value.ToString();

						// Add the Server Data to our dictionary
						data.AddAppVersionDataVersion(isaversion, version);
					}

					// Send the callback because we are done.
					m_CachedGlobalData = data;

					callback(StatusCode.eSuccess, "Successfuly Retrieved Global Game Data.");
				}
			});
	}

	private void InternalGetAdminData(ServerResponse callback)
	{
		// Make sure we don't have stale data
		m_CachedAdminData = null;

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;
		DatabaseReference userRef = root.Child("USERS").Child(m_user.UserId).Child("ADMIN");

		userRef.GetValueAsync ().ContinueWith (task => 
			{
				if (task.IsFaulted || task.IsCanceled) 
				{
					// Handle Failure
					callback(StatusCode.eError, "GetAdminData Error: Getting DB Data either it doesn't exist or there was no connection");
				} 
				else if (task.IsCompleted) 
				{
					// Handle Success
					DataSnapshot snapshot = task.Result;
					string jsonString = snapshot.GetRawJsonValue ();
					Log("Sync Admin Data: Raw JSON Returned: " + jsonString);
					if (string.IsNullOrEmpty(jsonString))
					{
						// Server instance exists, but no data.
						callback(StatusCode.eError, "GetAdminData Error: Admin Data from Firebase was Null or Empty." );
					}
					else
					{
						m_CachedAdminData = JsonUtility.FromJson<AdminData>(jsonString);

						if (m_CachedAdminData == null)
						{
							callback(StatusCode.eError, "GetAdminData Error: could not parse Admin data from server.");
						}
						else
						{
							callback(StatusCode.eSuccess, "GetAdminData Success.");
						}
					}
				}

			});
	}

	private void InternalGetPlayerData(ServerResponse callback)
	{
		// Make sure we don't have any stale data
		m_CachedPlayerData = null;

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;
		DatabaseReference playerRef = root.Child("USERS").Child (m_user.UserId).Child ("MEMBERS").Child(Managers.SaveManager.CurrentMember);

		playerRef.GetValueAsync ().ContinueWith (task => 
			{
				if (task.IsFaulted || task.IsCanceled) 
				{
					// Handle Failure
					callback(StatusCode.eError, "GetPlayerData ERROR: Getting DB Data either it doesn't exist or there was no connection");
					return;
				}

				{
					// Handle Success
					DataSnapshot snapshot = task.Result;
					string jsonString = snapshot.GetRawJsonValue ();
					Log("ResolveMemberData: Raw JSON Returned: " + jsonString);

					if (string.IsNullOrEmpty(jsonString))
					{
						callback(StatusCode.eCanceled, "Firebase SaveFile is Empty");
					}
					else
					{
						m_CachedPlayerData = JsonUtility.FromJson<EvmevanSaveFile>(jsonString);

						if (m_CachedPlayerData != null)
							callback(StatusCode.eSuccess, "SaveFile retrieved.");
						else
							callback(StatusCode.eError, "Firebase Save Data could not be Deserialized.");
					}
				}
			});
	}
		
	private void InternalWriteAdminData(Action<StatusCode, string> statusAction)
	{
		string adminString = string.Empty;
		try
		{
			adminString = JsonUtility.ToJson (Managers.SaveManager.Admin);
		}
		catch (System.Exception ex) 
		{
			statusAction (StatusCode.eError, "Deserialization of AdminData Failed: " + ex.Message);
			return;
		}

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;

		root.Child("USERS").Child(m_user.UserId).Child("ADMIN").SetRawJsonValueAsync(adminString).ContinueWith(saveTask => 
			{
				if (saveTask.IsFaulted) 
				{
					// Handle the error...
					statusAction(StatusCode.eError, "SaveRemoteHelper: Remote Save FAILED");
				} 
				else if (saveTask.IsCompleted) 
				{
					statusAction(StatusCode.eSuccess, "SaveRemoteHelper: Remote Save SUCCESSFUL"); 
				}
			});
	}

	private void InternalWritePlayerData(Action<StatusCode, string> statusAction)
	{
		string jsonString = string.Empty;

		try
		{
			jsonString = JsonUtility.ToJson (Managers.SaveManager.SaveFile);
		}
		catch (System.Exception ex)
		{
			statusAction(StatusCode.eError, "Error trying to deserialize Player Data: " + ex.Message);
			return;
		}

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;

		root.Child("USERS").Child(m_user.UserId).Child("MEMBERS").Child(Managers.SaveManager.CurrentMember).SetRawJsonValueAsync(jsonString).ContinueWith(saveTask => 
			{
				if (saveTask.IsFaulted) 
				{
					// Handle the error...
					statusAction(StatusCode.eError, "SaveRemoteHelper: Remote Save FAILED");
				} 
				else if (saveTask.IsCompleted) 
				{
					statusAction(StatusCode.eSuccess, "SaveRemoteHelper: Remote Save SUCCESSFUL");
				}
			});
	}

	private void InternalWritePlayerRecord(BaseRecord record, SaveRecordType type, Action<StatusCode, string> statusAction)
	{
		string recordId = type.ToString ();
		string jsonString = string.Empty;

		try
		{
			jsonString = JsonUtility.ToJson (record);
		}
		catch (System.Exception ex)
		{
			statusAction(StatusCode.eError, "Error trying to deserialize data for " + type.ToString() + " data: " + ex.Message);
			return;
		}

		DatabaseReference root = FirebaseDatabase.DefaultInstance.RootReference;

		root.Child("USERS").Child(m_user.UserId).Child("MEMBERS").Child(Managers.SaveManager.CurrentMember).Child(recordId).SetRawJsonValueAsync(jsonString).ContinueWith(saveTask => 
			{
				if (saveTask.IsFaulted) 
				{
					// Handle the error...
					statusAction(StatusCode.eError, "Write Player Record " + recordId + ": Remote Save FAILED");
				} 
				else if (saveTask.IsCompleted) 
				{
					statusAction(StatusCode.eSuccess, "Write Player Record " + recordId + ": Remote Save SUCCESSFUL");
				}
			});
	}
		
	private bool VerifyAuthenticateCall()
	{
		if (!m_active)
			return false;

		if (m_authenticationStatus != StatusCode.eNone)
		{
			Debug.LogWarning ("Backend Manager is already attempting authentication.");
			return false;
		}

		if (m_auth == null)
		{
			m_auth = FirebaseAuth.DefaultInstance;

			if (m_auth == null)
			{
				Debug.LogWarning ("Firebase Auth Instance is Null");
				return false;
			}
		}

		return true;
	}

	private IEnumerator AuthenticateUser(AuthenticationType type, bool newUser, ServerResponse callback)
	{
		if (!VerifyAuthenticateCall ())
		{
			callback (StatusCode.eCanceled, "Backend Manager Cannot Authenticate Anonymously. Requirements Not Met.");
			yield break;
		}

		m_authenticationStatus = StatusCode.eWorking;

		StatusCode status = StatusCode.eNone;
		string serverMessage = string.Empty;

		ServerResponse response = delegate(StatusCode iStatus, string iMessage) 
		{
			// StatusCode can only be set only if it's currently eWorking
			if (status != StatusCode.eWorking)
				return;
			
			status = iStatus;
			serverMessage = iMessage;
		};

		if (type == AuthenticationType.Anonymous)
		{
			status = StatusCode.eWorking;
			InternalAuthenticateAnonymously (response);
		}
		else if (type == AuthenticationType.Email)
		{
			// If we are creating a new account we need additional info, from them
			if (newUser)
			{
				yield return Managers.DialogManager.ShowAsync<AcountInfo_Ctrl> ("AccountInfoDialog", "Dialog",
					ctrl => 
					{
						ctrl.SetData("Create New User", "Create", "Email...", delegate(string name, string pass) 
							{
								status = StatusCode.eWorking;
								Managers.DialogManager.Remove("AccountInfoDialog");

								InternalCreateEmailUser(name, pass, response);
							}); // Set info
					},
					null, //on show handler
					null); // on remove handler
			}
			else
			{
				yield return Managers.DialogManager.ShowAsync<AcountInfo_Ctrl> ("AccountInfoDialog", "Dialog", 
					ctrl => 
					{ 
						ctrl.SetData("Sign in with your email", "Sign In", "Email...", delegate(string email, string pass) 
							{
								status = StatusCode.eWorking;
								Managers.DialogManager.Remove("AccountInfoDialog");

								InternalAuthenticateWithEmail(email, pass, response);
							}); 
					},
					null, //on show handler
					null); // on remove handler
			}


		}
		else if (type == AuthenticationType.Google)
		{
			status = StatusCode.eWorking;
			InternalAuthenticateWithGoogle (response);
		}
		else
		{
			status = StatusCode.eError;
			serverMessage = "Authentication Failed: " + type.ToString() + " is not supported.";
		}


		// Wait till our call is completed or we timeout.
		float processTime = 0.0f;
		while (status == StatusCode.eNone) 
		{
			// taking just a little extra time for the creation screen.
			yield return null;
		}

		while (status == StatusCode.eWorking) 
		{
			processTime += Time.deltaTime;
			Debug.Log("----- Wait Time: " + processTime);
			if (processTime >= kTimeOut) 
			{
				status = StatusCode.eCanceled;
				serverMessage = "Authenticate User: " + type.ToString() + " Failed: Server Timed Out!";
			}

			yield return null;
		}

		// Cleanup
		m_authenticationStatus = StatusCode.eNone;
		callback (status, serverMessage);
	}

	private void InternalAuthenticateAnonymously(ServerResponse response)
	{
		m_auth.SignInAnonymouslyAsync ().ContinueWith(task => 
		{
				if (task.IsCanceled) 
				{
					response(StatusCode.eCanceled, "SignInAnonymouslyAsync was Canceled."); // Not sure if we need this
					return;
				}

				if (task.IsFaulted) 
				{
					response(StatusCode.eError, "SignInAnonymouslyAsync encountered an error: " + task.Exception);
					return;
				}

				// Firebase user has been created.
				FirebaseUser newUser = task.Result;
				Debug.LogFormat ("User signed in successfully: {0} ({1})", newUser.DisplayName, newUser.UserId);
				response(StatusCode.eSuccess, "User signed in successfully: " + newUser.DisplayName + " - " + newUser.UserId);
			});
	}

	private void InternalAuthenticateWithEmail(string email, string pass, ServerResponse response)
	{
		Credential credential = EmailAuthProvider.GetCredential (email, pass);

		if (credential != null)
		{
			AuthenticateCredential (credential, AuthenticationType.Email, response);
		}
		else
		{
			response (StatusCode.eError, "Authenticate with email failed. Unable to get Email Credential from EmailAuthProvider.");
		}
	}

	private void InternalAuthenticateWithGoogle(ServerResponse response)
	{
		response (StatusCode.eNotSupported, "Authentication with Google is currently not supported.");
	}

	private void AuthenticateCredential(Credential credential, AuthenticationType type, ServerResponse response)
	{
		m_auth.SignInWithCredentialAsync (credential).ContinueWith(task => 
			{
				if (task.IsCanceled) 
				{
					response(StatusCode.eCanceled, "SignInWithCredentialAsync was canceled.");
					return;
				}

				if (task.IsFaulted) 
				{
					response(StatusCode.eError, "SignInWithCredentialAsync encountered an error: " + task.Exception);
					return;
				}

				// Firebase user has been created.
				FirebaseUser newUser = task.Result;
				response(StatusCode.eSuccess, "Email User signed in successfully: " + newUser.DisplayName + ", " + newUser.UserId);
			});
	}

	private void InternalCreateEmailUser(string email, string pass, ServerResponse response)
	{
		m_auth.CreateUserWithEmailAndPasswordAsync (email, pass).ContinueWith(task => 
			{
				if (task.IsCanceled) 
				{
					response (StatusCode.eCanceled, "CreateUserWithEmailAndPasswordAsync was canceled.");
					return;
				}

				if (task.IsFaulted) 
				{
					response(StatusCode.eError, "CreateUserWithEmailAndPasswordAsync had error: " + task.Exception.ToString());
					return;
				}

				InternalUpdateUserEmail(email, response);

				// Firebase user has been created.
				Debug.LogFormat ("Firebase email user created successfully: {0} ({1})", m_user.DisplayName, m_user.UserId);
			});
	}

	private void InternalUpdateUserEmail(string email, ServerResponse response)
	{
		FirebaseUser user = m_auth.CurrentUser;

		if (user != null)
		{
			user.UpdateEmailAsync (email).ContinueWith(task => 
				{
					if (task.IsCanceled || task.IsFaulted)
					{
						Debug.LogWarning ("UpdateEmail was not successful");
						// but still want to send out success statuses since we can recover from this.
						response(StatusCode.eSuccess, "New User Creation succeded, but email update failed.");
						return;
					}

					response(StatusCode.eSuccess, "New User Account was Created Successfully. UserId: " + user.UserId);

				});
		}

	}
	#endregion

	#region SOCIAL

	public override void SocialAuthenticate()
	{
		Log("SocialAuthenticate: Social Authenticate");

		SocialAuthStatusCode = StatusCode.eWorking;

		GooglePlayGames.PlayGamesPlatform.Activate ();

		UnityEngine.Social.localUser.Authenticate (delegate(bool success) {
			if (success) {
				SocialAuthStatusCode = StatusCode.eSuccess;
				Log("SocialAuthenticate: Authentication successful");
				string userInfo = "Username: " + UnityEngine.Social.localUser.userName + 
					" User ID: " + UnityEngine.Social.localUser.id + 
					" Auth: " + UnityEngine.Social.localUser.authenticated +
					" IsUnderage: " + UnityEngine.Social.localUser.underage;
				Log (userInfo);
			}
			else {
				Log("SocialAuthenticate: Authentication failed");
				SocialAuthStatusCode = StatusCode.eError;
			}
		});
	}
	#endregion // Social
	void Log(string _val)
	{
		Debug.Log("=FB= " + _val);
	}
	void LogError(string _val)
	{
		Debug.LogError("=FB= " + _val);
	}
	void LogFormat(string _format, params object[] _args)
	{
		Debug.LogFormat("=FB= " + _format, _args);
	}
}
