/*
 * Tests of the game's saving and data jobs. Each test boots the real game into a temporary data
 * folder through TravelTests, drives a save or load path, and then checks the files on disk or the
 * state of the managers. Booting twice with the same folder acts as a relaunch, so what the first
 * boot wrote is what the second one reads. Coroutines are driven by RunToEnd. Callbacks that are
 * not coroutines, such as serialization and the remote fetch, are polled with short
 * PlayerLoopRunner.Step loops that stop after a fixed number of frames. The state these tests read
 * is the static Managers, which the latest boot replaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using UnityEngine;
using Xunit;

/// <summary>
/// The saving and data jobs: the player and parent saves (SaveManager), the data files (DataHub),
/// Data.cs's device files, the coloring save files (ColoringSerialization) and the artwork history
/// built from them (ArtOrganizer).
/// </summary>
public class SaveDataTests
{
    /// <summary>Runs a coroutine of the game on a host object, stepping frames until it ends.</summary>
    static void RunToEnd(MonoBehaviour host, IEnumerator routine, int maxFrames = 300)
    {
        // Only the lambda passed to Wrap sets this flag, and Wrap calls that lambda only after the
        // routine has run out.
        bool done = false;
        // Wrapping the routine is needed because StartCoroutine gives no completion signal that
        // can be polled; the wrapper supplies one.
        host.StartCoroutine(Wrap(routine, () => done = true));
        // The loop steps one frame at a time and stops as soon as the flag is set, so a routine
        // that never ends costs at most maxFrames steps (300 by default).
        for (int i = 0; i < maxFrames && !done; i++) PlayerLoopRunner.Step();
        Assert.True(done, "the coroutine did not finish");
    }

    static IEnumerator Wrap(IEnumerator routine, Action done)
    {
        // Yielding the IEnumerator makes the engine run it as a nested coroutine to its end,
        // including its own yields, before done runs.
        yield return routine;
        done();
    }

    /// <summary>
    /// For example, GameSave(data, "Admin.txt") gives data/GameSave/Admin.txt, where the boot keeps
    /// the player and parent saves.
    /// </summary>
    static string GameSave(string data, string file) { return Path.Combine(data, "GameSave", file); }

    // ---------------------------------------------------------------------------------------------
    // SaveManager: the player save and the parent account on the device
    // ---------------------------------------------------------------------------------------------

    [Fact]
    public void ThePlayerSaveWrittenAtBootIsFoundAgainByASecondBoot()
    {
        // NewDataFolder signs out and clears the database root, so this boot has neither a device
        // save nor a cloud save.
        string data = TravelTests.NewDataFolder();
        TravelTests.BootAt("BookBrowser", data);
        Assert.True(File.Exists(GameSave(data, "PlayerSave.txt")));
        Assert.True(File.Exists(GameSave(data, "Admin.txt")));

        // A change is written once the save is marked dirty; the name only lives in the device copy
        // (the cloud merge leaves it alone).
        Managers.SaveManager.SaveFile.PlayerName = "Ann";
        // The change is set first and then marked dirty; the assert below checks that
        // SavePlayerData clears the flag once it has written the file.
        Managers.SaveManager.SaveFile.MarkDirty();
        RunToEnd(Managers.SaveManager, Managers.SaveManager.SavePlayerData());
        Assert.False(Managers.SaveManager.SaveFile.IsDirty);

        // Same folder as before, so this is a relaunch that must read PlayerSave.txt back from
        // disk.
        TravelTests.BootAt("BookBrowser", data);
        Assert.Equal("Default", Managers.SaveManager.CurrentMember);
        Assert.Equal("Ann", Managers.SaveManager.SaveFile.PlayerName);
    }

    [Fact]
    public void AChangeMarkedBeforeACloudSyncIsStillWrittenAfterIt()
    {
        string data = TravelTests.NewDataFolder();
        TravelTests.BootAt("BookBrowser", data);
        // Writing the cloud copy first gives the sync below a cloud save to merge against.
        RunToEnd(Managers.BackendManager, Managers.BackendManager.WritePlayerData(null));

        // The cloud copy brings no change of its own, so the merge must keep the pending one.
        Managers.SaveManager.SaveFile.PlayerName = "Ann";
        Managers.SaveManager.SaveFile.MarkDirty();
        // The order is what is under test: mark dirty, then sync, then save. If the merge dropped
        // the pending change or cleared the dirty flag, the relaunch would not see the name.
        RunToEnd(Managers.SaveManager, Managers.SaveManager.SyncFirebasePlayerData(false));
        RunToEnd(Managers.SaveManager, Managers.SaveManager.SavePlayerData());

        TravelTests.BootAt("BookBrowser", data);
        Assert.Equal("Ann", Managers.SaveManager.SaveFile.PlayerName);
    }

    [Fact]
    public void ThePlayersSaveInTheCloudIsReadBackOnANewDevice()
    {
        TravelTests.BootAt("BookBrowser");
        Managers.UnlocksManager.UnlockItem("Sticker_Rainbow", InvType.Sticker);
        RunToEnd(Managers.BackendManager, Managers.BackendManager.WritePlayerData(null));

        // The same player, still signed in, on a device with no save of its own.
        TravelTests.BootAt("BookBrowser", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
    }

    [Fact]
    public void ANewPlayerSaveTakesTheLastActiveMemberOfTheParentAccount()
    {
        string data = TravelTests.NewDataFolder();
        Directory.CreateDirectory(Path.Combine(data, "GameSave"));
        // Admin.txt holds only m_lastActiveMember, which the boot must take as the member of the
        // new PlayerSave.txt it creates.
        File.WriteAllText(GameSave(data, "Admin.txt"), "{\"m_lastActiveMember\":\"Kid\"}");

        TravelTests.BootAt("BookBrowser", data);

        Assert.Equal("Kid", Managers.SaveManager.CurrentMember);
        // A substring check on the raw file shows that the id was written to disk and not only
        // held in memory.
        Assert.Contains("\"PlayerId\":\"Kid\"", File.ReadAllText(GameSave(data, "PlayerSave.txt")));
    }

    /// <summary>An id-less or cut-off save on the device is replaced by a fresh one, and the game still boots.</summary>
    [Theory]
    [InlineData("PlayerSave.txt", "{\"PlayerName\":\"Ann\"}")]
    [InlineData("PlayerSave.txt", "{\"PlayerId\":\"Ann\",\"Player")]
    [InlineData("Admin.txt", "{\"m_lastActiveMember\":\"Ki")]
    public void AnIdLessOrCutOffSaveFileIsReplacedAndTheGameBoots(string file, string contents)
    {
        string data = TravelTests.NewDataFolder();
        Directory.CreateDirectory(Path.Combine(data, "GameSave"));
        // The damaged file is written before the boot, so the boot's own load is what meets it.
        File.WriteAllText(GameSave(data, file), contents);

        TravelTests.BootAt("BookBrowser", data);

        Assert.Equal("Default", Managers.SaveManager.CurrentMember);
        // The rewritten file must parse again, with the id set to "Default" whichever file was
        // damaged.
        EvmevanSaveFile onDevice = JsonUtility.FromJson<EvmevanSaveFile>(File.ReadAllText(GameSave(data, "PlayerSave.txt")));
        Assert.Equal("Default", onDevice.PlayerId);
    }

    [Fact]
    public void SigningInWithAnUnknownAddressIsRefusedAndThePlayerStaysAnonymous()
    {
        TravelTests.BootAt("BookBrowser");
        FirebaseBackendManager backend = Managers.BackendManager;
        Assert.Equal(AuthenticationType.Anonymous, backend.CurrentAuthType);

        // No account exists for this address on a cleared server, so the sign-in coroutine must
        // end without leaving the anonymous type.
        RunToEnd(backend, backend.AutoAuthenticateWithEmail("nobody@example.com", "secret"));

        Assert.Equal(AuthenticationType.Anonymous, backend.CurrentAuthType);
    }

    // ---------------------------------------------------------------------------------------------
    // Remote content: the data version that the server names for this app version
    // ---------------------------------------------------------------------------------------------

    /// <summary>Boots with the boot scene's RemoteManager in remote mode, where the data version is compared.</summary>
    static void BootInRemoteMode(string data)
    {
        // Boot.Start comes before Run so that RemoteMode is set on the root's RemoteManager before
        // any manager initializes.
        Boot boot = Boot.Start(data, "BookBrowser");
        boot.Root.GetComponent<RemoteManager>().RemoteMode = RemoteUpdateMode.RemoteMode;
        Assert.True(boot.Run(600), boot.Report());
        // The fetch can outlast the boot, so up to 100 more frames are stepped while the status is
        // still Fetching.
        for (int i = 0; i < 100 && Managers.RemoteManager.RemoteSettingsStatus == RemoteStatus.Fetching; i++) PlayerLoopRunner.Step();
    }

    [Fact]
    public void ANewDataVersionOnTheServerMarksTheDataOutOfDateAndTheNextCheckRunsTheUpdate()
    {
        string data = TravelTests.NewDataFolder();
        BootInRemoteMode(data);
        Assert.Equal(RemoteStatus.UpToDate, Managers.RemoteManager.RemoteSettingsStatus);

        // Dots in the app version become underscores in the key, since Firebase keys cannot hold
        // '.'; a version of 1.2.3 is looked up under 1_2_3. The value is the JSON string "7".
        FirebaseDatabase.DefaultInstance.RootReference.Child("GLOBAL/DATA_VERSIONS/ANDROID/" + Application.version.Replace('.', '_')).SetRawJsonValueAsync("\"7\"");
        // The relaunch fetches again and compares the server's version with the one held on the
        // device.
        BootInRemoteMode(data);
        Assert.Equal(RemoteStatus.OutOfDate, Managers.RemoteManager.RemoteSettingsStatus);
        Assert.Equal("7", Managers.RemoteManager.RemoteData.PendingDataVersion);

        // As LocationManager.CheckForUpdates runs it; with no connection here nothing is switched.
        AssetUpdateStatus? result = null;
        // The callback hands over the final status; with no connection the flow is expected to
        // fail and recover instead of ending the game.
        RunToEnd(Managers.RemoteManager, Managers.RemoteManager.BeginAssetUpdateFlow(status => result = status));
        Assert.Equal(AssetUpdateStatus.FailedButRecovered, result);
    }

    [Fact]
    public void AnEmptyRemoteDataFileGivesTheDefaultVersionsAndTheGameBoots()
    {
        string data = TravelTests.NewDataFolder();
        // An empty remotedata.json must fall back to the defaults instead of stopping the boot.
        File.WriteAllText(Path.Combine(data, "remotedata.json"), "");

        TravelTests.BootAt("BookBrowser", data);

        Assert.Equal("1.0.0", Managers.RemoteManager.RemoteData.DataVersion);
    }

    // ---------------------------------------------------------------------------------------------
    // DataHub: the data files loaded through the asset-bundle map
    // ---------------------------------------------------------------------------------------------

    static readonly Type[] DataFiles =
    {
        typeof(GameConfigData), typeof(BrushesData), typeof(ColorsData), typeof(RoughPatternsData), typeof(ToolsData),
        typeof(PatternsData), typeof(StickersData), typeof(StampsData), typeof(ColoringBooksData), typeof(ColoringPagesData),
        typeof(LineArtData), typeof(EffectsData), typeof(CharacterAnimationData), typeof(CrayonAnimationData),
        typeof(PetOptionsData), typeof(AccessoriesData), typeof(PetTreatsData), typeof(PetActivitiesData), typeof(AudioData),
        typeof(InstrumentsData), typeof(MoldsData), typeof(ShapesData), typeof(UnlocksData), typeof(RewardSchedule),
        typeof(VideosData), typeof(LettersData),
    };

    /// <summary>
    /// Every type in DataFiles must be loaded by the time the boot ends.
    /// </summary>
    [Fact]
    public void DataHubHoldsEveryDataFileAfterBoot()
    {
        TravelTests.BootAt("BookBrowser");

        foreach (Type type in DataFiles)
        {
            DataFile file = Managers.DataHub.GetData(type);
            // The message names the missing type, since the loop stops at the first failure.
            Assert.True(file != null, type.Name + " is missing");
            // xUnit's IsType matches the exact type, so a subclass in the slot would fail here
            // too.
            Assert.IsType(type, file);
        }
        // Beyond being present, the page list must actually hold entries.
        Assert.NotEmpty(Managers.DataHub.GetData<ColoringPagesData>().Pages);
    }

    // ---------------------------------------------------------------------------------------------
    // Data.cs: device files
    // ---------------------------------------------------------------------------------------------

    /// <summary>A damaged JSON file loads as null (logged), never as an exception.</summary>
    [Fact]
    public void ADamagedDataFileLoadsAsNull()
    {
        TravelTests.BootAt("BookBrowser");
        // The folder path ends in a slash because the file name is appended with + and not with
        // Path.Combine.
        string folder = Data.PDP_PATH + "Broken/";
        Directory.CreateDirectory(folder);
        // A JSON object cut off partway through an element.
        File.WriteAllText(folder + "UserPets.txt", "{\"Pets\":[{\"Id\":");

        Assert.Null(Data.LoadData<UserPets>(folder, "UserPets.txt", false));
    }

    // ---------------------------------------------------------------------------------------------
    // ColoringSerialization: a coloring saved from its drawing surface and loaded into another
    // ---------------------------------------------------------------------------------------------

    /// <summary>A drawing surface with the parts its scene wires (TravelTests.GiveParts) and the crayon as its brush.</summary>
    static SurfaceManager NewSurface()
    {
        // The object stays inactive while parts are added, so SurfaceManager's Awake and OnEnable
        // only run once GiveParts has filled its fields, three levels deep.
        GameObject surface = new GameObject("Surface", typeof(RectTransform));
        surface.SetActive(false);
        SurfaceManager manager = surface.AddComponent<SurfaceManager>();
        TravelTests.GiveParts(manager, 3);
        surface.SetActive(true);
        // This looks up "Crayon" in the brush inventory, which is why the test loads the Brush
        // type before creating any surface.
        manager.Coloring.DefaultBrush = Managers.Inventory.GetItem<BrushItem>(InvType.Brush, "Crayon");
        manager.Initialize();
        return manager;
    }

    /// <summary>Saves the surface's coloring and gives back the JSON of the compressed save file.</summary>
    static string Save(SurfaceManager surface, string id)
    {
        string path = null;
        // The save path arrives through the callback, possibly a few frames later; it is polled
        // for up to 30 frames.
        ColoringSerialization.Serialize(surface, id, (ok, savePath, thumbnailPath) => path = savePath);
        for (int i = 0; i < 30 && path == null; i++) PlayerLoopRunner.Step();
        // The save file is gzip compressed, so it is read back through SharpZipLib to get its
        // JSON.
        using (StreamReader reader = new StreamReader(new ICSharpCode.SharpZipLib.GZip.GZipInputStream(File.OpenRead(path))))
            return reader.ReadToEnd();
    }

    [Fact]
    public void AColoringSavedFromItsSurfaceLoadsIntoAnotherStrokeForStroke()
    {
        TravelTests.BootAt("BookBrowser");
        // Brushes must be loaded before NewSurface looks up the crayon.
        RunToEnd(Managers.Inventory, Managers.Inventory.LoadType(InvType.Brush));
        SurfaceManager drawn = NewSurface();
        // One stroke through three points, (1,1), (5,5) and (9,9), which the assert below expects
        // in StrokePoints in that order.
        drawn.Coloring.StartStroke(new Vector3(1f, 1f, 0f));
        drawn.Coloring.AddToStroke(new Vector3(5f, 5f, 0f));
        drawn.Coloring.EndingStroke(new Vector3(9f, 9f, 0f));
        // Ending a stroke may take frames; the save should only happen once StrokeStarted is
        // false.
        for (int i = 0; i < 10 && drawn.Coloring.StrokeStarted(); i++) PlayerLoopRunner.Step();
        string saved = Save(drawn, "Drawn");
        Assert.Contains("\"StrokePoints\":[{\"x\":1.0,\"y\":1.0},{\"x\":5.0,\"y\":5.0},{\"x\":9.0,\"y\":9.0}]", saved);

        SurfaceManager loaded = NewSurface();
        bool? found = null;
        // Deserialize reports through the callback whether the save "Drawn" was found; null means
        // it has not answered yet.
        ColoringSerialization.Deserialize(loaded, "Drawn", ok => found = ok);
        for (int i = 0; i < 30 && found == null; i++) PlayerLoopRunner.Step();
        Assert.True(found);
        // Saving the loaded surface must give the same JSON text as the first save, stroke for
        // stroke.
        Assert.Equal(saved, Save(loaded, "Loaded"));
    }

    // ---------------------------------------------------------------------------------------------
    // ArtOrganizer: the artwork save history built from the coloring save files
    // ---------------------------------------------------------------------------------------------

    static void WriteArt(string folder, string id, DateTime written, bool withThumbnail)
    {
        Directory.CreateDirectory(folder);
        string art = Path.Combine(folder, id + ".gz");
        // Only a two-byte file; ArtOrganizer is expected to list saves from their files, names and
        // times, not to open them.
        File.WriteAllBytes(art, new byte[] { 0x1f, 0x8b });
        // The last-write time is what decides a save's place in the history.
        File.SetLastWriteTimeUtc(art, written);
        if (withThumbnail)
        {
            Texture2D thumb = new Texture2D(4, 3);
            // A 4×3 JPEG, whose width of 4 is checked after loading.
            File.WriteAllBytes(Path.Combine(folder, id + "_thumb.jpg"), thumb.EncodeToJPG(75));
        }
    }

    [Fact]
    public void TheArtworkSavedOnTheDeviceIsListedOldestFirstAtBoot()
    {
        string data = TravelTests.NewDataFolder();
        string saves = Path.Combine(data, "ColoringSaves");
        string freeDraw = Path.Combine(saves, "FreeDraw");
        DateTime now = DateTime.UtcNow;
        // Times are -1, -5 and -9 minutes for the saves with thumbnails, so oldest first gives
        // fd_old, ColoringPage_00, fd_new; the saves at -3 and -2 minutes have no thumbnail and
        // must not show up between them.
        WriteArt(freeDraw, "fd_new", now.AddMinutes(-1), true);
        WriteArt(saves, "ColoringPage_00", now.AddMinutes(-5), true);
        WriteArt(freeDraw, "fd_old", now.AddMinutes(-9), true);
        // Without its thumbnail a save is left out of the history.
        WriteArt(saves, "ColoringPage_01", now.AddMinutes(-3), false);
        WriteArt(freeDraw, "fd_nothumb", now.AddMinutes(-2), false);

        TravelTests.BootAt("BookBrowser", data);

        LinkedList<ArtWorkSaveInfo> art = Managers.ArtOrganizer.GetArtWorkInfo(false);
        Assert.Equal(new[] { "fd_old", "ColoringPage_00", "fd_new" }, art.Select(a => a.PageId));
        Assert.Equal(new[] { ArtType.FreeDrawArt, ArtType.ColoringArt, ArtType.FreeDrawArt }, art.Select(a => a.Type));
        // LastUpdated is compared with the UTC ticks of the write time set on the file.
        Assert.Equal(now.AddMinutes(-5).Ticks, art.First.Next.Value.LastUpdated);
        Assert.Equal(4, art.First.Value.Thumb.texture.width);
        // A save left out of the history for lack of a thumbnail also leaves its page without
        // HasSave.
        Assert.False(Managers.ArtOrganizer.GetPage("ColoringPage_01").HasSave);
    }

    [Fact]
    public void APetPortraitIsListedWhenNoOtherArtworkIsSaved()
    {
        TravelTests.BootAt("BookBrowser");
        PetDefinition pet = Managers.PetBuilder.GenerateRandomPet();
        Managers.PetBuilder.AddUserPet(pet);
        // Where the hatchery and the dress-up screen save a pet's portrait.
        string portraits = Path.Combine(Data.PDP_PATH, "PetPortraits");
        Directory.CreateDirectory(portraits);
        // The portrait file is named after the pet's id, and that id is what the history entry
        // must carry as PageId.
        File.WriteAllBytes(Path.Combine(portraits, pet.Id + ".png"), new Texture2D(4, 3).EncodeToPNG());

        ArtWorkSaveInfo portrait = Assert.Single(Managers.ArtOrganizer.GetArtWorkInfo());
        Assert.Equal(pet.Id, portrait.PageId);
        Assert.Equal(ArtType.PetPhoto, portrait.Type);
    }

    [Fact]
    public void ANewSaveJoinsTheHistoryAndARemovalDeletesItsFiles()
    {
        string data = TravelTests.NewDataFolder();
        TravelTests.BootAt("BookBrowser", data);
        string freeDraw = Path.Combine(data, "ColoringSaves", "FreeDraw");
        string id = ColoringSerialization.GenerateFreeDrawId();
        // The files are written where GetColoringSavePath and GetThumbnailPath point; otherwise
        // the removals below would leave them behind and the final assert would fail.
        WriteArt(freeDraw, id, DateTime.UtcNow, true);
        WriteArt(Path.Combine(data, "ColoringSaves"), "ColoringPage_00", DateTime.UtcNow, true);

        Managers.ArtOrganizer.AddToArtWorkSaveHistory(id, ColoringSerialization.GetColoringSavePath(id), ColoringSerialization.GetThumbnailPath(id));
        Managers.ArtOrganizer.AddToArtWorkSaveHistory("ColoringPage_00", ColoringSerialization.GetColoringSavePath("ColoringPage_00"), ColoringSerialization.GetThumbnailPath("ColoringPage_00"));
        Assert.Equal(id, Assert.Single(Managers.ArtOrganizer.GetFreeDrawPages()).PageId);
        Assert.True(Managers.ArtOrganizer.GetPage("ColoringPage_00").HasSave);

        // Passing true is expected to delete the files as well; the search over all subfolders
        // checks the FreeDraw folder and its parent.
        Managers.ArtOrganizer.RemoveFromArtWorkSaveHistory(id, true);
        Managers.ArtOrganizer.RemoveFromArtWorkSaveHistory("ColoringPage_00", true);

        Assert.Empty(Managers.ArtOrganizer.GetArtWorkInfo(false));
        Assert.Empty(Directory.GetFiles(Path.Combine(data, "ColoringSaves"), "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void TheBooksComeFromTheDataAndACreatedPageIsListedFirstInBookOne()
    {
        TravelTests.BootAt("BookBrowser");
        ArtOrganizer art = Managers.ArtOrganizer;
        // The books and their pages come from the loaded data, and the unlocks show page 02 open
        // and page 03 locked.
        Assert.Equal(new[] { "ColoringPage_00", "ColoringPage_01" }, art.GetBook("1").Pages);
        Assert.Equal(new[] { "ColoringPage_02", "ColoringPage_03" }, art.GetBook("2").Pages);
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Page, "ColoringPage_02"));
        Assert.False(Managers.UnlocksManager.IsUnlocked(InvType.Page, "ColoringPage_03"));

        // As CreateAPage saves a drawn page (book 1 takes created pages).
        string id = ColoringSerialization.GenerateUserCreatedPageId();
        art.SaveUserColoringPage(id, "userPage", ColoringSerialization.GetUserCreatedPagePath(id), ColoringSerialization.GetUserCreatedPageThumbnailPath(id));

        // The created page is put in front of book 1's data pages, not after them.
        Assert.Equal(new[] { id, "ColoringPage_00", "ColoringPage_01" }, art.GetBook("1").Pages);
        Assert.True(art.GetPage(id).UserGenerated);
    }

    // ---------------------------------------------------------------------------------------------
    // The lab's mold casts, saved with the player's trophies
    // ---------------------------------------------------------------------------------------------

    [Fact]
    public void AMoldCastSavedByTheMoldMakerStandsInTheGalleryAfterALaunch()
    {
        string data = TravelTests.NewDataFolder();
        TravelTests.BootAt("MoldMaker", data);
        MoldMakerLocation maker = (MoldMakerLocation)Boot.CurrentLocation;
        // What the mix and mold steps choose with the scene's tank and molds.
        maker.MoldCastData.MoldId = "Mold_Star";
        maker.MoldCastData.CastColor = Color.red;
        string id = maker.MoldCastData.Id;

        // SaveMoldCast is private, so it is called through reflection with no arguments.
        typeof(MoldMakerLocation).GetMethod("SaveMoldCast", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(maker, null);
        // The save is written later, so the test polls PlayerSave.txt for up to 100 frames until
        // the cast's id appears.
        for (int i = 0; i < 100 && !File.ReadAllText(GameSave(data, "PlayerSave.txt")).Contains(id); i++) PlayerLoopRunner.Step();

        // The gallery lays its casts out on the shelves of its scene.
        Boot gallery = TravelTests.StartWithSceneParts("MoldGallery", data);
        Assert.True(gallery.Run(600), gallery.Report());
        MoldMakerMoldCast cast = Assert.Single(UnityEngine.Object.FindObjectsOfType<MoldMakerMoldCast>());
        // Comparing tuples checks the id, the mold and the colour in one assert.
        Assert.Equal((id, "Mold_Star", Color.red), (cast.MoldData.Id, cast.MoldData.MoldId, cast.MoldData.CastColor));
    }
}
