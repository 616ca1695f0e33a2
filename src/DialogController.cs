using System;
using System.Collections.Generic;
using Red;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every dialog's controller (the *_Ctrl on a dialog's root object). DialogManager drives
/// it: Initialize once after the dialog is made, Enter when it is shown, Exit when it is hidden or
/// removed, Terminate before it is destroyed. A subclass plays its transition in OnEnter/OnExit and
/// calls Entered()/Exited() when the transition is over; the manager's callbacks wait for that.
/// </summary>
public abstract class DialogController : MonoBehaviour
{
    /// <summary>Name of the canvas layer the dialog is shown on ("Standard", "Dialog", ...).</summary>
    public string Canvas;

    private readonly List<DialogModule> _modules = new List<DialogModule>();
    private Action<bool> _onEntered;
    private Action<bool> _onExited;

    /// <summary>The dialog's name, as DialogManager knows it.</summary>
    public string Name { get; private set; }

    /// <summary>True from Entered() until the dialog starts to exit.</summary>
    public bool IsEntered { get; private set; }

    /// <summary>True from Exit until Exited().</summary>
    public bool IsExiting { get; private set; }

    /// <summary>The manager that shows this dialog.</summary>
    protected DialogManager DialogManager
    {
        get { return Managers.DialogManager; }
    }

    #region Driven by DialogManager

    /// <summary>
    /// Called once, after the dialog is made and before it is first shown. False means the
    /// dialog could not set itself up.
    /// </summary>
    public virtual bool Initialize(string name)
    {
        Name = name;
        return OnInitialize();
    }

    internal void Enter(Action<bool> onEntered)
    {
        // Already entering (a second show before the first has entered): wait for that transition.
        if (_onEntered != null) { _onEntered += onEntered; return; }
        IsExiting = false;
        _onExited = null;
        _onEntered = onEntered;
        OnEnter();
    }

    internal void Exit(Action<bool> onExited)
    {
        // Already exiting (a second hide or remove before the first has exited): wait for that transition.
        if (IsExiting) { _onExited += onExited; return; }
        IsEntered = false;
        IsExiting = true;
        _onExited = onExited;
        CancelEnter();
        OnExit();
    }

    internal void Terminate()
    {
        CancelEnter();
        DestroyAllModules();
        OnTerminate();
    }

    /// <summary>The callers still waiting for the enter get false: the dialog leaves before it entered.</summary>
    private void CancelEnter()
    {
        Action<bool> callback = _onEntered;
        _onEntered = null;
        if (callback != null)
        {
            callback(false);
        }
    }

    #endregion

    #region Subclass contract

    protected abstract bool OnInitialize();
    protected abstract void OnEnter();
    protected abstract void OnExit();
    protected abstract void OnTerminate();

    /// <summary>
    /// The enter transition is over.
    /// </summary>
    protected void Entered()
    {
        IsEntered = true;
        Action<bool> callback = _onEntered;
        _onEntered = null;
        if (callback != null)
        {
            callback(true);
        }
    }

    /// <summary>
    /// The exit transition is over.
    /// </summary>
    protected void Exited()
    {
        IsEntered = false;
        IsExiting = false;
        Action<bool> callback = _onExited;
        _onExited = null;
        if (callback != null)
        {
            callback(true);
        }
    }

    /// <summary>
    /// Called by a module of this dialog when it is picked.
    /// </summary>
    public virtual void SelectModule(DialogModule module)
    {
        Debug.Log(Name + ": module " + (module != null ? module.name : "none") + " selected");
    }

    #endregion

    #region Modules

    /// <summary>
    /// Makes a module from the prefab of that name (Resources), under parent at the given
    /// anchored position, and initializes it. Null if there is no such prefab or it has no T.
    /// </summary>
    public T AddModule<T>(string name, GameObject parent, Vector2 position = default(Vector2)) where T : DialogModule
    {
        GameObject prefab = Resources.Load<GameObject>(name);
        if (prefab == null)
        {
            Debug.LogError(Name + ": no module prefab named " + name);
            return null;
        }

        GameObject instance = Instantiate(prefab, parent != null ? parent.transform : transform);
        T module = instance.GetComponent<T>();
        if (module == null)
        {
            Debug.LogError(Name + ": module prefab " + name + " has no " + typeof(T).Name);
            Destroy(instance);
            return null;
        }

        _modules.Add(module);
        module.InitializeBase(name, this, position);
        return module;
    }

    public void DestroyModule(DialogModule module)
    {
        if (module == null)
        {
            return;
        }
        _modules.Remove(module);
        module.TerminateBase();
    }

    public void DestroyAllModules()
    {
        DialogModule[] modules = _modules.ToArray();
        _modules.Clear();
        foreach (DialogModule module in modules)
        {
            if (module != null)
            {
                module.TerminateBase();
            }
        }
    }

    #endregion

    #region Transitions

    /// <summary>
    /// Moves a part of the dialog by delta at once: a UI element by its anchored position, any
    /// other object by its local position.
    /// </summary>
    protected void MoveBy(GameObject target, Vector3 delta)
    {
        RectTransform rect = target.transform as RectTransform;
        if (rect != null)
        {
            rect.anchoredPosition = rect.anchoredPosition + new Vector2(delta.x, delta.y);
        }
        else
        {
            target.transform.localPosition += delta;
        }
    }

    protected void SlideUp(GameObject target, float distance, float time, Action onComplete = null, float delay = 0f, EaseType easeType = EaseType.EaseOutQuad)
    {
        Slide(target, new Vector3(0f, distance, 0f), time, onComplete, delay, easeType);
    }

    protected void SlideDown(GameObject target, float distance, float time, Action onComplete = null, float delay = 0f, EaseType easeType = EaseType.EaseOutQuad)
    {
        Slide(target, new Vector3(0f, -distance, 0f), time, onComplete, delay, easeType);
    }

    protected void SlideLeft(GameObject target, float distance, float time, Action onComplete = null, float delay = 0f, EaseType easeType = EaseType.EaseOutQuad)
    {
        Slide(target, new Vector3(-distance, 0f, 0f), time, onComplete, delay, easeType);
    }

    protected void SlideRight(GameObject target, float distance, float time, Action onComplete = null, float delay = 0f, EaseType easeType = EaseType.EaseOutQuad)
    {
        Slide(target, new Vector3(distance, 0f, 0f), time, onComplete, delay, easeType);
    }

    /// <summary>
    /// Fades every graphic under target from one alpha to another.
    /// </summary>
    protected void FadeContents(GameObject target, float from, float to, float time, Action onComplete = null, float delay = 0f, EaseType easeType = EaseType.Linear)
    {
        Graphic[] graphics = target.GetComponentsInChildren<Graphic>();
        SetAlpha(graphics, from);
        RedTween.StepFunction(value => SetAlpha(graphics, from + (to - from) * value), time, easeType, onComplete, delay);
    }

    private void Slide(GameObject target, Vector3 delta, float time, Action onComplete, float delay, EaseType easeType)
    {
        RectTransform rect = target.transform as RectTransform;
        if (rect != null)
        {
            RedTween.UIMoveBy(rect, delta, time, easeType, onComplete, delay);
        }
        else
        {
            RedTween.LocalMoveBy(target, delta, time, easeType, onComplete, delay);
        }
    }

    private static void SetAlpha(Graphic[] graphics, float alpha)
    {
        foreach (Graphic graphic in graphics)
        {
            if (graphic != null)
            {
                Color color = graphic.color;
                color.a = alpha;
                graphic.color = color;
            }
        }
    }

    #endregion
}
