using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Boot and travel, through the same boot code as the start program.</summary>
public class TravelTests
{
    internal static Boot BootAt(string location)
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Boot boot = Boot.Start(data, location);
        Assert.True(boot.Run(600), boot.Report());
        return boot;
    }

    static string TravelState()
    {
        object states = typeof(LocationManager).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Managers.LocationManager);
        return ((Red.SimpleStates)states).CurrentState;
    }

    /// <summary>Steps frames until the condition holds, recording each travel state entered.</summary>
    static List<string> StepUntil(Func<bool> done, int maxFrames = 600)
    {
        List<string> states = new List<string>();
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            PlayerLoopRunner.Step();
            string state = TravelState();
            if (states.Count == 0 || states[states.Count - 1] != state) states.Add(state);
        }
        Assert.True(done(), "travel did not finish: " + string.Join(" > ", states));
        return states;
    }

    [Fact]
    public void BootRunsEveryManagerToTheEndAndTravelsToTheStartLocation()
    {
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            BootAt("BookBrowser");
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.True(GameTools.ManagerDirector.Inst.AssetDownloadComplete);
        foreach (Type manager in Boot.ManagerOrder)
        {
            GameTools.ManagerBase instance = Array.Find(GameTools.ManagerDirector.Inst.GetComponentsInChildren<GameTools.ManagerBase>(), m => m.GetType() == manager);
            Assert.Equal(GameTools.InitState.Complete, instance.InitState);
            // Game's own OnFullyInitialized is the one that sends the game to its start location.
            if (manager != typeof(Game)) Assert.Contains(manager.Name + " fully initialized", log.ToString());
        }
        Assert.Equal("BookBrowser", Managers.LocationManager.CurrentLocationName);
    }

    static bool Arrived<T>() where T : LocationController
    {
        return Boot.CurrentLocation is T && Boot.LocationState(Boot.CurrentLocation) == "Active" && TravelState() == "Ready";
    }

    [Fact]
    public void TravelThereAndBackPassesEveryStateAndCallsTheEndAction()
    {
        BootAt("BookBrowser");
        List<bool> ended = new List<bool>();

        // As the maps send a player to a pet game: the location state names the way back.
        Managers.LocationManager.SetDestinationData("ReturnLocation", Managers.LocationManager.CurrentLocationName);
        Managers.LocationManager.GoTo("PetWash", success => ended.Add(success));
        List<string> there = StepUntil(Arrived<PetWashLocation>);
        Assert.Equal(new[] { "Unloading", "Loading", "Finishing", "Ready" }, there);
        Assert.Equal("BookBrowser", Boot.CurrentLocation.Parent);

        Managers.LocationManager.GoBack(success => ended.Add(success));
        List<string> back = StepUntil(Arrived<BookBrowserLocation>);
        Assert.Equal(new[] { "Unloading", "Loading", "Finishing", "Ready" }, back);
        Assert.Equal(new[] { true, true }, ended);
    }

    [Fact]
    public void AGoToDuringATravelWaitsInTheQueue()
    {
        BootAt("BookBrowser");
        List<string> arrived = new List<string>();

        Managers.LocationManager.GoTo("Subscribe", success => arrived.Add(Managers.LocationManager.CurrentLocationName));
        PlayerLoopRunner.Step();
        Managers.LocationManager.GoTo("MoldGallery", success => arrived.Add(Managers.LocationManager.CurrentLocationName));
        Assert.Empty(arrived);

        StepUntil(() => Boot.CurrentLocation is MoldGalleryLocation && TravelState() == "Ready", 1200);
        Assert.Equal(new[] { "Subscribe", "MoldGallery" }, arrived);
    }
}
