/*
 * Maps app version strings to data version strings and looks one up for the running build.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalData
{
	private Dictionary<string, string> m_dataVersions = new Dictionary<string, string>();

	public GlobalData()
	{
	}

	public void AddAppVersionDataVersion(string _appVersion, string _dataVersion)
	{
		m_dataVersions[_appVersion] = _dataVersion;
	}

	public string GetDataVersionForAppVersion()
	{
		string ret = string.Empty;
		string appVersion = Application.version;
		// On a miss, TryGetValue sets ret to null, so null is returned, not the empty string.
		m_dataVersions.TryGetValue(appVersion, out ret);

		return ret;
	}
}
