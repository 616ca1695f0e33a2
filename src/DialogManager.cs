using System;
using System.Collections;
using System.Collections.Generic;
using GameTools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows, hides and removes dialogs. A dialog is loaded by its name: the prefab of that name
/// (Resources.Load&lt;GameObject&gt;(name)) is made once, under the canvas layer named at ShowAsync,
/// and its DialogController initialized; after that the same instance is shown and hidden until
/// it is removed. Canvas layers are CanvasControls found by their object's name under this
/// manager; a layer asked for that does not exist yet is made.
/// </summary>
public class DialogManager : ManagerBase
{
    private readonly Dictionary<string, DialogController> _dialogs = new Dictionary<string, DialogController>();
    private readonly Dictionary<string, CanvasControl> _canvases = new Dictionary<string, CanvasControl>();
    private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
    // Dialogs being loaded, so a second ShowAsync of the same name waits instead of loading twice.
    private readonly HashSet<string> _loading = new HashSet<string>();

    public override IEnumerator RunInitialization()
    {
        foreach (CanvasControl canvas in GetComponentsInChildren<CanvasControl>())
        {
            if (!_canvases.ContainsKey(canvas.gameObject.name))
            {
                _canvases.Add(canvas.gameObject.name, canvas);
            }
        }
        InitState = InitState.Initialized;
        yield break;
    }

    /// <summary>
    /// Forgets the loaded prefabs, so dialogs made from now on come from the current assets.
    /// Dialogs already made stay.
    /// </summary>
    public override IEnumerator Reset(Action<string> _finished = null)
    {
        _prefabs.Clear();
        yield return null;
        if (_finished != null)
        {
            _finished(string.Empty);
        }
    }

    #region Show / Hide / Remove

    /// <summary>
    /// Shows the dialog of that name on the given canvas layer, making it first if needed.
    /// setup runs before the dialog enters, onEntered when its enter transition is over (false
    /// when it could not be shown), onComplete once it is entering (with null when it could not be shown).
    /// </summary>
    public IEnumerator ShowAsync<T>(string dialogName, string canvas = "Standard", Action<T> setup = null, DialogTransitionDelegate onEntered = null, Action<T> onComplete = null) where T : DialogController
    {
        while (_loading.Contains(dialogName))
        {
            yield return null;
        }

        DialogController dialog = GetDialog<DialogController>(dialogName);
        if (dialog == null)
        {
            _loading.Add(dialogName);
            try
            {
                GameObject prefab = LoadPrefab(dialogName);
                // The prefab arrives a frame later, as an asynchronous load would.
                yield return null;
                dialog = Create(dialogName, prefab, canvas);
            }
            finally
            {
                _loading.Remove(dialogName);
            }
        }

        T ctrl = dialog as T;
        if (ctrl == null)
        {
            Debug.LogError("DialogManager: dialog " + dialogName + " could not be shown as " + typeof(T).Name);
            if (onEntered != null)
            {
                onEntered(false);
            }
            if (onComplete != null)
            {
                onComplete(null);
            }
            yield break;
        }

        if (!ctrl.gameObject.activeSelf)
        {
            ctrl.gameObject.SetActive(true);
        }

        if (setup != null)
        {
            setup(ctrl);
        }

        if (ctrl.IsEntered)
        {
            // Already on screen: nothing to play.
            if (onEntered != null)
            {
                onEntered(true);
            }
        }
        else
        {
            ctrl.Enter(success =>
            {
                if (onEntered != null)
                {
                    onEntered(success);
                }
            });
        }

        if (onComplete != null)
        {
            onComplete(ctrl);
        }
    }

    /// <summary>
    /// Plays the dialog's exit and then deactivates it; it can be shown again. onHidden gets
    /// false at once when there is no such dialog.
    /// </summary>
    public void Hide(string dialogName, DialogTransitionDelegate onHidden = null)
    {
        DialogController dialog = GetDialog<DialogController>(dialogName);
        if (dialog == null || !dialog.gameObject.activeSelf)
        {
            if (onHidden != null)
            {
                onHidden(dialog != null);
            }
            return;
        }

        dialog.Exit(success =>
        {
            if (dialog != null)
            {
                dialog.gameObject.SetActive(false);
            }
            if (onHidden != null)
            {
                onHidden(success);
            }
        });
    }

    /// <summary>
    /// Plays the dialog's exit (if it has entered), then terminates and destroys it. onRemoved gets
    /// false at once when there is no such dialog.
    /// </summary>
    public void Remove(string dialogName, DialogTransitionDelegate onRemoved = null)
    {
        DialogController dialog = GetDialog<DialogController>(dialogName);
        if (dialog == null)
        {
            if (onRemoved != null)
            {
                onRemoved(false);
            }
            return;
        }

        // Taken out at once, so a new ShowAsync of the name makes a fresh one.
        Forget(dialogName, dialog);

        // Hidden, or neither entered nor exiting (a controller that does not report its transitions never
        // enters): there is no exit to wait for.
        if (!dialog.gameObject.activeSelf || !dialog.IsEntered && !dialog.IsExiting)
        {
            TerminateAndDestroy(dialog);
            if (onRemoved != null)
            {
                onRemoved(true);
            }
            return;
        }

        dialog.Exit(success =>
        {
            TerminateAndDestroy(dialog);
            if (onRemoved != null)
            {
                onRemoved(success);
            }
        });
    }

    #endregion

    #region Lookup

    /// <summary>
    /// The dialog of that name if it has been made (shown or hidden) and is a T; otherwise null.
    /// </summary>
    public T GetDialog<T>(string dialogName) where T : DialogController
    {
        DialogController dialog;
        if (_dialogs.TryGetValue(dialogName, out dialog))
        {
            if (dialog == null)
            {
                // Destroyed from outside.
                _dialogs.Remove(dialogName);
                return null;
            }
            return dialog as T;
        }
        return null;
    }

    public DialogController GetDialog(string dialogName)
    {
        return GetDialog<DialogController>(dialogName);
    }

    /// <summary>
    /// The dialog of that name if it is on screen and not on its way out; otherwise null.
    /// </summary>
    public T GetActiveDialog<T>(string dialogName) where T : DialogController
    {
        T dialog = GetDialog<T>(dialogName);
        if (dialog != null && dialog.gameObject.activeInHierarchy && !dialog.IsExiting)
        {
            return dialog;
        }
        return null;
    }

    public CanvasControl GetCanvasControl(string canvasName)
    {
        CanvasControl control;
        if (_canvases.TryGetValue(canvasName, out control) && control != null)
        {
            return control;
        }

        GameObject go = new GameObject(canvasName);
        go.transform.SetParent(transform, false);
        control = go.AddComponent<CanvasControl>();
        control.MyCanvas = go.AddComponent<Canvas>();
        go.AddComponent<CanvasScaler>();
        _canvases[canvasName] = control;
        return control;
    }

    /// <summary>The Canvas of the layer of that name.</summary>
    public Canvas GetCanvasType(string canvasName)
    {
        return GetCanvasControl(canvasName).MyCanvas;
    }

    /// <summary>
    /// Turns on or off the aspect-ratio fitters of every canvas layer, which keep the content at
    /// its design aspect inside a screen of another shape.
    /// </summary>
    public void EnableCanvasAspectRatioForceFitting(bool value)
    {
        foreach (CanvasControl control in _canvases.Values)
        {
            if (control == null)
            {
                continue;
            }
            foreach (AspectRatioFitter fitter in control.GetComponentsInChildren<AspectRatioFitter>())
            {
                fitter.enabled = value;
            }
        }
    }

    #endregion

    private GameObject LoadPrefab(string dialogName)
    {
        GameObject prefab;
        if (!_prefabs.TryGetValue(dialogName, out prefab) || prefab == null)
        {
            prefab = Resources.Load<GameObject>(dialogName);
            if (prefab != null)
            {
                _prefabs[dialogName] = prefab;
            }
        }
        return prefab;
    }

    private DialogController Create(string dialogName, GameObject prefab, string canvas)
    {
        if (prefab == null)
        {
            Debug.LogError("DialogManager: no dialog prefab named " + dialogName);
            return null;
        }

        CanvasControl control = GetCanvasControl(canvas);
        GameObject instance = Instantiate(prefab, control.transform);
        instance.name = dialogName;

        DialogController dialog = instance.GetComponent<DialogController>();
        if (dialog == null)
        {
            Debug.LogError("DialogManager: dialog prefab " + dialogName + " has no DialogController");
            Destroy(instance);
            return null;
        }

        dialog.Canvas = canvas;
        _dialogs[dialogName] = dialog;
        control.Dialogs[dialogName] = dialog;

        bool initialized;
        try
        {
            initialized = dialog.Initialize(dialogName);
        }
        catch (Exception e)
        {
            // A controller that throws while setting up has failed to initialize, like one that says so.
            Debug.LogException(e);
            initialized = false;
        }
        if (!initialized)
        {
            Debug.LogError("DialogManager: dialog " + dialogName + " failed to initialize");
            Forget(dialogName, dialog);
            TerminateAndDestroy(dialog);
            return null;
        }
        return dialog;
    }

    private void Forget(string dialogName, DialogController dialog)
    {
        _dialogs.Remove(dialogName);
        CanvasControl control = GetCanvasControl(dialog.Canvas ?? "Standard");
        control.Dialogs.Remove(dialogName);
    }

    private void TerminateAndDestroy(DialogController dialog)
    {
        if (dialog == null)
        {
            return;
        }
        dialog.Terminate();
        Destroy(dialog.gameObject);
    }
}
