/*
 * Shows a list of video thumbnails built from VideosData and plays the chosen one by streaming it
 * into the location's VideoPlayer. A click locks the list and prepares the video. The
 * prepareCompleted callback then swaps the list for the player, fades in the background, hides
 * navigation and stops music; reaching the end or calling CloseVideo reverses all of this.
 * Playback controls slide off screen after AutoHideCtrlsTime unless a user action restarts the
 * timer, and Update drives the progress bar and spinner each frame. Setup must run before any
 * video is clicked, since the player, audio, background and canvas come from it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using System.Collections;
using System.Collections.Generic;
using Red;

public class Videos_Ctrl : DialogController
{
    [Header("Settings:")]
    public string VideosURL = "video-cdn.example/videos/";
    public bool   AutoPlayOnSelect = true;
    public bool   AutoHideCtrls = true;
    public float  AutoHideCtrlsTime = 5.0f;
    public float  AnimateCtrlsYAmount = 330f;
    public float  AnimateCtrlsTime = 0.5f;
    public EaseType AnimateCtrlsEase = EaseType.EaseInOutBack;

    [Header("References:")]
    public CanvasGroup  VideosGrp;
    public VideosThumb  VideoPrefab;
    public RectTransform VideosContent;
    public CanvasGroup VideoPlayerGrp;
    public Button       PlayButton;
    public Button       PauseButton;
    public Slider       ProgressBar;
    public RectTransform ProgBarRect;
    public GameObject   TopControls;
    public GameObject   BottomControls;
    public Image        LoadingSpinner;
    public Text         ErrorText;
    public Sprite[]     VideoFrames;

    private List<VideosThumb>   _videos = new List<VideosThumb>();
    private bool                _setup;
    /// <summary>
    /// True from the start of LoadVideo until OnVideoReady. While it is set, further clicks are
    /// ignored.
    /// </summary>
    private bool                _loading;
    private VideosLocation      _location;
    /// <summary>
    /// Index of the next frame sprite to give a thumbnail; it cycles through VideoFrames.
    /// </summary>
    private int                 _videoFrame;
    private Canvas              _standardCanvas;
    private RedTween.Set         _animateBG;
    private RedTween.Set         _animateCtrls;
    private bool                _ctrlsShown;
    private Vector3             _topCtrlsStartPos = Vector3.zero;
    private Vector3             _bottomCtrlsStartPos = Vector3.zero;
    private Vector3             _spinEulers = Vector3.zero;
    /// <summary>
    /// The single running auto-hide coroutine, kept so it can be stopped before a new one starts.
    /// </summary>
    private IEnumerator         _autoHideCtrls;

    /*****************************************************************
    * BaseDialogController methods:
    *****************************************************************/

    protected override bool OnInitialize()
    {
        Load();
        return true;
    }

    protected override void OnTerminate()
    {
        Unload();
    }

    protected override void OnEnter()
    {
        Entered();
    }

    protected override void OnExit()
    {
        Exited();
    }

    /*****************************************************************
    * Setup methods:
    *****************************************************************/

    void Load()
    {
        VideosData data = Managers.DataHub.GetData<VideosData>();
        // With no data, the method returns before the control start positions are recorded.
        if (data == null)
        {
            Debug.LogError("VideosData is not found.");
            return;
        }

        // A non-empty VideoUrl from the data replaces the serialized base URL.
        if (!data.VideoUrl.Equals(string.Empty))
        {
            VideosURL = data.VideoUrl;
        }

        foreach (VideoData vd in data.Videos)
        {
            CreateVideoThumb(vd);
        }

        _topCtrlsStartPos = TopControls.transform.localPosition;
        _bottomCtrlsStartPos = BottomControls.transform.localPosition;
    }

    void Unload()
    {
        StopAnimateCtrls();
        StopHideCtrlsTimer();
        StopAnimateVideoBG();
        UnloadAllVideoThumbnails();
    }

    public void Setup(VideosLocation location)
    {
        _location = location;
        _standardCanvas = Managers.DialogManager.GetCanvasType("Standard");
    }

    /*****************************************************************
    * Common methods:
    *****************************************************************/

    void ToggleNav(bool show)
    {
        if (show)
        {
            StartCoroutine(Managers.DialogManager.ShowAsync<NavigationDialog_Ctrl>("NavigationDialog", "Standard"));
        }
        else
        {
            Managers.DialogManager.Hide("NavigationDialog");
        }
    }

    void ToggleMusic(bool play)
    {
        if (play)
        {
            Managers.MusicManager.PlayMusic(_location.MusicId, 0.5f);
        }
        else
        {
            Managers.MusicManager.StopMusic(0.5f);
        }
    }

    void ShowError(string error)
    {
        ErrorText.text = error;
        ErrorText.gameObject.SetActive(true);

        UIUtils.ToggleCanvasGrp(VideosGrp, false, true, false);
        UIUtils.ToggleCanvasGrp(VideoPlayerGrp, false, true, false);
    }

    /*****************************************************************
    * Video thumb methods:
    *****************************************************************/

    void CreateVideoThumb(VideoData videoData)
    {
        VideosThumb video = Instantiate(VideoPrefab);
        if (video)
        {
            video.transform.SetParent(VideosContent, false);
            // Titles are upper-cased and split across two lines once they reach 6 words.
            video.TitleText.text = SplitTextIntoTwoLines(videoData.Name.ToUpper(), 6);
            video.VidData = videoData;
            video.OnClickedEvent += OnClickedVideo;

            StartCoroutine(LoadVideoThumbnail(videoData.Thumb, video));
            
            // Frames are handed out round-robin: with 3 sprites, thumbnails get 0, 1, 2, 0, and so
            // on.
            video.Frame.sprite = VideoFrames[_videoFrame];
            _videoFrame++;
            if (_videoFrame >= VideoFrames.Length)
                _videoFrame = 0;

            _videos.Add(video);
        }

        // Forces the layout to rebuild now so the new thumb is placed without waiting for the next
        // layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(VideosContent);
    }

    string SplitTextIntoTwoLines(string text, int minWordsToSplit)
    {
        string[] words = text.Split(new string[] { " " }, System.StringSplitOptions.None);
        if (words.Length >= minWordsToSplit)
        {
            // The line break goes after the word at index floor(count * 0.25). For 8 words that is
            // index 2, so 3 words sit on the first line. Each word keeps a trailing space, so the
            // result ends with a space.
            int wordCount = Mathf.FloorToInt(((float)words.Length * 0.25f));

            text = string.Empty;
            for (int i = 0; i < words.Length; ++i)
            {
                text += string.Format("{0} ", words[i]);
                if (i == wordCount)
                {
                    text += "\n";
                }
            }
        }

        return text;
    }

    IEnumerator LoadVideoThumbnail(string path, VideosThumb video)
    {
        yield return Managers.AssetBundleHelperManager.LoadAssetAsyncFromMap<Texture2D>(path, false, delegate (Texture2D tex) {
            // The texture is assigned only if it loaded; otherwise the thumb keeps its existing
            // image.
            if (tex != null)
            {
                video.Thumbnail.texture = tex;
            }
        });
    }

    void UnloadAllVideoThumbnails()
    {
        for (int i = 0; i < _videos.Count; ++i)
        {
            if (_videos[i] && _videos[i].Thumbnail.texture != null)
            {
                // Unloads by texture name, so thumbs whose Thumbnail has no texture assigned are
                // skipped.
                Managers.AssetBundleHelperManager.UnloadAssetFromMap<Texture2D>(_videos[i].Thumbnail.texture.name);
            }
        }
    }

    string GetStreamingPath(string path)
    {
        // Joins the path onto Application.streamingAssetsPath with the platform separator.
        return System.IO.Path.Combine(Application.streamingAssetsPath, path);
    }

    /*****************************************************************
    * Common methods:
    *****************************************************************/

    void ToggleVideoPlayer(bool show)
    {
        for (int i = 0; i < _videos.Count; ++i)
        {
            if (_videos[i])
            {
                // The thumbnails' play buttons are hidden while the player is open and shown again
                // when it closes.
                _videos[i].PlayButton.gameObject.SetActive(!show);
            }
        }

        UIUtils.ToggleCanvasGrp(VideosGrp, !show, true, false);
        UIUtils.ToggleCanvasGrp(VideoPlayerGrp, show, true, false);
        ToggleVideoBG(show);
        ToggleNav(!show);
        ToggleMusic(!show);

        if (show)
        {
            // The controls first snap off screen, then slide back in; sliding in also starts the
            // auto-hide timer.
            AnimateCtrls(true, true);
            AnimateCtrls(false, false);
        }
    }

    /*****************************************************************
    * Background methods:
    *****************************************************************/

    void ToggleVideoBG(bool show)
    {
        StopAnimateVideoBG();
        // The alpha is set to the fade's start value first (0 when showing, 1 when hiding) so
        // every fade runs over its full range. The object stays active even after fading out.
        _location.VidBG.color = SetColorAlpha(_location.VidBG.color, (show) ? 0 : 1);
        _location.VidBG.gameObject.SetActive(true);
        _animateBG = RedTween.UIFadeTo(_location.VidBG, (show) ? 1 : 0, 0.5f);
        _animateBG.Play();
    }

    Color SetColorAlpha(Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }

    void StopAnimateVideoBG()
    {
        if (_animateBG != null)
        {
            _animateBG.Kill();
            _animateBG = null;
        }
    }

    /*****************************************************************
    * Video methods:
    *****************************************************************/

    void OnClickedVideo(VideosThumb videoButton)
    {
        if (!_loading)
        {
            LoadVideo(videoButton.VidData.Video);

            // Moves the spinner onto the clicked thumb's play button and hides that button while
            // the video prepares.
            LoadingSpinner.transform.position = videoButton.PlayButton.transform.position;
            videoButton.PlayButton.gameObject.SetActive(false);
            LoadingSpinner.gameObject.SetActive(true);

            VideosGrp.interactable = false;
        }
    }

    void LoadVideo(string videoFile)
    {
        if (!_loading)
        {
            _loading = true;

            if (!_setup)
            {
                // Player events are subscribed only on the first load, so later videos do not add
                // duplicate handlers.
                _location.VidPlayer.prepareCompleted += OnVideoReady;
                _location.VidPlayer.seekCompleted += OnVideoSeekComplete;
                _location.VidPlayer.loopPointReached += OnVideoComplete;
                _location.VidPlayer.errorReceived += OnVideoError;
                _setup = true;
            }

            string videoUrl = string.Format("{0}{1}", VideosURL, videoFile);
            // Inserts "_Android" before the last dot: a base URL plus "clip.mp4" becomes base plus
            // "clip_Android.mp4". If videoFile has no extension, the last dot of the base URL is
            // used instead, and with no dot at all Insert throws.
            int insert = videoUrl.LastIndexOf('.');
            videoUrl = videoUrl.Insert(insert, "_Android");
            _location.VidPlayer.url = videoUrl;
            _location.VidPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _location.VidPlayer.controlledAudioTrackCount = 1;
            _location.VidPlayer.EnableAudioTrack(0, true);
            // Video audio is routed through the location's AudioSource at half volume, so the
            // Play, Pause and Stop methods drive it alongside the player.
            _location.VidPlayer.SetTargetAudioSource(0, _location.VidAudio);
            _location.VidAudio.volume = 0.5f;
            // Prepare runs asynchronously; playback continues in OnVideoReady once
            // prepareCompleted fires.
            _location.VidPlayer.Prepare();
            ProgressBar.value = 0f;
            PauseButton.gameObject.SetActive(false);
            PlayButton.gameObject.SetActive(false);
        }
    }

    void OnVideoError(VideoPlayer vidPlayer, string message)
    {
        // Any player error shows one fixed message and hides both the thumbnail list and the
        // player.
        ShowError("Could not play video at this time.\nPlease try again later.");
    }

    void OnVideoReady(VideoPlayer vidPlayer)
    {
        _loading = false;
        LoadingSpinner.gameObject.SetActive(false);
        ToggleVideoPlayer(true);
        PlayVideo();

        // The video starts and is then paused straight away, so the player opens paused.
        if (!AutoPlayOnSelect)
        {
            PauseVideo();
        }
    }

    void OnVideoSeekComplete(VideoPlayer vidPlayer)
    {
        // Forced because a seek can finish while the video is paused, when the per-frame update
        // would skip the bar.
        UpdateProgressBar(true);
    }

    void OnVideoComplete(VideoPlayer vidPlayer)
    {
        // Fires at the loop point, which ends playback and returns to the thumbnail list.
        CloseVideo();
    }

    public void CloseVideo()
    {
        StopVideo();
        ToggleVideoPlayer(false);
        StopHideCtrlsTimer();
    }

    public void PlayVideo()
    {
        if (_location.VidPlayer.isPrepared)
        {
            _location.VidPlayer.Play();
            _location.VidAudio.Play();
            ToggleVideoButtons(true);
        }

        // The auto-hide timer restarts even when the player is not prepared.
        ResetHideCtrlsTimer();
    }

    void Update()
    {
        UpdateProgressBar();
        UpdateLoadingSpinner();
    }

    void UpdateProgressBar(bool force = false)
    {
        if (_location != null && _location.VidPlayer != null && _location.VidPlayer.isPrepared)
        {
            if (_location.VidPlayer.isPlaying || force)
            {
                // Progress is the current frame over the total frame count; for example, frame 150
                // of 600 gives 0.25.
                ProgressBar.value = (float)_location.VidPlayer.frame / (float)_location.VidPlayer.frameCount;
            }
        }
    }

    void UpdateLoadingSpinner()
    {
        if (LoadingSpinner != null && LoadingSpinner.gameObject.activeInHierarchy)
        {
            // Turns 6 degrees clockwise each frame and wraps to 0 once past -360, so the speed
            // depends on frame rate: at 60 fps it is one turn per second.
            _spinEulers.z -= 6f;
            if (_spinEulers.z < -360f)
            {
                _spinEulers.z = 0f;
            }

            Quaternion rot = LoadingSpinner.transform.localRotation;
            rot.eulerAngles = _spinEulers;
            LoadingSpinner.transform.localRotation = rot;
        }
    }

    public void StopVideo()
    {
        if (_location.VidPlayer.isPrepared)
        {
            _location.VidPlayer.Stop();
            _location.VidAudio.Stop();
            ProgressBar.value = 0f;
            ToggleVideoButtons(false);
        }

        ResetHideCtrlsTimer();
    }

    public void UnpauseVideo()
    {
        if (_location.VidPlayer.isPrepared)
        {
            _location.VidPlayer.Play();
            // UnPause continues the audio from where it stopped, whereas Play in PlayVideo would
            // start it again.
            _location.VidAudio.UnPause();
            ToggleVideoButtons(true);
        }

        ResetHideCtrlsTimer();
    }

    public void PauseVideo()
    {
        if (_location.VidPlayer.isPrepared)
        {
            _location.VidPlayer.Pause();
            _location.VidAudio.Pause();
            ToggleVideoButtons(false);
        }

        ResetHideCtrlsTimer();
    }

    public void OnSeekVideo()
    {
        // Seek Video (clicking on progress bar):
        Vector2 pos = (Input.touchCount > 0) ? Input.touches[0].position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        // Shifts the pointer left by half the bar's on-screen width, then adds the full local
        // width back after the conversion. With the bar's pivot at its horizontal centre and a
        // width of 1000, a tap in the middle maps to -500 + 1000 = 500, giving 0.5.
        pos.x -= ((ProgBarRect.rect.width * _standardCanvas.scaleFactor) * 0.5f);
        Vector2 siPos;
        // Uses the canvas stored by Setup, so this needs Setup to have run.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ProgBarRect, pos, _standardCanvas.worldCamera, out siPos);
        siPos.x += ((ProgBarRect.rect.width));
        float percent = Mathf.Clamp((siPos.x / ProgBarRect.rect.width), 0, 1);
        SeekVideo(percent);
    }

    public void SeekVideo(float pecent)
    {
        pecent = Mathf.Clamp(pecent, 0, 1);
        if (_location.VidPlayer.isPrepared)
        {
            // Converts the fraction to a frame index; for example, 0.5 of 600 frames gives frame
            // 300. The seek finishes asynchronously and raises seekCompleted.
            _location.VidPlayer.frame = Mathf.RoundToInt(_location.VidPlayer.frameCount * pecent);
        }
        UpdateProgressBar(true);
        ResetHideCtrlsTimer();
    }

    void ToggleVideoButtons(bool isPlaying)
    {
        PauseButton.gameObject.SetActive(isPlaying);
        PlayButton.gameObject.SetActive(!isPlaying);
    }

    /*****************************************************************
    * Control UI methods:
    *****************************************************************/

    public void ShowControls()
    {
        AnimateCtrls(false, false);
    }

    void AnimateCtrls(bool animateOut = true, bool instant = false)
    {
        StopAnimateCtrls();

        // Set after StopAnimateCtrls, which clears the flag, so the new state is what remains.
        _ctrlsShown = !animateOut;

        Vector3 topPos = _topCtrlsStartPos;
        if (animateOut)
        {
            // Hidden means the top bar sits AnimateCtrlsYAmount above its start and the bottom bar
            // the same amount below. Targets always come from the start positions, so calls do not
            // accumulate.
            topPos.y += AnimateCtrlsYAmount;
        }

        Vector3 botPos = _bottomCtrlsStartPos;
        if (animateOut)
        {
            botPos.y -= AnimateCtrlsYAmount;
        }

        if (!instant)
        {
            _animateCtrls = RedTween.CreateSet("AnimateCtrls");
            _animateCtrls.Track(0, true).AddLocalMoveTo(TopControls, topPos, AnimateCtrlsTime, AnimateCtrlsEase);
            _animateCtrls.Track(1, true).AddLocalMoveTo(BottomControls, botPos, AnimateCtrlsTime, AnimateCtrlsEase);
            _animateCtrls.Play();
        }
        else
        {
            TopControls.transform.localPosition = topPos;
            BottomControls.transform.localPosition = botPos;
        }

        if (!animateOut)
        {
            // Each time the controls are shown they are scheduled to hide again after
            // AutoHideCtrlsTime.
            ResetHideCtrlsTimer();
        }
    }

    void StopAnimateCtrls()
    {
        if (_animateCtrls != null)
        {
            _animateCtrls.Kill();
            _animateCtrls = null;
        }

        _ctrlsShown = false;
    }

    IEnumerator DelayHideCtrls()
    {
        yield return new WaitForSeconds(AutoHideCtrlsTime);
        AnimateCtrls(true);
    }

    void ResetHideCtrlsTimer()
    {
        // Any earlier countdown is stopped first so that only one is ever pending. If
        // AutoHideCtrls is off, the controls stay visible.
        StopHideCtrlsTimer();
        if (AutoHideCtrls)
        {
            _autoHideCtrls = DelayHideCtrls();
            StartCoroutine(_autoHideCtrls);
        }
    }

    void StopHideCtrlsTimer()
    {
        if (_autoHideCtrls != null)
        {
            StopCoroutine(_autoHideCtrls);
            _autoHideCtrls = null;
        }
    }
}
