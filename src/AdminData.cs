/*
 * Holds account-level state: member names, the last active member, an email, two subscription
 * times, and an id with its authentication type. The MemberNames, LastActiveMember and both
 * subscription setters pass through WasModified, which raises IsDirty and restamps LastModified in
 * UTC, while Email only raises IsDirty. Only fields marked SerializeField go into the JSON that
 * JsonUtility writes, so the id and its type must be supplied again through SetIds.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdminData
{
	[SerializeField]
	private string m_lastModified = null;
	[SerializeField]
	private List<string> m_memberNames = null;
	[SerializeField]
	private string m_lastActiveMember = string.Empty;

	[SerializeField]
	private string _email;
	[SerializeField]
	private long _subscriptionLocalEndTime;
	[SerializeField]
	private long _subscriptionLastKnownTime;

	private string _adminId = string.Empty;
	private AuthenticationType _idType;

	//********************************
	// PUBLIC INTERFACE
	//********************************
	public AdminData()
	{
        // A default DateTime is the minimum value, so LastModified starts as
        // 0001-01-01T00:00:00.000. Setting it through the property does not raise IsDirty.
        System.DateTime time = new System.DateTime();
        LastModified = time.ToString("yyyy-MM-ddTHH:mm:ss.fff");

        m_memberNames = new List<string>();
	}

	public string LastModified {
		get { return m_lastModified; }
		set { m_lastModified = value;}
	}

	public List<string> MemberNames {
		get { return m_memberNames; }
		set { m_memberNames = value; WasModified(); }
	}

	public string LastActiveMember {
		get { return m_lastActiveMember; }
		set { m_lastActiveMember = value; WasModified(); }
	}

	public string Id {
		get { return _adminId; }
	}

	public AuthenticationType IdType {
		get { return _idType; }
	}

	public bool IsDirty {
		get; set;
	}

	public string Email {
		get { return _email; }
		set { _email = value; IsDirty = true; }
	}

	public long SubscriptionLocalEndTime {
		get { return _subscriptionLocalEndTime; }
		set { _subscriptionLocalEndTime = value; WasModified(); }
	}

	public long SubscriptionLastKnownTime {
		get { return _subscriptionLastKnownTime; }
		set { _subscriptionLastKnownTime = value; WasModified(); }
	}

	/// <summary>
	/// Does not mark the data dirty and does not touch LastModified.
	/// </summary>
	public void SetIds(string id, AuthenticationType type)
	{
		_idType = type;
		_adminId = id;
	}

	//****************************
	// UTIL
	//****************************
	private void WasModified()
	{
		IsDirty = true;
		LastModified = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff");
	}
}
