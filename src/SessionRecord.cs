/*
 * BaseRecord supplies a dirty flag that only subclasses can raise, a record type that defaults to
 * Session, and a Merge that reports no changes. SessionRecord adds public session fields and can
 * copy them wholesale from another instance.
 */
using UnityEngine;

[System.Serializable]
public abstract class BaseRecord
{
	/// <summary>
	/// Protected and without SerializeField, so JsonUtility leaves it out of the saved JSON.
	/// </summary>
	protected bool _dirty = false;

	protected BaseRecord()
	{}

	public virtual SaveRecordType RecordType { get { return SaveRecordType.Session; } }

	public virtual void Merge(BaseRecord serverRecord, out bool serverChanged, out bool localChanged, ref System.Text.StringBuilder log)
	{
		// The base version changes no data and reports both sides unchanged; subclasses override
		// it to merge.
		localChanged = false;
		serverChanged = false;
	}

	public bool IsDirty { get { return _dirty; } }
	public void Clean() { _dirty = false; }
}

[System.Serializable]
public class SessionRecord : BaseRecord
{
	public string SessionId;
	public bool IsFirstSession;
	public bool IsSubscribed;
	public float StartTime;
	public float LastTime;
	public long LastTimestamp;
	public int RewardCount;
	public int ColoringActivityCount;
	public int PetActivityCount;
	public int LabActivityCount;
	public int ArcadeActivityCount;
	public int LearningActivityCount;

	public SessionRecord() : base() {}
	public override SaveRecordType RecordType { get { return SaveRecordType.Session; } }

	public void SetData(SessionRecord data)
	{
		// Copies all twelve public fields but leaves _dirty untouched.
		RewardCount = data.RewardCount;
		ColoringActivityCount = data.ColoringActivityCount;
		PetActivityCount = data.PetActivityCount;
		LabActivityCount = data.LabActivityCount;
		ArcadeActivityCount = data.ArcadeActivityCount;
		LearningActivityCount = data.LearningActivityCount;
		SessionId = data.SessionId;
		IsFirstSession = data.IsFirstSession;
		IsSubscribed = data.IsSubscribed;
		StartTime = data.StartTime;
		LastTime = data.LastTime;
		LastTimestamp = data.LastTimestamp;
	}
}
