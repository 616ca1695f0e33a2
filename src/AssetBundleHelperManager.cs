using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AssetBundles;
using GameTools;

public class AssetBundleHelperManager : ManagerBase 
{
	private MasterAssetToBundleMap m_assetBundleMap;

	[Tooltip("URL that bundles will be downloaded from")]
	[SerializeField] private string m_remoteURL;

	[Tooltip("Local path the bundles will be opened from. Note full path structure is as follows <streaming assets folder> / <platform-name> / <localPath>")]
	[SerializeField] private string m_localPath;

	[SerializeField] private string m_overrideDataVersion;

	[SerializeField] private int m_assetBundleDownloadGrpSize = 2;
	[SerializeField] private int m_timeout = 60;

	[Tooltip("Bundle to find the Asset Bundle Map")]
	[SerializeField] private string m_assetBundleMapBundle;

	[Tooltip("Name of the Asset Bundle Map asset")]
	[SerializeField] private string m_assetBundleMapName;

	private int _originalBatchDownloadCount 	= 0;

	private bool _setUpSuccess = false;

	#region ManagerBase

	public override IEnumerator RunInitialization()
	{        
        Debug.Log("Initializing AssetBundleHelperManager");

		Signal.AddListener<string,AssetUpdateStatus>( SignalType.WebDownloadComplete, HandleWebDownloadComplete );

        yield return StartCoroutine(SetupBundleManager(false, delegate(string error)
		{
			if(!string.IsNullOrEmpty(error))
			{
				Debug.LogWarning("Warning: AssetBundleHelperManager Failed to SetUp: " + error);
				_setUpSuccess = false;
				this.InitState = GameTools.InitState.Initialized;
			}
			else
			{
				this.InitState = GameTools.InitState.Initialized;
			}
		}));
    }

    public override IEnumerator RunSetup()
	{
        Debug.Log("Setting Up AssetBundleHelperManager");
        this.InitState = GameTools.InitState.Complete;
		yield return null;
    }

	public override IEnumerator Reset(System.Action<string> _finished = null)
	{
		yield return StartCoroutine(SetupBundleManager(true, _finished));
	}

	public IEnumerator SetupBundleManager(bool _fullPreload = false, System.Action<string> _finished = null)
	{
		string dataVersion = Managers.RemoteManager.RemoteData.DataVersion;

		dataVersion = !string.IsNullOrEmpty(this.OverrideDataVersion) ? this.OverrideDataVersion : dataVersion;

		AssetBundleManager.Timeout = m_timeout;

		if((RemoteUpdateMode.LocalOnly == Managers.RemoteManager.RemoteMode) ||
		   (Application.isEditor && (RemoteUpdateMode.LocalOnlyInEditor == Managers.RemoteManager.RemoteMode)))
		{
#if UNITY_EDITOR
			AssetBundleManager.SetSourceAssetBundleDirectory(this.LocalPath);
			AssetBundleManager.DataVersion = UnityEngine.Random.Range(0, 1000).ToString();
#else
			AssetBundleManager.SetSourceAssetBundleDirectory(this.LocalPath);
			AssetBundleManager.DataVersion = UnityEngine.Random.Range(0, 1000).ToString();
#endif
		}
		else
		{
            AssetBundleManager.SetSourceAssetBundleURL(Path.Combine(this.RemoteURL, dataVersion));
			AssetBundleManager.DataVersion = dataVersion;
		}

        AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
		if (request != null)
		{
			yield return StartCoroutine(request);
			if(!string.IsNullOrEmpty(request.Error))
			{
				this.SetUpBundleManagerWithNoInternet( _finished );
				yield break;     
			}
		}
		//load remote asset map
		AssetBundleManager.DataVersion = dataVersion;
        AssetBundleLoadAssetOperation mapRequest = AssetBundleManager.LoadAssetAsync(this.AssetBundleMapBundle, this.AssetBundleMapName, typeof(TextAsset));
		if (mapRequest == null)
		{
		    if(_finished != null)
		        _finished("mapRequest == null!");
		    yield break;
		}

        yield return StartCoroutine(mapRequest);
		if(!string.IsNullOrEmpty(mapRequest.Error))
		{
			this.SetUpBundleManagerWithNoInternet( _finished );
			yield break;
		}

        TextAsset mapAsset = mapRequest.GetAsset<TextAsset>();
		if(mapAsset)
		{
			m_assetBundleMap = JsonUtility.FromJson<MasterAssetToBundleMap>(mapAsset.text);
			m_assetBundleMap.RefreshMap();
		}
		else
		{
			Debug.LogError("Missing AssetBundleMap: " + AssetBundleMapName + " from bundle:" + AssetBundleMapBundle);
		}

		if (_fullPreload)
        {
            yield return PreLoadAllBundles();
        }

		_setUpSuccess = true;
		if(_finished != null)
			_finished(string.Empty);
        yield return null;
    }

	private void SetUpBundleManagerWithNoInternet(System.Action<string> _finished = null)
	{
		Debug.LogWarning("!!! WARNING: Game Is Initializeing with no data and no Internet !!!");
		this.m_assetBundleMap = new MasterAssetToBundleMap();
		_setUpSuccess = false;
		if(_finished != null)
			_finished("No Internet");
	}

	private void HandleWebDownloadComplete(string bundleName, AssetUpdateStatus status)
	{
		Debug.Log("<== Download Done: " + bundleName + " Status: " + status + " ==>");
	}

	/// <summary>
	/// Download all bundles.  Can be usefull especially for editor and dev purposes.
	/// </summary>
	/// <returns>The all bundles.</returns>
    private IEnumerator PreLoadAllBundles(System.Action<int> preLoadCountAction = null)
    {
		List<AssetBundleLoadOperation> operations = new List<AssetBundleLoadOperation>();
		CoroutineJoin coroutineJoin = new CoroutineJoin(this);
		List<string> bundles = new List<string>(m_assetBundleMap.Bundles);

		if(preLoadCountAction != null)
		{
			preLoadCountAction(bundles.Count);
		}

		int pointer = 0;
		int group = 0;
		int groupSize = m_assetBundleDownloadGrpSize;
		while (pointer < bundles.Count)
	    {
	        for (int i = 0; i < groupSize; i++)
			{
				int bundleIndex = pointer + i;
				if (bundleIndex < bundles.Count)
				{
                    AssetBundleLoadOperation request = AssetBundleManager.LoadAssetBundle(bundles[bundleIndex], false, true);
					if(request != null)
					{
						coroutineJoin.StartSubtask(request);
						operations.Add(request);
                        if (request is AssetBundleDownloadOperation)
                        {
                            Debug.Log("PreLoad Download Opperation: " + ((AssetBundleDownloadOperation)request).AssetBundleName);
                        }
					}
					else
					{
						Debug.Log("Bundle: " + bundles[bundleIndex] + " has already been processed");
						Signal.Send(SignalType.WebDownloadComplete, bundles[bundleIndex], AssetUpdateStatus.AlreadyUpToDate);
					}
				}

			}
			pointer += groupSize;
			++group;
	        yield return coroutineJoin.WaitForAll();
			Debug.Log("Preload Group: "+group+" complete.");
		}
	
        foreach (var operation in operations)
        {
	        if (!string.IsNullOrEmpty(operation.Error))
            {
	            if (operation is AssetBundleDownloadOperation)
	            {
	                AssetBundleDownloadOperation abOperation = operation as AssetBundleDownloadOperation;
	                Debug.LogError(operation.Error + ": " + abOperation.AssetBundleName + " from URL: " + abOperation.GetSourceURL());
	            }
	            else
	            {
                    Debug.LogError(operation.Error);
	            }
            }
        }
    }

	/// <summary>
	/// Loads the asset async from map.
	/// </summary>
	/// <returns>The asset async from map.</returns>
	/// <param name="_assetName">Asset name.</param>
	/// <param name="_isSticky">If set to <c>true</c> is sticky.</param>
	/// <param name="_finished">Finished.</param>
	public IEnumerator LoadAssetAsyncFromMap<T>(string _assetName, bool _isSticky, System.Action<T> _finished) where T : UnityEngine.Object
	{
		string typeStr = typeof(T).ToString();
#if UNITY_EDITOR
		if(string.IsNullOrEmpty(typeStr))
		{
			//for somereason the type is an empty string....
			throw new System.InvalidOperationException("'typeStr' is empty when it must be a valid non-empty asset type");
		}

		//validate the map and make sure it has been built correctly.  This should never happen but just to cover our butts.
		List<AssetKey> ignoredOut = new List<AssetKey>();
		if(!this.m_assetBundleMap.ValidateMap(out ignoredOut))
		{
            Debug.LogError("=== THE ASSET BUNDLE MAP DOES NOT CONTAIN A KEY FOR THE ASSET: "+_assetName+" TYPE: "+typeStr+" MAKE SURE YOU CHECKED OUT AND BUILT YOUR ASSETS! ===");
		}
#endif

		string bundle = m_assetBundleMap.GetBundleFromAsset(new AssetKey(_assetName, typeof(T).ToString()));

		if(bundle != string.Empty)
		{
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(bundle, _assetName, typeof(T), _isSticky);
			if (request == null)
				yield break;

			yield return StartCoroutine(request);
			
			_finished(request.GetAsset<T>());
		}
		else
		{
			_finished(null);
		}
	}

	public bool UnloadAssetFromMap<T>(string _assetName) where T : UnityEngine.Object
	{
		string bundle = m_assetBundleMap.GetBundleFromAsset(new AssetKey(_assetName, typeof(T).ToString()));
		if(bundle != string.Empty)
		{
			AssetBundleManager.UnloadAssetBundle(bundle);
			return true;
		}
        Debug.LogWarning("UnloadAssetFromMap Could Not Find Bundle For : " + _assetName);
        return false;
	}

	/// <summary>
	/// Loads the scene async from map.
	/// </summary>
	/// <returns>The scene async from map.</returns>
	/// <param name="sceneName">Scene name.</param>
	public AssetBundleLoadLevelBaseOperation LoadSceneAsyncFromMap(string sceneName, bool additive)
	{
		string sceneType = "UnityEditor.SceneAsset";

		AssetKey sceneKey = new AssetKey(sceneName, sceneType);

        if(!m_assetBundleMap.MapContainsAsset(sceneKey))
        {
            return null;
        }

		string bundle = m_assetBundleMap.GetBundleFromAsset(sceneKey);
		if(!string.IsNullOrEmpty(bundle))
		{
            AssetBundleLoadLevelBaseOperation request = AssetBundleManager.LoadLevelAsync(bundle, sceneName, additive);
			return request;
		}

		return null;
	}

    public IEnumerator InitDownloadNewBundles(System.Action<int> preLoadCountAction)
    {
        yield return PreLoadAllBundles(preLoadCountAction);
    }

    #endregion ManagerBase

	#region Properties
	public string RemoteURL { get{return m_remoteURL;} set{m_remoteURL = value;} }
	public string LocalPath { get{return m_localPath;} set{m_localPath = value;} }

	public string OverrideDataVersion { get { return m_overrideDataVersion; } set { m_overrideDataVersion = value; } }

	public int	OriginalBatchDownloadCount	{ get { return this._originalBatchDownloadCount; } }
	public int	CurrentBatchDownloadCount 	{ get { return AssetBundleManager.GetCurrentDownloadCount(); } }

	public string AssetBundleMapBundle	{ get{return m_assetBundleMapBundle;}	set{ m_assetBundleMapBundle = value; } }
	public string AssetBundleMapName	{ get{return m_assetBundleMapName;}		set{ m_assetBundleMapName = value; } }
	#endregion

	public bool SetUpSuccessful { get { return _setUpSuccess; } }
}
