/*
 * Keeps downloaded asset bundles in one Unity cache folder per remote data version, and runs the
 * subscription store that decides whether the paywall is up. RunInitialization opens the log file,
 * loads the saved RemoteData and puts the cache for its DataVersion in front. OnFullyInitialized
 * asks the backend for the data version, and RemoteSettingsUpdated marks the status OutOfDate with
 * a PendingDataVersion. BeginAssetUpdateFlow then switches caches, reloads bundles, rolls back on
 * error and resets the managers that depend on the data. On the purchasing side, ConfigureStore
 * registers subscription products and starts Unity Purchasing, whose callbacks validate receipts,
 * clear m_isPayWallUp and keep a local subscription end time in the admin save data as an offline
 * fallback.
 */
using GameTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

/// <summary>
/// Implements IStoreListener, so Unity Purchasing reports initialization, purchases and failures to
/// this instance; RunInitialization and RunSetup move InitState to Initialized and then Complete.
/// </summary>
public class RemoteManager : ManagerBase, IStoreListener
{
    /// <summary>
    /// The first argument is the product ID. PurchaseSuccessful passes an empty info string, and
    /// PurchaseFailed passes the readable text from GetPurchaseFailureString.
    /// </summary>
    public delegate void IAPCallback(string _productID, string _info);

    /// <summary>
    /// Read only by Log: All writes every level, while JustErrors keeps only Error entries.
    /// </summary>
    public enum LogMode
    {
        All,
        JustErrors,
    }

    public enum LogType
    {
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Raised by ProcessPurchase only when a validated receipt unlocked a subscription.
    /// </summary>
    public event IAPCallback PurchaseSuccessful;
    /// <summary>
    /// Raised by OnPurchaseFailed, and directly by PurchaseSubscription when the store is not ready
    /// or the product can't be bought.
    /// </summary>
    public event IAPCallback PurchaseFailed;

    /// <summary>
    /// RemoteSettingsUpdated treats a differing server version as an update only under RemoteMode,
    /// or under LocalOnlyInEditor when running outside the editor.
    /// </summary>
    [Tooltip("Determines where bundles will be loaded from")]
    [SerializeField]
    private RemoteUpdateMode m_remoteUpdateMode;

    /// <summary>
    /// When left empty, TestInternetConnection always reports false, so BeginAssetUpdateFlow never
    /// gets past its connection check.
    /// </summary>
    [SerializeField]
    private string m_testInternetURL = string.Empty;

    /// <summary>
    /// Appends to log.txt and is opened in RunInitialization. Log writes to it with no null check,
    /// so Log must not run before that.
    /// </summary>
    private StreamWriter m_logOutput;
    /// <summary>
    /// Game time of the last periodic flush in Update.
    /// </summary>
    private float m_logFlushTime;
    /// <summary>
    /// Set together with m_extensions in OnInitialized and cleared by ReconfigureStore;
    /// IsStoreReady needs both to be non-null.
    /// </summary>
    private IStoreController m_storeController;
    private IExtensionProvider m_extensions;
    private ConfigurationBuilder m_storeConfigBuilder;
    /// <summary>
    /// Starts true. It is cleared by a validated subscription receipt or by a passing local
    /// subscription check, and set back to true when ProcessPurchase catches an invalid receipt.
    /// </summary>
    private bool m_isPayWallUp;
    /// <summary>
    /// Becomes true through OnInitialized, OnInitializeFailed or the ConfigureStoreWait timeout,
    /// whichever comes first; ConfigureStoreWait polls it.
    /// </summary>
    private bool m_isInitFinished;
    /// <summary>
    /// Kept so ConfigureStore can stop an older timeout loop before starting a new one.
    /// </summary>
    private Coroutine m_configureStoreCoroutine;
    /// <summary>
    /// Holds both the generic product IDs and their store-specific IDs, so IsSubscriptionProductId
    /// matches either form that a receipt reports.
    /// </summary>
    private List<string> m_subscriptionProductIds = new List<string>();
    /// <summary>
    /// Static, so every RemoteManager instance shares the same filter.
    /// </summary>
    private static LogMode m_LogMode = LogMode.All;

    public bool LoadIfAvailable { get; set; }

    /// <summary>
    /// Fetching while the backend request is open and OutOfDate once a newer version is pending.
    /// Only OutOfDate lets BeginAssetUpdateFlow do any work.
    /// </summary>
    public RemoteStatus RemoteSettingsStatus { get; set; }

    /// <summary>
    /// Persisted through RemoteData.Save only after a successful asset update; the other version
    /// changes stay in memory.
    /// </summary>
    public RemoteData RemoteData { get; set; }

    public RemoteUpdateMode RemoteMode { get { return m_remoteUpdateMode; } set { m_remoteUpdateMode = value; } }

    public bool IsPayWallUp { get { return m_isPayWallUp; } }

    /// <summary>
    /// The order matters: the log file opens first so Log can write, then the saved data loads so
    /// its DataVersion can pick the cache, and Data.Init runs only after that cache is in front.
    /// </summary>
    public override IEnumerator RunInitialization()
    {
        // set up the external log
        m_logOutput = new StreamWriter(Path.Combine(Application.persistentDataPath, "log.txt"), true);
        // Every WriteLine is flushed right away; Update also flushes every five seconds.
        m_logOutput.AutoFlush = true;

        Log(LogType.Info, "Initializing RemoteManager");

        // The status stays UpToDate until UpdateRemote runs after all managers are up.
        RemoteSettingsStatus = RemoteStatus.UpToDate;

        // load or create our remote save
        RemoteData = RemoteData.LoadOrCreate();

        // move to the current remote cache
        SwitchToCache(RemoteData.DataVersion);

        // Store flags start closed: the paywall stays up until a receipt or the local subscription
        // data clears it.
        m_isInitFinished = false;
        m_isPayWallUp = true;

        Data.Init();

        // Reported back to ManagerBase, which then moves on to RunSetup.
        InitState = InitState.Initialized;
        yield return null;
    }

    public override IEnumerator RunSetup()
    {
        Log(LogType.Info, "Setting Up RemoteManager");
        // This manager needs no setup beyond initialization, so setup completes at once.
        InitState = InitState.Complete;
        yield return null;
    }

    public override void OnFullyInitialized()
    {
        base.OnFullyInitialized();
        // Checks the server's data version for this app version once every manager is up.
        UpdateRemote();
    }

    /// <summary>
    /// Runs each frame, but flushes only when more than five seconds of game time have passed since
    /// the last flush.
    /// </summary>
    private void Update()
    {
        // for long sessions, flush the log periodically
        if ( (Time.time - m_logFlushTime) > 5.0f )
        {
            // The writer exists only after RunInitialization, so earlier frames skip the flush and
            // leave the timer unchanged.
            if (m_logOutput != null)
            {
                m_logOutput.Flush();
                m_logFlushTime = Time.time;
            }
        }
    }

    #region UPDATING

    /// <summary>
    /// Sets the status to Fetching and asks the backend for the global data; the comparison happens
    /// in RemoteSettingsUpdated.
    /// </summary>
    public void UpdateRemote()
    {
        RemoteSettingsStatus = RemoteStatus.Fetching;

        // Only eSuccess goes on to the comparison. Any other code leaves the status at Fetching,
        // so BeginAssetUpdateFlow reports AlreadyUpToDate until a later fetch succeeds.
        Managers.BackendManager.ResolveGlobalData
        (
            delegate (BackendManager.StatusCode _code, string _details)
            {
                if (_code == BackendManager.StatusCode.eSuccess)
                {
                    RemoteSettingsUpdated();
                }
            }
        );
    }

    /// <summary>
    /// Compares the server's data version for this app version with the installed DataVersion and
    /// sets RemoteSettingsStatus to match.
    /// </summary>
    void RemoteSettingsUpdated()
    {        
        // grab the data version that should be used for this version
        string dataVersion = Managers.SaveManager.Global.GetDataVersionForAppVersion();
        // With no mapping for this app version, the installed data counts as current and nothing
        // is pending.
        if ( String.IsNullOrEmpty(dataVersion) )
        {
            Log(LogType.Warning, "No Remote DataVersion found for this App Version: " + Application.version);
            RemoteSettingsStatus = RemoteStatus.UpToDate;
            return;
        }
       
        Log(LogType.Info, "GOT NEW REMOTE SETTINGS: " + dataVersion + " <==");                

        // For example, LocalOnlyInEditor gives false in the editor, so a differing version still
        // ends as UpToDate there, while a device build with the same setting gives true.
        bool useRemote = (RemoteMode == RemoteUpdateMode.RemoteMode ||  
                         (!Application.isEditor && RemoteMode == RemoteUpdateMode.LocalOnlyInEditor));

        // Only PendingDataVersion changes here; DataVersion stays the same until
        // BeginAssetUpdateFlow succeeds.
        if ( (RemoteData.DataVersion != dataVersion) && useRemote )
        {
            Log(LogType.Info,"DATA_VERSION: Is Different! Current: " + RemoteData.DataVersion + " Remote: " + dataVersion);
            RemoteData.PendingDataVersion = dataVersion;
            RemoteSettingsStatus = RemoteStatus.OutOfDate;
        }
        else
        {
            RemoteSettingsStatus = RemoteStatus.UpToDate;
        }
    }

    /// <summary>
    /// Sends exactly one AssetUpdateStatus to _finished: AlreadyUpToDate, FailedButRecovered,
    /// FailedUnrecoverable or SuccessfulUpdate. The caller must run it as a coroutine.
    /// </summary>
    public IEnumerator BeginAssetUpdateFlow(Action<AssetUpdateStatus> _finished = null)
    {
        // Covers UpToDate and also Fetching, so a check that is still in flight never starts a
        // switch.
        if (RemoteSettingsStatus != RemoteStatus.OutOfDate)
        {
            _finished?.Invoke( AssetUpdateStatus.AlreadyUpToDate );
            yield break;
        }

        // Start time, used for the duration in the closing log line.
        float prevTime = Time.time;
        Log(LogType.Info, "RemoteManager.BeginAssetUpdateFlow: " + RemoteData.PendingDataVersion + "START  " + Time.time);

        bool hasInternet = false;
        // Waits for the connection test; the callback sets hasInternet before the next line runs.
        yield return StartCoroutine( TestInternetConnection( delegate (bool success) { hasInternet = success; } ) );

        // Nothing has been unloaded or switched yet, so returning leaves everything as it was, and
        // the OutOfDate status allows a later retry.
        if (hasInternet == false)
        {
            Debug.LogWarning("==> WARNING: Attempted Asset Update but NO INTERNET CONNECTION DETECTED!!! Will attempt later...");
            _finished?.Invoke(AssetUpdateStatus.FailedButRecovered);
            yield break;
        }

        // unload assetbundles
        AssetBundles.AssetBundleManager.ForceUnloadAllBundles();

        // set out cache to the new version in advance for bundle loading
        SwitchToCache(RemoteData.PendingDataVersion);

        // entering into a dangerous zone, would we be able to revert?
        string oldDataVersion = RemoteData.DataVersion;
        // Switched only in memory, so the bundle reset that follows reads the new version; nothing
        // is saved unless the switch succeeds.
        RemoteData.DataVersion = RemoteData.PendingDataVersion;

        bool switchSuccessful = true;
        string assetBundleError = string.Empty;
        // Reset reports an error string through the callback; an empty string means every bundle
        // loaded.
        yield return StartCoroutine( Managers.AssetBundleHelperManager.Reset
        (             
            delegate (string error)
            {
                assetBundleError = error;
            }
        ));

        // did the bundles complete okay?
        if (String.IsNullOrEmpty(assetBundleError) == false)
        {
            // Marks the run as failed so the later steps report FailedButRecovered and skip
            // saving.
            switchSuccessful = false;
            Log(LogType.Warning, "ERROR: Downloading bundles! Reverting and Attempting Later. " + assetBundleError);

            // revert to the previous data
            RemoteData.DataVersion = oldDataVersion;
            // Moves the old version's cache back to the front before the bundles are reloaded from
            // it.
            SwitchToCache(RemoteData.DataVersion);

            // try to recover with the old data version
            AssetBundles.AssetBundleManager.ForceUnloadAllBundles();
            // Cleared so that only the second reset's error is checked below.
            assetBundleError = string.Empty;
            yield return StartCoroutine(Managers.AssetBundleHelperManager.Reset
            (
                delegate (string error)
                {
                    assetBundleError = error;
                }
            ));

            // Both the new and the old bundles failed. The dependent managers are not reset, and
            // the status stays OutOfDate.
            if (String.IsNullOrEmpty(assetBundleError) == false)
            {
                // if we reach this point, there is a serious issue. the previous caches were deleted prematurely!!!
                Log(LogType.Warning, "ERROR: Reverting bundles! This should not happen!!! " + assetBundleError);
                _finished?.Invoke(AssetUpdateStatus.FailedUnrecoverable);
                yield break;
            }
        }

        // DataHub and DialogManager reset in parallel, and ArtOrganizer starts only after both
        // finish. This runs after both a successful switch and a successful rollback.
        CoroutineJoin join = new CoroutineJoin(this);
        join.StartSubtask(Managers.DataHub.Reset(null));
        join.StartSubtask(Managers.DialogManager.Reset(null));
        yield return join.WaitForAll();

        yield return StartCoroutine(Managers.ArtOrganizer.Reset(null));

        // Only this path saves RemoteData, which persists the new DataVersion with the old one as
        // PrevDataVersion and clears the pending state.
        if (switchSuccessful == true)
        {
            Debug.Log("==> RemoteManager.BeginAssetUpdateFlow SUCCESS!!!");
            RemoteData.PrevDataVersion = oldDataVersion;
            RemoteData.Save();
            RemoteSettingsStatus = RemoteStatus.UpToDate;
            _finished?.Invoke(AssetUpdateStatus.SuccessfulUpdate);
        }
        else
        {
            // RemoteData stays unsaved and the status stays OutOfDate, so the same
            // PendingDataVersion is tried on the next call.
            _finished?.Invoke(AssetUpdateStatus.FailedButRecovered);
        }

        // Delta is the game time the whole flow took.
        Log(LogType.Info, "RemoteManager.BeginAssetUpdateFlow: " + RemoteData.PendingDataVersion + " END Time: " + Time.time + "  Delta: " + (Time.time - prevTime));
    }

    /// <summary>
    /// Calls _finished exactly once: false at once when no URL is set, otherwise after the
    /// download, with true when the request had no error.
    /// </summary>
    public IEnumerator TestInternetConnection( Action<bool> _finished)
    {
        if (String.IsNullOrEmpty(m_testInternetURL))
        {
            Debug.LogWarning("RemoteManager.TestInternetConnection: Error, no valid URL specified for Internet Test");
            _finished(false);
            yield break;
        }

        // A random query value from 0 to int.MaxValue minus one makes each request URL different,
        // so a cached response can't count as a connection.
        string randomArgToDefeatCache = "?p=" + UnityEngine.Random.Range(0, int.MaxValue);
        WWW download = new WWW(m_testInternetURL + randomArgToDefeatCache);
        yield return download;

        // Only the presence of an error is checked; the response body is ignored.
        _finished(String.IsNullOrEmpty(download.error));
    }

    #endregion

    #region CACHE_HELPERS

    /// <summary>
    /// Makes the folder CACHES/&lt;_cacheName&gt; under persistentDataPath the writing cache and
    /// puts it first in Unity's cache list, which is the order in which cached bundles are looked
    /// up.
    /// </summary>
    public void SwitchToCache(string _cacheName)
    {
        string finalPath = Path.Combine(Path.Combine(Application.persistentDataPath,"CACHES"),_cacheName);
        // A new version's folder is seeded with a copy of the current writing cache, so bundles
        // already downloaded can be found there before the new download.
        if (Directory.Exists(finalPath) == false)
        {
            Debug.Log("==> Creating Directory: " + finalPath);
            Directory.CreateDirectory(finalPath);

            // use our cache as default
            if (Directory.Exists(Caching.currentCacheForWriting.path))
            {
                // seed it
                Utils.DirectoryCopy(Caching.currentCacheForWriting.path, finalPath, true);
            }
        }

        // Comes back with valid set to false when the path has not yet been added to Unity's cache
        // list.
        Cache newcache = Caching.GetCacheByPath(finalPath);
        // Read before AddCache, so the cache being moved goes in front of whatever was first until
        // now.
        Cache firstCache = Caching.GetCacheAt(0);

        // our new cache is not valid?
        if (newcache.valid == false)
        {
            // put in the cache and use it
            Caching.currentCacheForWriting = Caching.AddCache(finalPath);

            // move to position 0
            Caching.MoveCacheBefore(Caching.currentCacheForWriting, firstCache);
        }
        else
        {
            // just move it to the front
            Caching.currentCacheForWriting = newcache;

            // move to position 0
            Caching.MoveCacheBefore(newcache, firstCache);
        }
    }

    #endregion

    #region IAP

    /// <summary>
    /// Does nothing while a controller and extensions already exist. Otherwise it rebuilds the
    /// product list and starts Unity Purchasing, whose answer arrives through OnInitialized or
    /// OnInitializeFailed.
    /// </summary>
    public void ConfigureStore()
    {
        if(IsStoreReady())
        {
            return;
        }

        // Closes the paywall and marks init unfinished until one of the callbacks or the timeout
        // decides.
        m_isInitFinished = false;
        m_isPayWallUp = true;
        // Records the current time as last known, which CheckLocalSubscriptionData later compares
        // against the clock.
        UpdateLocalSubscriptionData(DateTime.UtcNow);

        var module = StandardPurchasingModule.Instance();
        m_storeConfigBuilder = ConfigurationBuilder.Instance(module);

        // Emptied before the rebuild so repeated calls don't pile up duplicate IDs.
        m_subscriptionProductIds.Clear();

        GameConfigData gameConfigData = Managers.DataHub.GetData<GameConfigData>();
        // With no config or no subscribe data, the store still initializes, just with no products.
        if (gameConfigData != null && gameConfigData.SubscribeData != null)
        {
            // Each product collects its store-specific IDs from entries with a matching ProductId;
            // entries with any empty field are skipped. A product with two matching entries adds
            // those two store IDs plus its own ID to m_subscriptionProductIds.
            foreach (string productId in gameConfigData.SubscribeData.SubscriptionProductIds)
            {
                IDs ids = new IDs();
                foreach (StoreSpecificId storeId in gameConfigData.SubscribeData.StoreSpecificSubscriptionProductIds)
                {
                    if (string.IsNullOrEmpty(storeId.ProductId) || string.IsNullOrEmpty(storeId.StoreSpecificProductId) || string.IsNullOrEmpty(storeId.StoreName))
                    {
                        continue;
                    }

                    if (storeId.ProductId == productId)
                    {
                        ids.Add(storeId.StoreSpecificProductId, storeId.StoreName);
                        m_subscriptionProductIds.Add(storeId.StoreSpecificProductId);
                        Debug.LogWarning("*** Adding Store Specific Product: " + productId + " Specific Id: " + storeId.StoreSpecificProductId + " Store: " + storeId.StoreName);
                    }
                }
                // The product is registered as a subscription even when no store-specific IDs
                // matched.
                m_storeConfigBuilder.AddProduct(productId, ProductType.Subscription, ids);
                m_subscriptionProductIds.Add(productId);
                Debug.LogWarning("*** Added Product: " + productId);
            }

            foreach(ProductDefinition product in m_storeConfigBuilder.products)
            {
                Debug.LogWarning("*** Product Info: id = " + product.id + " storeSpecific = " + product.storeSpecificId); 
            }
        }

        // Asynchronous: the result comes back through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, m_storeConfigBuilder);

        // Only one timeout loop may run; an older one would otherwise keep polling the reset flag.
        if (m_configureStoreCoroutine != null)
        {
            StopCoroutine(m_configureStoreCoroutine);
        }

        m_configureStoreCoroutine = StartCoroutine(ConfigureStoreWait());
    }

    /// <summary>
    /// Clearing the controller and extensions makes IsStoreReady false, so ConfigureStore goes past
    /// its early return and initializes again.
    /// </summary>
    public void ReconfigureStore()
    {
        m_isInitFinished = false;
        m_storeController = null;
        m_extensions = null;
        ConfigureStore();
    }

    /// <summary>
    /// Polls at the end of every frame until a store callback sets m_isInitFinished. If five
    /// seconds pass first, it uses the local subscription data to decide the paywall and marks init
    /// finished itself.
    /// </summary>
    public IEnumerator ConfigureStoreWait()
    {
        DateTime startTime = DateTime.UtcNow;
        double timeout = 5;
        while(m_isInitFinished == false)
        {
            DateTime now = DateTime.UtcNow;
            if((now - startTime).TotalSeconds > timeout)
            {
                Log(LogType.Warning, "IAP Initialization Timed out!");
                if (CheckLocalSubscriptionData(DateTime.UtcNow))
                {
                    Log(LogType.Info, "Local Subscription check passed, paywall disabled.");
                    m_isPayWallUp = false;
                }
                m_isInitFinished = true;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Stores the controller, then scans every product's receipt; any valid auto-renewing
    /// subscription lowers the paywall and saves its expiry locally.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_isInitFinished = true;
        m_storeController = controller;
        m_extensions = extensions;
        Log(LogType.Warning, "IAP Initialization Successful");

        StringBuilder builder = new StringBuilder();
        foreach(Product product in m_storeController.products.all)
        {
            // Built from the receipt string of every product, including ones without a receipt;
            // the fields below are only logged.
            GooglePurchaseData googlePurchaseData = new GooglePurchaseData(product.receipt);
            // Setting Length to zero lets one builder be reused for each product's log entry.
            builder.Length = 0;
            builder.AppendLine("Checking product: " + product.definition.id + " - " + product.definition.storeSpecificId);
            builder.AppendLine("Receipt: " + product.receipt);
            builder.AppendLine("Processing Google Product...");
            builder.AppendLine("autoRenewing: " + googlePurchaseData.json.autoRenewing);
            builder.AppendLine("orderId: " + googlePurchaseData.json.orderId);
            builder.AppendLine("packageName: " + googlePurchaseData.json.packageName);
            builder.AppendLine("productId: " + googlePurchaseData.json.productId);
            builder.AppendLine("purchaseTime: " + googlePurchaseData.json.purchaseTime);
            builder.AppendLine("purchaseState: " + googlePurchaseData.json.purchaseState);
            builder.AppendLine("purchaseToken: " + googlePurchaseData.json.purchaseToken);

            Log(LogType.Info, builder.ToString());

            // All four must hold: a receipt exists, the ID is a registered subscription ID, the
            // purchase auto-renews, and the cross-platform validator accepts it.
            if (product.hasReceipt && IsSubscriptionProductId(product.definition.id) && googlePurchaseData.json.autoRenewing && IsReceiptValid(product.receipt))
            {
                m_isPayWallUp = false;
                DateTime now = DateTime.UtcNow;
                // Saved with the current time, so an offline start can keep the paywall down until
                // this expiry.
                DateTime expireDate = GetGooglePlayExpirationDate(product, googlePurchaseData);
                SaveLocalSubscriptionData(expireDate, now);
            }
        }

        bool hasFreeTrial = false;
        // A remote config value of exactly SUB_FREE_TRIAL turns on the local-data override below;
        // any other value leaves it off.
        string abTestValue = Managers.BackendManager.GetRemoteConfigValueString(FirebaseBackendManager.s_RemoteConfigFreeTrialTag);
        if (abTestValue == "SUB_FREE_TRIAL")
        {
            hasFreeTrial = true;
        }

        // In the free-trial group, a still-running local end time can lower the paywall even
        // without a valid receipt.
        if (hasFreeTrial && IsPayWallUp)
        {
            if (CheckLocalSubscriptionData(DateTime.UtcNow))
            {
                Log(LogType.Info, "Local Subscription override passed, paywall disabled.");
                m_isPayWallUp = false;
            }
        }

        // If at the end the user doesn't have a valid subscription, then overwrite the local subscription data
        if(IsPayWallUp)
        {
            // Zero means no local end time was ever saved, so nothing needs overwriting.
            long localSubscriptionEndDate = Managers.SaveManager.Admin.SubscriptionLocalEndTime;
            if(localSubscriptionEndDate != 0)
            {
                // Ticks of 1 still pass the greater-than-zero test in CheckLocalSubscriptionData,
                // but the current time is never below 1 tick, so that check then returns false.
                DateTime invalidDate = new DateTime(1, DateTimeKind.Utc);
                SaveLocalSubscriptionData(invalidDate, DateTime.UtcNow);
            }
        }
    }

    /// <summary>
    /// Same fallback as the timeout: the local end time may lower the paywall, and init counts as
    /// finished either way.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Log(LogType.Warning, "IAP Initialization Failed: " + error);

        if(CheckLocalSubscriptionData(DateTime.UtcNow))
        {
            Log(LogType.Info, "Local Subscription check passed, paywall disabled.");
            m_isPayWallUp = false;
        }

        m_isInitFinished = true;
    }

    /// <summary>
    /// Decides whether SubscriptionManager can read this receipt. Apple, Amazon and Mac receipts
    /// pass on their Store name alone; a Google Play receipt must nest json, then developerPayload,
    /// then both the is_free_trial and has_introductory_price_trial keys; any other store fails.
    /// </summary>
    private bool CheckIfProductIsAvailableForSubscriptionManager(string receipt)
    {
        var receipt_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(receipt);
        if (string.IsNullOrEmpty(receipt) ||
            !receipt_wrapper.ContainsKey("Store") ||
            !receipt_wrapper.ContainsKey("Payload"))
        {
            return false;
        }

        // Payload is cast to a string here, so for Google Play it is decoded again below.
        string store = (string)receipt_wrapper["Store"];
        string payload_wrapper = (string)receipt_wrapper["Payload"];
        if (null == payload_wrapper)
        {
            return false;
        }

        // For Apple the receipt_wrapper["Payload"] is a string.
        // For Google Play store, the receipt_wrapper["Payload"] is a Dictionary
        // which contains a "json" field and we need to check if this field exists.
        // For GTest scenarios this "json" field always exists
        // and is wrapped in {"json": {} } so we need this check here.
        switch (store)
        {
            case GooglePlay.Name:
                {
                    var payload_wrapper_wrapper = (Dictionary<string, object>)MiniJson.JsonDecode(payload_wrapper);
                    if (!payload_wrapper_wrapper.ContainsKey("json"))
                    {
                        return false;
                    }
                    // The json field is itself a JSON string and needs one more decode.
                    var payload = (Dictionary<string, object>)MiniJson.JsonDecode((string)payload_wrapper_wrapper["json"]);
                    if (null != payload)
                    {
                        // The payload has a "developerPayload" field which is another nested array
                        if (!payload.ContainsKey("developerPayload"))
                        {
                            return false;
                        }
                        // developerPayload is also a JSON string, decoded a third time to reach
                        // the trial keys.
                        string developerPayload = (string)payload["developerPayload"];
                        var developerPayloadObj = (Dictionary<string, object>)MiniJson.JsonDecode(developerPayload);
                        if (null == developerPayloadObj ||
                        !developerPayloadObj.ContainsKey("is_free_trial") ||
                        !developerPayloadObj.ContainsKey("has_introductory_price_trial"))
                        {
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            case AppleAppStore.Name:
            case AmazonApps.Name:
            case MacAppStore.Name:
                {
                    return true;
                }
            default:
                {
                    return false;
                }
        }
    }

    /// <summary>
    /// Returns true unless validation throws IAPSecurityException; any other exception passes on to
    /// the caller.
    /// </summary>
    private bool IsReceiptValid(string receipt)
    {
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            validator.Validate(receipt);
            return true;
        }
        catch (IAPSecurityException ex)
        {
            Log(LogType.Info, "Invalid receipt, not unlocking content. Error: " + ex);
            return false;
        }
    }

    /// <summary>
    /// Starts with one calendar month after the Google purchase time and replaces it with
    /// SubscriptionManager's expiry date when the receipt carries the fields that class needs.
    /// </summary>
    private DateTime GetGooglePlayExpirationDate(Product product, GooglePurchaseData googlePurchaseData)
    {
        DateTime expireDate = googlePurchaseData.json.GetPurchaseDateTime().AddMonths(1);
        if (CheckIfProductIsAvailableForSubscriptionManager(product.receipt))
        {
            // No introductory price data is passed to SubscriptionManager.
            const string introJson = null;
            SubscriptionManager p = new SubscriptionManager(product, introJson);
            SubscriptionInfo info = p.getSubscriptionInfo();
            expireDate = info.getExpireDate();
        }
        return expireDate;
    }

    /// <summary>
    /// Both times are stored as ticks. The admin save runs as a coroutine that is not awaited, so
    /// the values are in memory before they reach disk.
    /// </summary>
    public void SaveLocalSubscriptionData(DateTime subscriptionEndDate, DateTime now)
    {
        Managers.SaveManager.Admin.SubscriptionLocalEndTime = subscriptionEndDate.Ticks;
        Managers.SaveManager.Admin.SubscriptionLastKnownTime = now.Ticks;
        StartCoroutine(Managers.SaveManager.SaveAdminData(false));
    }

    /// <summary>
    /// Moves only the last known time forward and leaves the saved end time alone.
    /// </summary>
    private void UpdateLocalSubscriptionData(DateTime now)
    {
        Managers.SaveManager.Admin.SubscriptionLastKnownTime = now.Ticks;
        StartCoroutine(Managers.SaveManager.SaveAdminData(false));
    }

    /// <summary>
    /// Returns true only when both stored values are positive, the last known time is not after
    /// now, and now is before the end time. For example, an end one day ahead with a last known
    /// time of yesterday passes, while setting the clock back before that last known time fails.
    /// </summary>
    private bool CheckLocalSubscriptionData(DateTime now)
    {
        if(Managers.SaveManager == null)
        {
            return false;
        }

        AdminData data = Managers.SaveManager.Admin;
        if(data == null)
        {
            return false;
        }

        if(data.SubscriptionLocalEndTime <= 0 || data.SubscriptionLastKnownTime <= 0)
        {
            return false;
        }
        
        if(data.SubscriptionLastKnownTime > now.Ticks)
        {
            // User is playing with their date and time to unlock the free trial
            return false;
        }

        if(now.Ticks < data.SubscriptionLocalEndTime)
        {
            Debug.LogFormat("Local Subscription end date: {0}", new DateTime(data.SubscriptionLocalEndTime, DateTimeKind.Utc));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Validates the receipt and unlocks from each receipt entry. Google entries unlock whenever
    /// the product is a subscription ID; Apple entries unlock only while the expiration date lies
    /// in the future.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        bool productUnlocked = false;
        Log(LogType.Info, "Purchase Successful, validating: " + e.purchasedProduct.definition.id + " , " + e.purchasedProduct.receipt);
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
        try
        {
            var result = validator.Validate(e.purchasedProduct.receipt);
            Log(LogType.Info, "Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Log(LogType.Info,productReceipt.productID);
                Log(LogType.Info,productReceipt.purchaseDate.ToString());
                Log(LogType.Info,productReceipt.transactionID);

                // Each entry is tried against both receipt types, so only the matching branch
                // below runs.
                GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                if (null != google)
                {
                    GooglePurchaseData googlePurchaseData = new GooglePurchaseData(e.purchasedProduct.receipt);

                    Log(LogType.Info,"Processing Google Product...");
                    Log(LogType.Info,google.transactionID);
                    Log(LogType.Info,google.purchaseState.ToString());
                    Log(LogType.Info,google.purchaseToken);
                    Log(LogType.Info,"autoRenewing: " + googlePurchaseData.json.autoRenewing);
                    Log(LogType.Info,"orderId: " + googlePurchaseData.json.orderId);
                    Log(LogType.Info,"packageName: " + googlePurchaseData.json.packageName);
                    Log(LogType.Info,"productId: " + googlePurchaseData.json.productId);
                    Log(LogType.Info,"purchaseTime: " + googlePurchaseData.json.purchaseTime);
                    Log(LogType.Info,"purchaseState: " + googlePurchaseData.json.purchaseState);
                    Log(LogType.Info,"purchaseToken: " + googlePurchaseData.json.purchaseToken);

                    // Unlocking here does not depend on autoRenewing, which is only logged below.
                    if (IsSubscriptionProductId(productReceipt.productID))
                    {
                        productUnlocked = true;
                        m_isPayWallUp = false;
                        DateTime now = DateTime.UtcNow;
                        DateTime expireDate = GetGooglePlayExpirationDate(e.purchasedProduct, googlePurchaseData);
                        SaveLocalSubscriptionData(expireDate, now);
                    }

                    // A canceled auto-renew is only logged; the unlock and the saved expiry stay
                    // as they are.
                    if (googlePurchaseData.json.autoRenewing == false)
                    {
                        Log(LogType.Info, "Google: User appears to have canceled their subscription!!!");
                    }
                }

                AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                if (null != apple)
                {
                    Log(LogType.Info,"Processing Apple Product...");
                    Log(LogType.Info,"Cancellation Date: " + apple.cancellationDate);
                    Log(LogType.Info,"Original Purchase Date: " + apple.originalPurchaseDate);
                    Log(LogType.Info,"Original Transaction Identifier: " + apple.originalTransactionIdentifier);
                    Log(LogType.Info,"Product ID: " + apple.productID);
                    Log(LogType.Info,"Purchase Date: " + apple.purchaseDate);
                    Log(LogType.Info,"Quantity: " + apple.quantity);
                    Log(LogType.Info,"Subscription Expiration Date: " + apple.subscriptionExpirationDate);
                    Log(LogType.Info,"Transaction ID: " + apple.transactionID);

                    if (IsSubscriptionProductId(productReceipt.productID))
                    {
                        Log(LogType.Info,"Now Universal: " + DateTime.UtcNow);
                        // An expiration 30 seconds ahead gives 30 seconds, which counts as active;
                        // a past expiration gives a negative span and no unlock.
                        TimeSpan span = apple.subscriptionExpirationDate - DateTime.UtcNow;                        
                        Log(LogType.Info,"Subscription Remaining: " + span.TotalSeconds);

                        bool isActive = span.TotalSeconds > 0;
                        if (isActive)
                        {
                            productUnlocked = true;
                            m_isPayWallUp = false;
                            SaveLocalSubscriptionData(apple.subscriptionExpirationDate, DateTime.UtcNow);
                        }
                    }
                }
            }
        }
        catch (IAPSecurityException ex)
        {
            // A failed validation leaves nothing unlocked and puts the paywall back up.
            Log(LogType.Info,"Invalid receipt, not unlocking content. Error: " + ex);
            productUnlocked = false;
            m_isPayWallUp = true;
        }

        // A valid receipt that unlocked nothing, such as an expired Apple subscription, is also
        // reported as SignatureInvalid.
        if (productUnlocked)
        {
            Log(LogType.Info, "Valid Receipt!");
            PurchaseSuccessful?.Invoke(e.purchasedProduct.definition.id, String.Empty);
            AnalyticsLogPurchase(e.purchasedProduct);
        }
        else
        {
            OnPurchaseFailed( e.purchasedProduct, PurchaseFailureReason.SignatureInvalid );
        }

        // Complete is returned on every path, so the store considers the transaction handled
        // whether or not anything was unlocked.
        return PurchaseProcessingResult.Complete;
    }
 
    /// <summary>
    /// Called by Unity Purchasing and also by ProcessPurchase; in both cases it passes the product
    /// ID and readable text to PurchaseFailed.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Log(LogType.Warning, "Purchase Failed: " + i.definition.id + " , " + p.ToString());
        PurchaseFailed?.Invoke(i.definition.id, GetPurchaseFailureString(p));
    }

    /// <summary>
    /// Turns each failure reason into readable text; Unknown and any unlisted value get the generic
    /// message.
    /// </summary>
    private string GetPurchaseFailureString(PurchaseFailureReason reason)
    {
        switch(reason)
        {
            case PurchaseFailureReason.PurchasingUnavailable:   return "The Purchasing System is unavailable.";
            case PurchaseFailureReason.ExistingPurchasePending: return "An existing purchase is still being processed.";
            case PurchaseFailureReason.ProductUnavailable:      return "The requested item is unavailable.";
            case PurchaseFailureReason.SignatureInvalid:        return "The purchase couldn't be validated.";
            case PurchaseFailureReason.UserCancelled:           return "The purchase was cancelled.";
            case PurchaseFailureReason.PaymentDeclined:         return "Payment for the purchase was declined.";
            case PurchaseFailureReason.DuplicateTransaction:    return "A duplicate purchase has already been made.";
            case PurchaseFailureReason.Unknown:
            default:
                {
                    return "An unknown error has occurred.";
                }

        }
    }

    /// <summary>
    /// The callback reports whether a restore applies, then its result: (true, false) before
    /// initialization, (true, result) on iPhone and macOS players after RestoreTransactions, and
    /// (false, false) on other platforms.
    /// </summary>
    public void RestorePurchases(Action<bool, bool> restorationStartedCallback=null)
    {
        if (!IsInitialized())
        {
            Log(LogType.Info, "RestorePurchases FAIL. Not initialized.");
            if(restorationStartedCallback != null)
            {
                restorationStartedCallback(true, false);
            }
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Log(LogType.Info, "RestorePurchases started ...");

            var appStoreExtensions = m_extensions.GetExtension<IAppleExtensions>();
            // Restored purchases arrive through ProcessPurchase; this callback only reports that
            // the restore request finished.
            appStoreExtensions.RestoreTransactions((result) =>
            {
                Log(LogType.Info, "RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                if (restorationStartedCallback != null)
                {
                    restorationStartedCallback(true, result);
                }
            });
        }
        else
        {
            Log(LogType.Info, "RestorePurchases not needed. Not supported on this platform. Current = " + Application.platform);
            if (restorationStartedCallback != null)
            {
                restorationStartedCallback(false, false);
            }
        }
    }

    /// <summary>
    /// True after success, failure or timeout alike; use IsStoreReady to know whether purchases can
    /// actually be made.
    /// </summary>
    public bool IsStoreInitialized()
    {
        return m_isInitFinished;
    }

    public bool IsStoreReady()
    {
        return m_storeController != null && m_extensions != null;
    }

    /// <summary>
    /// Reports an unready store or an unbuyable product right away through PurchaseFailed;
    /// otherwise the outcome comes later through ProcessPurchase or OnPurchaseFailed.
    /// </summary>
    public void PurchaseSubscription(string productId)
    {
        if(IsStoreReady())
        {
            Product product = m_storeController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Log(LogType.Info,string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_storeController.InitiatePurchase(product);
            }
            else
            {
                Log(LogType.Warning, "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                PurchaseFailed?.Invoke(productId, GetPurchaseFailureString(PurchaseFailureReason.ProductUnavailable));
            }
        }
        else
        {
             Log(LogType.Warning, "Attempting to Purchase Subscription Before Store is Initialized!");
             PurchaseFailed?.Invoke(productId, GetPurchaseFailureString(PurchaseFailureReason.PurchasingUnavailable));
        }
    }

    /// <summary>
    /// Returns null when the store is not ready or the ID is unknown, so callers must check before
    /// reading prices.
    /// </summary>
    public ProductMetadata GetProductMetaData(string productId)
    {
        if(IsStoreReady() == false)
        {
            return null;
        }

        Product product = m_storeController.products.WithID(productId);

        if(product == null)
        {
            return null;
        }

        return product.metadata;
    }

    /// <summary>
    /// Matches either a generic ID or a store-specific ID collected by ConfigureStore; the list is
    /// empty until ConfigureStore runs.
    /// </summary>
    public bool IsSubscriptionProductId(string productId)
    {
        return m_subscriptionProductIds.Contains(productId);
    }

    /// <summary>
    /// Opens the Apple subscription page on iPhone and macOS players and the Google Play page on
    /// Android and Windows players; other platforms do nothing.
    /// </summary>
    public void ManageSubscription()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Application.OpenURL("https://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/manageSubscriptions");
        }
        else if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Application.OpenURL("https://play.google.com/store/account/subscriptions");
        }
    }

    /// <summary>
    /// Removes the app identifier from the product ID to build the event name. With identifier
    /// my.game-app and product my.game_app.gold.monthly, the first removal finds nothing, the dash
    /// form my.game_app is then removed, the leading dot is trimmed and the dots become
    /// underscores, which gives gold_monthly.
    /// </summary>
    public void AnalyticsLogPurchase(Product product)
    {
        string name = product.definition.id;
        string identifier = Application.identifier;
        name = name.Replace(identifier, string.Empty);
        identifier = identifier.Replace('-', '_');
        name = name.Replace(identifier, string.Empty);
        name = name.Trim('.');
        name = name.Replace('.', '_');

        string eventTag = "SUBSCRIPTION_Purchased";

        Dictionary<string, object> eventData = new Dictionary<string, object>();
        eventData.Add(AnalyticsStrings.type, name);
        // The localized price and currency code come from store metadata; the currency key is
        // named iosCurrencyCode on every platform.
        eventData.Add(AnalyticsStrings.value, product.metadata.localizedPrice);
        eventData.Add("iosCurrencyCode", product.metadata.isoCurrencyCode);
        eventData.Add("hour", DateTime.Now.Hour);
        Managers.AnalyticsManager.LogEvent(eventTag, eventData, AnalyticsFlags.onAll);

        // A second, per-product event such as SUBSCRIPTION_Purchased_gold_monthly is logged
        // without extra data.
        string uniqueEventTag = string.Format("{0}_{1}", eventTag, name);
        Managers.AnalyticsManager.LogEvent(uniqueEventTag, AnalyticsFlags.onAll);
    }

#endregion

    /// <summary>
    /// Prefixes the text and writes it to both the Unity console and log.txt. Warning and Info
    /// entries are written only under LogMode.All.
    /// </summary>
    void Log(LogType logType, string text)
    {
        string finalString = "[RemoteManager] " + text;
        
        // all modes should send this group
        if (logType == LogType.Error)
        {
            Debug.LogError(finalString);
            m_logOutput.WriteLine(finalString);
        }
        else if (m_LogMode == LogMode.All && logType == LogType.Warning)
        {
            Debug.LogWarning(finalString);
            m_logOutput.WriteLine(finalString);
        }
        else if (m_LogMode == LogMode.All)
        {
            Debug.Log(finalString);
            m_logOutput.WriteLine(finalString);
        }
    }

    /// <summary>
    /// Logs every cached version hash that Unity reports for the named bundle.
    /// </summary>
    void PrintAllCachedVersion(string _assetBundle)
    {
        List<Hash128> outputVersions = new List<Hash128>();
        Caching.GetCachedVersions(_assetBundle,outputVersions);

        Log(LogType.Info, _assetBundle + " Cached Versions");
        foreach (Hash128 d in outputVersions)
        {
            Log(LogType.Info, string.Empty + d);
        }
    }

    /// <summary>
    /// Dumps cached versions for a fixed list of ten bundle names.
    /// </summary>
    void PrintDebugCache()
    {
        PrintAllCachedVersion("brushes");
        PrintAllCachedVersion("brushtoolprefabs");
        PrintAllCachedVersion("coloring_book_pages");
        PrintAllCachedVersion("coloringpages");
        PrintAllCachedVersion("lineart");
        PrintAllCachedVersion("patterns");
        PrintAllCachedVersion("stamps");
        PrintAllCachedVersion("stickers");
        PrintAllCachedVersion("effects");
        PrintAllCachedVersion("data");
    }
}
