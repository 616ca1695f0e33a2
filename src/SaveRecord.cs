/*
 * Holds a record of save fields that can be built empty from an id or read back from a binary
 * stream, and that Save writes out in the same order: the id, an int count, then each field.
 * Lookup and removal scan the list comparing field ids, and every typed setter creates its field
 * on first use. The record counts as dirty when a field was removed since the last Save or when
 * any field reports itself dirty.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class SaveRecord
{			
	public SaveRecord(SaveId id) 
	{
		mId = id;
		mFields = new List<SaveField>();
	}
	
	public SaveRecord(BinaryReader reader)
	{
		mId = new SaveId(reader);
		mFields = new List<SaveField>();

		// The count is always read, but fields are read only when it is between 1 and 9999;
		// otherwise the record stays empty and no field data is consumed.
		int count = Utils.ReadIntFromBinary(reader);
		if (count > 0 && count < 10000)
		{
			for (int i = 0; i < count; i++)
			{
				SaveField field = new SaveField(reader);
				mFields.Add(field);
			}
		}
	}
	
	public SaveId Id
	{
		get { return mId; }
	}

	public bool IsDirty
	{
		get 
		{ 
			// Removal sets this flag because a removed field is no longer in the list to report
			// itself dirty.
			if (mDirty) return true;
			
			int count = mFields.Count;
			for (int i = 0; i < count; i++)
			{
				if (mFields[i].IsDirty) return true;
			}

			return false;
		}
	}
		
	public SaveField GetSaveLoadField(string name, bool createIfNotPresent)
	{
		if (mFields == null)
		{
			mFields = new List<SaveField>();
		}
		
		SaveId id = new SaveId(name);
		int count = mFields.Count;
		
		for (int i = 0; i < count; i++)
		{
			// Null entries are skipped and the first field with an equal id is returned, so a
			// later field with the same id is never found.
			if (mFields[i] != null && mFields[i].Id == id)
			{
				return mFields[i];
			}
		}
		
		if (createIfNotPresent) 
		{
			SaveField field = new SaveField(id);
			mFields.Add(field);
			
			return field;
		}
		
		return null;
	}

	public void RemoveSaveLoadField(string name)
	{
		if (mFields != null)
		{
			SaveId id = new SaveId(name);
			int count = mFields.Count;
			
			for (int i = 0; i < count; i++)
			{
				if (mFields[i].Id == id)
				{
					// The break right after Remove matters: the list has shrunk, so going on with
					// the old count would index past its end.
					mFields.Remove(mFields[i]);
					mDirty = true;
					break;
				}
			}
		}	
	}

	public bool ContainsField(string name)
	{
		for (int i = 0; i < mFields.Count; i++)
		{
			// Unlike lookup and removal, this compares the id's string form with the name directly
			// rather than building a SaveId.
			if (mFields[i].Id.IDString == name) return true;
		}
		return false;
	}
	#region Helpers
	public void SetFieldIfGreater(string name, int value)
	{
		SaveField field = GetSaveLoadField(name, true);
		if (field.Integer < value)
			field.Integer = value;
	}

	public void SetFieldIfGreater(string name, float value)
	{
		SaveField field = GetSaveLoadField(name, true);
		if (field.Float < value)
			field.Float = value;
	}
	public void SetField(string name, float value)
	{
		SaveField field = GetSaveLoadField(name, true);
		field.Float = value;
	}
	public void SetField(string name, int value)
	{
		SaveField field = GetSaveLoadField(name, true);
		field.Integer = value;
	}

	public void SetField(string name, string value)
	{
		SaveField field = GetSaveLoadField(name, true);
		field.String = value;
	}

	public void SetField(string name, bool value)
	{
		SaveField field = GetSaveLoadField(name, true);
		field.Boolean = value;
	}

	#endregion
	
	public void Save(BinaryWriter writer)
	{
		mId.Save(writer);

		int count = mFields.Count;
		writer.Write(count);
		
		for (int i = 0; i < count; i++)
		{
			mFields[i].Save(writer);
		}

		// Only the record's own flag is cleared here; each field's dirty state is whatever
		// SaveField.Save leaves it.
		mDirty = false;
	}
	
	public void Read(System.Text.StringBuilder sb)
	{
		int count = mFields.Count;
		sb.AppendLine("    Record: " + mId.IDString);
		sb.AppendLine("    Field Count: " + count);
		
		for (int i = 0; i < count; i++)
		{
			mFields[i].Read(sb);
		}
	}
	
	private SaveId mId;
	private List<SaveField> mFields;
	private bool mDirty;
}
