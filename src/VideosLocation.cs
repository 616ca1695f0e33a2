/*
 * Location that shows the videos dialog; Initialize finishes through InitializeAsync one frame
 * later, which in the editor also starts loading the lab audio bundle. Enter requests the dialog
 * and calls Entered right away without waiting for it, and Exit removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using GameTools;

public class VideosLocation : LocationController
{
    [Header("References:")]
    public Camera EnvCamera;

    public VideoPlayer VidPlayer;

    public AudioSource VidAudio;

    public Image VidBG;

    private Videos_Ctrl _dialog;

    protected override void Initialize()
    {
        StartCoroutine(InitializeAsync());
    }

    public override void Terminate()
    {
        base.Terminate();
    }

    protected override System.Collections.IEnumerator InitializeAsync()
    {
        // Waits one frame, so InitComplete, and with it the entry into Entering, happens on the
        // next frame instead of inside Initialize.
        yield return null;

        // preload audio bundle in editor
        if (Application.isEditor)
        {
            StartCoroutine(Managers.SoundManager.LoadAudioBundle("audio/lab"));
        }

        InitComplete(true);
    }

    protected override void Enter()
    {
        StartCoroutine(Managers.DialogManager.ShowAsync<Videos_Ctrl>("VideosDialog", "Standard", null, null, OnDialogLoaded));
        Entered(true);
    }

    protected override void Exit(bool back)
    {
        Managers.DialogManager.Remove("VideosDialog");
        Exited(true);
    }

    public override string Parent => "LabMap";

    private void OnDialogLoaded(Videos_Ctrl dialog)
    {
        // Only the first loaded dialog is stored and given this location through Setup; later
        // calls are ignored while the reference is set.
        if (_dialog == null)
        {
            _dialog = dialog;
            _dialog.Setup(this);
        }
    }
}
