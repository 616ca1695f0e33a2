// The engine's part of the start: the boot scene with the managers, what each loaded scene and each
// dialog prefab holds (only the root object with its controller), and the stepping of the player loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Boot
{
    public const string DefaultStartLocation = "TitleSplash";

    /// <summary>Scene names that callers pass to GoTo whose LocationController has another name.</summary>
    public static readonly Dictionary<string, string> SceneLocations = new Dictionary<string, string>
    {
        { "FreeDrawBrowser", "FreeDrawLocation" },
        { "LabMap", "LabLocation" },
        { "HabitatBeach", "HabitatLocation" },
        { "HabitatJungle", "HabitatLocation" },
    };

    /// <summary>Dialog names whose controller is not NAME_Ctrl, NAME-less-"Dialog"_Ctrl or NAME.</summary>
    public static readonly Dictionary<string, string> DialogControllers = new Dictionary<string, string>
    {
        { "AccountInfoDialog", "AcountInfo_Ctrl" },
        { "DebugDialog", "DebugMain_Ctrl" },
        { "RewardScheduleDialog", "RewardSched_Ctrl" },
    };

    /// <summary>
    /// The managers of the boot scene, in the order of its components, which is the order ManagerDirector
    /// runs them in: every manager that Managers.cs names, each after the ones it reads, and the
    /// KeystrokeManager that Game asks ManagerDirector for.
    /// </summary>
    public static readonly Type[] ManagerOrder =
    {
        typeof(RemoteManager), typeof(AssetBundleHelperManager), typeof(DataHub), typeof(FirebaseBackendManager),
        typeof(SaveManager), typeof(Inventory), typeof(ArtOrganizer), typeof(RewardManager), typeof(UnlocksManager),
        typeof(AnalyticsManager), typeof(SoundManager), typeof(MusicManager), typeof(InputManager),
        typeof(KeystrokeManager), typeof(DialogManager), typeof(LocationManager), typeof(PetBuilder),
        typeof(OnboardingManager), typeof(Game),
    };

    static readonly Assembly GameAssembly = typeof(Managers).Assembly;

    public GameObject Root { get; private set; }
    public string Target { get; private set; }

    /// <summary>Boots the game: the data folders, the dialog prefabs, and the boot scene's managers.</summary>
    public static Boot Start(string dataPath, string location)
    {
        PlayerLoopRunner.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        Resources.ContentRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
        SceneManager.SceneContents = FillScene;
        RegisterDialogs();

        Boot boot = new Boot();
        boot.Target = string.IsNullOrEmpty(location) ? DefaultStartLocation : location;

        GameObject root = new GameObject("Main");
        root.SetActive(false);
        root.AddComponent<GameTools.ManagerDirector>();
        foreach (Type manager in ManagerOrder)
        {
            root.AddComponent(manager);
        }
        // The boot scene's settings of its managers: where the asset-bundle map lies in the content folder,
        // the sound pool's template (a child object with an AudioSource), the reward meter's size and the
        // egg reward's icon (the content folder's, else a blank placeholder).
        AssetBundleHelperManager bundles = root.GetComponent<AssetBundleHelperManager>();
        bundles.AssetBundleMapBundle = "data";
        bundles.AssetBundleMapName = "AssetBundleMap";
        GameObject soundTemplate = new GameObject("SoundTemplate");
        soundTemplate.transform.SetParent(root.transform);
        root.GetComponent<SoundManager>().TemplateSource = soundTemplate.AddComponent<AudioSource>();
        RewardManager rewards = root.GetComponent<RewardManager>();
        rewards.FillThreshold = 100;
        rewards.EggSprite = Resources.Load<Sprite>("EggIcon");
        Game game = root.GetComponent<Game>();
        game.DefaultStartLocation = DefaultStartLocation;
        game.StartLocationOverride = location;
        root.SetActive(true);
        boot.Root = root;
        return boot;
    }

    /// <summary>The LocationController type for a scene name, or null.</summary>
    public static Type LocationType(string sceneName)
    {
        string name;
        if (!SceneLocations.TryGetValue(sceneName, out name))
        {
            name = sceneName + "Location";
        }
        Type type = GameAssembly.GetType(name);
        return type != null && typeof(LocationController).IsAssignableFrom(type) ? type : null;
    }

    /// <summary>The dialog controller type for a dialog name, or null.</summary>
    public static Type DialogType(string dialogName)
    {
        string name;
        List<string> names = new List<string>();
        if (DialogControllers.TryGetValue(dialogName, out name)) names.Add(name);
        names.Add(dialogName + "_Ctrl");
        if (dialogName.EndsWith("Dialog")) names.Add(dialogName.Substring(0, dialogName.Length - 6) + "_Ctrl");
        names.Add(dialogName);
        foreach (string n in names)
        {
            Type type = GameAssembly.GetType(n, false, true);
            if (type != null && typeof(DialogController).IsAssignableFrom(type) && !type.IsAbstract) return type;
        }
        return null;
    }

    static void FillScene(Scene scene)
    {
        Type type = LocationType(scene.name);
        if (type == null)
        {
            Debug.LogWarning("Start: no location for scene " + scene.name);
            return;
        }
        new GameObject(scene.name).AddComponent(type);
    }

    static void RegisterDialogs()
    {
        foreach (string dialogName in DialogNames())
        {
            Type type = DialogType(dialogName);
            if (type == null) continue;
            GameObject prefab = new GameObject(dialogName);
            prefab.SetActive(false);
            prefab.AddComponent(type);
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            Resources.RegisterPrefab(dialogName, prefab);
        }
    }

    /// <summary>Every dialog name that the game's code passes to DialogManager.</summary>
    static IEnumerable<string> DialogNames()
    {
        return new[]
        {
            "AccountInfoDialog", "AgeGateDialog", "ArtWorkViewDialog", "BookBrowserDialog", "ColorBotsDialog",
            "ColorPickerDialog", "ColorPopDialog", "ColoringControls", "ColoringHud", "ColoringPagePreviewDialog",
            "ColoringToolsDialog", "ConfirmMessageDialog", "CrayonSortDialog", "CreateAPageHud", "DebugDialog",
            "ErrorRecoveryDialog", "FreeDrawOptionsDialog", "GenericMessageDialog", "HatcheryConfirmDialog",
            "IceCreamDialog", "LettersDialog", "LineArtDialog", "LoadingScreen", "MemberDebugDialog",
            "MoldMakerDialog", "NavigationDialog", "OnboardingGesturePlayer", "ParentPortalDialog",
            "PetActivityDialog", "PetCostumeDialog", "PetDanceDialog", "PetDashDialog", "PetPortraitDialog",
            "PhotoCaptureDialog", "PhotoModifyDialog", "PillarBoxDialog", "QuickNavDialog", "RewardDialog",
            "RewardFillDialog", "RewardScheduleDialog", "TouchPulseDialog", "UserSetupDialog", "VideosDialog",
        };
    }

    /// <summary>Steps the player loop until the target location is Active; false when the frame limit passes.</summary>
    public bool Run(int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            PlayerLoopRunner.Step();
            if (Reached) return true;
        }
        return false;
    }

    /// <summary>The current location is the target and has entered (its state is Active).</summary>
    public bool Reached
    {
        get
        {
            LocationController location = CurrentLocation;
            return location != null && LocationType(Target) == location.GetType() && LocationState(location) == "Active";
        }
    }

    public static LocationController CurrentLocation
    {
        get
        {
            GameTools.ManagerDirector director = GameTools.ManagerDirector.Inst;
            LocationManager manager = director == null ? null : director.GetManager<LocationManager>();
            return manager == null ? null : manager.CurrentLocation;
        }
    }

    /// <summary>The location's own state (Inactive, Loading, Entering, Active, Exiting) as its name.</summary>
    public static string LocationState(LocationController location)
    {
        object states = typeof(LocationController).GetField("_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(location);
        object current = states == null ? null : states.GetType().GetProperty("CurrentState").GetValue(states);
        return current == null ? null : current.ToString();
    }

    public string Report()
    {
        LocationController location = CurrentLocation;
        string reached = location == null ? "no location" : location.Name + " (" + location.GetType().Name + ", " + LocationState(location) + ")";
        return "target " + Target + ", location " + reached + ", frame " + Time.frameCount;
    }
}
