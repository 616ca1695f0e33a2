using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using InputInterfaces;
using Red;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's own framework (tweens, coroutine joins, the job queue, dialogs, input, keys, the small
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
    public void ATweenSetRunsItsTracksSideBySideToTheirEndValuesAndThenCallsTheEndActionOnce()
    {
        PlayerLoopRunner.Reset();
        GameObject target = new GameObject("tweened");
        List<float> steps = new List<float>();
        int ended = 0;

        RedTween.Set set = RedTween.CreateSet("test", () => ended++);
        set.Track(0).AddMoveTo(target, new Vector3(3f, 4f, 0f), 0.2f, EaseType.EaseOutQuad)
                    .AddScaleTo(target, new Vector3(2f, 2f, 2f), 0.2f, EaseType.EaseInQuad);
        set.Track(1).AddStepFunction(v => steps.Add(v), 0.6f);
        set.Play();

        Frames(9); // 0.3 s: the move is over and the scale after it under way
        Assert.Equal(new Vector3(3f, 4f, 0f), target.transform.position);
        Assert.InRange(target.transform.localScale.x, 1.01f, 1.99f);

        Frames(5); // 0.47 s: track 0 is over, track 1 is not
        Assert.Equal(new Vector3(2f, 2f, 2f), target.transform.localScale);
        Assert.Equal(0, ended);

        Frames(7); // 0.7 s
        Assert.Equal(1f, steps[steps.Count - 1]);
        Assert.Equal(1, ended);
        Assert.True(set.IsComplete);

        Frames(5);
        Assert.Equal(1, ended);
    }

    [Fact]
    public void AKilledTweenStopsWithoutCallbacksAndForceEndJumpsToTheEndWithThem()
    {
        PlayerLoopRunner.Reset();
        GameObject killed = new GameObject("killed");
        GameObject forced = new GameObject("forced");
        List<string> calls = new List<string>();

        RedTween.MoveTo(killed, new Vector3(10f, 0f, 0f), 1f, EaseType.Linear, () => calls.Add("killed step"), 0f, "cannon");
        RedTween.Set fill = RedTween.CreateSet("fill", () => calls.Add("fill end"));
        fill.Track(0).AddMoveTo(forced, new Vector3(0f, 5f, 0f), 1f, EaseType.Linear, () => calls.Add("fill step"));
        fill.Play();
        Frames(3);

        RedTween.KillTweensWithTag("cannon");
        fill.ForceEnd();
        Assert.Equal(new Vector3(0f, 5f, 0f), forced.transform.position);
        Assert.Equal(new[] { "fill step", "fill end" }, calls);

        float stoppedAt = killed.transform.position.x;
        Frames(40);
        Assert.InRange(stoppedAt, 0.5f, 2f);
        Assert.Equal(stoppedAt, killed.transform.position.x);
        Assert.Equal(new[] { "fill step", "fill end" }, calls);
    }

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

    #region CoroutineJoin

    [Fact]
    public void CoroutineJoinWaitsForEverySubtaskItStarted()
    {
        TravelTests.BootAt("Subscribe");
        MonoBehaviour owner = Boot.CurrentLocation;
        List<string> order = new List<string>();

        IEnumerator Frames(string name, int n)
        {
            for (int i = 0; i < n; i++) yield return null;
            order.Add(name);
        }
        IEnumerator Seconds(string name, float s)
        {
            yield return new WaitForSeconds(s);
            yield return Frames(name + " nested", 1);
        }
        IEnumerator Load()
        {
            CoroutineJoin join = new CoroutineJoin(owner);
            join.StartSubtask(Seconds("slow", 0.5f));
            join.StartSubtask(Frames("quick", 2));
            join.StartSubtask(Frames("none", 0));
            yield return join.WaitForAll();
            order.Add("joined");
        }

        owner.StartCoroutine(Load());
        StepUntil(() => order.Contains("joined"));
        Assert.Equal(new[] { "none", "quick", "slow nested", "joined" }, order);
    }

    #endregion

    #region JobQueue

    [Fact]
    public void ABackgroundSaveAndLoadReportBackOnTheMainThreadWhenGamePumpsTheQueue()
    {
        TravelTests.BootAt("Subscribe");
        string folder = Data.PDP_PATH + "GameSave/";
        int mainThread = Thread.CurrentThread.ManagedThreadId;
        HabitatSaveData saved = new HabitatSaveData();
        saved.Objects.Add(new HabitatObjectData("Ball", new Vector3(1f, 2f, 3f), Vector3.zero, null));

        List<bool> written = new List<bool>();
        List<int> threads = new List<int>();
        Data.WriteDataAsync(saved, folder, "Habitat.txt", false, ok => { written.Add(ok); threads.Add(Thread.CurrentThread.ManagedThreadId); });

        // The worker writes the file, but the result waits for Game's Update to pump the queue.
        Stopwatch clock = Stopwatch.StartNew();
        while (!File.Exists(folder + "Habitat.txt") && clock.ElapsedMilliseconds < 5000) Thread.Sleep(5);
        Thread.Sleep(100);
        Assert.Empty(written);
        StepWithWorker(() => written.Count > 0);
        Assert.Equal(new[] { true }, written);

        HabitatSaveData loaded = null;
        Data.LoadDataAsync<HabitatSaveData>(folder, "Habitat.txt", false, (data, ok) => { loaded = ok ? data : null; threads.Add(Thread.CurrentThread.ManagedThreadId); });
        StepWithWorker(() => loaded != null);
        Assert.Equal("Ball", loaded.Objects[0].Prefab);
        Assert.Equal(new Vector3(1f, 2f, 3f), loaded.Objects[0].Position);
        Assert.Equal(new[] { mainThread, mainThread }, threads);
    }

    [Fact]
    public void ABackgroundJobThatThrowsDoesNotStopTheJobsAfterIt()
    {
        TravelTests.BootAt("Subscribe");
        JobQueue.Instance.AddBackgroundJob(new DelegateJob(() => { throw new IOException("disk full"); }));
        List<bool> written = new List<bool>();
        Data.WriteDataAsync(new HabitatSaveData(), Data.PDP_PATH + "GameSave/", "After.txt", false, ok => written.Add(ok));

        StepWithWorker(() => written.Count > 0);
        Assert.Equal(new[] { true }, written);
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
    public void ALetterKeyPressReachesTheKeyListenersOncePerPress()
    {
        TravelTests.BootAt("Subscribe");
        KeystrokeManager keys = GameTools.ManagerDirector.Inst.GetManager<KeystrokeManager>();
        List<Keystroke> pressed = new List<Keystroke>();
        keys.AddKeyListener(k => pressed.Add(k));
        KeyCode z = (KeyCode)((int)KeyCode.A + 25);
        try
        {
            Input.SimulateKey(z, true);
            Frames(5);
            Input.SimulateKey(z, false);
            Frames(1);
            Input.SimulateKey(KeyCode.A, true);
            Frames(2);
        }
        finally
        {
            Input.SimulateKey(z, false);
            Input.SimulateKey(KeyCode.A, false);
        }

        Assert.Equal(new[] { Keystroke.Z, Keystroke.A }, pressed);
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
