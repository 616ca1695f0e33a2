/*
 * A dialog that shows one objective module per objective of the current ColorPopLocation. On
 * initialize it reads the objective count from that location, builds the modules under
 * ObjectivesRect and numbers them in reverse order. ResetObjectives clears every objective, and
 * CompleteObjective marks the ones with a given Index. When the dialog terminates, the modules are
 * destroyed.
 */
using UnityEngine;

public class ColorPop_Ctrl : DialogController {
    [Header("References:")]
    public CanvasGroup DialogGrp;

    public RectTransform ObjectivesRect;
    public ColorPopContainer LeftContainer;
    public ColorPopContainer RightContainer;
    
    private ColorPopObjective[] _objectives = null;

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
        ColorPopLocation colorPop = Managers.LocationManager.GetCurrentLocation<ColorPopLocation>();
        // If the current location is not a ColorPopLocation, no objectives are built and the array
        // stays null.
        if (colorPop != null) {
            // Modules are built only when none exist yet, so an already populated array is kept.
            if (_objectives == null || _objectives.Length <= 0) {
                _objectives = new ColorPopObjective[colorPop.ObjectiveCount];
                for (int i = 0; i < colorPop.ObjectiveCount; i++) {
                    _objectives[i] = this.AddModule<ColorPopObjective>("ColorPopObjective_Module", ObjectivesRect.gameObject);
                    // Indexes reverse creation order; with ObjectiveCount 4, the first created
                    // module gets Index 3 and the last gets 0.
                    _objectives[i].Index = (colorPop.ObjectiveCount - 1) - i;
                    _objectives[i].Setup();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when Load created no objectives.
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

    /// <summary>
    /// Expects Load to have built the array, and clears every objective to not completed.
    /// </summary>
    public void ResetObjectives() {
        for (int i = 0; i < _objectives.Length; i++) {
            _objectives[i].SetObjective(false);
        }
    }

    public void CompleteObjective(int index) {
        // Every module whose Index equals the argument is marked completed; an unmatched index
        // changes nothing.
        for (int i = 0; i < _objectives.Length; i++) {
            if (_objectives[i].Index == index) {
                _objectives[i].SetObjective(completed: true);
            }
            
        }
    }
    #endregion // End - Class Methods
}
