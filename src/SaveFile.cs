/*
 * Keeps an ordered list of records, each found by a SaveId built from its name, and streams the
 * list as a record count followed by every record. The typed Get methods look up a record and then
 * a field without creating either. When one is missing they return false and leave the ref
 * argument untouched. The Set methods go through GetField, which by default creates a missing
 * record and field before the value is written. The file counts as dirty when its own flag has
 * been set by a removal or when any record reports dirty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class SaveFile
{
	public List<SaveRecord> mRecords;
	
	bool mDirty;

	public SaveFile()
	{
		mRecords = new List<SaveRecord>();
	}
	
	public SaveFile(BinaryReader reader)
	{
		mRecords = new List<SaveRecord>();
		
		// A count of zero, a negative count, or 10000 or more loads no records, so a corrupt
		// header yields an empty file instead of a huge loop.
		int record_count = Utils.ReadIntFromBinary(reader);
        if (record_count > 0 && record_count < 10000)
        {
            for (int i = 0; i < record_count; i++)
            {
                SaveRecord record = new SaveRecord(reader);
                mRecords.Add(record);
            }			
		}
        
		// Newly loaded, so not dirty.
		mDirty = false;
	}
	
    /// <summary>
    /// Gets a value indicating whether this <see cref="SaveFile"/> is dirty.
    /// </summary>
	public bool IsDirty
	{
		get
        {
			// Checks the file's own flag first, then stops at the first dirty record.
			if (mDirty)
            {
				return true;
            }
			
			int record_count = mRecords.Count;
			
			for (int i = 0; i < record_count; i++)
			{
				if (mRecords[i].IsDirty)
                {
					return true;
                }
			}

			return false;
		}
	}
	
    public bool GetString(string record, string field, ref string val)
	{
		SaveRecord sl_record = GetSaveLoadRecord(record, false);

		if (sl_record == null)
			return false;

		SaveField sl_field = sl_record.GetSaveLoadField(field, false);

		if (sl_field == null)
			return false;

		val = sl_field.String;

		return true;
	}

    public bool GetInt(string record, string field, ref int val)
	{
		SaveRecord sl_record = GetSaveLoadRecord(record, false);

		if (sl_record == null)
			return false;

		SaveField sl_field = sl_record.GetSaveLoadField(field, false);

		if (sl_field == null)
			return false;

		val = sl_field.Integer;

		return true;
	}
	
    /// <summary>
    /// Gets the bool.
    /// </summary>
    /// <returns><c>true</c>, if bool was gotten, <c>false</c> otherwise.</returns>
    /// <param name="record">Record.</param>
    /// <param name="field">Field.</param>
    /// <param name="val">Value.</param>
	public bool GetBool(string record, string field, ref bool val)
	{
		SaveRecord sl_record = GetSaveLoadRecord(record, false);

		if (sl_record == null)
			return false;

		SaveField sl_field = sl_record.GetSaveLoadField(field, false);

		if (sl_field == null)
			return false;

		val = sl_field.Boolean;

		return true;
	}
	
    public bool GetFloat(string record, string field, ref float val)
	{
		SaveRecord sl_record = GetSaveLoadRecord(record, false);

		if (sl_record == null)
			return false;

		SaveField sl_field = sl_record.GetSaveLoadField(field, false);

		if (sl_field == null)
			return false;

		val = sl_field.Float;

		return true;
	}

	public bool GetStream(string record, string field, ref byte[] val)
	{
		SaveRecord sl_record = GetSaveLoadRecord(record, false);

		if (sl_record == null)
			return false;

		SaveField sl_field = sl_record.GetSaveLoadField(field, false);

		if (sl_field == null)
			return false;

		BinaryReader reader = sl_field.BeginStreamRead();

		// Also returns false when the field exists but holds no bytes, since BeginStreamRead then
		// returns null.
		if (reader == null)
			return false;

		val = Data.ReadStreamFullyToBytes(reader.BaseStream);

		return true;
	}

	public bool SetInt(string record, string field, int val, bool createIfNotPresent = true)
	{
		// With createIfNotPresent false, returns false and writes nothing when the record or field
		// is missing.
		SaveField sl_field = GetField(record, field, createIfNotPresent);

		if (sl_field == null)
			return false;

		sl_field.Integer = val;

		return true;
	}
	
    /// <summary>
    /// Sets the string.
    /// </summary>
    /// <returns><c>true</c>, if string was set, <c>false</c> otherwise.</returns>
    /// <param name="record">Record.</param>
    /// <param name="field">Field.</param>
    /// <param name="val">Value.</param>
    /// <param name="createIfNotPresent">If set to <c>true</c> create if not present.</param>
	public bool SetString(string record, string field, string val, bool createIfNotPresent = true)
	{
		SaveField sl_field = GetField(record, field, createIfNotPresent);

		if (sl_field == null)
			return false;

		sl_field.String = val;

		return true;
	}
	
    /// <summary>
    /// Sets the float, returns false on failure
    /// </summary>
    /// <returns><c>true</c>, if float was set, <c>false</c> otherwise.</returns>
    /// <param name="record">Save Record</param>
    /// <param name="field">Save Field</param>
    /// <param name="val">Value to be written</param>
    /// <param name="createIfNotPresent">Create If not present</param>
    public bool SetFloat(string record, string field, float val, bool createIfNotPresent = true)
	{
		SaveField sl_field = GetField(record, field, createIfNotPresent);

		if (sl_field == null)
			return false;

		sl_field.Float = val;

		return true;
	}

	public bool SetBool(string record, string field, bool val, bool createIfNotPresent = true)
	{
		SaveField sl_field = GetField(record, field, createIfNotPresent);

		if (sl_field == null)
			return false;

		sl_field.Boolean = val;

		return true;
	}

	public bool SetBytes(string record, string field, byte[] val, bool createIfNotPresent = true)
	{
		SaveField sl_field = GetField(record, field, createIfNotPresent);

		if (sl_field == null)
			return false;

		// Each byte goes through the field's stream writer; EndStreamWrite then copies the stream
		// into the field and marks it dirty.
		BinaryWriter writer = sl_field.BeginStreamWrite();

		for (int i = 0; i < val.Length; i++)
		{
			writer.Write(val[i]);
		}
		
		sl_field.EndStreamWrite(writer);

		return true;
	}
	
    public SaveField GetField(string record, string field, bool createIfNotPresent)
    {
        // The same flag governs both steps, so with creation enabled a missing record is added
        // before the field is even looked up.
        SaveRecord sl_record = GetSaveLoadRecord(record, createIfNotPresent);

        if (sl_record == null)
            return null;

        SaveField sl_field = sl_record.GetSaveLoadField(field, createIfNotPresent);

        return sl_field;
    }

    public SaveRecord GetSaveLoadRecord(string name, bool createIfNotPresent)
	{		
		// Rebuilds the list if it was set to null through the public mRecords field.
		if (mRecords == null)
		{
			mRecords = new List<SaveRecord>();
		}

		SaveId sid = new SaveId(name);
		
		int count = mRecords.Count;
	
		// Linear search. SaveId equality needs both the hash and the name to match, so the first
		// record with that name is returned.
		for (int i = 0; i < count; i++)
		{
			if (mRecords[i].Id == sid)
			{
				return mRecords[i];
			}
		}
		
        // No record, so create one
        if (createIfNotPresent)
        {
            SaveRecord rec = new SaveRecord(sid);
            mRecords.Add(rec);
		
            return rec;
        }
		
		return null;
	}

    /// <summary>
    /// Removes the save load record.
    /// </summary>
    /// <param name="name">Record name.</param>
	public void RemoveSaveLoadRecord(string name)
	{		
		if (mRecords != null)
		{
			SaveId sid = new SaveId(name);
		
			int count = mRecords.Count;
			
			for (int i = 0; i < count; i++)
			{
                if (mRecords[i].Id == sid)
                {
                    // The break is needed because the loop bound was cached before the removal, so
                    // continuing would index past the shortened list.
                    mRecords.Remove(mRecords[i]);
                    // Set so that IsDirty reports the removal until the next Save.
                    mDirty = true;
                    break;
                }
			}
		}
	}
	
	public void RemoveAllRecords()
	{
		// Clears the existing list in place, so any reference to it held through mRecords sees it
		// empty as well.
		mRecords.Clear();
	}
	
	public void Save(BinaryWriter writer)
	{
		int num_records = mRecords.Count;
		
		// The count is written before the records, matching the reading constructor.
		writer.Write(num_records);
		
		for (int i = 0; i < num_records; i++)
		{
			mRecords[i].Save(writer);
		}
		
		mDirty = false;
	}
	
	public void Read(System.Text.StringBuilder sb)
	{
		int num_records = mRecords.Count;
		
		// Writes a count line followed by each record's summary into the builder.
		sb.AppendLine("Record Count: " + num_records);
		
		for (int i = 0; i < num_records; i++)
		{
			mRecords[i].Read(sb);
		}
	}

	public void ClearAllRecords()
	{
		// Swaps in a new list; a reference to the old list taken earlier through mRecords still
		// holds the old records.
		mRecords = new List<SaveRecord>();
	}
}
