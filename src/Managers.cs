/// <summary>
/// Static shortcuts that look up each game-wide manager by type from
/// GameTools.ManagerDirector.Inst, so callers write Managers.LocationManager instead of asking the
/// director themselves. Every read calls GetManager again and nothing is cached here, so each
/// result reflects whatever the director holds at that moment. What a read returns for a manager
/// the director does not hold depends on GetManager. LocationManager and OnboardingManager reach
/// their peers through these properties.
/// </summary>
public static class Managers
{

    #region Singleton Instances

    public static Game Game
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<Game>();
        }
    }

    public static DialogManager DialogManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<DialogManager>();
        }
    }

    /// <summary>
    /// LocationManager.FindSurfaceManager reads the current location through this accessor rather
    /// than through its own field.
    /// </summary>
    public static LocationManager LocationManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<LocationManager>();
        }
    }

    public static SaveManager SaveManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<SaveManager>();
        }
    }

    public static InputManager InputManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<InputManager>();
        }
    }

    /// <summary>
    /// The property is named BackendManager but resolves the FirebaseBackendManager type, so that
    /// is the type looked up in the director.
    /// </summary>
    public static FirebaseBackendManager BackendManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<FirebaseBackendManager>();
        }
    }

    public static AssetBundleHelperManager AssetBundleHelperManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<AssetBundleHelperManager>();
        }
    }  

    public static Inventory Inventory
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<Inventory>();
        }
    }

    public static ArtOrganizer ArtOrganizer
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<ArtOrganizer>();
        }
    }

    public static DataHub DataHub
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<DataHub>();
        }
    }

    public static RemoteManager RemoteManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<RemoteManager>();
        }
    }

    public static AnalyticsManager AnalyticsManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<AnalyticsManager>();
        }
    }

    public static SoundManager SoundManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<SoundManager>();
        }
    }

    public static MusicManager MusicManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<MusicManager>();
        }
    }

    public static PetBuilder PetBuilder
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<PetBuilder>();
        }
    }

    public static RewardManager RewardManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<RewardManager>();
        }
    }

    public static OnboardingManager OnboardingManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<OnboardingManager>();
        }
    }

    public static UnlocksManager UnlocksManager
    {
        get
        {
            return GameTools.ManagerDirector.Inst.GetManager<UnlocksManager>();
        }
    }
    #endregion
}
