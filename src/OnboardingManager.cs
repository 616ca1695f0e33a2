/*
 * Records which onboarding steps the player has seen and plays gesture prompts. Step ids are
 * prefixed with the current location's name, kept in the Viewed set and persisted through
 * SaveUtil.Onboarding and a SaveManager save. The gesture player is a dialog loaded on the first
 * Play; later calls reuse it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OnboardingManager : GameTools.ManagerBase    // Singleton instance in Managers.cs
{
    /// <summary>
    /// In the editor this makes CheckStep report every step as unseen.
    /// </summary>
    public bool EditorAlwaysPlayOnboarding;

    OnboardingGesturePlayer_Ctrl _gesturePlayer;

    /// <summary>
    /// True while the gesture player dialog is loading; Play calls made during that time are
    /// dropped.
    /// </summary>
    bool _loading;
    public HashSet<string> Viewed;

    #region Properties

    public bool IsPlaying
    {
        // False until the gesture player has loaded.
        get { return _gesturePlayer ? _gesturePlayer.IsPlaying : false; }
    }

    #endregion

    #region Init

    public override IEnumerator RunInitialization()
    {
        Viewed = SaveUtil.Onboarding.LoadViewed();

        InitState = GameTools.InitState.Initialized;

        yield return null;
    }

    public override IEnumerator RunSetup()
    {
        InitState = GameTools.InitState.Complete;

        yield return null;
    }

    #endregion

    #region Save

    public IEnumerator RefreshSaveData()
    {
        Viewed = SaveUtil.Onboarding.LoadViewed();

        yield return null;
    }

    #endregion

    #region Play

    public void Play(Camera envCam, params OnboardingGesturePrompt[] gesturePrompts)
    {
        if (_gesturePlayer != null)
        {
            _gesturePlayer.CameraRef = envCam;
            _gesturePlayer.PlaySequence(gesturePrompts);
        }
        else if (!_loading)
        {
            // Only the first Play starts a load; after loading, LoadGesturePlayer calls Play again
            // with the same prompts.
            StartCoroutine(LoadGesturePlayer(envCam, gesturePrompts));
        }
    }

    public void Play(Camera envCam, OnboardingGesturePrompt gesturePrompt)
    {
        Play(envCam, new OnboardingGesturePrompt[] { gesturePrompt });
    }

    public void Stop()
    {
        if (_gesturePlayer != null)
        {
            _gesturePlayer.StopSequence();
            _gesturePlayer.ToggleShow(false);
        }
    }

    IEnumerator LoadGesturePlayer(Camera envCam, OnboardingGesturePrompt[] gesturePrompts)
    {
        _loading = true;

        yield return StartCoroutine(Managers.DialogManager.ShowAsync<OnboardingGesturePlayer_Ctrl>("OnboardingGesturePlayer", "Standard", null, null, OnGesturePlayerLoaded));

        _loading = false;

        Play(envCam, gesturePrompts);
    }

    void OnGesturePlayerLoaded(OnboardingGesturePlayer_Ctrl dialog)
    {
        // The first dialog received is kept; a later one does not replace it.
        if (_gesturePlayer == null)
        {
            _gesturePlayer = dialog;
        }

        if (_gesturePlayer)
        {
            Canvas canvasType = Managers.DialogManager.GetCanvasType("Standard");
            if (canvasType)
            {
                _gesturePlayer.CanvasRef = canvasType;
                _gesturePlayer.RectRef = canvasType.GetComponent<RectTransform>();
                _gesturePlayer.CanvasScalerRef = canvasType.GetComponent<CanvasScaler>();

                // Stopping here hides the freshly loaded player, and the Play that follows the
                // load then starts the sequence.
                Stop();
            }
        }
    }

    void OnDestroy()
    {
        UnloadGesturePlayer();
    }

    void UnloadGesturePlayer()
    {
        if (_gesturePlayer != null)
        {
            // The dialog is removed, and the reference is cleared so a later Play would load it
            // again.
            Managers.DialogManager.Remove("OnboardingGesturePlayer");
            _gesturePlayer = null;
        }
    }

    #endregion

    #region Mark As Viewed

    /// <summary>
    /// An empty id counts as unseen. Otherwise the id is checked with the location prefix, so the
    /// same step in two locations is tracked twice.
    /// </summary>
    public bool CheckStep(string stepId)
    {
        bool toRet = true;

        if (!stepId.Equals(string.Empty))
        {
            toRet = !Viewed.Contains(GetLocationStepId(stepId));
        }

        if (Application.isEditor && EditorAlwaysPlayOnboarding)
        {
            toRet = true;
        }

        return toRet;
    }

    public void CompleteStep(string stepId, bool stopPlaying = true)
    {
        // Only the first completion of a step is recorded and saved; the player is stopped either
        // way unless stopPlaying is false.
        if (!stepId.Equals(string.Empty) && CheckStep(stepId))
        {
            string id = GetLocationStepId(stepId);

            Viewed.Add(id);
            SaveUtil.Onboarding.AddViewed(id);

            StartCoroutine(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Onboarding));

            Debug.LogFormat("{0}: Completed onboarding step : {1}", this, id);
        }

        if (stopPlaying)
        {
            Stop();
        }
    }

    public void ResetStep(string stepId)
    {
        if (!stepId.Equals(string.Empty))
        {
            // The id is removed exactly as given, with no location prefix, so undoing a
            // CompleteStep needs the full prefixed id.
            Viewed.Remove(stepId);
            SaveUtil.Onboarding.RemoveViewed(stepId);

            StartCoroutine(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Onboarding));
        }
    }

    #endregion

    #region Private Helpers

    private string GetLocationStepId(string stepId)
    {
        string location = Managers.LocationManager.CurrentLocationName;
        // A location named Park and step tap give Park_tap; with no location loaded, string.Format
        // prints nothing for the null name, giving _tap.
        string toRet = string.Format("{0}_{1}", location, stepId);
        return toRet;
    }

    #endregion
}
