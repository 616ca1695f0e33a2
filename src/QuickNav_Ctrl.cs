/*
 * Controls the quick navigation menu. It indexes its child ExpandableNavOption items by
 * GameSection and toggles between open and closed. On a choice, it sets the game section and moves
 * to that section's map. The reward flow uses it to find a section's icon on screen and mark that
 * icon with a new badge. Touch is switched only through the CanvasGroup's interactable flag.
 */
using System.Collections.Generic;
using Firebase;
using Firebase.Analytics;
using Firebase.Database;
using Firebase.RemoteConfig;
using UnityEngine;

public class QuickNav_Ctrl : ExpandableNav_Ctrl
{
  public CanvasGroup CanvasGrp;

  private Reward _reward;

  private Dictionary<GameSection, ExpandableNavOption> _targets;

  public override bool Initialize(string name)
  {
    Debug.Log("Initializing Quick Nav Dialog.");
    _targets = new Dictionary<GameSection, ExpandableNavOption>();
    var componentsInChildren = gameObject.GetComponentsInChildren<ExpandableNavOption>();
    foreach (ExpandableNavOption expandableNavOption in componentsInChildren)
    {
      // Dictionary.Add throws if two child options share a Section, so each section may appear
      // only once among the children.
      _targets.Add(expandableNavOption.Section, expandableNavOption);
    }
    EnableTouch(enable: true);
    // Touch is enabled before the base initialization runs.
    return base.Initialize(name);
  }

  public override void SelectExpand()
  {
    if (_open)
    {
      Contract();
    }
    else
    {
      Expand();
    }
  }

  public override void SelectActivity(string option)
  {
    Debug.Log("SelectedActivity: " + option);
    // Picks are dropped while the inherited _busy flag is set. An option string matching no case
    // also does nothing.
    if (_busy)
    {
      return;
    }
    switch (option)
    {
      case "Coloring":
        Managers.Game.SetGameSection(GameSection.COLORING);
        Managers.LocationManager.GoTo("ColoringMap", null, false, false, true);
        break;
      case "Pets":
        Managers.Game.SetGameSection(GameSection.PETS);
        Managers.LocationManager.GoTo("PetsMap", null, false, false, true);
        break;
      case "Lab":
        Managers.Game.SetGameSection(GameSection.LAB);
        Managers.LocationManager.GoTo("LabMap", null, false, false, true);
        break;
      case "Arcade":
        Managers.Game.SetGameSection(GameSection.ARCADE);
        Managers.LocationManager.GoTo("ArcadeMap", null, false, false, true);
        break;
      case "Learning":
        Managers.Game.SetGameSection(GameSection.LEARNING);
        Managers.LocationManager.GoTo("LearningMap", null, false, false, true);
        break;
    }
  }

  public void SetData(Reward reward)
  {
    _reward = reward;
  }

  public Vector3 GetRewardViewPortPoint(GameSection section)
  {
    if (!_targets.ContainsKey(section))
    {
      // An unknown section returns Vector3.zero, the viewport's lower-left corner at zero depth.
      return Vector3.zero;
    }
    Vector3 position = _targets[section].Icon.transform.position;
    Camera myCamera = Managers.DialogManager.GetCanvasControl("Dialog").MyCamera;
    // The icon is projected with the Dialog canvas camera, so the result's z is depth from that
    // camera.
    return myCamera.WorldToViewportPoint(position);
  }

  public void GiveNewReward(GameSection section)
  {
    if (!_targets.ContainsKey(section))
    {
      // Sections with no option in _targets are ignored and get no badge.
      return;
    }
    _targets[section].GiveNewBadge();
  }

  public void EnableTouch(bool enable)
  {
    CanvasGrp.interactable = enable;
  }
}
