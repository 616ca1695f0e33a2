using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the asset bundles come from: only the local copy, the local copy only inside the editor,
/// or the remote server. LocalOnly is 0, so an unset mode never goes to the network.
/// </summary>
public enum RemoteUpdateMode
{
	LocalOnly,
	LocalOnlyInEditor,
	RemoteMode
}

/// <summary>State of the remote settings check.</summary>
public enum RemoteStatus
{
	UpToDate,
	Fetching,
	OutOfDate
}

/// <summary>Result of an asset bundle update, for one bundle or for the whole flow.</summary>
public enum AssetUpdateStatus
{
	AlreadyUpToDate,
	SuccessfulUpdate,
	FailedButRecovered,
	FailedUnrecoverable
}

/// <summary>
/// What LocationManager does about the asset bundles on the next location change: nothing, or check
/// for new data and update, where any failure sends the player to the error page.
/// </summary>
public enum ReloadAssetsMode
{
	DoNothing,
	CheckAndUpdateStrict
}

/// <summary>
/// Names one asset: its name and its type as Type.ToString() gives it (for example
/// "UnityEngine.TextAsset", or "UnityEditor.SceneAsset" for a scene). Two keys are equal when both
/// parts are.
/// </summary>
[Serializable]
public class AssetKey : IEquatable<AssetKey>
{
	public string Name;
	public string Type;

	public AssetKey()
	{
	}

	public AssetKey(string name, string type)
	{
		Name = name;
		Type = type;
	}

	public bool Equals(AssetKey other)
	{
		return other != null && string.Equals(Name, other.Name) && string.Equals(Type, other.Type);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as AssetKey);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Type != null ? Type.GetHashCode() : 0);
		}
	}

	public override string ToString()
	{
		return Name + " (" + Type + ")";
	}
}

/// <summary>
/// Which bundle holds each asset. It is read from a JSON text asset with JsonUtility, which knows
/// no dictionaries, so the file holds two lists of the same length: Assets[i] lives in bundle
/// AssetBundles[i]. RefreshMap builds the lookup from them; an asset missing from the map has the
/// bundle string.Empty.
/// </summary>
[Serializable]
public class MasterAssetToBundleMap
{
	public List<AssetKey> Assets = new List<AssetKey>();
	public List<string> AssetBundles = new List<string>();

	private Dictionary<AssetKey, string> _map;

	/// <summary>Every bundle named in the map, each once, in the order of first use.</summary>
	public IEnumerable<string> Bundles
	{
		get
		{
			List<string> bundles = new List<string>();
			foreach (string bundle in AssetBundles)
			{
				if (!string.IsNullOrEmpty(bundle) && !bundles.Contains(bundle))
				{
					bundles.Add(bundle);
				}
			}
			return bundles;
		}
	}

	/// <summary>
	/// Rebuilds the lookup from the two lists. A pair that is incomplete (no key, no name or no
	/// bundle) is left out; for an asset listed twice the last entry wins.
	/// </summary>
	public void RefreshMap()
	{
		_map = new Dictionary<AssetKey, string>();
		int count = Math.Min(Assets.Count, AssetBundles.Count);
		for (int i = 0; i < count; i++)
		{
			AssetKey key = Assets[i];
			if (key == null || string.IsNullOrEmpty(key.Name) || string.IsNullOrEmpty(AssetBundles[i]))
			{
				continue;
			}
			_map[key] = AssetBundles[i];
		}
	}

	/// <summary>
	/// True when every listed asset has a name, a type and a bundle and the two lists are of the same
	/// length. The keys of the incomplete entries are given back in invalidKeys.
	/// </summary>
	public bool ValidateMap(out List<AssetKey> invalidKeys)
	{
		invalidKeys = new List<AssetKey>();
		for (int i = 0; i < Assets.Count; i++)
		{
			AssetKey key = Assets[i];
			bool hasBundle = i < AssetBundles.Count && !string.IsNullOrEmpty(AssetBundles[i]);
			if (key == null || string.IsNullOrEmpty(key.Name) || string.IsNullOrEmpty(key.Type) || !hasBundle)
			{
				invalidKeys.Add(key);
			}
		}
		return invalidKeys.Count == 0 && Assets.Count == AssetBundles.Count;
	}

	public bool MapContainsAsset(AssetKey key)
	{
		return key != null && Map.ContainsKey(key);
	}

	/// <summary>The bundle that holds the asset, or string.Empty when the map does not list it.</summary>
	public string GetBundleFromAsset(AssetKey key)
	{
		string bundle;
		if (key != null && Map.TryGetValue(key, out bundle))
		{
			return bundle;
		}
		return string.Empty;
	}

	private Dictionary<AssetKey, string> Map
	{
		get
		{
			if (_map == null)
			{
				RefreshMap();
			}
			return _map;
		}
	}
}
