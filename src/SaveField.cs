/*
 * Stores one named value as a SaveId plus a raw byte array. The typed properties read that array
 * back as an int, long, float, bool or UTF-8 string, or callers fill it through a binary stream.
 * Each typed setter compares against the current decoded value and marks the field dirty only on a
 * real change. Save writes the id, the byte length and the bytes, which is the layout the reading
 * constructor expects, and then clears the dirty flag.
 */
using System;
using System.IO;

public class SaveField
{
    // Is this field dirty?
    bool mDirty;
    
    SaveId mId;
    
	byte[] mData;
	
	MemoryStream mMemoryStream;
	BinaryWriter mWriter;

	public SaveField(SaveId id)
	{
        mId = id;
        mDirty = true;
	}
	
	public SaveField(BinaryReader reader)
	{
		// Reads in the order Save writes: the id, then a length, then that many bytes.
		mId = new SaveId(reader);
	
		int data_length = Utils.ReadIntFromBinary(reader);
		
		mData = new byte[data_length];
		
		reader.Read(mData, 0, data_length);
		
		// Freshly loaded, so not dirty.
		mDirty = false;
	}
	
	public SaveId Id
	{
		get { return mId; }
	}
	
	public bool IsDirty
	{
		get { return mDirty; }
	}
	
	public int Integer
	{
		get {
			EnsureValidData(4);
			
			// Bytes are stored most significant first, so 0x01020304 is kept as 01 02 03 04,
			// unlike Int64 and Float, which use BitConverter's platform byte order.
			return (int)((mData[0] << 24) & 0xFF000000) | 
				((mData[1] << 16) & 0x00FF0000) | 
				((mData[2] << 8) & 0x0000FF00) | 
				(mData[3] & 0x000000FF);
		}
		set {
			EnsureValidData(4);

			int orig_val = (int)((mData[0] << 24) & 0xFF000000) | 
				((mData[1] << 16) & 0x00FF0000) | 
				((mData[2] << 8) & 0x0000FF00) | 
				(mData[3] & 0x000000FF);

			if (orig_val != value)
			{
				mData[0] = (byte)((value & 0xFF000000) >> 24);
				mData[1] = (byte)((value & 0x00FF0000) >> 16);
				mData[2] = (byte)((value & 0x0000FF00) >> 8);
				mData[3] = (byte)(value & 0x000000FF);
				mDirty = true;
			}
		}
	}
	
	public long Int64
	{
		get {
			EnsureValidData(8);
			
            return BitConverter.ToInt64(mData, 0);
		}
		set {
			EnsureValidData(8);
			
			long orig_val = BitConverter.ToInt64(mData, 0);
			
			if (orig_val != value)
			{
                // Replaces the buffer with a new eight-byte array instead of writing into the old
                // one.
                mData = BitConverter.GetBytes(value);            
				mDirty = true;
			}
		}
	}
	
	public float Float
	{
		get {
			EnsureValidData(4);
			
            return BitConverter.ToSingle(mData, 0);
		}
		set {
			EnsureValidData(4);
			
			float orig_val = BitConverter.ToSingle(mData, 0);
			
			if (orig_val != value)
			{
				mData = BitConverter.GetBytes(value);
				mDirty = true;
			}
		}
	}
	
	public bool Boolean
	{
		get {
			EnsureValidData(1);
			
			// Only the byte value 1 reads as true; any other value reads as false.
			return mData[0] == 1;
		}
		set {
			EnsureValidData(1);
			
			bool orig_val = mData[0] == 1;
			
			if (orig_val != value)
			{
				if (value)
				{
					mData[0] = 1;
				}
				else
				{
					mData[0] = 0;
				}
				
				mDirty = true;
			}
		}
	}

	public string String
	{
		get {
			if (mData == null)
			{
				// We have to init with some default size, it really doesnt matter
				// what size this is because if they stream write it will get overriden 
				// by the new stream size. In this case we're just guaranteeing that
				// get has the right amount of space to create a string off of
				EnsureValidData(1);
			}

			return System.Text.Encoding.UTF8.GetString(mData);
		}
		set {
			// A null buffer always counts as a change, so setting even an empty string stores
			// bytes and marks the field dirty.
			if (mData == null || System.Text.Encoding.UTF8.GetString(mData) != value)
			{
				mData = System.Text.Encoding.UTF8.GetBytes(value);
				mDirty = true;
			}
		}
	}
	
	public BinaryWriter BeginStreamWrite()
	{
		mMemoryStream = new MemoryStream();
		
		mWriter = new BinaryWriter(mMemoryStream);

		return mWriter;
	}
	
	public void EndStreamWrite(BinaryWriter writer)
	{
		// A writer not returned by the latest BeginStreamWrite is ignored, and the existing bytes
		// stay unchanged.
		if (writer != mWriter)
		{
			return;
		}
		
		mWriter.Flush();
		mWriter.Close();
		
		mData = mMemoryStream.ToArray();
		
		mWriter = null;
		mMemoryStream = null;
		
		// Marked dirty without comparing, even when the new bytes equal the old ones.
		mDirty = true;
	}
	
	public BinaryReader BeginStreamRead()
	{
		if (mData != null)
		{
			return new BinaryReader(new MemoryStream(mData));
		}
		
		return null;
	}
	
    public void Save(BinaryWriter writer)
	{
		// A field without bytes writes nothing at all, not even its id, yet its dirty flag is
		// still cleared.
		if (mData != null)
		{
			mId.Save(writer);
		
			writer.Write(mData.Length);
			writer.Write(mData);
		}
		
		mDirty = false;
	}
	
	public void Read(System.Text.StringBuilder sb)
	{
		if (mData != null)
		{
			sb.AppendLine("        " + mId.IDString);
		}
	}

	void EnsureValidData(int numBytes)
	{   
		// Allocate buffer to hold data if it's needed
        if (mData == null || mData.Length != numBytes)
		{
			mData = new byte[numBytes];
		}
	}
}
