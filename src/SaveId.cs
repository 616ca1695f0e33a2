/*
 * Names a record or field by a string together with a hash of it. Two ids are equal only when both
 * hash and string match. GetHashCode returns the stored hash, so ids work as keys in hashed
 * collections. On disk an id is the hash, the UTF-8 byte count and the bytes.
 */
using System.IO;

public class SaveId
{
	int mIdHash;
	string mIdString;
	
	public SaveId(int hashedId, string stringId)
	{
		mIdHash = hashedId;
		mIdString = stringId;
	}
	
	public SaveId(string stringId)
	{
		// The hash comes from the runtime's string hash and is saved to file; Load recomputes it
		// from the string, so reloaded ids compare by the value of the current run.
		mIdHash = stringId.GetHashCode();
		mIdString = stringId;
	}
	
	public SaveId(BinaryReader reader)
	{
		Load(reader);
	}
	
	public string IDString
	{
		get { return mIdString; }
	}
	
	public static bool operator == (SaveId id1, SaveId id2)
	{
		// Comparing the hashes first rejects most differing ids before any string comparison.
		return id1.mIdHash == id2.mIdHash && id1.mIdString == id2.mIdString;
	}
	
	public static bool operator != (SaveId id1, SaveId id2)
	{
		return id1.mIdHash != id2.mIdHash || id1.mIdString != id2.mIdString;
	}

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        SaveId SLID = obj as SaveId;

        // The cast to object makes this a reference null check instead of a call to the overloaded
        // ==.
        if ((object)SLID == null)
        {
            return false;
        }

        return mIdHash == SLID.mIdHash && mIdString == SLID.mIdString;
    }

    public override int GetHashCode()
    {
        return mIdHash;
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(mIdHash);
        // The length is a byte count, not a character count: a two-character name with one
        // accented letter takes three bytes.
        writer.Write(System.Text.Encoding.UTF8.GetByteCount(mIdString));
        writer.Write(System.Text.Encoding.UTF8.GetBytes(mIdString));
    }

    public void Load(BinaryReader reader)
    {
        // This value only moves the reader past the stored hash; it is recomputed below.
        mIdHash = Utils.ReadIntFromBinary(reader);

        int string_length = Utils.ReadIntFromBinary(reader);
        byte[] string_bytes = new byte[string_length];
        reader.Read(string_bytes, 0, string_length);

        mIdString = System.Text.Encoding.UTF8.GetString(string_bytes);
        mIdHash = mIdString.GetHashCode();
    }
}
