using System;
using System.Collections.Generic;
using System.IO;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using Xunit;

public class MendsTests
{
    internal static Boot BootAt(string location, string data = null, Action<Boot> beforeRun = null)
    {
        if (data == null)
        {
            data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            FirebaseAuth.DefaultInstance.SignOut();
            FirebaseDatabase.DefaultInstance.RootReference.SetRawJsonValueAsync("null");
        }
        Boot boot = Boot.Start(data, location);
        if (beforeRun != null) beforeRun(boot);
        Assert.True(boot.Run(600), boot.Report());
        return boot;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) PlayerLoopRunner.Step();
    }

    static void StepUntil(Func<bool> done, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !done(); i++) PlayerLoopRunner.Step();
        Assert.True(done(), "condition not reached within " + maxFrames + " frames");
    }

    static string Logged(Action action)
    {
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    // travel
    [Fact]
    public void TheErrorScreenShowsItsDialogAndItsRetryChecksStrictlyAndTravelsOn()
    {
        BootAt("ErrorRecovery");
        ErrorRecovery_Ctrl dialog = Managers.DialogManager.GetActiveDialog<ErrorRecovery_Ctrl>("ErrorRecoveryDialog");
        Assert.True(dialog.IsEntered);
        Assert.Equal(Vector3.zero, dialog.transform.localPosition);

        dialog.OnRetry();
        Assert.Equal(ReloadAssetsMode.CheckAndUpdateStrict, Managers.LocationManager.ReloadAssetsMode);
        StepUntil(() => Boot.CurrentLocation is InitialSetupLocation && Boot.LocationState(Boot.CurrentLocation) == "Active");
    }

    // dialogs
    const string Dialog = "ErrorRecoveryDialog";

    [Fact]
    public void AHideOrRemoveWhileTheDialogMovesWaitsForThatMoveAndTellsEveryCaller()
    {
        BootAt("ErrorRecovery");
        DialogController first = Managers.DialogManager.GetDialog(Dialog);
        List<string> events = new List<string>();

        // LocationManager and the location both hide a dialog on the way out.
        Managers.DialogManager.Hide(Dialog, ok => events.Add("hidden " + ok));
        Frames(3);
        Managers.DialogManager.Hide(Dialog, ok => events.Add("hidden again " + ok));
        StepUntil(() => events.Count == 2);
        Assert.Equal(new[] { "hidden True", "hidden again True" }, events);
        Assert.Equal(new Vector3(0f, 1200f, 0f), first.transform.localPosition);
        Assert.False(first.gameObject.activeSelf);

        // A double tap shows the same dialog twice; a remove while it slides in ends both shows.
        for (int i = 0; i < 2; i++)
        {
            Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>(Dialog, "Standard", null, ok => events.Add("entered " + ok)));
            Frames(3);
        }
        Assert.Same(first, Managers.DialogManager.GetDialog(Dialog));
        Managers.DialogManager.Remove(Dialog, ok => events.Add("removed " + ok));
        StepUntil(() => events.Count == 5);
        Frames(1);
        Assert.Equal(new[] { "hidden True", "hidden again True", "entered False", "entered False", "removed True" }, events);
        Assert.True(first == null, "a removed dialog is destroyed");
    }

    [Fact]
    public void AShowThatFailsAnswersNullAndADialogThatNeverReportsItsMovesIsStillRemoved()
    {
        BootAt("Subscribe");
        List<string> events = new List<string>();
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NoSuchDialog", "Standard", null,
            ok => events.Add("entered " + ok), dialog => events.Add("complete " + (dialog == null ? "null" : dialog.Name))));
        OnboardingGesturePlayer_Ctrl player = null;
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<OnboardingGesturePlayer_Ctrl>("OnboardingGesturePlayer", "Standard", null, null, dialog => player = dialog));
        StepUntil(() => events.Count == 2 && player != null);
        Assert.Equal(new[] { "entered False", "complete null" }, events);

        Managers.DialogManager.Remove("OnboardingGesturePlayer", ok => events.Add("removed " + ok));
        Frames(1);
        Assert.Equal("removed True", events[2]);
        Assert.True(player == null, "a removed dialog is destroyed");
    }

    // data
    [Fact]
    public void ANewDataVersionOnTheServerMarksTheDataOutOfDateAndTheNextCheckRunsTheUpdate()
    {
        // The boot scene's RemoteManager is local-only; the check compares versions in remote mode.
        Action<Boot> remote = boot => boot.Root.GetComponent<RemoteManager>().RemoteMode = RemoteUpdateMode.RemoteMode;
        string data = Application.persistentDataPath;
        BootAt("BookBrowser", null, remote);
        StepUntil(() => Managers.RemoteManager.RemoteSettingsStatus != RemoteStatus.Fetching);
        Assert.Equal(RemoteStatus.UpToDate, Managers.RemoteManager.RemoteSettingsStatus);

        FirebaseDatabase.DefaultInstance.RootReference.Child("GLOBAL/DATA_VERSIONS/ANDROID/" + Application.version.Replace('.', '_')).SetRawJsonValueAsync("\"7\"");
        BootAt("BookBrowser", Application.persistentDataPath, remote);
        StepUntil(() => Managers.RemoteManager.RemoteSettingsStatus != RemoteStatus.Fetching);
        Assert.Equal(RemoteStatus.OutOfDate, Managers.RemoteManager.RemoteSettingsStatus);
        Assert.Equal("7", Managers.RemoteManager.RemoteData.PendingDataVersion);

        AssetUpdateStatus? result = null;
        Managers.RemoteManager.StartCoroutine(Managers.RemoteManager.BeginAssetUpdateFlow(status => result = status));
        StepUntil(() => result != null);
        // No connection here: nothing was switched, so the update is tried again later.
        Assert.Equal(AssetUpdateStatus.FailedButRecovered, result);
    }

    [Fact]
    public void ThePlayersSaveInTheCloudIsReadBackOnANewDevice()
    {
        BootAt("BookBrowser");
        Managers.UnlocksManager.UnlockItem("Sticker_Rainbow", InvType.Sticker);
        bool written = false;
        Managers.Game.StartCoroutine(Then(Managers.BackendManager.WritePlayerData(null), () => written = true));
        StepUntil(() => written);

        // The same player, signed in, on a device with no save of its own.
        Boot.Start(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")), "BookBrowser").Run(600);
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
    }

    static System.Collections.IEnumerator Then(System.Collections.IEnumerator routine, Action end)
    {
        yield return routine;
        end();
    }

    // rules
    [Fact]
    public void ASoundPlaysOnASourceOfThePool()
    {
        BootAt("BookBrowser");
        string id = Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
        Assert.StartsWith("General_Button_Press_", id);
        // The clip is a blank placeholder: it is on a source of the pool, and over at once.
        Assert.Contains(Managers.SoundManager.GetComponentsInChildren<AudioSource>(), source => source.clip != null);
    }

    [Fact]
    public void TwoQuickTapsOnTheDebugButtonOpenTheDebugMenu()
    {
        BootAt("BookBrowser");
        Managers.LocationManager.GoTo("ActivityMap");
        StepUntil(() => Boot.CurrentLocation is ActivityMapLocation);
        ActivityMapLocation map = (ActivityMapLocation)Boot.CurrentLocation;

        string once = Logged(() => { map.SelectDebug(); Frames(40); });
        Assert.DoesNotContain("DebugDialog", once);
        // The menu's prefab holds only its controller here, so it is made and fails to initialize.
        string twice = Logged(() => { map.SelectDebug(); Frames(5); map.SelectDebug(); Frames(5); });
        Assert.Contains("dialog DebugDialog failed to initialize", twice);
    }
}
