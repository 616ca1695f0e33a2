/*
 * Plays the treasure-chest reward sequence and delivers the reward's egg to its section in the
 * quick navigation menu. A SimpleStates machine gates input: chest taps count only in ChestReady,
 * egg taps only in RewardReady, and Animating blocks both. GiveReward and ShowRewardBackground
 * bring the chest in. After ChestLightBurst, EggBurst and EggBurstEnd chain through end actions.
 * OpenQuickNav then runs after a 2.5 s wait or on an egg tap, followed by ZoomToQuickNav and
 * EggRemove. Tweens are grouped by tag, so killing a tag stops every step queued under it.
 */
using System;
using System.Collections.Generic;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.RemoteConfig;
using Red;
using UnityEngine;
using UnityEngine.UI;

public class Reward_Ctrl : DialogController
{
  public RectTransform Container;

  public Animator ChestAnim;

  public Transform ChestContainer;

  public Transform ChestRot;

  public GameObject RewardBackground;

  public GameObject ChestClickable;

  public GameObject EggContainer;

  public Transform EggRotation;

  public GameObject EggCelebration;

  public GameObject RewardRemoval;

  public GameObject EggParticleTrail;

  public GameObject ChestLight;

  public Image UpperBackground;

  public Image RewardIcon;

  public List<BaseReward> RewardPrefabs;

  private RedTween.Set _chestAnim;

  private Vector3 _chestDest1;

  private RectTransform _rect;

  private Reward _currentReward;

  private int _activePrefab;

  private SimpleStates _state;

  private QuickNav_Ctrl _quickNav;

  private const int SIZE = 640;

  protected override void OnEnter()
  {
    Entered();
    GiveReward();
  }

  public void SetData(Reward reward)
  {
    _currentReward = reward;
    // Every matching prefab is activated, and _activePrefab ends at the last match; for example,
    // matches at 1 and 3 leave 3. With no match, the index from an earlier call, or 0, is kept.
    for (int i = 0; i < RewardPrefabs.Count; i++)
    {
      if (RewardPrefabs[i].Type == reward.Type)
      {
        RewardPrefabs[i].gameObject.SetActive(value: true);
        _activePrefab = i;
      }
      else
      {
        RewardPrefabs[i].gameObject.SetActive(value: false);
      }
    }
    RewardPrefabs[_activePrefab].RewardSprite = reward.Icon;
  }

  protected override void OnExit()
  {
    Debug.Log("Exiting Reward Fill Dialog after reward.");
    Exited();
  }

  protected override bool OnInitialize()
  {
    RewardRemoval.gameObject.SetActive(value: false);
    EggCelebration.SetActive(value: false);
    ChestClickable.SetActive(value: false);
    EggContainer.SetActive(value: false);
    _chestDest1 = ChestContainer.position;
    _rect = gameObject.GetComponent<RectTransform>();
    // The machine starts in Animating, so TapChest and TapEgg do nothing until EndSpin or
    // EggBurstEnd moves it on.
    _state = new SimpleStates("RewardState");
    _state.CreateState("Animating");
    _state.CreateState("ChestReady");
    _state.CreateState("RewardReady");
    _state.CreateState("ClearReady");
    _state.Begin("Animating");
    return true;
  }

  protected override void OnTerminate()
  {
    // Killing these tags stops the self-rescheduling Wiggle and HoverEgg loops. Touch is then
    // given back to a quick nav that this dialog disabled.
    RedTween.KillTweensWithTag("chest");
    RedTween.KillTweensWithTag("meterFill");
    RedTween.KillTweensWithTag("hover");
    if (_quickNav != null)
    {
      _quickNav.EnableTouch(enable: true);
    }
  }

  private void Start()
  {
  }

  private void Update()
  {
  }

  public void GiveReward()
  {
    Debug.Log("Begin Reward Sequence");
    _chestAnim = RedTween.CreateSet("chest");
    // Track 0 holds four 0.1 s squash-and-stretch scales ending at Vector3.one. Track 1 moves the
    // chest in 0.4 s and then calls ShowRewardBackground. Track 3 rotates ChestRot over 0.4 s.
    _chestAnim.Track().AddScaleTo(ChestContainer.gameObject, new Vector3(1.2f, 0.6f, 1.2f), 0.1f, EaseType.EaseOutQuad);
    _chestAnim.Track().AddScaleTo(ChestContainer.gameObject, new Vector3(0.9f, 1.1f, 0.9f), 0.1f, EaseType.EaseOutQuad);
    _chestAnim.Track().AddScaleTo(ChestContainer.gameObject, new Vector3(1f, 0.9f, 1f), 0.1f, EaseType.EaseOutQuad);
    _chestAnim.Track().AddScaleTo(ChestContainer.gameObject, Vector3.one, 0.1f, EaseType.EaseOutQuad);
    _chestAnim.Track(1).AddLocalMoveTo(ChestContainer.gameObject, new Vector3(-3f, -81f, -720f), 0.4f, EaseType.EaseInCubic, ShowRewardBackground);
    _chestAnim.Track(3).AddLocalRotateTo(ChestRot.gameObject, new Vector3(3.5f, 209.3f, 0.4f), 0.4f, EaseType.EaseInOutQuad);
    _chestAnim.Play();
  }

  private void ShowRewardBackground()
  {
    Managers.SoundManager.PlaySound(SoundId.TreasureChest_LandSpin);
    PlayChestSpin();
    ChestClickable.SetActive(value: true);
    RewardBackground.SetActive(value: true);
    // The standing quick nav is removed here; OpenQuickNav later shows its own copy on the Dialog
    // canvas.
    Managers.DialogManager.Remove("QuickNavDialog");
  }

  private void ResetChest()
  {
    Container.gameObject.SetActive(value: true);
    Container.anchoredPosition = new Vector2(0f, 2000f);
    ChestContainer.localPosition = new Vector3(305f, 1855f, -41f);
    ChestRot.localEulerAngles = new Vector3(24f, 235f, 26f);
    ChestContainer.localScale = Vector3.one * 0.8f;
    ChestRot.localScale = Vector3.one;
    PlayChestFill();
  }

  public void EndSpin()
  {
    // This is the only way into ChestReady, the one state in which TapChest acts.
    _state.SetState("ChestReady");
  }

  public void Wiggle()
  {
    Managers.SoundManager.PlaySound(SoundId.TreasureChest_Nudge);
    PlayChestFill();
    // Wiggle reschedules itself every 3 s under the chest tag, so the nudge repeats until chest
    // tweens are killed, as TapChest and TapEgg do.
    RedTween.Wait(3f, Wiggle, "chest");
  }

  public void ChestLightBurst()
  {
    EggContainer.SetActive(value: true);
    ChestLight.SetActive(value: true);
    Managers.SoundManager.PlaySound(SoundId.TreasureChest_Open);
    RedTween.Set set = RedTween.CreateSet("chest");
    // Track 1 pops the egg up to y 40 in 0.15 s and drops it to -45 in 0.2 s, while track 0
    // squashes and then stretches it. EggBurst follows when the set ends.
    set.Track(1).AddLocalMoveTo(EggContainer.gameObject, new Vector3(-8f, 40f, -725f), 0.15f, EaseType.EaseOutQuad);
    set.Track(1).AddLocalMoveTo(EggContainer.gameObject, new Vector3(-8f, -45f, -725f), 0.2f, EaseType.EaseInQuad);
    set.Track().AddScaleTo(EggContainer.gameObject, new Vector3(0.75f, 0.6f, 0.75f), 0.1f, EaseType.EaseOutQuad);
    set.Track().AddScaleTo(EggContainer.gameObject, new Vector3(0.75f, 0.9f, 0.75f), 0.25f, EaseType.EaseInOutQuad);
    set.SetEndAction(EggBurst);
    set.Play();
  }

  public void EggBurst()
  {
    RedTween.Set set = RedTween.CreateSet("chest");
    set.Track().AddScaleTo(EggContainer.gameObject, new Vector3(0.75f, 0.5f, 0.75f), 0.35f, EaseType.EaseInOutQuad);
    set.Track().AddScaleTo(EggContainer.gameObject, new Vector3(0.75f, 1f, 0.75f), 0.25f, EaseType.EaseInOutQuad);
    set.Track().AddScaleTo(EggContainer.gameObject, Vector3.one, 0.25f, EaseType.EaseInOutQuad);
    // The egg rises to y 930 after a 0.48 s wait. After a 0.35 s wait, track 2 lowers this
    // dialog's top edge.
    set.Track(1).AddWait(0.48f);
    set.Track(1).AddLocalMoveTo(EggContainer.gameObject, new Vector3(-8f, 930f, -725f), 0.6f, EaseType.EaseOutQuad);
    set.Track(2).AddWait(0.35f);
    set.Track(2).AddStepFunction(delegate (float value)
    {
      // value runs from 0 to 1, so offsetMax.y goes from 0 to -2000; at 0.5 it is -1000.
      float offsetMax = Mathf.Lerp(0f, -2000f, value);
      _rect.offsetMax = new Vector2(_rect.offsetMax.x, offsetMax);
    }, 0.75f, EaseType.EaseInOutQuad);
    set.SetEndAction(EggBurstEnd);
    set.Play();
  }

  public void EggBurstEnd()
  {
    EggCelebration.SetActive(value: true);
    Managers.SoundManager.PlaySound(SoundId.TreasureChest_PrizeBurst);
    // Egg taps are accepted after 0.5 s. The 2.5 s WaitToZoom timer opens the quick nav unless
    // TapEgg kills it first.
    RedTween.Wait(0.5f, delegate
    {
      _state.SetState("RewardReady");
    }, string.Empty);
    RedTween.Wait(2.5f, OpenQuickNav, "WaitToZoom");
    ParticleSystem[] componentsInChildren = EggParticleTrail.GetComponentsInChildren<ParticleSystem>();
    foreach (ParticleSystem particleSystem in componentsInChildren)
    {
      // EmissionModule is a handle on the particle system, so setting the rate through this local
      // stops new particles while live ones finish.
      ParticleSystem.EmissionModule emission = particleSystem.emission;
      emission.rateOverTime = 0f;
    }
    HoverEgg();
    PlayRewardSound();
  }

  private void OpenQuickNav()
  {
    // SetUpQuickNav receives the new controller. ZoomToQuickNav runs afterwards and relies on the
    // _quickNav field that SetUpQuickNav set.
    StartCoroutine(Managers.DialogManager.ShowAsync<QuickNav_Ctrl>("QuickNavDialog", "Dialog", SetUpQuickNav, ZoomToQuickNav));
  }

  private void SetUpQuickNav(QuickNav_Ctrl ctrl)
  {
    _quickNav = ctrl;
    _quickNav.EnableTouch(enable: false);
    ctrl.OpenOnEnter = true;
  }

  private void ZoomToQuickNav(bool success)
  {
    _state.SetState("Animating");
    GameSection sectionOfItem = Managers.Inventory.GetSectionOfItem(_currentReward.Type);
    Vector3 iconViewportPoint = _quickNav.GetRewardViewPortPoint(sectionOfItem);
    Camera myCamera = Managers.DialogManager.GetCanvasControl("Perspective").MyCamera;
    // The icon's viewport point from the Dialog camera is turned into a world point by the
    // Perspective camera, reusing its z as depth.
    Vector3 iconPosition = myCamera.ViewportToWorldPoint(iconViewportPoint);
    Vector3 position = EggContainer.transform.position;
    // The first 0.4 s move covers a quarter of the vertical gap plus a 200-unit step left. For
    // example, an icon at y 4 and an egg at y 1 give a gap of 3 and a 0.75 rise. The 0.6 s move
    // then lands on the icon and awards the badge.
    float verticalGap = iconPosition.y - position.y;
    RedTween.Set set = RedTween.CreateSet("ZoomZoom");
    set.Track().AddLocalMoveBy(EggContainer, new Vector3(-200f, verticalGap * 0.25f, 0f), 0.4f, EaseType.EaseInOutQuad);
    set.Track().AddMoveTo(EggContainer, iconPosition, 0.6f, EaseType.EaseInCubic, delegate
    {
      _quickNav.GiveNewReward(sectionOfItem);
    });
    // EggRotation bobs +150, -220 and +70, a net offset of zero over 1 s, while track 2 halves the
    // scale over 0.9 s.
    set.Track(1).AddLocalMoveBy(EggRotation.gameObject, new Vector3(0f, 150f, 0f), 0.25f, EaseType.EaseOutSine);
    set.Track(1).AddLocalMoveBy(EggRotation.gameObject, new Vector3(0f, -220f, 0f), 0.45f, EaseType.EaseInOutSine);
    set.Track(1).AddLocalMoveBy(EggRotation.gameObject, new Vector3(0f, 70f, 0f), 0.3f, EaseType.EaseInSine);
    set.Track(2).AddScaleTo(EggContainer, Vector3.one * 0.5f, 0.9f, EaseType.EaseInOutQuad);
    set.Track(3).AddWait(1.75f, EggRemove);
    set.Play();
  }

  private void HoverEgg()
  {
    RedTween.Set set = RedTween.CreateSet("hover");
    // Each cycle rises and sinks 50 units over 3 s and sets HoverEgg itself as the end action. The
    // hover loops until the hover tag is killed, as EggRemove does.
    set.Track().AddLocalMoveBy(EggContainer.gameObject, new Vector3(0f, 50f, 0f), 1.5f, EaseType.EaseInOutSine);
    set.Track().AddLocalMoveBy(EggContainer.gameObject, new Vector3(0f, -50f, 0f), 1.5f, EaseType.EaseInOutSine);
    set.SetEndAction(HoverEgg);
    set.Play();
  }

  public void EggRemove()
  {
    ChestLight.SetActive(value: false);
    // The reward's quick nav is removed first. After 1 s, RewardFillDialog is reset, and a
    // standard quick nav is shown again only if the current location asks for one.
    Managers.DialogManager.Remove("QuickNavDialog");
    RedTween.KillTweensWithTag("hover");
    EggContainer.SetActive(value: false);
    EggCelebration.SetActive(value: false);
    RewardBackground.SetActive(value: false);
    RewardRemoval.gameObject.SetActive(value: true);
    RedTween.Wait(1f, delegate
    {
      Managers.DialogManager.GetDialog<RewardFill_Ctrl>("RewardFillDialog").Reset();
      if (Managers.LocationManager.CurrentLocation.ShowQuickNav)
      {
        StartCoroutine(Managers.DialogManager.ShowAsync<DialogController>("QuickNavDialog", "Standard", null, null, null));
      }
    }, string.Empty);
  }

  private void PlayRewardSound()
  {
    SoundId rewardSound = GetRewardSound(_currentReward.Type);
    SoundId activitySound = GetActivitySound(_currentReward.Type);
    List<SoundId> sounds = new List<SoundId>();
    // With a reward sound, the queue is YouGot plus the reward clip, then FindItIn plus the
    // activity clip when one exists; a Stamp therefore gives four clips. A zero reward sound plays
    // nothing and leaves the tap prompt running.
    if (rewardSound != 0)
    {
      sounds.Add(SoundId.TreasureChest_YouGot);
      sounds.Add(rewardSound);
      if (activitySound != 0)
      {
        sounds.Add(SoundId.TreasureChest_FindItIn);
        sounds.Add(activitySound);
      }
      Managers.SoundManager.StopSounds(SoundId.TreasureChest_TapTheChest);
      Managers.SoundManager.PlaySoundSequence(sounds);
    }
  }

  private SoundId GetRewardSound(InvType rewardType)
  {
    switch (rewardType)
    {
      case InvType.Stamp:
      case InvType.Pattern:
        return SoundId.TreasureChest_Reward_Stamper;
      case InvType.Sticker:
      case InvType.LineArt:
        return SoundId.TreasureChest_Reward_Sticker;
      case InvType.Page:
        return SoundId.TreasureChest_Reward_ColoringPage;
      case InvType.AccessoryUI:
      case InvType.Instrument:
        return SoundId.TreasureChest_Reward_PetAccessory;
      case InvType.Egg:
        return SoundId.TreasureChest_Reward_PetEgg;
      case InvType.MoldModifier:
      case InvType.Mold:
        return SoundId.TreasureChest_Reward_Mold;
      default:
        return SoundId.Unkknown;
    }
  }

  /// <summary>
  /// Grouping differs from GetRewardSound. For example, Pattern shares the stamper reward clip,
  /// while Instrument shares the pets-section activity clip with Egg.
  /// </summary>
  private SoundId GetActivitySound(InvType rewardType)
  {
    switch (rewardType)
    {
      case InvType.Stamp:
      case InvType.Sticker:
      case InvType.Pattern:
      case InvType.LineArt:
        return SoundId.TreasureChest_Activity_Coloring;
      case InvType.Page:
        return SoundId.TreasureChest_Activity_ColoringPages;
      case InvType.AccessoryUI:
        return SoundId.TreasureChest_Activity_PetDressUp;
      case InvType.Instrument:
      case InvType.Egg:
        return SoundId.TreasureChest_Activity_PetsSection;
      case InvType.MoldModifier:
      case InvType.Mold:
        return SoundId.TreasureChest_Activity_ColorMixing;
      default:
        return SoundId.Unkknown;
    }
  }

  public void TapChest()
  {
    // Only a chest that has reached ChestReady reacts; the switch to Animating blocks repeated
    // taps.
    if (!_state.Is("ChestReady"))
    {
      return;
    }
    Debug.Log("Chest Tap");
    _state.SetState("Animating");
    RedTween.KillTweensWithTag("chest");
    RedTween.CreateSet("chest");
    Managers.SoundManager.PlaySound(SoundId.TreasureChest_EarnPoints);
    PlayChestOpen();
  }

  public void TapEgg()
  {
    if (!_state.Is("RewardReady"))
    {
      return;
    }
    // Cancelling WaitToZoom stops the timer from calling OpenQuickNav again after this tap already
    // has.
    RedTween.KillTweensWithTag("WaitToZoom");
    _state.SetState("Animating");
    RedTween.KillTweensWithTag("chest");
    Debug.Log("Egg Tap");
    OpenQuickNav();
  }

  private void PlayChestFill()
  {
    // The chest Animator's Anim integer selects its clip: these three helpers set 1, 2 and 3 for
    // fill, spin and open.
    ChestAnim.SetInteger("Anim", 1);
  }

  private void PlayChestSpin()
  {
    ChestAnim.SetInteger("Anim", 2);
  }

  private void PlayChestOpen()
  {
    ChestAnim.SetInteger("Anim", 3);
  }
}
