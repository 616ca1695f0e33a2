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
/// The game's own framework (tweens, the job queue, dialogs, input, keys, the small
/// containers), used as the game's jobs use it: mostly on a booted game.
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

    #region RedTween

    [Fact]
    public void EveryEaseStartsAtTheStartValueAndEndsAtTheEndValue()
    {
        foreach (EaseType ease in Enum.GetValues(typeof(EaseType)))
        {
            Easing.Function f = Easing.EaseFunction(ease);
            Assert.True(Math.Abs(f(2f, 7f, 0f) - 2f) < 1e-4f, ease + " starts at " + f(2f, 7f, 0f));
            Assert.True(Math.Abs(f(2f, 7f, 1f) - 7f) < 1e-4f, ease + " ends at " + f(2f, 7f, 1f));
        }
    }

    #endregion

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

    // ErrorRecoveryDialog (ErrorRecovery_Ctrl) needs no part of its prefab: it is moved up at
    // initialize and slides down 1200 in 0.5 s on enter, up again on exit, as ErrorRecoveryLocation shows it.
    const string Dialog = "ErrorRecoveryDialog";

    static List<string> Show(List<string> events)
    {
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>(Dialog, "Standard", null, ok => events.Add("entered " + ok)));
        return events;
    }

    [Fact]
    public void ADialogShownThenHiddenReportsEnteredAndHiddenWhenItsSlidesAreOver()
    {
        TravelTests.BootAt("Subscribe");
        List<string> events = Show(new List<string>());

        Frames(5);
        Assert.Empty(events);
        StepUntil(() => events.Count > 0, 30);
        Assert.Equal(new[] { "entered True" }, events);
        DialogController dialog = Managers.DialogManager.GetActiveDialog<ErrorRecovery_Ctrl>(Dialog);
        Assert.NotNull(dialog);
        Assert.Equal(Vector3.zero, dialog.transform.localPosition);

        Managers.DialogManager.Hide(Dialog, ok => events.Add("hidden " + ok));
        Assert.Null(Managers.DialogManager.GetActiveDialog<ErrorRecovery_Ctrl>(Dialog));
        StepUntil(() => events.Count > 1, 30);
        Assert.Equal(new[] { "entered True", "hidden True" }, events);
        Assert.False(dialog.gameObject.activeSelf);
        Assert.Equal(new Vector3(0f, 1200f, 0f), dialog.transform.localPosition);
    }

    [Fact]
    public void AHiddenDialogShowsAgainAsTheSameOneAndARemovedOneIsMadeAfresh()
    {
        TravelTests.BootAt("Subscribe");
        List<string> events = Show(new List<string>());
        StepUntil(() => events.Count == 1);
        DialogController first = Managers.DialogManager.GetDialog(Dialog);
        Managers.DialogManager.Hide(Dialog, ok => events.Add("hidden " + ok));
        StepUntil(() => events.Count == 2);

        Show(events);
        StepUntil(() => events.Count == 3);
        Assert.Same(first, Managers.DialogManager.GetActiveDialog<ErrorRecovery_Ctrl>(Dialog));
        Assert.Equal(Vector3.zero, first.transform.localPosition);

        Managers.DialogManager.Remove(Dialog, ok => events.Add("removed " + ok));
        Assert.Null(Managers.DialogManager.GetDialog(Dialog));
        StepUntil(() => events.Count == 4);
        Frames(1);
        Assert.True(first == null, "a removed dialog is destroyed");

        Show(events);
        StepUntil(() => events.Count == 5);
        DialogController second = Managers.DialogManager.GetActiveDialog<ErrorRecovery_Ctrl>(Dialog);
        Assert.NotNull(second);
        Assert.Equal(new[] { "entered True", "hidden True", "entered True", "removed True", "entered True" }, events);
    }

    [Fact]
    public void ADialogThatCannotBeShownReportsFalse()
    {
        TravelTests.BootAt("Subscribe");
        List<string> events = new List<string>();

        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("NoSuchDialog", "Standard", null, ok => events.Add("missing " + ok)));
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<GenericMessage_Ctrl>(Dialog, "Standard", null, ok => events.Add("wrong type " + ok)));
        Managers.DialogManager.Hide("NoSuchDialog", ok => events.Add("hide missing " + ok));
        Frames(5);

        Assert.Equal(new[] { "hide missing False", "missing False", "wrong type False" }, events);
        Assert.Null(Managers.DialogManager.GetDialog("NoSuchDialog"));
    }

    [Fact]
    public void ASecondShowWhileTheDialogIsEnteringMakesNoSecondDialogAndBothReportEntered()
    {
        TravelTests.BootAt("Subscribe");
        List<string> events = new List<string>();
        Show(events);
        Frames(3); // a double tap: the dialog is made and sliding in
        Show(events);

        Frames(60);
        Assert.Single(Managers.DialogManager.GetCanvasControl("Standard").GetComponentsInChildren<ErrorRecovery_Ctrl>(true));
        Assert.Equal(Vector3.zero, Managers.DialogManager.GetDialog(Dialog).transform.localPosition);
        Assert.Equal(new[] { "entered True", "entered True" }, events);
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

    #endregion

    #region Containers

    [Fact]
    public void PixelArrayKeepsTheTexturesPixelsAtTheirPlaces()
    {
        Texture2D source = new Texture2D(3, 2, TextureFormat.RGBA32, false);
        Color[] pixels = new Color[6];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color(i / 10f, 0f, 0f, 1f);
        source.SetPixels(pixels);

        pixels = source.GetPixels();

        PixelArray array = new PixelArray(pixels, new IntVec2(source.width, source.height));
        Assert.Equal(new IntVec2(3, 2), array.Dims);
        Assert.Equal(pixels[1 * 3 + 2], array.Pixels[2, 1]); // y = 0 is the bottom row
        Texture2D copy = array.CreateTexture();
        Assert.Equal(3, copy.width);
        Assert.Equal(pixels, copy.GetPixels());
    }

    [Fact]
    public void RingBufferKeepsTheLastValuesOldestFirst()
    {
        RingBuffer<int> buffer = new RingBuffer<int>(3);
        for (int i = 1; i <= 5; i++) buffer.Add(i);
        Assert.Equal(3, buffer.Size);
        Assert.Equal(new[] { 3, 4, 5 }, new[] { buffer.ValueAt(0), buffer.ValueAt(1), buffer.ValueAt(2) });

        buffer.Clear();
        buffer.Add(9);
        Assert.Equal(1, buffer.Size);
        Assert.Equal(9, buffer.ValueAt(0));
    }

    [Fact]
    public void MultiMapGivesEachKeysValuesAndAnEmptyListForAKeyWithout()
    {
        MultiMap<PetPartType, string> map = new MultiMap<PetPartType, string>();
        PetPartType[] types = (PetPartType[])Enum.GetValues(typeof(PetPartType));
        map.Add(types[0], "a");
        map.Add(types[0], "b");
        Assert.Equal(new[] { "a", "b" }, map[types[0]]);
        Assert.Empty(map[types[1]]);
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
