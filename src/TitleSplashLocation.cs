/*
 * Title and loading location. Initialize resets the progress bar, hides the UI, shuffles the
 * loading messages and listens for web download results before calling InitComplete. Enter shows
 * the splash, and once RedTween.Wait calls back it checks the connection and either starts the
 * content download or shows a download button. The download coroutine adds up the managers and new
 * bundles to load and runs twice; on the second completion it records the first download and shows
 * the play and parent portal buttons. While Active and loading, Update sets the bar's fill and
 * colors from the loaded/total ratio and cycles the messages.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TitleSplashLocation : LocationController
{
    public Text LoadingText;
    public RectTransform LoadingBar;
    public Image LoadingFill;
    public Image LoadingBackground;
    public RectTransform Loading;
    public RectTransform PlayButton;
    public Button DownloadButton;
    public GameObject ParentPortalButton;

    public Animator Splash;
    public Animator Characters;

    public AspectRatioFitter AspectFitter;

    public Gradient BarGrad;
    public Gradient BackGroundGrad;
    public Gradient TextGrad;

    private List<string> _loadingMessages = new List<string>();

    private bool _downloadComplete;
    private bool _managerLoadComplete;

    private float _fillPercent;
    /// <summary>
    /// Total for the progress ratio; each pass of BeginLoadingProcesss adds to it without resetting
    /// it.
    /// </summary>
    private int _itemsToLoad;
    private int itemsLoaded;
    /// <summary>
    /// Count of web download results received since the current loading pass started; it is reset
    /// at the start of each pass.
    /// </summary>
    private int _preloadedItemCount;

    private int _messagePointer;
    private float _loadingIntervalTime;

    /// <summary>
    /// False for the first completed pass; HandleDownloadComplete then sets it and runs a second
    /// pass, and only the completion of that pass finishes the download.
    /// </summary>
    private bool _downloadTryAgain;
    /// <summary>
    /// Handle of the running loading coroutine, kept so StopDownload can stop it.
    /// </summary>
    private System.Collections.IEnumerator _download;
    /// <summary>
    /// Set on an unrecoverable download; it makes the loading coroutine stop after the bundle step
    /// and keeps HandleDownloadFailed from acting more than once per attempt.
    /// </summary>
    private bool _downloadFailed;

    private void Update()
    {
        if (_state == null || _state.CurrentState != LocationState.Active || (_downloadComplete && _managerLoadComplete))
            return;

        CalculateFill();

        LoadingBar.anchorMax = new Vector2(_fillPercent, 1.0f);
        LoadingText.color = BarGrad.Evaluate(_fillPercent);
        LoadingFill.color = BarGrad.Evaluate(_fillPercent);
        LoadingBackground.color = BackGroundGrad.Evaluate(_fillPercent);

        // loading text
        _loadingIntervalTime += Time.deltaTime;
        // Each message stays longer than the one before: the switch from message 0 comes after 2
        // seconds, from message 1 after 4 more, and so on. The timer resets on every switch, and
        // the text stays on the last message once it is reached.
        if (_loadingIntervalTime >= (_messagePointer + 1) * 2f)
        {
            _loadingIntervalTime = 0;
            if (_messagePointer < _loadingMessages.Count - 1)
            {
                _messagePointer++;
                LoadingText.text = _loadingMessages[_messagePointer];
            }
        }
    }

    public override string Parent => "Subscribe";

    protected override void Enter()
    {
        Splash.gameObject.SetActive(true);
        // Starting the download and calling Entered are deferred to OnAnimateInComplete, which
        // runs when this Wait calls back.
        Red.RedTween.Wait(1f, OnAnimateInComplete);
        // When the mainbase of the scene is an aspect ratio fitter in cans, we should set the aspect ratio           
        // of the aspect fitter before animating in to avoid the invisible plane of camera problem.
        if (AspectFitter != null)
        {
            float currentCameraAspect = Camera.main.aspect;
            // Caps the aspect at 16:9. Example: a 2.16 camera aspect gives about 1.78, while a 1.5
            // aspect is kept as 1.5.
            AspectFitter.aspectRatio = Mathf.Min(currentCameraAspect, 16f / 9f);
        }
    }

    private void OnAnimateInComplete()
    {
        // The download check starts before Entered makes the location Active; Update moves the bar
        // only once the state is Active.
        InitDownload();
        Entered(true);
    }

    protected override void Exit(bool back)
    {
        Exited(true);
    }

    protected override void Initialize()
    {
        // reset progress bar
        LoadingBar.sizeDelta = Vector2.zero;
        LoadingBar.anchorMax = Vector2.zero;
        LoadingBar.anchorMin = Vector2.zero;
        _fillPercent = 0.0f;
        _messagePointer = 0;

        // toggle content
        Splash.gameObject.SetActive(false);
        Characters.gameObject.SetActive(false);
        PlayButton.gameObject.SetActive(false);
        ParentPortalButton.SetActive(false);
        Loading.gameObject.SetActive(false);

        // load screen messages
        FillLoadingMessages();

        // start asset loading process
        Signal.AddListener<string, AssetUpdateStatus>(SignalType.WebDownloadComplete, ItemPreLoadComplete, true);

        InitComplete(true);
    }

    public void OnPlayReady()
    {
        // enable ui
        Characters.gameObject.SetActive(true);
        PlayButton.gameObject.SetActive(true);
        ParentPortalButton.SetActive(true);
        Loading.gameObject.SetActive(false);

        // start bkg audio
        Managers.MusicManager.PlayMusic(MusicId.Music_General, 0);
    }

    public void HandlePlay()
    {
        // head to map
        Managers.LocationManager.GoTo("ActivityMap", null, false, false, false);
    }

    private void InitDownload()
    {
        StartCoroutine(Managers.RemoteManager.TestInternetConnection((bool connected) =>
        {
            if (connected)
            {
                // With a confirmed connection, a cellular or NotReachable reading shows the
                // download button on the first run and downloads directly later; a local area
                // network always downloads directly. No connection shows the button.
                switch (Application.internetReachability)
                {
                    case NetworkReachability.NotReachable:
                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        if (IsFirstDownload())
                        {
                            DownloadButton.gameObject.SetActive(true);
                        }
                        else
                        {
                            StartDownload(false);
                        }
                        break;
                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        StartDownload(false);
                        break;
                }
            }
            else
            {
                DownloadButton.gameObject.SetActive(true);
            }
        }));
    }

    private bool IsOnCellNetwork()
    {
        return Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;
    }

    /// <summary>
    /// Stops any running load first, so only one loading coroutine runs. A confirmation dialog is
    /// shown only when withConfirm is set and the device is on cellular data; accepting calls back
    /// here without confirmation, and declining shows the button again.
    /// </summary>
    public void StartDownload(bool withConfirm)
    {
        StopDownload();
        DownloadButton.gameObject.SetActive(false);

        // confirm if we need to
        if (withConfirm && IsOnCellNetwork())
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<ConfirmMessage_Ctrl>("ConfirmMessageDialog", "Dialog", (ConfirmMessage_Ctrl ctrl) =>
            {
                int mb = 250;

                string title = "Download";
                string body = string.Format("To get started, we need to download {0}mb of new content. A WiFi connection is recommended. Would you like to download now using your cellular data?", mb);
                ctrl.SetUp(title, body, (bool ok) =>
                {
                    // start download
                    if (ok) { StartDownload(false); }
                    else { DownloadButton.gameObject.SetActive(true); }                    
                });
            }));
            return;
        }

        // The failure flag is cleared before the new loading coroutine starts, so an earlier
        // failure does not stop this attempt.
        _downloadFailed = false;
        _download = BeginLoadingProcesss();
        StartCoroutine(_download);
    }

    private void StopDownload()
    {
        Loading.gameObject.SetActive(false);
        if(_download != null)
        {
            StopCoroutine(_download);
            _download = null;
        }
    }

    private bool IsFirstDownload()
    {
        // The key defaults to 0 when it was never saved, so a fresh install counts as a first
        // download until OnFirstDownloadComplete stores 1.
        int value = PlayerPrefs.GetInt("FirstDownload", 0);
        return value == 0;
    }

    private void OnFirstDownloadComplete()
    {
        PlayerPrefs.SetInt("FirstDownload", 1);
        PlayerPrefs.Save();
    }

    private System.Collections.IEnumerator BeginLoadingProcesss()
    {
        Loading.gameObject.SetActive(true);
        // The manager count is added to the total, and the number of new bundles is added in the
        // callback below.
        _itemsToLoad += GameTools.ManagerDirector.Inst.ManagerCount;                    
        _preloadedItemCount = 0;

        // check new assets
        yield return Managers.AssetBundleHelperManager.InitDownloadNewBundles((int count) =>
        {
            Debug.Log("<== Pre Loading " + count + " Bundles. ==>");
            _itemsToLoad += count;
        });

        // HandleDownloadFailed may have run during the bundle step through ItemPreLoadComplete; in
        // that case the pass ends here without loading manager assets.
        if (_downloadFailed)
        {
            yield break;
        }

        if (!GameTools.ManagerDirector.Inst.AssetDownloadComplete)
        {
            yield return GameTools.ManagerDirector.Inst.LoadManagerAssets();
        }

        HandleDownloadComplete(true);
    }

    /// <summary>
    /// Every result counts toward progress, including failures; only an unrecoverable status aborts
    /// the download.
    /// </summary>
    private void ItemPreLoadComplete(string bundleName, AssetUpdateStatus status)
    {
        _preloadedItemCount++;

        if(status == AssetUpdateStatus.FailedUnrecoverable)
        {
            HandleDownloadFailed();
        }
    }

    /// <summary>
    /// Progress is loaded manager assets plus preloaded bundles over _itemsToLoad, capped at 1.
    /// Example: 10 managers plus 5 bundles give 15 items; with 6 loaded the fill is 0.4.
    /// </summary>
    private void CalculateFill()
    {
        itemsLoaded = GameTools.ManagerDirector.Inst.ManagerAssetLoadCount + _preloadedItemCount;
        _fillPercent = ((float)itemsLoaded / (float)_itemsToLoad);

        if (_fillPercent >= 1)
            _fillPercent = 1;
    }

    private void HandleDownloadFailed()
    {
        if (!_downloadFailed)
        {
            _downloadFailed = true;

            StopDownload();
            DownloadButton.gameObject.SetActive(true);

            Debug.LogError("<== Predownload failed or lost connection!");
            StartCoroutine(Managers.DialogManager.ShowAsync<GenericMessage_Ctrl>("GenericMessageDialog", "Dialog", (GenericMessage_Ctrl ctrl) =>
            {
                string title = "Sorry!";
                string body = "Something went wrong while downloading updates. Please try connecting to WiFi and restarting your game.";
                ctrl.SetUp(title, body, null);
            }));
        }
    }

    /// <summary>
    /// The first call starts a second loading pass to pick up assets added after the first check
    /// and returns. The second call stores the first-download flag, marks the download complete,
    /// hides progress if asked, and enables play.
    /// </summary>
    private void HandleDownloadComplete(bool hideProgress)
    {
        if (!_downloadTryAgain)
        {
            _downloadTryAgain = true;

            // check for a second time since there can be new assets added if key is blocked
            _download = BeginLoadingProcesss();
            StartCoroutine(_download);

            return;
        }

        OnFirstDownloadComplete();
        _downloadComplete = true;
        if (hideProgress)
        {
            Loading.gameObject.SetActive(false);
        }
        OnPlayReady();
    }

    private bool CheckHasDownloads()
    {
        return true;
    }

    /// <summary>
    /// Shuffles the messages by removing a random entry each time, so each message appears exactly
    /// once in a random order.
    /// </summary>
    private void FillLoadingMessages()
    {
        List<string> otherMessages = new List<string>();
        otherMessages.Add("MIXING PAINT");
        otherMessages.Add("COOLING WAX");
        otherMessages.Add("SORTING COLORS");
        otherMessages.Add("FINDING PAPER");
        otherMessages.Add("SHARPENING PENCILS");
        otherMessages.Add("FRAMING ARTWORK");
        otherMessages.Add("DRYING PAINT");
        otherMessages.Add("CLEANING BRUSHES");
        otherMessages.Add("MELTING CRAYONS");
        _loadingMessages = new List<string>();
        while (otherMessages.Count > 0)
        {
            int i = UnityEngine.Random.Range(0, otherMessages.Count);
            _loadingMessages.Add(otherMessages[i]);
            otherMessages.RemoveAt(i);
        }
    }

    /// <summary>
    /// Opens the age gate; only when it is passed is the parent portal shown, and the age gate
    /// dialog is removed once the portal has opened.
    /// </summary>
    public void OnParentPortalButtonClicked()
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<AgeGate_Ctrl>("AgeGateDialog", "Dialog", OnOpenAgeGate));
    }

    void OnOpenAgeGate(AgeGate_Ctrl dialog)
    {
        dialog.SetCallback(OnAgeGateComplete);
    }

    void OnAgeGateComplete(bool passed)
    {
        if (passed)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<ParentPortal_Ctrl>("ParentPortalDialog", "Dialog", OnOpenParentPortal));
        }
    }

    void OnOpenParentPortal(ParentPortal_Ctrl dialog)
    {
        Managers.DialogManager.Remove("AgeGateDialog");
        dialog.SetCallback(OnCloseParentPortal);
    }

    void OnCloseParentPortal()
    {
    }
}
