/*
 * Plays a splash video as a manager's initialization step: RunInitialization hooks the player's
 * events, starts preparation and yields every frame until the video ends or reports an error, and
 * only then marks itself Initialized. Playback starts from the prepared callback; at the end, the
 * splash image switches to the after sprite when both are assigned and the player's object is
 * destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

public class SplashVideoManager : GameTools.ManagerBase
{
    public GameObject SplashRoot;
    public VideoPlayer VideoPlayer;
    public Image SplashImage;
    public Sprite SplashAfterSprite;

    private bool _videoDone;
    
    public override IEnumerator RunInitialization()
    {
        VideoPlayer.prepareCompleted += OnVideoPrepared;
		VideoPlayer.errorReceived += OnVideoError;
        VideoPlayer.loopPointReached += OnVideoEndReached;
        VideoPlayer.Prepare();

        while (!_videoDone)
            yield return new WaitForEndOfFrame();

        InitState = GameTools.InitState.Initialized;
    }
    public override IEnumerator RunSetup()
    {
        InitState = GameTools.InitState.Complete;
        yield return null;
    }

    public void OnVideoPrepared(VideoPlayer player)
    {
        player.Play();       
    }

	public void OnVideoError(VideoPlayer player, string message)
	{
		_videoDone = true;
	}

    public void OnVideoEndReached(VideoPlayer player)
    {
        _videoDone = true;

        if (SplashImage != null && SplashAfterSprite != null)
            SplashImage.sprite = SplashAfterSprite;
        Destroy(VideoPlayer.gameObject);
    }
}
