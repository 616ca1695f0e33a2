/*
 * Sends game events and user properties to Unity Analytics and Firebase Analytics, choosing the
 * services by bits in an AnalyticsFlags value, and helps callers fill event parameter
 * dictionaries. The initialization and setup coroutines only log, move InitState to Initialized
 * and then Complete, and yield one frame each. The parameterised LogEvent turns the dictionary
 * into a Firebase Parameter array by value type. AddSessionParameters and AddTimeParameters add
 * standard keys from AnalyticsStrings, taking session data from Managers.Game and
 * Managers.RemoteManager and a readable time bucket from GetTimeSpentBin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Firebase;
using Firebase.Analytics;
using GameTools;

public class AnalyticsManager : ManagerBase
{
	public AnalyticsManager()
	{ 
	}

	public override IEnumerator RunInitialization()
	{
		Debug.Log("Initializing AnalyticsManager");
		InitState = InitState.Initialized;
		yield return null;
	}

	public override IEnumerator RunSetup()
	{
		Debug.Log("Setting Up AnalyticsManager");
		InitState = InitState.Complete;
		yield return null;
	}

	#region ANALYTICS_SERVICE_WRAPPERS
	// generic function to log event with Unity Analytics and Firebase at the same time
	// (see _flags for more specific controls)
	public void LogEvent(string _eventName, Dictionary<string, object> _params, AnalyticsFlags _flags = AnalyticsFlags.ALL)
	{
		// A service is used when its bit is set in _flags, so one call can reach either service or
		// both.
		if( (_flags & AnalyticsFlags.ANALYTICS) > 0 )
		{
			AnalyticsResult result = Analytics.CustomEvent(_eventName, _params);
			Debug.Log("~~~> Analytics.CustomEvent Result: " + result + "  : " + _eventName);
		}

		if( (_flags & AnalyticsFlags.FIREBASE) > 0 )
		{
			// convert dictionary of params into Firebase.Analytics.Parameter objects
			Parameter[] eventParameters = new Parameter[_params.Count];
			// n walks the array alongside the key enumeration, and the array is sized to
			// _params.Count, so each key fills exactly one slot.
			int n = 0;
			foreach(string key in _params.Keys)
			{
				System.Object value = _params[key];
				if(_params[key] is string)
				{
					eventParameters[n] = new Parameter(key, _params[key] as string);
				}
				else if(value is int || value is long || value is short || value is bool)
				{
					Debug.Log("### " + value.GetType());
					// Firebase takes long or double, so every integral type is widened to long,
					// and bool becomes 1 or 0.
					long longVal = Convert.ToInt64(value);
					eventParameters[n] = new Parameter(key, longVal);
				}
				else if(value is float|| value is double)
				{
					double dblVal = Convert.ToDouble(value);
					eventParameters[n] = new Parameter(key, dblVal);
				}
				else 
				{
					// Any other type, such as an enum or a vector, is sent as the text "<unknown>"
					// instead of its value.
					eventParameters[n] = new Parameter(key, "<unknown>");
				}
				n += 1;
			}

			Firebase.Analytics.FirebaseAnalytics.LogEvent(_eventName, eventParameters);
		}
	}

	// generic function to log event with Unity Analytics and Firebase at the same time
	// (see _flags for more specific controls)
	public void LogEvent(string _eventName, AnalyticsFlags _flags = AnalyticsFlags.ALL)
	{
		if( (_flags & AnalyticsFlags.ANALYTICS) > 0 )
		{
			AnalyticsResult result = Analytics.CustomEvent(_eventName);
			Debug.Log("~~~> Analytics.CustomEvent Result: " + result + "  : " + _eventName);
		}

		if( (_flags & AnalyticsFlags.FIREBASE) > 0 )
		{
			Firebase.Analytics.FirebaseAnalytics.LogEvent(_eventName);
		}
	}

	public void SetUserProperty(string propertyName, string propertyValue, AnalyticsFlags _flags = AnalyticsFlags.ALL)
	{
		// Unity Analytics has no user properties here, so this branch only logs a warning.
		if( (_flags & AnalyticsFlags.ANALYTICS) > 0 )
		{
			// do nothing; UnityAnalytics doesn't have explicit support for this type of event
			Debug.LogWarning("~~~> User Properties not supported by Unity Analytics");
		}

		if( (_flags & AnalyticsFlags.FIREBASE) > 0 )
		{
			Firebase.Analytics.FirebaseAnalytics.SetUserProperty(propertyName, propertyValue);
		}
	}

	public string GetTimeSpentBin(float timeSpent)
	{
		string timeSpentBin = string.Empty;
		// Example: 37.5 gives floor(3.75)=3, so "30-40 seconds"; 125 gives floor(2.08)=2, so "2-3
		// minutes".
		if(timeSpent < 60)
		{
			// first bin is 0-60 seconds in 10-second increments...
			int timeSpentLowerBound =  (int) (10 * Mathf.Floor(timeSpent / 10));
			timeSpentBin = string.Format("{0}-{1} seconds", timeSpentLowerBound, (timeSpentLowerBound + 10));
		}
		else
		{
			// ...after a minute, bin one minute at a time
			int minutes = (int) Mathf.Floor(timeSpent / 60);
			timeSpentBin = string.Format("{0}-{1} minutes", minutes, (minutes + 1));
		}

		return timeSpentBin;
	}

	public void AddSessionParameters( Dictionary<string, object> _params )
	{
		string sessionId = Managers.Game.SessionId;
		bool isFirstSessionOfDay = Managers.Game.IsFirstSession;
		// The user counts as subscribed whenever the remote paywall is not up.
		bool isPaidMember = !Managers.RemoteManager.IsPayWallUp;

		// Dictionary.Add throws when a key already exists, so add these keys once per dictionary.
		_params.Add(AnalyticsStrings.session_id, sessionId);
		_params.Add(AnalyticsStrings.is_first_session, isFirstSessionOfDay);
		_params.Add(AnalyticsStrings.is_subscribed, isPaidMember);
	}

	public void AddTimeParameters( Dictionary<string, object> _params, float timeSpent)
	{
		string timeSpentBin = GetTimeSpentBin(timeSpent);

		_params.Add(AnalyticsStrings.time_spent, timeSpent);
		_params.Add(AnalyticsStrings.time_spent_bin, timeSpentBin);
		// The timestamp is DateTime ticks, 100-nanosecond units in UTC, stored as a long, so
		// Firebase receives it as an integer.
		_params.Add(AnalyticsStrings.timestamp,DateTime.UtcNow.Ticks);
	}
	#endregion


}
