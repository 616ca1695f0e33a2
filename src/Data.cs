/*
 * Static helpers that save and load objects either as JSON through JsonUtility or as
 * BinaryFormatter output compressed with CLZF2, from disk, from Resources text assets, or on a
 * background job. Init must run before PDP_PATH is read, since it builds the path from
 * Application.persistentDataPath. The async variants do the file work in a JobQueue background job
 * and post the completion callback as a main-thread job. Errors inside the load and save helpers
 * are logged and turned into null data or false.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class Data {
	/// <summary>
	/// Null until Init runs.
	/// </summary>
	private static string _path;
	public static string PDP_PATH{
		get{return _path;}
	}

	public static void Init ()
	{
		_path = Application.persistentDataPath + "/";
	}
	
	/// <summary>
	/// The path is plain concatenation, so location needs its trailing separator; PDP_PATH already
	/// ends in "/". Returns null when loading or parsing fails.
	/// </summary>
	public static T LoadData<T>(string location, string name, bool binary) where T : class
	{
		T data = null;
		if(binary){
			data = LoadBinary<T>(location+name);
		}
		else{
			data = LoadJson<T>(location+name);
		}
		
		return data;
	}
	
	public static void LoadDataAsync<T>(string location, string name, bool binary, DataLoadDelegate<T> OnComplete = null) where T: class{

        Debug.LogWarning("Start Load");

		JobQueue.Instance.AddBackgroundJob( new DelegateJob (
				() => {
					T data = null;
					bool success = false;
					if(binary){
						data = LoadBinary<T>(location+name);
					}
					else{
						data = LoadJson<T>(location+name);
					}
					// success only reflects a non-null result, because LoadBinary and LoadJson
					// return null on any error.
					if(data !=  null){
						success = true;
					}
				
				// The callback is queued on the main thread so it can use the Unity API; with no
				// callback the load still runs and its result is dropped.
				JobQueue.Instance.AddMainThreadJob( new DelegateJob(() => 
					{
						if(OnComplete != null)
						{
                            Debug.LogWarning("Load Complete");

                            OnComplete(data, success);
						}
					}), true
				);
				}
				));
	}
	
	
	
	public static bool WriteData<T>(T data, string location, string name, bool binary)  where T : class
	{
		bool success = false;
		// The directory check here sits outside any try, so a failure to create it throws to the
		// caller instead of returning false.
		if(!Directory.Exists(location))
		{
			Directory.CreateDirectory(location);
		}
		if(binary){
			success = SaveAsBinary<T>(data, location+name);
		}
		else{
			success = SaveAsJson<T>(data, location+name);
		}
		return success;
	}
	
	public static void WriteDataAsync<T>(T data, string location, string name, bool binary, DataWriteDelegate onComplete = null) where T: class
	{
		// Same steps as WriteData, run off the main thread; onComplete later receives the result
		// on the main thread.
		JobQueue.Instance.AddBackgroundJob( new DelegateJob (() => {
						if(!Directory.Exists(location))
						{
							Directory.CreateDirectory(location);
						}
						bool success = false;
						if(binary){
							success = SaveAsBinary<T>(data, location+name);
						}
						else{
							success = SaveAsJson<T>(data, location+name);
						}
						
						JobQueue.Instance.AddMainThreadJob( new DelegateJob(() => 
						{
							if(onComplete != null)
							{
                                Debug.LogWarning("Write Complete");
                                onComplete(success);
							}
						}), true
						);
						
				})
			);
	}

	public static T LoadFromResources<T>(string path, string fileName, bool binary) where T : class 
		{
			T data = null;
			try{
				TextAsset textAsset = Resources.Load(path+fileName) as TextAsset;
				// Also null when the loaded asset is not a TextAsset, since the as cast yields
				// null.
				if(textAsset == null)
				{
					Debug.LogError("Warning: Error textasset ["+path+fileName+ "] is null");
					return data;
				}
				
				 using (MemoryStream stream = new MemoryStream(textAsset.bytes))
				 {

				 	if(binary){
						byte[] bytes = null;
						bytes = ReadStreamFullyToBytes(stream);
						// fileName is passed only for the log message if decompression fails.
						data = DecompressObject<T>(bytes, fileName);
				 	}
				 	else
				 	{
				 		string jsonString = null;
					    using (StreamReader reader = new StreamReader(stream))
					    {
					        jsonString = reader.ReadToEnd();
					    }
					    data = JsonUtility.FromJson<T>(jsonString);
				 	}

				 }

				
			}
			catch(System.Exception e){
				// Any exception while reading or parsing leaves data null, which is returned.
				Debug.LogWarning("Warning: Error from getting resrouce ["+fileName+ "] exception: " + e.Message);
			}
			
			return data;
		}
	
	
		private static T LoadBinary<T>(string path) where T: class{
			try
			{
				byte[] bytes = File.ReadAllBytes(path);

				// path is used only in the log message on failure.
				T data = DecompressObject<T>(bytes, path);
					
				return data;
			}
			catch(Exception e)
			{
				Debug.LogError("Error: unable to load Binary File: "+path+" - " + e.ToString());
			}
			return null;
			
				
		}
	
		private static T LoadJson<T>(string path) where T : class 
		{
			try{
                string jsonString = null;
 				
				 using (StreamReader reader = new StreamReader(path))
				 {
				    		jsonString = reader.ReadToEnd();
				    		// Fewer than 3 characters read triggers a second read of the whole
				    		// file with File.ReadAllText before parsing.
				    		if(jsonString.Length < 3)
				    		{
				    			jsonString = File.ReadAllText(path);
				    		}

				 }
				 
				 T data = JsonUtility.FromJson<T>(jsonString);

				return data;
			}catch(Exception e)
			{
				Debug.LogError("Error: unable to load JSON File: "+path+" - " + e.ToString());
			}
			return null;
		}
	
		private static bool SaveAsBinary<T>(T data,string savePath) where T : class
		{
			try
			{
				byte[] bytes = CompressObject<T>(data);				
				 FileInfo file = new FileInfo(Path.GetDirectoryName(savePath));
                 file.Directory.Create(); 
                    
				File.WriteAllBytes(savePath, bytes);
				return true;
			}catch(Exception e)
			{
				Debug.LogError("Error: cannot convert Binary File to Json - " + e.ToString());
				return false;
				
			}
		
		}
    
    	private static bool SaveAsJson<T>(T data, string savePath) where T : class 
		{
			
			try{
				string jsonString = JsonUtility.ToJson(data);
	                 FileInfo file = new FileInfo(Path.GetDirectoryName(savePath));
	                 file.Directory.Create(); 
	                    
					File.WriteAllText(savePath,jsonString);
					
					return true;
				}catch(Exception e)
				{
					Debug.LogError("Error: cannot save json file. - " + e.ToString());
					return false;
				}
		}


	/// <summary>
	/// Serializes with BinaryFormatter, so T must be marked serializable, then compresses with
	/// CLZF2; returns null if either step throws.
	/// </summary>
	public static byte[] CompressObject<T>(T i_data) where T : class
	{
		byte[] bytes = null;
		try
		{
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize (stream, i_data);
				bytes = stream.ToArray();
			}
			
			bytes = CLZF2.Compress(bytes);
		}
		catch(Exception e)
		{
			Debug.Log("Warning: Error compressing object exception: " + e.ToString());
		}
		
		return bytes;
	}
	
	
	/// <summary>
	/// Reverse of CompressObject: decompress, deserialize, cast to T; a failed cast is an
	/// InvalidCastException and also ends in the catch, returning null.
	/// </summary>
	public static T DecompressObject<T>(byte[] i_bytes, string fileName) where T : class 
	{
		
		T data = null;
		try
		{
			
			byte[] gzipBuffer = CLZF2.Decompress(i_bytes);
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream(gzipBuffer))
			{
				data = (T)formatter.Deserialize(stream);
			}
		}
		catch(Exception e)
		{
			Debug.Log("Warning: Error decompressing "+ fileName +" object exception: " + e.Message+"\n"+e.ToString());
		}
		return data;
	}
	
	/// <summary>
	/// Copies from the stream's current position to its end in 16 KB chunks until Read returns 0;
	/// for a 40,000-byte memory stream, reads return 16,384, 16,384 and 7,232 bytes.
	/// </summary>
	public static byte[] ReadStreamFullyToBytes(Stream input)
	{
	    byte[] buffer = new byte[16*1024];
	    using (MemoryStream ms = new MemoryStream())
	    {
	        int read;
	        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
	        {
	            ms.Write(buffer, 0, read);
	        }
	        return ms.ToArray();
	    }
	}
}
