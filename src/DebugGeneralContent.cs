/*
 * Debug section that shows account and session details and offers sign-in, account creation and
 * sign-out. Each sign-in handler passes a ServerResponse callback to the BackendManager. On
 * success, Google and email sign-ins sync Firebase data, while anonymous sign-in and new email
 * accounts save all data. Either path then refills the labels. The session length label is
 * refreshed once a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameTools;
using GameTools.DataHub;
using UnityEngine.UI;
using Red;

public class DebugGeneralContent:DebugContent_Controller
{
	public Text AdminId;
	public Text AuthenticationType;
	public Text MemberName;
	public Text SessionLength;
	public Text IsFirstSession;
	public Text IsSubscribed;
	public Text SubscriptionExpiration;

	public Button	Anonymous;
	public Button	Google;
	public Button	Email;
	public Button	NewAccount;

	float ticker;

	public override void Initialize()
	{
		SetText();
	}
	
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Subtracting one second keeps the overshoot, so a ticker of 1.02 becomes 0.02 and the
		// refresh rate does not drift.
		ticker += Time.deltaTime;
		if(ticker >= 1f)
		{
			ticker -= 1f;
			UpdateText();
		}
	}

	/// <summary>
	/// Cancels the delayed label refill queued by HandleSignOut if the section is destroyed before
	/// it fires.
	/// </summary>
	void OnDestroy()
	{
		RedTween.KillTweensWithTag("signOut");
	}

	void UpdateText()
	{
		var sess = Managers.Game.Session;
		// Whole seconds since the session started, floored: 12.7 shows as "12".
		SessionLength.text = Mathf.FloorToInt(Time.time - sess.StartTime).ToString();
	}

	void SetText()
	{
		AdminId.text = Managers.BackendManager.GetUserID();
		AuthenticationType.text = Managers.BackendManager.CurrentAuthType.ToString();
		MemberName.text = Managers.SaveManager.SaveFile.PlayerId;

		// Unlike UpdateText, this shows LastTime minus StartTime without rounding.
		SessionLength.text = (Managers.Game.Session.LastTime - Managers.Game.Session.StartTime).ToString();
		IsFirstSession.text = (Managers.Game.Session.IsFirstSession)?"YES":"NO";
		// Subscription fields are fixed text here.
		IsSubscribed.text = "NO";
		SubscriptionExpiration.text = "N/A";
	}

	/// <summary>
	/// Blanks only the account labels; the session and subscription fields are written as in
	/// SetText.
	/// </summary>
	void ClearText()
	{
		AdminId.text = string.Empty;
		AuthenticationType.text = string.Empty;
		MemberName.text = string.Empty;
		
		SessionLength.text = (Managers.Game.Session.LastTime - Managers.Game.Session.StartTime).ToString();
		IsFirstSession.text = (Managers.Game.Session.IsFirstSession)?"YES":"NO";
		IsSubscribed.text = "NO";
		SubscriptionExpiration.text = "N/A";
	}

	public void HandleAuthenticateAnonymously()
	{
		ServerResponse resp = new ServerResponse((BackendManager.StatusCode r_status, string r_message)=>{			
			Debug.Log("Anonymous Authenication Ended with: " + r_status + " - " + r_message);

			if(r_status == BackendManager.StatusCode.eSuccess)
			{
				StartCoroutine(HandleFinishAuthenticate(false));
			}
		});

		Managers.BackendManager.AuthenticateAnonymously(resp);
	}

	public void HandleAuthenticateWithGoogle()
	{
		ServerResponse resp = new ServerResponse((BackendManager.StatusCode r_status, string r_message)=>{			
			Debug.Log("Email Authenication Ended with: " + r_status + " - " + r_message);

			if(r_status == BackendManager.StatusCode.eSuccess)
			{
				StartCoroutine(HandleFinishAuthenticate(true));
			}
		});
		
		Managers.BackendManager.AuthenticateWithGoogle(resp);
	}

	public void HandleAuthenticateWithEmail()
	{
		ServerResponse resp = new ServerResponse((BackendManager.StatusCode r_status, string r_message)=>{			
			Debug.Log("Email Authenication Ended with: " + r_status + " - " + r_message);

			if(r_status == BackendManager.StatusCode.eSuccess)
			{
				StartCoroutine(HandleFinishAuthenticate(true));
			}
		});

		Managers.BackendManager.AuthenticateWithEmail(resp);
	}

	public void HandleSignOut()
	{
		ClearText();
		Managers.BackendManager.SignOutCurrentUser();

		// The labels are refilled half a second after sign-out, under the "signOut" tag that
		// OnDestroy kills.
		RedTween.Wait(0.5f, SetText, "signOut");
	}

	/// <summary>
	/// true syncs all Firebase data and false saves all data; the labels refresh only after the
	/// chosen coroutine completes.
	/// </summary>
	IEnumerator HandleFinishAuthenticate(bool sync)
	{
		if(sync)
		{
			yield return Managers.SaveManager.SyncAllFirebaseData(true);
		}else
		{
			yield return Managers.SaveManager.SaveAllData(true);
		}
		SetText();
	}

	public void HandleCreateEmailAccount()
	{
		ServerResponse resp = new ServerResponse((BackendManager.StatusCode r_status, string r_message)=>{			
			Debug.Log("New Email User Creation Ended with: " + r_status + " - " + r_message);

			if(r_status == BackendManager.StatusCode.eSuccess)
			{
				StartCoroutine(HandleFinishAuthenticate(false));
			}
		});

		Managers.BackendManager.CreateNewEmailUser(resp);
	}

	public void HandleFakeSubscription()
	{

	}

	public void HandleClearFakeSubscription()
	{

	}
}
