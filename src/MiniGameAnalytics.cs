/*
 * Records one mini-game session per location visit. A location-initialized signal starts the
 * timer, resets the counters and subscribes to the round, creativity and leaving signals. On
 * leaving, it unsubscribes and logs a MINI_GAME_PLAYED analytics event with session fields,
 * elapsed time, the location name as game id, rounds completed and creativity awarded. It then
 * sends MiniGameFinished with the current game section.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary> Analytics tracking for individual mini-games </summary>
public class MiniGameAnalytics : MonoBehaviour
{
    private int _roundsCompleted;
    private float _creativityRewarded;
    private float _startTime;
    private LocationController _location;

    private void Awake()
    {
        // Stays registered for the object's lifetime, so each location initialization starts a new
        // session.
        Signal.AddListener<LocationController>(SignalType.LocationInitialized, OnLocationInitialized);
    }

    private void OnDestroy()
    {
        Signal.RemoveListener<LocationController>(SignalType.LocationInitialized, OnLocationInitialized);
    }

    /// <summary>
    /// Restarts the play timer and resets the counters for a new session on this object.
    /// </summary>
    public void Init(LocationController location)
    {
        _location = location;
        _startTime = Time.time;
        _roundsCompleted = 0;
        _creativityRewarded = 0f;

        // Session listeners are added here and removed in OnLocationLeaving, so leaving is only
        // handled after Init has run.
        AddListeners();
    }

    private void AddListeners()
    {
        // We're using location leaving because there's no easy way to know when a minigame is exited
        // and there's no dedicated minigame system.
        Signal.AddListener<LocationController>(SignalType.LocationLeaving, OnLocationLeaving);

        Signal.AddListener<bool>(SignalType.MiniGameRoundFinished, OnRoundFinished);
        Signal.AddListener<float>(SignalType.CreativityAwarded, OnCreativityRewarded);
    }

    private void RemoveListeners()
    {
        Signal.RemoveListener<LocationController>(SignalType.LocationLeaving, OnLocationLeaving);

        Signal.RemoveListener<bool>(SignalType.MiniGameRoundFinished, OnRoundFinished);
        Signal.RemoveListener<float>(SignalType.CreativityAwarded, OnCreativityRewarded);
    }

    private void OnLocationInitialized(LocationController location)
    {
        Init(location);
    }

    private void OnLocationLeaving(LocationController location)
    {
        // Unsubscribing first stops later rounds or awards from counting toward a session that has
        // ended.
        RemoveListeners();

        float endTime = Time.time;

        var analyticsParams = new Dictionary<string, object>();
        
        Managers.AnalyticsManager.AddSessionParameters(analyticsParams);
        // Elapsed play time: a start at 12.0 and a leave at 72.5 give 60.5.
        Managers.AnalyticsManager.AddTimeParameters(analyticsParams, endTime - _startTime);
        analyticsParams.Add(AnalyticsStrings.game_id, location.Name);
        analyticsParams.Add(AnalyticsStrings.rounds_completed, _roundsCompleted);
        analyticsParams.Add(AnalyticsStrings.creativity_points_awarded, _creativityRewarded);

        Managers.AnalyticsManager.LogEvent(AnalyticsStrings.MINI_GAME_PLAYED, analyticsParams);

        Signal.Send(SignalType.MiniGameFinished, Managers.Game.CurrentGameSection);
    }

    private void OnRoundFinished(bool completed)
    {
        // Rounds reported as not completed are not counted.
        if (completed)
        {
            _roundsCompleted++;
        }
    }

    private void OnCreativityRewarded(float reward)
    {
        _creativityRewarded += reward;
        // Sends true, which is the value OnRoundFinished counts as a completed round.
        Signal.Send(SignalType.MiniGameRoundFinished, true);
    }
}
