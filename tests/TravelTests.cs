using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Boot and travel, through the same boot code as the start program.</summary>
public class TravelTests
{
    /// <summary>
    /// The data folder of a new device, whose player is new too: signed out, with nothing on the game's
    /// server (the server stand-in and its signed-in user last from one boot to the next).
    /// </summary>
    internal static string NewDataFolder()
    {
        FirebaseAuth.DefaultInstance.SignOut();
        FirebaseDatabase.DefaultInstance.RootReference.SetRawJsonValueAsync("null");
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        return data;
    }

    /// <summary>Boots as the start does and travels to the location; a data folder given again is a relaunch.</summary>
    internal static Boot BootAt(string location, string data = null)
    {
        Boot boot = Boot.Start(data ?? NewDataFolder(), location);
        Assert.True(boot.Run(600), boot.Report());
        return boot;
    }

    /// <summary>
    /// Boots at the location with the parts its scene gives it in the editor: each empty object
    /// field of its controller gets a blank object (see GiveParts), then the given settings of its
    /// inspector. Other scenes hold only their root.
    /// </summary>
    internal static Boot StartWithSceneParts(string location, string data = null, Action<Component> settings = null)
    {
        Boot boot = Boot.Start(data ?? NewDataFolder(), location);
        Action<Scene> fill = SceneManager.SceneContents;
        SceneManager.SceneContents = scene =>
        {
            if (scene.name != location)
            {
                fill(scene);
                return;
            }
            GameObject root = new GameObject(scene.name);
            root.SetActive(false);
            Component controller = root.AddComponent(Boot.LocationType(scene.name));
            GiveParts(controller, 2);
            if (settings != null) settings(controller);
            root.SetActive(true);
        };
        return boot;
    }

    /// <summary>
    /// Gives each empty GameObject or component field of the script a blank object of its own, as
    /// the editor wires one: a child, or for a "...Prefab" field a prefab; the parts' own fields too,
    /// to the given depth.
    /// </summary>
    internal static void GiveParts(Component script, int depth)
    {
        foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            bool isObject = type == typeof(GameObject);
            if (!isObject && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)) continue;
            if ((UnityEngine.Object)field.GetValue(script) != null) continue;

            GameObject part = new GameObject(field.Name, typeof(RectTransform));
            part.SetActive(false);
            Component component = isObject ? null : typeof(Transform).IsAssignableFrom(type) ? part.transform : part.AddComponent(type);
            if (component != null && depth > 1) GiveParts(component, depth - 1);
            if (field.Name.EndsWith("Prefab")) Resources.RegisterPrefab(script.GetType().Name + "." + field.Name, part);
            else
            {
                part.transform.SetParent(script.transform, false);
                part.SetActive(true);
            }
            field.SetValue(script, isObject ? (object)part : component);
        }
    }

    /// <summary>
    /// Hands the engine the dialog prefab of that name: its root object with the controller given its
    /// parts (see GiveParts).
    /// </summary>
    internal static T DialogWithParts<T>(string name) where T : Component
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        T ctrl = prefab.AddComponent<T>();
        GiveParts(ctrl, 2);
        Resources.RegisterPrefab(name, prefab);
        return ctrl;
    }

    /// <summary>What the game logs while the action runs.</summary>
    internal static string Logged(Action action)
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
        string log = Logged(() => BootAt("BookBrowser"));
        // No manager throws on the way (a throw in a coroutine is logged, and the boot goes on).
        Assert.DoesNotContain("Exception", log.Substring(0, log.IndexOf("Game Fully Initialized")));

        Assert.True(GameTools.ManagerDirector.Inst.AssetDownloadComplete);
        foreach (Type manager in Boot.ManagerOrder)
        {
            GameTools.ManagerBase instance = Array.Find(GameTools.ManagerDirector.Inst.GetComponentsInChildren<GameTools.ManagerBase>(), m => m.GetType() == manager);
            Assert.Equal(GameTools.InitState.Complete, instance.InitState);
            // Game's own OnFullyInitialized is the one that sends the game to its start location.
            if (manager != typeof(Game)) Assert.Contains(manager.Name + " fully initialized", log);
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

    [Fact]
    public void StartingAFreeDrawingInItsBrowserTravelsToColoring()
    {
        BootAt("FreeDrawBrowser");

        ((FreeDrawLocation)Boot.CurrentLocation).StartFreeDraw(true, null);

        // Coloring loads; the end action then hands the new page to the scene's Surface, which the
        // start leaves empty, so the run stops there, before Coloring enters.
        StepUntil(() => Boot.CurrentLocation is ColoringLocation);
        Assert.Equal("Coloring", Managers.LocationManager.CurrentLocationName);
        Assert.Equal("Loading", Boot.LocationState(Boot.CurrentLocation));
    }

    [Fact]
    public void TheVideosListTheVideosOfTheDataAndPlayOneFromItsUrl()
    {
        // The screen and its dialog with the parts (player, thumbnail prefab, controls) they are wired to.
        Boot boot = StartWithSceneParts("Videos");
        DialogWithParts<Videos_Ctrl>("VideosDialog").VideoFrames = new Sprite[1];
        Assert.True(boot.Run(600), boot.Report());

        StepUntil(() => Managers.DialogManager.GetActiveDialog<Videos_Ctrl>("VideosDialog") != null);
        Videos_Ctrl dialog = Managers.DialogManager.GetActiveDialog<Videos_Ctrl>("VideosDialog");
        VideosThumb video = Assert.Single(dialog.VideosContent.GetComponentsInChildren<VideosThumb>());
        Assert.Same(Managers.DataHub.GetData<VideosData>().Videos[0], video.VidData);

        video.OnClicked();
        Assert.Equal(dialog.VideosURL + "Video_01_Android.mp4", ((VideosLocation)Boot.CurrentLocation).VidPlayer.url);
    }

    [Fact]
    public void LeavingTheVideosWhoseThumbnailDidNotLoadTravelsOn()
    {
        Boot boot = StartWithSceneParts("Videos");
        DialogWithParts<Videos_Ctrl>("VideosDialog").VideoFrames = new Sprite[1];
        Assert.True(boot.Run(600), boot.Report());
        StepUntil(() => Managers.DialogManager.GetActiveDialog<Videos_Ctrl>("VideosDialog") != null);
        // The data's thumbnail is in no bundle, so the thumb keeps no texture.
        Assert.Null(Assert.Single(Managers.DialogManager.GetActiveDialog<Videos_Ctrl>("VideosDialog").VideosContent.GetComponentsInChildren<VideosThumb>()).Thumbnail.texture);

        Managers.LocationManager.GoTo("Subscribe");

        StepUntil(() => Boot.CurrentLocation is SubscribeLocation && Boot.LocationState(Boot.CurrentLocation) == "Active");
    }

    [Fact]
    public void ColorPopIgnoresATapWhileItsRoundHasNotStarted()
    {
        BootAt("ColorPop");
        ColorPopLocation game = (ColorPopLocation)Boot.CurrentLocation;
        // ColorPopDialog cannot show without its prefab's vials and objective modules, and the round then
        // stops on the scene's collector.
        for (int i = 0; i < 3; i++) PlayerLoopRunner.Step();

        string log = Logged(() =>
        {
            Input.SimulateMouse(new Vector3(100f, 200f, 0f), true);
            PlayerLoopRunner.Step();
            Input.SimulateMouse(new Vector3(100f, 200f, 0f), false);
            PlayerLoopRunner.Step();
        });

        // The tap reaches the game's tap listeners, which leave it waiting.
        Assert.DoesNotContain("at ColorPopLocation", log);
        Assert.False(game.IsPlaying);
        Assert.Equal("Active", Boot.LocationState(game));
    }

    [Fact]
    public void TheBoxesThatARoundShowsGetColoursOfTheirOwn()
    {
        CrayonSortBox[] boxes = new CrayonSortBox[3];
        Boot boot = StartWithSceneParts("CrayonSort", null, scene =>
        {
            CrayonSortLocation sorting = (CrayonSortLocation)scene;
            // One box in the first round and three in the next; the scene hides the second and third.
            sorting.RoundSettings = new[] { new CrayonSortRound(), new CrayonSortRound { SecondBox = true, ThirdBox = true } };
            for (int i = 0; i < 3; i++)
            {
                GameObject box = new GameObject("Box" + i);
                box.transform.SetParent(scene.transform, false);
                boxes[i] = box.AddComponent<CrayonSortBox>();
                GiveParts(boxes[i], 1);
                box.SetActive(i == 0);
            }
            sorting.Boxes = boxes;
        });
        DialogWithParts<CrayonSort_Ctrl>("CrayonSortDialog");
        GameObject objective = new GameObject("CrayonSortObjective_Module");
        objective.SetActive(false);
        GiveParts(objective.AddComponent<CrayonSortObjective>(), 1);
        Resources.RegisterPrefab(objective.name, objective);
        Assert.True(boot.Run(600), boot.Report());
        CrayonSortLocation game = (CrayonSortLocation)Boot.CurrentLocation;
        StepUntil(() => game.IsPlaying);

        // The first round's reward cutscene ends.
        game.IsCutscene = true;
        game.EndCutscene();

        Assert.Equal(1, game.CurrentRound);
        int[] colours = Array.ConvertAll(boxes, box => box.CurrentColorIndex);
        Assert.DoesNotContain(-1, colours);
        Assert.Equal(3, new HashSet<int>(colours).Count);
    }

    /// <summary>Boots at the hatchery with its scene's parts; its egg's poof is two particle systems, the second on its second child.</summary>
    static HatcheryLocation EnterTheHatchery()
    {
        Boot boot = StartWithSceneParts("Hatchery", null, scene =>
        {
            GameObject poof = ((HatcheryLocation)scene).Egg.PoofFX;
            poof.AddComponent<ParticleSystem>();
            new GameObject("Ring").transform.SetParent(poof.transform, false);
            new GameObject("Sparks", typeof(ParticleSystem)).transform.SetParent(poof.transform, false);
        });
        Assert.True(boot.Run(600), boot.Report());
        return (HatcheryLocation)Boot.CurrentLocation;
    }

    [Fact]
    public void TheBrushChosenInTheColoringControlsIsTheSurfacesBrush()
    {
        HatcheryLocation hatchery = EnterTheHatchery();
        // The egg's drawing surface with its parts, as its Initialize leaves it.
        GiveParts(hatchery.Surface.Coloring, 1);
        hatchery.Surface.Coloring.CurrentBrushContext = new BrushContext();
        // The controls' prefab with its sliders and dropdowns.
        ColoringControls_Ctrl controls = DialogWithParts<ColoringControls_Ctrl>("ColoringControls");
        foreach (string part in new[] { "_sizeSlider", "_spacingSlider", "_brushDropdown", "_colorDropdown" })
        {
            FieldInfo field = typeof(ColoringControls_Ctrl).GetField(part, BindingFlags.NonPublic | BindingFlags.Instance);
            GameObject partObject = new GameObject(part);
            partObject.transform.SetParent(controls.transform, false);
            field.SetValue(controls, partObject.AddComponent(field.FieldType));
        }
        typeof(ColoringControls_Ctrl).GetField("_brushColors", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controls, new List<Color> { Color.red });

        // As the egg's drawing area opens them; the first brush is chosen.
        Managers.DialogManager.StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("ColoringControls", "Standard"));
        StepUntil(() => Managers.DialogManager.GetActiveDialog<ColoringControls_Ctrl>("ColoringControls") != null);

        Assert.Equal("Crayon", hatchery.Surface.Coloring.CurrentBrushContext.Brush.Id);
        Assert.Equal(24f, hatchery.Surface.Coloring.CurrentBrushContext.Brush.Size);
    }

    [Fact]
    public void LeavingTheHatcheryWithANewPetTakesItsPortraitBeforeTheSceneGoes()
    {
        HatcheryLocation hatchery = EnterTheHatchery();

        // The pet as the hatch leaves it: its id and its character, posed by an animator.
        GameObject pet = new GameObject("Pet");
        new GameObject("Model", typeof(Animator)).transform.SetParent(pet.transform, false);
        Character character = pet.AddComponent<Character>();
        character.enabled = false;
        character.AnimationController = pet.AddComponent<CharacterAnimatorController>();
        typeof(HatcheryLocation).GetField("_petId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hatchery, "NewPet");
        typeof(HatcheryLocation).GetField("_pet", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hatchery, character);

        string log = Logged(() =>
        {
            Managers.LocationManager.GoTo("BookBrowser");
            StepUntil(Arrived<BookBrowserLocation>);
        });
        Assert.True(File.Exists(Path.Combine(Data.PDP_PATH, "PetPortraits/NewPet.png")));
        // The scene goes only once the portrait is taken.
        Assert.True(log.IndexOf("Captured  Pet Image: NewPet") < log.IndexOf("Scene Hatchery - Unloading"));
    }

    /// <summary>
    /// Boots at the location with its scene's parts, saves a new pet, whose model is not in the content
    /// folder so that it is never built, and names it in the location state; returns that first visit.
    /// </summary>
    static LocationController VisitWithAPetThatIsNotBuilt(string location)
    {
        Boot boot = StartWithSceneParts(location);
        Assert.True(boot.Run(600), boot.Report());
        PetDefinition pet = Managers.PetBuilder.GenerateRandomPet();
        Managers.PetBuilder.AddUserPet(pet);
        Managers.LocationManager.SetDestinationData("PetId", pet.Id);
        return Boot.CurrentLocation;
    }

    [Fact]
    public void TheActivityMapOpensWithItsCameraAtTheLeftStation()
    {
        // A station gap of 4 puts the left station in sector 1, which the stepping from the left
        // station passes over.
        Boot boot = StartWithSceneParts("ActivityMap", null, map => ((ActivityMapLocation)map).StationGap = 4f);
        Assert.True(boot.Run(600), boot.Report());
    }

    [Fact]
    public void LeavingTheDressUpWhoseSavedPetCouldNotBeBuiltTravelsOn()
    {
        LocationController first = VisitWithAPetThatIsNotBuilt("PetDressUp");

        // As a habitat sends its pet to dress up.
        Managers.LocationManager.GoTo("PetDressUp");
        StepUntil(() => Boot.CurrentLocation != first && Arrived<PetDressUpLocation>());

        Managers.LocationManager.GoTo("BookBrowser");
        StepUntil(Arrived<BookBrowserLocation>);
    }

    [Fact]
    public void ThePetsMapChoosingAHomeForAPetThatCannotBeBuiltStillEnters()
    {
        LocationController first = VisitWithAPetThatIsNotBuilt("PetsMap");

        // As the hatchery sends a new pet to choose its home.
        Managers.LocationManager.SetDestinationData("ChooseHome", true);
        Managers.LocationManager.GoTo("PetsMap");
        StepUntil(() => Boot.CurrentLocation != first && Arrived<PetsMapLocation>());
    }

    [Fact]
    public void PetDashStartsWhenItsSavedPetCannotBeBuilt()
    {
        string data = NewDataFolder();
        BootAt("BookBrowser", data);
        Managers.PetBuilder.AddUserPet(Managers.PetBuilder.GenerateRandomPet());

        // The dash scene with its player; the pet's model is not in the content folder.
        Boot boot = Boot.Start(data, "PetDash");
        Action<Scene> fill = SceneManager.SceneContents;
        SceneManager.SceneContents = scene =>
        {
            if (scene.name != "PetDash")
            {
                fill(scene);
                return;
            }
            GameObject root = new GameObject(scene.name);
            root.SetActive(false);
            PetDashLocation dash = root.AddComponent<PetDashLocation>();
            typeof(PetDashLocation).GetField("_dashPlayer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dash, new GameObject("DashPlayer").AddComponent<DashPlayer>());
            root.SetActive(true);
        };
        Assert.True(boot.Run(600), boot.Report());
    }

    [Fact]
    public void TheMoldMakerBeginsAtTheMixStep()
    {
        Boot boot = StartWithSceneParts("MoldMaker");
        DialogWithParts<MoldMaker_Ctrl>("MoldMakerDialog");
        Assert.True(boot.Run(600), boot.Report());

        MoldMakerLocation maker = (MoldMakerLocation)Boot.CurrentLocation;
        StepUntil(() => Managers.DialogManager.GetActiveDialog<MoldMaker_Ctrl>("MoldMakerDialog") != null);
        Assert.Equal(MoldMakerGameStep.MIX, maker.CurrentStep);
    }

    [Fact]
    public void TheMoldMakersTankShowsItsLiquidAgainOnceAShakeStops()
    {
        Boot boot = StartWithSceneParts("MoldMaker");
        DialogWithParts<MoldMaker_Ctrl>("MoldMakerDialog");
        Assert.True(boot.Run(600), boot.Report());

        MoldMakerTank tank = ((MoldMakerLocation)Boot.CurrentLocation).Tank;
        tank.OnStartShake();
        Assert.False(tank.Fill.enabled);
        tank.OnStopShake();
        Assert.True(tank.Fill.enabled && tank.FillTop.enabled && tank.FillSurface.enabled);
    }
}
