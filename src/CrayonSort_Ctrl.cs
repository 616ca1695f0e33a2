/*
 * A dialog that builds one objective module per objective of the current CrayonSortLocation under
 * ObjectivesRect. The modules are indexed in reverse creation order. ResetObjectives clears them
 * all, and CompleteObjective marks the ones with a matching Index. When the dialog terminates, the
 * modules are destroyed.
 */
using UnityEngine;

public class CrayonSort_Ctrl : DialogController {
    [Header("References:")]
    public CanvasGroup DialogGrp;

    public RectTransform ObjectivesRect;

    private CrayonSortObjective[] _objectives = null;

    // =========================================================
    #region Implemented Methods:
    protected override bool OnInitialize() {
        this.Load();
        return true;
    }

    protected override void OnTerminate() {
        this.Unload();
    }

    protected override void OnEnter() {
        Entered();
    }

    protected override void OnExit() {
        Exited();
    }
    #endregion // End - Implemented Methods

    // =========================================================
    #region Class Methods:
    private void Load() {
        CrayonSortLocation location = Managers.LocationManager.GetCurrentLocation<CrayonSortLocation>();
        // If the current location is not a CrayonSortLocation, the array stays null and no modules
        // are made.
        if (location != null) {
            if (_objectives == null || _objectives.Length <= 0) {
                _objectives = new CrayonSortObjective[location.ObjectiveCount];
                for (int i = 0; i < location.ObjectiveCount; i++) {
                    _objectives[i] = this.AddModule<CrayonSortObjective>("CrayonSortObjective_Module", ObjectivesRect.gameObject);
                    // With ObjectiveCount 3, the modules created at i=0,1,2 get Index 2,1,0; no
                    // SetObjective call is made here, so each module starts in its prefab state.
                    _objectives[i].Index = (location.ObjectiveCount - 1) - i;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when Load made no objectives.
    /// </summary>
    private void Unload() {
        if (_objectives == null) {
            return;
        }
        for (int i = 0; i < _objectives.Length; i++) {
            this.DestroyModule(_objectives[i]);
        }
        _objectives = null;
    }

    public void ResetObjectives() {
        // Expects Load to have created the array, and sets every objective back to not completed.
        for (int i = 0; i < _objectives.Length; i++) {
            _objectives[i].SetObjective(false);
        }
    }

    public void CompleteObjective(int index) {
        // Marks every module whose Index equals the argument; other modules keep their state.
        for (int i = 0; i < _objectives.Length; i++) {
            if (_objectives[i].Index == index) {
                _objectives[i].SetObjective(completed:true);
            }
        }
    }
    #endregion // End - Class Methods
}
