using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using InputInterfaces;
using Red;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's own framework (the job queue, dialogs, input, keys, game modes, signals), used as the
/// game's jobs use it: mostly on a booted game.
/// </summary>
public class FrameworkTests
{
    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) PlayerLoopRunner.Step();
    }

    /// <summary>Steps until the condition holds; frames are 1/30 s.</summary>
    static void StepUntil(Func<bool> done, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !done(); i++) PlayerLoopRunner.Step();
        Assert.True(done(), "condition not reached within " + maxFrames + " frames");
    }

    #region JobQueue

    [Fact]
    public void TheHabitatReadsItsSaveInTheBackgroundAndGetsItWhenGamePumpsTheQueue()
    {
        TravelTests.BootAt("Subscribe");
        HabitatSaveData saved = new HabitatSaveData();
        saved.Objects.Add(new HabitatObjectData("Ball", new Vector3(1f, 2f, 3f), Vector3.zero, null));
        // The habitat's name is a setting of its scene, which the start leaves empty.
        Data.WriteData(saved, Data.PDP_PATH + "GameSave/", "HabitatSave_.txt", false);

        // The habitat stops after the load, for lack of its scene's environment (Env).
        Managers.LocationManager.GoTo("HabitatBeach");
        StepWithWorker(() => Boot.CurrentLocation is HabitatLocation && (bool)HabitatField("_saveDataLoaded"));

        HabitatSaveData loaded = (HabitatSaveData)HabitatField("_saveData");
        Assert.Equal("Ball", loaded.Objects[0].Prefab);
        Assert.Equal(new Vector3(1f, 2f, 3f), loaded.Objects[0].Position);
    }

    static object HabitatField(string name)
    {
        return typeof(HabitatLocation).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Boot.CurrentLocation);
    }

    /// <summary>Steps frames, leaving the worker thread time between them, until the condition holds.</summary>
    static void StepWithWorker(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.ElapsedMilliseconds < 5000)
        {
            PlayerLoopRunner.Step();
            Thread.Sleep(2);
        }
        Assert.True(done(), "the job's result did not reach the main thread");
    }

    #endregion

    #region Dialogs

    // ErrorRecoveryLocation shows ErrorRecoveryDialog (ErrorRecovery_Ctrl), which needs no part of its prefab:
    // it is moved up at initialize and slides down 1200 in 0.5 s on enter, up again on exit.
    const string Dialog = "ErrorRecoveryDialog";

    [Fact]
    public void AHideOrRemoveWhileTheDialogMovesWaitsForThatMoveAndTellsEveryCaller()
    {
        TravelTests.BootAt("ErrorRecovery");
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
        TravelTests.BootAt("Subscribe");
        List<string> events = new List<string>();
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NoSuchDialog", "Standard", null,
            ok => events.Add("entered " + ok), dialog => events.Add("complete " + (dialog == null ? "null" : dialog.Name))));
        // As OnboardingManager loads its gesture player, whose controller never calls Entered or Exited.
        OnboardingGesturePlayer_Ctrl player = null;
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<OnboardingGesturePlayer_Ctrl>("OnboardingGesturePlayer", "Standard", null, null, dialog => player = dialog));
        StepUntil(() => events.Count == 2 && player != null);
        Assert.Equal(new[] { "entered False", "complete null" }, events);

        Managers.DialogManager.Remove("OnboardingGesturePlayer", ok => events.Add("removed " + ok));
        Frames(1);
        Assert.Equal("removed True", events[2]);
        Assert.True(player == null, "a removed dialog is destroyed");
    }

    #endregion

    #region Input

    class DragRecorder : IDragListener, IPinchListener
    {
        public readonly List<string> Events = new List<string>();
        public void OnDragStart(Vector3 position) { Events.Add("drag start " + position.x); }
        public void OnDragUpdate(Vector3 position, Vector3 delta) { Events.Add("drag " + position.x + " by " + delta.x); }
        public void OnDragEnd(Vector3 position) { Events.Add("drag end " + position.x); }
        public void OnPinchStart(Vector3 p0, Vector3 p1) { Events.Add("pinch start"); }
        public void OnPinchUpdate(Vector3 p0, Vector3 p1) { Events.Add("pinch"); }
        public void OnPinchEnd(Vector3 p0, Vector3 p1) { Events.Add("pinch end"); }
    }

    static Touch Finger(int id, float x, float y)
    {
        return new Touch { fingerId = id, position = new Vector2(x, y) };
    }

    [Fact]
    public void AMouseTapReachesTheTapListenersRegisteredAsGameRegisters()
    {
        TravelTests.BootAt("Subscribe");
        InputManager input = GameTools.ManagerDirector.Inst.GetManager<InputManager>();
        List<string> events = new List<string>();
        input.AddTapListener(p => events.Add("tap " + p.x + "," + p.y));
        input.AddDownListener(p => events.Add("down " + p.x));
        input.AddUpListener(p => events.Add("up " + p.x));
        float wobble = input.TapDistanceTolerance / 2f;
        try
        {
            Input.SimulateMouse(new Vector3(100f, 200f, 0f), true);
            Frames(2);
            Input.SimulateMouse(new Vector3(100f + wobble, 200f, 0f), true);
            Frames(1);
            Input.SimulateMouse(new Vector3(100f + wobble, 200f, 0f), false);
            Frames(2);
        }
        finally
        {
            Input.SimulateMouse(Vector3.zero, false);
        }

        Assert.Equal(new[] { "down 100", "up " + (100f + wobble), "tap " + (100f + wobble) + ",200" }, events);
    }

    [Fact]
    public void AFingerMovedFarIsADragAndNoTap()
    {
        TravelTests.BootAt("Subscribe");
        InputManager input = Managers.InputManager;
        DragRecorder drags = new DragRecorder();
        input.AddDragListener(drags);
        input.AddTapListener(p => drags.Events.Add("tap"));
        float far = input.TapDistanceTolerance + input.DragDeltaThreshold + 1f;
        try
        {
            Input.SimulateTouches(Finger(0, 100f, 100f));
            Frames(1);
            Input.SimulateTouches(Finger(0, 102f, 100f)); // a wobble, no drag yet
            Frames(1);
            Input.SimulateTouches(Finger(0, 100f + far, 100f));
            Frames(1);
            Input.SimulateTouches(Finger(0, 100f + far + 5f, 100f));
            Frames(1);
            Input.SimulateTouches();
            Frames(1);
        }
        finally
        {
            Input.SimulateTouches();
        }

        float x1 = 100f + far;
        float x2 = x1 + 5f;
        // The first update carries the whole move since the press.
        Assert.Equal(new[] { "drag start 100", "drag " + x1 + " by " + far, "drag " + x2 + " by 5", "drag end " + x2 }, drags.Events);
    }

    [Fact]
    public void TwoFingersSpreadingAreAPinchAndNoTapOrDrag()
    {
        TravelTests.BootAt("Subscribe");
        InputManager input = Managers.InputManager;
        DragRecorder recorder = new DragRecorder();
        input.AddDragListener(recorder);
        input.AddPinchListener(recorder);
        input.AddTapListener(p => recorder.Events.Add("tap"));
        float spread = input.PinchDeltaThreshold + 1f;
        try
        {
            Input.SimulateTouches(Finger(0, 100f, 100f), Finger(1, 200f, 100f));
            Frames(1);
            Input.SimulateTouches(Finger(0, 100f, 100f), Finger(1, 200f + spread, 100f));
            Frames(1);
            Input.SimulateTouches(Finger(0, 100f, 100f), Finger(1, 200f + 2 * spread, 100f));
            Frames(1);
            Input.SimulateTouches(Finger(0, 100f, 100f));
            Frames(1);
            Input.SimulateTouches();
            Frames(1);
        }
        finally
        {
            Input.SimulateTouches();
        }

        Assert.Equal(new[] { "pinch start", "pinch", "pinch end" }, recorder.Events);
    }

    [Fact]
    public void TheDebugKeyCWritesThePlayerSaveOncePerPress()
    {
        TravelTests.BootAt("Subscribe");
        string file = Data.PDP_PATH + "TestSave.txt";
        KeyCode c = (KeyCode)((int)KeyCode.A + 2);
        try
        {
            Input.SimulateKey(c, true);
            Frames(1);
            Assert.Equal("Default", JsonUtility.FromJson<EvmevanSaveFile>(File.ReadAllText(file)).PlayerId);

            File.Delete(file);
            Frames(3); // still held: no second write
            Assert.False(File.Exists(file));
        }
        finally
        {
            Input.SimulateKey(c, false);
        }
    }

    [Fact]
    public void TwoQuickTapsOnTheDebugButtonOpenTheDebugMenu()
    {
        TravelTests.BootAt("BookBrowser");
        // The activity map stops in Initialize for lack of its scene's Env; its debug button is there.
        Managers.LocationManager.GoTo("ActivityMap");
        StepUntil(() => Boot.CurrentLocation is ActivityMapLocation);
        ActivityMapLocation map = (ActivityMapLocation)Boot.CurrentLocation;

        string once = TravelTests.Logged(() => { map.SelectDebug(); Frames(40); });
        Assert.DoesNotContain("DebugDialog", once);
        // The menu's prefab holds only its controller here, so it is made and fails to initialize.
        string twice = TravelTests.Logged(() => { map.SelectDebug(); Frames(5); map.SelectDebug(); Frames(5); });
        Assert.Contains("dialog DebugDialog failed to initialize", twice);
    }

    [Fact]
    public void ATapDuringACameraShakeShakesAgainAndLeavesTheCameraWhereItStood()
    {
        TravelTests.BootAt("Subscribe");
        GameObject camera = new GameObject("ShakenCamera", typeof(Camera));
        CameraShakeUtil shake = camera.AddComponent<CameraShakeUtil>();
        shake.ActivateOn = CameraShakeUtil.ShakeActivateType.AnyTap;
        shake.Intensity = 1f;
        shake.Frequency = 1f;
        shake.Durration = 1f;
        Frames(1);
        try
        {
            for (int tap = 0; tap < 2; tap++)
            {
                Input.SimulateMouse(new Vector3(100f, 200f, 0f), true);
                Frames(2);
                Input.SimulateMouse(new Vector3(100f, 200f, 0f), false);
                Frames(2);
            }
        }
        finally
        {
            Input.SimulateMouse(Vector3.zero, false);
        }
        Assert.NotEqual(Vector3.zero, camera.transform.position);

        Frames(60);
        Assert.Equal(Vector3.zero, camera.transform.position);
    }

    [Fact]
    public void AnObjectSwitchedOffOutsideAShakeStaysWhereItIs()
    {
        PlayerLoopRunner.Reset();
        // Never shaken.
        GameObject still = new GameObject("Still");
        still.SetActive(false);
        still.AddComponent<Shake>().ShakeOnEnabled = false;
        still.transform.localPosition = new Vector3(3f, 0f, 0f);
        still.SetActive(true);
        still.SetActive(false);
        Assert.Equal(new Vector3(3f, 0f, 0f), still.transform.localPosition);

        // Shaken once when switched on, then moved on.
        GameObject moved = new GameObject("Moved");
        moved.transform.localPosition = new Vector3(5f, 0f, 0f);
        moved.AddComponent<Shake>();
        Frames(60);
        Assert.Equal(new Vector3(5f, 0f, 0f), moved.transform.localPosition);
        moved.transform.localPosition = new Vector3(7f, 0f, 0f);
        moved.SetActive(false);
        Assert.Equal(new Vector3(7f, 0f, 0f), moved.transform.localPosition);
    }

    #endregion

    #region InfiniteScroll

    /// <summary>
    /// A strip of three slots 100 apart on the error screen's dialog, with a module prefab for items
    /// and one for the dividers between groups.
    /// </summary>
    static InfiniteScroll ScrollOnADialog(out DialogController dialog)
    {
        TravelTests.BootAt("ErrorRecovery");
        dialog = Managers.DialogManager.GetDialog(Dialog);
        GameObject item = new GameObject("ItemModule", typeof(RectTransform));
        item.SetActive(false);
        item.AddComponent<PageDivide_Module>();
        Resources.RegisterPrefab(item.name, item);
        GameObject divider = new GameObject("DividerModule", typeof(RectTransform));
        divider.SetActive(false);
        divider.AddComponent<CostumeDividerModule>();
        Resources.RegisterPrefab(divider.name, divider);

        GameObject strip = new GameObject("Scroll", typeof(RectTransform), typeof(UnityEngine.EventSystems.EventTrigger));
        strip.transform.SetParent(dialog.transform, false);
        InfiniteScroll scroll = strip.AddComponent<InfiniteScroll>();
        scroll.Container = new GameObject("Container", typeof(RectTransform)).GetComponent<RectTransform>();
        scroll.Container.SetParent(strip.transform, false);
        scroll.SlotTemplate = new GameObject("Slot", typeof(RectTransform));
        scroll.SlotTemplate.SetActive(false);
        scroll.SlotTemplate.transform.SetParent(strip.transform, false);
        scroll.Width = 3;
        scroll.HorzSpacing = 100f;
        scroll.CenterWhenSelected = true;
        return scroll;
    }

    static BaseData[] Items(params string[] ids) { return Array.ConvertAll(ids, id => new BaseData(id)); }

    static string[] ShownIds()
    {
        List<string> ids = new List<string>();
        foreach (InfiniteScrollModule module in UnityEngine.Object.FindObjectsOfType<InfiniteScrollModule>())
        {
            // Each module is of its item's kind.
            Assert.Equal(module.Id.StartsWith("Divider"), module is CostumeDividerModule);
            ids.Add(module.Id);
        }
        ids.Sort(string.CompareOrdinal);
        return ids.ToArray();
    }

    [Fact]
    public void AScrollFilledAgainShowsOnlyTheNewItemsAndScrollsOnceTheyNoLongerFit()
    {
        DialogController dialog;
        InfiniteScroll scroll = ScrollOnADialog(out dialog);
        scroll.SetItems(Items("a", "b", "c", "d", "e"), dialog, "ItemModule");
        scroll.SetItems(Items("f", "g", "h", "i", "j"), dialog, "ItemModule");
        Frames(1);
        Assert.Equal(new[] { "f", "g", "h" }, ShownIds());

        // Three items fit the strip, so it does not scroll; after a clear, six do not fit.
        scroll.Clear();
        scroll.SetItems(Items("a", "b", "c"), dialog, "ItemModule");
        scroll.Clear();
        scroll.SetItems(Items("a", "b", "c", "d", "e", "f"), dialog, "ItemModule");
        Assert.True(scroll.CenterWhenSelected);
        scroll.SettleOnStartItem(100f, 0.5f, null);
        Assert.Equal(-100f, scroll.Container.anchoredPosition.x);
    }

    [Fact]
    public void AGroupedScrollResetToAnotherItemGivesEachSlotTheModuleOfItsKind()
    {
        DialogController dialog;
        InfiniteScroll scroll = ScrollOnADialog(out dialog);
        // a, b, Divider_0, c, Divider_1: the strip opens on a, b and the first divider.
        scroll.SetGroupedItems(new[] { Items("a", "b"), Items("c") }, dialog, "ItemModule", "DividerModule");
        Frames(1);
        Assert.Equal(new[] { "Divider_0", "a", "b" }, ShownIds());

        scroll.ResetItems(new BaseData("c"));
        Frames(1);
        Assert.Equal(new[] { "Divider_0", "Divider_1", "c" }, ShownIds());
    }

    #endregion

    #region GameModeManager

    // A framework part this game does not start: a mode is a prefab the manager makes from its path.
    static void RegisterGameMode(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<GameTools.GameMode>().DisplayName = name;
        Resources.RegisterPrefab("Modes/" + name, prefab);
    }

    [Fact]
    public void TheGameModeManagerSwitchesToAnotherModeAndBackRetiringEachOldOne()
    {
        PlayerLoopRunner.Reset();
        RegisterGameMode("Draw");
        RegisterGameMode("Pets");
        GameTools.GameModeManager modes = new GameObject("GameModes").AddComponent<GameTools.GameModeManager>();
        List<string> active = new List<string>();

        foreach (string name in new[] { "Draw", "Pets", "Draw" })
        {
            GameTools.GameMode old = modes.CurrentGameMode;
            modes.SwitchToGameMode("Modes/" + name);
            Frames(1);
            active.Add(modes.CurrentGameMode.DisplayName + " " + modes.CurrentGameMode.GameModeState);
            Assert.True(old == null, "the old mode is destroyed");
        }

        Assert.Equal(new[] { "Draw eActive", "Pets eActive", "Draw eActive" }, active);
    }

    #endregion

    #region Signal

    [Fact]
    public void ASignalReachesEachListenerOnceAndNoneAfterItIsRemoved()
    {
        List<string> heard = new List<string>();
        Callback<int> listener = n => heard.Add("heard " + n);
        Callback wrongType = () => heard.Add("wrong type");
        try
        {
            Signal.AddListener(SignalType.TestSignal, listener);
            Signal.AddListener(SignalType.TestSignal, listener);
            Signal.AddListener(SignalType.TestSignal, wrongType);
            Signal.Send(SignalType.TestSignal, 7);
            Signal.Send(SignalType.TestSignal);

            Signal.RemoveListener(SignalType.TestSignal, listener);
            Signal.Send(SignalType.TestSignal, 8);
        }
        finally
        {
            Signal.ClearAllListenersForSignal(SignalType.TestSignal);
        }
        Assert.Equal(new[] { "heard 7" }, heard);
    }

    #endregion
}
