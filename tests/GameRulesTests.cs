/*
 * Tests the game's rules by booting it at a named location, then stepping the player loop frame by
 * frame until a condition holds before asserting on managers and saved records. BootGame returns
 * the persistent data folder, and a test passes it back on a later boot to relaunch over the same
 * saved data. StepUntil is the shared frame driver with a frame cap. Run builds on it to finish a
 * coroutine on Managers.Game. The reward tests first call RegisterRewardFillDialog so the meter
 * dialog can open with its parts; the image, undo, letter and trail tests skip booting and build
 * their objects directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's rules after a boot: creativity dust and the reward schedule, unlocking and saving items,
/// the subscription check, onboarding steps and user pets.
/// </summary>
public class GameRulesTests
{
    /// <summary>Boots at the location; a data folder given again is a relaunch.</summary>
    static string BootGame(string location, string data = null)
    {
        // With data null this is a fresh boot; given the path an earlier call returned, it boots
        // again over the same saved files.
        TravelTests.BootAt(location, data);
        return Application.persistentDataPath;
    }

    static void StepUntil(Func<bool> done, int maxFrames = 900)
    {
        // The condition is checked before each step, so an already true condition costs no frames;
        // at most maxFrames steps run.
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            PlayerLoopRunner.Step();
        }
        // A final check after the loop lets a condition that turns true on the last step still
        // pass; otherwise the failure message names the frame reached.
        Assert.True(done(), "condition not reached by frame " + Time.frameCount);
    }

    static void Run(System.Collections.IEnumerator routine)
    {
        // The flag is set only by Wrap's end action, so stepping stops once the whole routine has
        // finished, not when it first yields.
        bool done = false;
        Managers.Game.StartCoroutine(Wrap(routine, () => done = true));
        StepUntil(() => done);
    }

    static System.Collections.IEnumerator Wrap(System.Collections.IEnumerator routine, Action end)
    {
        // Yielding an IEnumerator makes Unity run it as a nested coroutine and resume here only
        // after it completes, so end runs strictly afterwards.
        yield return routine;
        end();
    }

    /// <summary>The reward meter dialog with the parts its controller is wired to in its prefab.</summary>
    static void RegisterRewardFillDialog()
    {
        GameObject prefab = new GameObject("RewardFillDialog", typeof(RectTransform));
        // The template is deactivated before any component is added, so the controller's Awake
        // does not run on the template itself, only on instances made from it.
        prefab.SetActive(false);
        RewardFill_Ctrl ctrl = prefab.AddComponent<RewardFill_Ctrl>();
        // Each field gets its own child object named after the part, matching what the controller
        // reads from its prefab.
        ctrl.Container = Part<RectTransform>(prefab, "Container");
        ctrl.ChestAnim = Part<Animator>(prefab, "Chest");
        ctrl.Sparkles = Part<ParticleSystem>(prefab, "Sparkles");
        ctrl.Fill = Part<RectTransform>(prefab, "Fill");
        ctrl.FillShadow = Part<Image>(prefab, "FillShadow");
        ctrl.ChestContainer = Part<RectTransform>(prefab, "ChestContainer");
        ctrl.ChestRot = Part<RectTransform>(prefab, "ChestRot");
        // Two rainbow parts go into the list.
        ctrl.Rainbows = new List<RectTransform> { Part<RectTransform>(prefab, "Rainbow1"), Part<RectTransform>(prefab, "Rainbow2") };
        ctrl.CreativityParticles = Part<RectTransform>(prefab, "CreativityParticles").gameObject;
        ctrl.GlowTip = Part<RectTransform>(prefab, "GlowTip");
        ctrl.Burst = Part<RainbowBurst>(prefab, "Burst");
        ctrl.InputBlock = Part<RectTransform>(prefab, "InputBlock").gameObject;
        ctrl.TapMeter = Part<Button>(prefab, "TapMeter");
        // Kept across scene loads and registered under the dialog's name, so a meter dialog opened
        // later is built from this wired template rather than the boot's bare one.
        UnityEngine.Object.DontDestroyOnLoad(prefab);
        Resources.RegisterPrefab("RewardFillDialog", prefab);
    }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        // Every part starts with a RectTransform so it behaves as a UI child; SetParent with false
        // keeps its local values as created.
        GameObject part = new GameObject(name, typeof(RectTransform));
        part.transform.SetParent(parent.transform, false);
        T component = part.GetComponent<T>();
        // When T is RectTransform the object already has one and it is returned, since adding a
        // second would fail; any other type is added.
        return component != null ? component : part.AddComponent<T>();
    }

    /// <summary>Adds dust as a game location does and waits for the fill's end action or the reward.</summary>
    static CreativityFillReturnType? AddDust(int amount, Func<bool> rewarded = null)
    {
        // The end action sets the result. The loop stops on that or on the optional reward check,
        // so the return value is null when only the reward check ended the wait.
        CreativityFillReturnType? result = null;
        Managers.RewardManager.AddCreativityDust(amount, type => result = type);
        StepUntil(() => result != null || (rewarded != null && rewarded()));
        return result;
    }

    static bool HasPlayerUnlock(InvType type, string id)
    {
        HashSet<string> ids;
        // False when the player has no unlocks of that type at all, as well as when the id is
        // missing from the set.
        return SaveUtil.Rewards.GetPlayerUnlocks().TryGetValue(type, out ids) && ids.Contains(id);
    }

    // ---------------------------------------------------------------- rewards

    [Fact]
    public void FillingTheMeterGivesTheNextScheduledRewardIntoTheInventory()
    {
        BootGame("BookBrowser");
        RegisterRewardFillDialog();
        // The schedule starts with a sticker; the only locked one is the rainbow.
        Assert.False(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));

        // Ten more than the meter holds: the overflow carries into the next cycle.
        AddDust(Managers.RewardManager.GetAmountForSize(CreativityRewardSize.Fill) + 10, () => HasPlayerUnlock(InvType.Sticker, "Sticker_Rainbow"));

        // The Fill amount plus 10 reaches the reward: the first scheduled entry, index 0, is given
        // and marked new, and the 10 left over stays in the meter.
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
        Assert.True(Managers.UnlocksManager.IsNewContent(InvType.Sticker, "Sticker_Rainbow"));
        Assert.Equal(0, SaveUtil.Rewards.LastRewardIndex);
        Assert.Equal(10, SaveUtil.Rewards.CreativityMeter);

        // Next in the queue is the schedule's stamp, whose icon is found as "Stamp_" and its asset.
        Assert.Contains("Stamp: Stamp_Paw", TravelTests.Logged(Managers.RewardManager.PrintNextReward));
    }

    [Fact]
    public void DustBelowTheThresholdOnlyFillsTheMeter()
    {
        BootGame("BookBrowser");
        RegisterRewardFillDialog();

        // With nothing but 60 dust, the end action reports FillMeter and no item is unlocked.
        Assert.Equal(CreativityFillReturnType.FillMeter, AddDust(60));
        Assert.Equal(60, SaveUtil.Rewards.CreativityMeter);
        // A fill of 0.6 from 60 dust means the meter holds 100 at this point.
        Assert.Equal(0.6f, Managers.RewardManager.PercentFill, 3);
        Assert.False(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
    }

    [Fact]
    public void AScheduledEggAddsToTheEggsInsteadOfUnlockingAnItem()
    {
        BootGame("BookBrowser");
        RegisterRewardFillDialog();
        // As the reward schedule dialog does: the schedule resumes after index 1, at the egg.
        bool rebuilt = false;
        // The end action signals that the schedule was rebuilt; the test waits for it before
        // adding dust so the new index is in force.
        Managers.RewardManager.SetLastAwardIndex(1, () => rebuilt = true);
        StepUntil(() => rebuilt);
        // Both are taken before the fill, so the asserts below can show that only the egg count
        // moved.
        int eggs = SaveUtil.Rewards.Eggs;
        string unlocks = Managers.UnlocksManager.PrintUnlocks();

        // Exactly the threshold triggers one reward; the wait ends as soon as the saved egg count
        // rises.
        AddDust(Managers.RewardManager.FillThreshold, () => SaveUtil.Rewards.Eggs > eggs);

        Assert.Equal(eggs + 1, Managers.RewardManager.NewEggs);
        Assert.True(Managers.UnlocksManager.HasNewContent(new List<InvType> { InvType.Egg }));
        // The index steps from 1 to 2, the egg's place in the schedule.
        Assert.Equal(2, SaveUtil.Rewards.LastRewardIndex);
        // The printout is unchanged, so no item was unlocked along with the egg.
        Assert.Equal(unlocks, Managers.UnlocksManager.PrintUnlocks());
    }

    [Fact]
    public void DustAddedWhileAFillRunsIsRefused()
    {
        BootGame("BookBrowser");
        RegisterRewardFillDialog();
        // Both results start null; only an invoked end action sets them.
        CreativityFillReturnType? first = null, second = null;

        Managers.RewardManager.AddCreativityDust(20, type => first = type);
        Managers.RewardManager.AddCreativityDust(20, type => second = type);
        // The refusal is reported at once, before any frame has run, while the first fill is still
        // under way.
        Assert.Equal(CreativityFillReturnType.Fail, second);
        // Pet wash and pet feed add dust with no end action: refused, it must not throw.
        Managers.RewardManager.AddCreativityDust(CreativityRewardSize.Small, null);

        // Only the first 20 reach the meter; neither the refused 20 nor the small amount is added.
        StepUntil(() => first != null);
        Assert.Equal(CreativityFillReturnType.FillMeter, first);
        Assert.Equal(20, SaveUtil.Rewards.CreativityMeter);
    }

    [Fact]
    public void AFillPastTheThresholdAfterTheMeterDialogIsGoneStillGivesTheReward()
    {
        BootGame("BookBrowser");
        RegisterRewardFillDialog();
        CreativityFillReturnType? result = null;
        Managers.RewardManager.AddCreativityDust(Managers.RewardManager.FillThreshold, type => result = type);
        // The pattern match is false while the dialog is absent, so the wait also covers the
        // frames before it is created.
        StepUntil(() => Managers.DialogManager.GetDialog<RewardFill_Ctrl>("RewardFillDialog") is RewardFill_Ctrl fill && fill.IsEntered);

        // The meter is removed before its particles start, as when the player leaves the screen.
        Managers.DialogManager.Remove("RewardFillDialog");
        StepUntil(() => result != null);

        // The fill still completes with RewardContinue after its dialog is gone, and the reward is
        // unlocked.
        Assert.Equal(CreativityFillReturnType.RewardContinue, result);
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
        // A fresh fill afterwards works, so the fill state was reset after the reward.
        Assert.Equal(CreativityFillReturnType.FillMeter, AddDust(20));
    }

    [Fact]
    public void DustIsRefusedAndTheMeterKeptWhenTheMeterDialogCannotOpen()
    {
        // The boot's RewardFillDialog holds only its controller, so it fails to initialize.
        BootGame("BookBrowser");

        // The meter stays at 0: refused dust is not stored for later.
        Assert.Equal(CreativityFillReturnType.Fail, AddDust(30));
        Assert.Equal(0, SaveUtil.Rewards.CreativityMeter);
        // Readiness is restored: the next dust is tried again rather than refused at once.
        CreativityFillReturnType? again = null;
        Managers.RewardManager.AddCreativityDust(30, type => again = type);
        // Unlike the refusal during a running fill, nothing is reported at once here; the dialog
        // is tried again and fails a frame or more later.
        Assert.Null(again);
        StepUntil(() => again != null);
        Assert.Equal(CreativityFillReturnType.Fail, again);
    }

    // ---------------------------------------------------------------- unlocks

    [Fact]
    public void AnUnlockedItemIsOwnedAndSavedAcrossALaunch()
    {
        string data = BootGame("BookBrowser");
        // The sticker list is loaded first so the unlocked-item list has items to filter.
        Run(Managers.Inventory.LoadType(InvType.Sticker));
        Assert.DoesNotContain(Managers.Inventory.GetUnlockedItemList<StickerItem>(InvType.Sticker), s => s.Id == "Sticker_Rainbow");

        Managers.UnlocksManager.UnlockItem("Sticker_Rainbow", InvType.Sticker);
        Assert.Contains(Managers.Inventory.GetUnlockedItemList<StickerItem>(InvType.Sticker), s => s.Id == "Sticker_Rainbow");
        // The Rewards record is saved before relaunching, so the next boot reads the unlock from
        // disk.
        Run(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Rewards));

        BootGame("BookBrowser", data);
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
        Assert.True(Managers.UnlocksManager.IsNewContent(InvType.Sticker, "Sticker_Rainbow"));
        // Only the unlocked sticker changed; the scheduled stamp is still locked.
        Assert.False(Managers.UnlocksManager.IsUnlocked(InvType.Stamp, "Stamp_Paw"));

        // Using it clears "new" only; it stays owned after the next launch.
        Managers.UnlocksManager.UseUnlockable(InvType.Sticker, "Sticker_Rainbow");
        // The cleared flag is saved too, so the relaunch shows whether both states survive.
        Run(Managers.SaveManager.SavePlayerRecord(SaveRecordType.Rewards));
        BootGame("BookBrowser", data);
        Assert.False(Managers.UnlocksManager.IsNewContent(InvType.Sticker, "Sticker_Rainbow"));
        Assert.True(Managers.UnlocksManager.IsUnlocked(InvType.Sticker, "Sticker_Rainbow"));
    }

    // ---------------------------------------------------------------- subscription

    [Fact]
    public void AnUnpaidPlayerIsNotSubscribedAndIsSentToTheSubscribeScreen()
    {
        BootGame("InitialSetup");

        // The boot itself moves on to the subscribe location once the store reports no
        // subscription.
        StepUntil(() => Boot.CurrentLocation is SubscribeLocation);
        Assert.True(Managers.RemoteManager.IsStoreInitialized());
        Assert.True(Managers.RemoteManager.IsPayWallUp);
    }

    [Fact]
    public void AProductMarkedBoughtIsStillRefusedBecauseItsReceiptDoesNotValidate()
    {
        BootGame("InitialSetup");
        StepUntil(() => Boot.CurrentLocation is SubscribeLocation);
        List<string> failed = new List<string>(), succeeded = new List<string>();
        Managers.RemoteManager.PurchaseFailed += (id, info) => failed.Add(id + ": " + info);
        Managers.RemoteManager.PurchaseSuccessful += (id, info) => succeeded.Add(id);
        try
        {
            // The store is told the product is bought; finally clears this again so later tests do
            // not see the bought product.
            UnityEngine.Purchasing.StoreController.MarkBought("subscription_monthly");
            Managers.RemoteManager.ReconfigureStore();      // the store now reports a receipt
            Assert.True(Managers.RemoteManager.IsPayWallUp);

            Managers.RemoteManager.PurchaseSubscription("subscription_monthly");

            // Exactly one failure with the validation message and no success: being marked bought
            // is not enough without a receipt that validates.
            Assert.Equal(new[] { "subscription_monthly: The purchase couldn't be validated." }, failed);
            Assert.Empty(succeeded);
            Assert.True(Managers.RemoteManager.IsPayWallUp);
        }
        finally
        {
            UnityEngine.Purchasing.StoreController.ClearBought();
        }
    }

    [Fact]
    public void ASavedSubscriptionEndDateWithoutAValidReceiptKeepsThePaywallAndIsWiped()
    {
        BootGame("Subscribe");
        // A local end time a month ahead is written straight into the Admin record, as if an
        // earlier launch had saved it.
        Managers.SaveManager.Admin.SubscriptionLocalEndTime = DateTime.UtcNow.AddMonths(1).Ticks;

        Managers.RemoteManager.ReconfigureStore();

        Assert.True(Managers.RemoteManager.IsPayWallUp);
        // Reconfiguring finds no valid receipt, keeps the paywall and sets the saved end time back
        // into the past.
        Assert.True(Managers.SaveManager.Admin.SubscriptionLocalEndTime < DateTime.UtcNow.Ticks);
    }

    [Fact]
    public void BuyingBeforeTheStoreIsConfiguredFailsAsUnavailable()
    {
        BootGame("BookBrowser");
        List<string> failed = new List<string>();
        Managers.RemoteManager.PurchaseFailed += (id, info) => failed.Add(info);

        // Booting at BookBrowser never reaches the subscribe screen, so the store has not been
        // configured when this purchase is tried.
        Managers.RemoteManager.PurchaseSubscription("subscription_monthly");

        Assert.Equal(new[] { "The Purchasing System is unavailable." }, failed);
    }

    // ---------------------------------------------------------------- onboarding

    [Fact]
    public void ACompletedOnboardingStepIsNotShownAgainAtThatLocationEvenAfterALaunch()
    {
        string data = BootGame("PetWash");
        Assert.True(Managers.OnboardingManager.CheckStep("intro"));

        Managers.OnboardingManager.CompleteStep("intro");
        // Completing one step leaves other steps at the same location still showing.
        Assert.False(Managers.OnboardingManager.CheckStep("intro"));
        Assert.True(Managers.OnboardingManager.CheckStep("scrub"));
        // The wait lasts until the onboarding record is no longer dirty, that is, until it has
        // been written, so the relaunch reads the completed step.
        StepUntil(() => !SaveUtil.Onboarding.IsDirty);

        BootGame("PetWash", data);
        Assert.False(Managers.OnboardingManager.CheckStep("intro"));
        BootGame("Puzzle", data);
        // At another location the same step name is still pending.
        Assert.True(Managers.OnboardingManager.CheckStep("intro"));   // steps are per location
    }

    // ---------------------------------------------------------------- pets

    [Fact]
    public void ARandomPetIsBuiltFromTheOptionsAndKeptWithItsHabitatAcrossALaunch()
    {
        string data = BootGame("BookBrowser");
        PetOptionsData options = Managers.DataHub.GetData<PetOptionsData>();

        PetDefinition pet = Managers.PetBuilder.GenerateRandomPet();
        // The base comes straight from the options; parts are checked by mapping each id back to
        // its option's type, in order.
        Assert.Equal(options.BaseAssetId, pet.BaseAsset);
        // One part for each part type that has options: ears, eyes, tail.
        Assert.Equal(new[] { PetPartType.EARS, PetPartType.EYES, PetPartType.TAIL },
            pet.Parts.ConvertAll(id => options.PartList.Find(p => p.Id == id).Type).ToArray());
        Assert.False(string.IsNullOrEmpty(pet.BaseColor));

        Managers.PetBuilder.AddUserPet(pet);
        // The habitat assignment is made before the relaunch so both pet and assignment must come
        // back from saved data.
        Managers.PetBuilder.SetHabitatAssignment(pet.Id, "Beach");

        BootGame("BookBrowser", data);
        Assert.Equal(pet.Parts, Managers.PetBuilder.GetUserPet(pet.Id).Parts);
        List<string> beach = new List<string>();
        Managers.PetBuilder.FindPetIdsForHabitat("Beach", beach);
        // The pet is the only one found for that habitat after the relaunch.
        Assert.Equal(new[] { pet.Id }, beach);
    }

    [Fact]
    public void APetWhoseBrainHasNoWaitRangeThinksWithoutFreezingTheGame()
    {
        BootGame("BookBrowser");
        GameObject pet = new GameObject("Pet");
        Character character = pet.AddComponent<Character>();
        character.Brain = pet.AddComponent<CharacterBrain>();
        TravelTests.GiveParts(character, 2);

        // The brain starts thinking 0.1 s after its Start, and then again each frame.
        int start = Time.frameCount;
        // The test asserts nothing else: it passes if 30 frames run after the brain starts
        // thinking, which a hang during thinking would stop.
        StepUntil(() => Time.frameCount > start + 30);
    }

    [Fact]
    public void APetPickedUpWhileItLandsOnASpotLeavesTheOtherAnimationsRunning()
    {
        BootGame("BookBrowser");
        PetDrag pet = new GameObject("Pet").AddComponent<PetDrag>();
        DragIntercept spot = new GameObject("Spot").AddComponent<DragIntercept>();
        spot.TargetPlatform = new GameObject("Platform").transform;
        // One frame runs with the pet held by the spot before it is released.
        spot.InterceptObject(pet);
        PlayerLoopRunner.Step();

        spot.ReleaseObject();
        bool waited = false;
        // A 0.1 s wait on RedTween finishing within 30 frames shows that tweens still advance
        // after the release.
        Red.RedTween.Wait(0.1f, () => waited = true);
        StepUntil(() => waited, 30);
    }

    // ---------------------------------------------------------------- sound

    [Fact]
    public void ASoundPlaysOnASourceOfThePool()
    {
        BootGame("BookBrowser");
        string id = Managers.SoundManager.PlaySound(SoundId.General_Button_Press);
        // The returned id is the sound's name plus a suffix.
        Assert.StartsWith("General_Button_Press_", id);
        // Its clip is a blank placeholder: it is on a source of the pool, and over at once.
        Assert.Contains(Managers.SoundManager.GetComponentsInChildren<AudioSource>(), source => source.clip != null);
    }

    // ---------------------------------------------------------------- analytics

    [Fact]
    public void EarnedRewardsAreCountedInTheSessionSavedOnPauseAndTimesAreBinned()
    {
        BootGame("BookBrowser");
        // As RewardManager tells of each reward it gives.
        Signal.Send(SignalType.RewardEarned, InvType.Sticker);
        Signal.Send(SignalType.RewardEarned, InvType.Egg);

        // Pausing is what saves the session record, so the count is read after it: one per
        // RewardEarned signal, here 2.
        PlayerLoopRunner.SendApplicationPause(true);

        Assert.Equal(2, SaveUtil.Session.RewardCount);
        // 37.4 s falls between 30 and 40 seconds; 125 s is about 2.08 minutes, so it lands in "2-3
        // minutes".
        Assert.Equal("30-40 seconds", Managers.AnalyticsManager.GetTimeSpentBin(37.4f));
        Assert.Equal("2-3 minutes", Managers.AnalyticsManager.GetTimeSpentBin(125f));
    }

    // ---------------------------------------------------------------- colouring a page, photo to page

    class Step : UndoItem
    {
        readonly string _name;
        readonly List<string> _log;
        /// <summary>
        /// Each step only records its calls in the shared log, so the test can read back the order
        /// of undo and redo calls.
        /// </summary>
        public Step(string name, List<string> log) { _name = name; _log = log; }
        public override void Undo() { _log.Add("undo " + _name); }
        public override void Redo() { _log.Add("redo " + _name); }
    }

    [Fact]
    public void UndoTakesBackTheLastStepRedoReplaysItAndANewStepClearsTheRedo()
    {
        UndoManager undo = new UndoManager();
        List<string> log = new List<string>();
        undo.AddUndoItem(new Step("a", log));
        undo.AddUndoItem(new Step("b", log));

        // Trace: after a and b, undo b, undo a, then redo a. Adding c drops the redo entry for b,
        // so the next Redo does nothing and the last Undo takes back c.
        undo.Undo();
        undo.Undo();
        undo.Redo();
        undo.AddUndoItem(new Step("c", log));
        undo.Redo();   // b's redo went with the new step
        undo.Undo();

        Assert.Equal(new[] { "undo b", "undo a", "redo a", "undo c" }, log);
    }

    [Fact]
    public void TheOutlineOfAPictureRunsBlackAlongItsEdgeOnWhite()
    {
        // 12 x 12, black on the left half and white on the right.
        Color[] picture = new Color[12 * 12];
        // The index is row-major, so i % 12 is the column: columns 0 to 5 are black and 6 to 11
        // white.
        for (int i = 0; i < picture.Length; i++) picture[i] = i % 12 < 6 ? Color.black : Color.white;
        OutlineProcess outline = new OutlineProcess { SelectedPixel = new IntVec2(-1, -1) };

        // The white and black points are 60 and 100, the same values the photo filter test passes
        // as its first two defaults.
        outline.Process(new PixelArray(picture, new IntVec2(12, 12)), new EdgeSettings { LowContrastCutOff = 60, BlackPoint = 100 });

        // The two columns beside the edge, less the three rows at each border that the scan skips.
        for (int x = 0; x < 12; x++)
            for (int y = 0; y < 12; y++)
                Assert.Equal((x == 5 || x == 6) && y >= 3 && y <= 8 ? Color.black : Color.white, outline.ResultPixels.Pixels[x, y]);
    }

    [Fact]
    public void ThePhotoFilterOptionsReachTheOutlineAndShadowPasses()
    {
        // Player loop state is reset, since this test does not boot the game.
        PlayerLoopRunner.Reset();
        // The filter prototype's canvas with its parts, shown on the photo scene of DemoGame.
        ArtCanvas canvas = new GameObject("FilterDialog").AddComponent<ArtCanvas>();
        TravelTests.GiveParts(canvas, 2);
        canvas.ViewButtons = new List<Button>();
        // Nine view buttons are given; each needs an Image on its object.
        for (int i = 0; i < 9; i++) canvas.ViewButtons.Add(new GameObject("View", typeof(Image)).AddComponent<Button>());
        DemoGame.Inst.PhotoScene = new GameObject("PhotoScene").AddComponent<PhotoSceneControl>();
        DemoGame.Inst.PhotoScene.FilterDialog = canvas;
        // 12 x 12, black on the left half and white on the right.
        Texture2D picture = new Texture2D(12, 12);
        Color[] pixels = new Color[12 * 12];
        // The same half-black picture as the outline test, copied into a texture.
        for (int i = 0; i < pixels.Length; i++) pixels[i] = i % 12 < 6 ? Color.black : Color.white;
        picture.SetPixels(pixels);

        // Outline white and black points 60 and 100; the shadows' black output at 102 of 255.
        canvas.SetDefaults(60, 100, 0, 0, 32, 48, 25, 102, 252, 150, 178);
        canvas.ProcessImage(picture, true, true, false);
        // The texture's pixels are read row-major, so y * 12 + x matches the picture's layout.
        Color Shown(int x, int y) { return ((Texture2D)canvas.BackgroundImage.texture).GetPixels()[y * 12 + x]; }
        canvas.ViewOutlines();
        // Column 5 lies on the edge and shows black in the outline view, while column 2 in the
        // black half shows white.
        Assert.Equal(Color.black, Shown(5, 6));
        Assert.Equal(Color.white, Shown(2, 6));
        canvas.ViewShadows();
        // In the shadow view the black half shows 102 / 255 = 0.4, the black output given in the
        // defaults.
        Assert.Equal(0.4f, Shown(2, 6).r, 3);

        // The shadows-only options, changed after the first pass.
        ShadowProcess shadows = new ShadowProcess();
        ShadowsOptionsController options = new GameObject("ShadowOptions").AddComponent<ShadowsOptionsController>();
        options.Initialize(shadows, picture);
        // Straight after Initialize, this separate shadow pass gives 0.3 at the same pixel.
        Assert.Equal(0.3f, shadows.ResultPixels.Pixels[2, 6].r, 3);
        options.ShadBlackOutput = 0.5f;
        PlayerLoopRunner.Step();
        // Changing ShadBlackOutput to 0.5 and stepping one frame reruns the pass, and the black
        // half's red follows the new value.
        Assert.Equal(0.5f, shadows.ResultPixels.Pixels[2, 6].r, 3);
    }

    // ---------------------------------------------------------------- letters

    [Fact]
    public void TracingOverALetterAwayFromTheOriginCompletesIt()
    {
        // No boot here either, so the player loop is reset first.
        PlayerLoopRunner.Reset();
        // A letter 140 units square, standing at (300, 100).
        GameObject go = new GameObject("Letter");
        go.transform.position = new Vector3(300f, 100f, 0f);
        LettersObject letter = go.AddComponent<LettersObject>();
        letter.StepPaths = new BezierPathDisplay[0];
        letter.HitArea = go.AddComponent<PolygonCollider2D>();
        // The hit area is a 140 by 140 square in the letter's local space, centred on its own
        // position.
        letter.HitArea.points = new[] { new Vector2(-70f, -70f), new Vector2(70f, -70f), new Vector2(70f, 70f), new Vector2(-70f, 70f) };
        // As Setup builds the letter's cells.
        typeof(LettersObject).GetMethod("CalulateHitAreas", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(letter, null);

        // Marks a 7 by 7 grid, 20 apart, from 240 to 360 and from 40 to 160, which lies inside the
        // square around (300, 100) in world space.
        for (float x = 240f; x <= 360f; x += 20f)
            for (float y = 40f; y <= 160f; y += 20f)
                letter.MarkAreaComplete(new Vector3(x, y, 0f));

        // The fill completes only if each world position is turned into letter-local space before
        // it is matched against the cells.
        Assert.True(letter.IsFillComplete);
    }

    [Fact]
    public void ATrailingPointLiesItsDistanceBackAlongTheTrail()
    {
        // Four points on the x axis make segments of 4, 6 and 2 along the trail.
        TrailSpline trail = new TrailSpline(100f, 1f);
        foreach (float x in new[] { 0f, 4f, 10f, 12f }) trail.HandleCurrentPosition(new Vector3(x, 0f, 0f));

        // 5 back from 12 is 2 along the last segment and 3 into the 6 long one before it.
        Assert.Equal(7f, trail.GetTrailingPoint(5f).x, 3);
    }
}
