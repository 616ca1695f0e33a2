/*
 * Location that shows the subscription screen chosen by remote config. Initialize finishes at
 * once, and Enter builds the screen through ScreenSetup before calling Entered. ScreenSetup picks
 * a tag, logs it to analytics once per tag, looks up screen data for it with a fallback to the
 * default tag, and loads that screen's prefab from asset bundles, replacing any screen already in
 * the scene. ReinitializeSubscribeLocation runs one coroutine that can reset data managers, waits
 * for the store, then reruns ScreenSetup.
 */
using Firebase;
using Firebase.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;

public class SubscribeLocation : LocationController
{
    // lifecycle
    #region Lifecycle

    public Camera MainCamera;

    /// <summary>
    /// Non-null while ReinitializeCoroutine runs; ReinitializeSubscribeLocation starts a new one
    /// only when this is null, so runs never overlap.
    /// </summary>
    private Coroutine _reinitializeCoroutine = null;

    /// <summary>
    /// Last tag sent by AnalyticsLogABGroup; the same tag is not logged twice in a row.
    /// </summary>
    private string _sentABGroupEvent = null;

    private const string c_subscriptionGroupUserPropertyName = "SubscriptionGroup";

    #endregion // Lifecycle

    // properties
    #region Properties

    public SubscribeScreen SubscribeScreen { get; private set; }

    #endregion // Properties

    #region LocationController

    override protected void Initialize()
    {
        InitComplete(true);
    }

    protected override void Enter()
    {
        ScreenSetup(() =>
        {
            Entered(true);
        });
    }

    protected override void Exit(bool back)
    {
        Exited(true);
    }

    #endregion // LocationController

    public override string Parent => "Root";

    #region Internal

    #region Screen Setup

    // Picks the subscribe screen for the active A/B tag and loads its prefab
    void ScreenSetup(Action finishedCallback)
    {
        string abTag = Managers.BackendManager.GetRemoteConfigValueString(FirebaseBackendManager.s_RemoteConfigABTestTag);
        string freeTrialTag = Managers.BackendManager.GetRemoteConfigValueString(FirebaseBackendManager.s_RemoteConfigFreeTrialTag);
        // The free-trial tag replaces the A/B tag only when it is set and no local subscription
        // end time is stored. Example: a free-trial tag with a stored end time of 0 wins; with a
        // nonzero end time the A/B tag is kept.
        if (!string.IsNullOrEmpty(freeTrialTag))
        {
            long localEndTime = Managers.SaveManager.Admin.SubscriptionLocalEndTime;
            if (localEndTime == 0) // only use if there is no local end time yet
            {
                abTag = freeTrialTag;
            }
        }

        AnalyticsLogABGroup(abTag);
              
        // A screen already placed in the scene, used as is when no prefab is loaded or when the
        // prefab load returns null.
        SubscribeScreen activeScreen = GameObject.FindObjectOfType<SubscribeScreen>();

        // When true, the asset-load callback becomes responsible for finishedCallback, and the
        // block after this one calls it only when it stays false, so only one of the two paths
        // calls it.
        bool goingForScreen = false;
        SubscribeScreenData data = null;
        GameConfigData gameConfig = Managers.DataHub.GetData<GameConfigData>();
        if (gameConfig != null)
        {
            data = gameConfig.SubscribeData.GetSubscribeScreenForTag(abTag);
            if (data == null)
            {
                // An unknown or empty tag falls back to the screen data of the configured default
                // tag.
                data = gameConfig.SubscribeData.GetSubscribeScreenForTag(gameConfig.SubscribeData.DefaultSubscribeScreenTag);
            }

            if (data != null && !string.IsNullOrEmpty(data.ScreenPrefab))
            {
                goingForScreen = true;
                StartCoroutine(Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap(data.ScreenPrefab, false,
                    ((GameObject assetPrefabObj) =>
                    {
                        if (assetPrefabObj != null)
                        {
                            // The screen already in the scene is deactivated and destroyed before
                            // the loaded prefab is instantiated, so only the new screen remains;
                            // deactivating first hides it at once, since Destroy takes effect
                            // later in the frame.
                            if (activeScreen != null)
                            {
                                activeScreen.gameObject.SetActive(false);
                                Destroy(activeScreen.gameObject);
                            }

                            GameObject actualScreen = Instantiate(assetPrefabObj);
                            activeScreen = actualScreen.GetComponent<SubscribeScreen>();
                            activeScreen.Canvas.worldCamera = MainCamera;
                        }

                        // Also reached when the prefab failed to load; then the existing scene
                        // screen, if any, is initialized with the data instead.
                        if (activeScreen != null)
                        {
                            activeScreen.Init(data);
                            SubscribeScreen = activeScreen;
                        }

                        if (finishedCallback != null)
                            finishedCallback();
                    }
                    )
                ));
            }
        }

        if (!goingForScreen)
        {
            // Without a prefab to load, the scene screen is initialized only when screen data was
            // also found; the callback runs either way.
            if (activeScreen != null && data != null)
            {
                activeScreen.Init(data);
                SubscribeScreen = activeScreen;
            }

            if (finishedCallback != null)
                finishedCallback();
        }
    }

    #endregion // Screen Setup

    public void ReinitializeSubscribeLocation()
    {
        if (_reinitializeCoroutine == null)
        {
            _reinitializeCoroutine = StartCoroutine(ReinitializeCoroutine());
        }
    }

    /// <summary>
    /// If asset bundles were never set up, the bundle manager and each data manager are reset one
    /// after another; the store is then reconfigured and the screen rebuilt once the store reports
    /// it is initialized.
    /// </summary>
    IEnumerator ReinitializeCoroutine()
    {
        // Reset the asset manager and data if they are not set up yet
        if (!Managers.AssetBundleHelperManager.SetUpSuccessful)
        {
            Debug.LogWarning("Performing Data Reset...");
            yield return Managers.AssetBundleHelperManager.SetupBundleManager(false, null);
            yield return Managers.DataHub.Reset(null);
            yield return Managers.ArtOrganizer.Reset(null);
            yield return Managers.UnlocksManager.Reset(null);
            yield return Managers.RewardManager.Reset(null);
        }

        // re-init store
        Managers.RemoteManager.ReconfigureStore();
        while (!Managers.RemoteManager.IsStoreInitialized())
        {
            yield return null;
        }         

        bool screenSetupFinished = false;
        ScreenSetup(() =>
        {
            screenSetupFinished = true;
        });

        // Polls once per frame until the ScreenSetup callback sets the flag, which may happen in
        // the same call or after the asynchronous prefab load.
        while (!screenSetupFinished)
        {
            yield return new WaitForEndOfFrame();
        }

        // Cleared only at the end, so calls to ReinitializeSubscribeLocation made during this run
        // are ignored.
        _reinitializeCoroutine = null;
    }

    #endregion // Internal

    #region Analytics

    /// <summary>
    /// An empty or null tag is logged as "none". Sets the subscription group user property, logs an
    /// event named ABGROUP_, the test tag key, an underscore and the tag, then logs a
    /// screen-launched event, and remembers the tag.
    /// </summary>
    private void AnalyticsLogABGroup(string ABTag)
    {
        if (string.IsNullOrEmpty(ABTag))
        {
            ABTag = "none";
        }

        if (_sentABGroupEvent == ABTag)
            return;

        // Log user Prop
        Managers.AnalyticsManager.SetUserProperty(c_subscriptionGroupUserPropertyName, ABTag, AnalyticsFlags.FIREBASE);

        // Log event
        string eventName = string.Format("{0}_{1}_{2}", "ABGROUP", FirebaseBackendManager.s_RemoteConfigABTestTag , ABTag);
        Managers.AnalyticsManager.LogEvent(eventName, AnalyticsFlags.ALL);

        Managers.AnalyticsManager.LogEvent("SUBSCRIPTION_ScreenLaunched", AnalyticsFlags.ALL);
        _sentABGroupEvent = ABTag;
    }

    #endregion // Analytics
} 
