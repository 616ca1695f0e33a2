/*
 * A dialog that keeps a row of objective modules under ObjectivesRect. Load does nothing, so
 * objectives exist only after LoadObjectives(count) runs. That call first destroys any current
 * modules, then creates count new ones and numbers them in reverse. ResetObjectives and
 * CompleteObjective then update those modules by their Index. When the dialog terminates, the
 * modules are destroyed again.
 */
using UnityEngine;

public class ColorBots_Ctrl : DialogController {
    [Header("References:")]
    public CanvasGroup DialogGrp;
    public RectTransform ObjectivesRect;

    private ColorBotsObjective[] _objectives = null;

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
    }

    private void Unload() {
        // A null or empty array is skipped, so Unload can be called before any objectives were
        // loaded.
        if (_objectives != null && _objectives.Length > 0) {
            for (int i = 0; i < _objectives.Length; i++) {
                this.DestroyModule(_objectives[i]);
            }
        }
        _objectives = null;
    }

    public void LoadObjectives(int count) {
        this.Unload();

        // Unload has just set the array to null, so the array is rebuilt on every call.
        if (_objectives == null || _objectives.Length <= 0) {
            _objectives = new ColorBotsObjective[count];
            for (int i = 0; i < count; i++) {
                _objectives[i] = this.AddModule<ColorBotsObjective>("ColorBotsObjective_Module", ObjectivesRect.gameObject);
                // Indexes run backwards from creation order; with count 3, the modules created at
                // i=0,1,2 get Index 2,1,0.
                _objectives[i].Index = (count - 1) - i;
                _objectives[i].SetObjective();
            }
        }
    }

    public void ResetObjectives() {
        if (_objectives != null && _objectives.Length > 0) {
            for (int i = 0; i < _objectives.Length; i++) {
                _objectives[i].SetObjective();
            }
        }
    }

    public void CompleteObjective(int index) {
        // Expects LoadObjectives to have filled the array, and marks every module whose Index
        // matches.
        for (int i = 0; i < _objectives.Length; i++) {
            if (_objectives[i].Index == index) {
                _objectives[i].SetObjective(completed:true);
            }
        }
    }
    #endregion // End - Class Methods
}
