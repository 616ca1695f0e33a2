/*
 * Base class for the sliding panels of the coloring tools dialog, driven by a state machine with
 * Inactive, Closed, Opening, Open and Closing states. Open activates an inactive drawer and enters
 * Opening, whose hook HandleOpen starts a subclass animation that must end by calling Opened.
 * Close enters Closing, whose hook HandleClose must likewise end by calling Closed. Callbacks
 * passed to Open and Close are queued until the transition finishes, or run at once when no
 * transition starts. Closed destroys the module, returns to Inactive, broadcasts the drawer Type
 * and resets the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class ColoringDrawer : DialogModule
{
    /// <summary>
    /// Identifies this drawer in the ColoringDrawerClosed signal that Closed sends.
    /// </summary>
    public ColorDrawer Type;
    public RectTransform Frame;
    public EnumStates<DrawerState> _state;
    [HideInInspector]
    public RectTransform Anchor;

    public GameObject Obj { get { return Frame.gameObject; } }

    protected abstract void Reset(DialogController ctrl);
    protected abstract void HandleOpen();
    protected abstract void HandleClose();

    protected ColoringTools_Ctrl _myController;
    protected string _selectedId;
    private List<System.Action> _openedActions = new List<System.Action>();
    private List<System.Action> _closedActions = new List<System.Action>();

    private void SetStates()
    {
        _state = new EnumStates<DrawerState>("Drawer");
        _state.CreateStates(EnumUtils.GetEnumArray<DrawerState>());
        _state.GetState(DrawerState.Opening).OnEnter = HandleOpen;
        _state.GetState(DrawerState.Closing).OnEnter = HandleClose;
        _state.Begin(DrawerState.Inactive);
    }

    protected override void Initialize()
    {
        // The cast throws if the drawer sits under any other controller type; the state machine is
        // built before the subclass Reset runs.
        _myController = (ColoringTools_Ctrl)Parent;
        SetStates();
        Reset(_myController);
    }


    public override void Terminate()
    {

    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void SetAnchor(RectTransform anchor)
    {
        // Passing true as worldPositionStays keeps the frame at the same screen position while it
        // changes parent.
        Frame.SetParent(anchor, true);
    }

    public virtual void Deactivate()
    {
        // Unity's overloaded == also reports a destroyed object as null, so a call after
        // destruction returns early.
        if (gameObject == null)
            return;
        
        Parent.DestroyModule(this);
    }

    public virtual void Activate()
    {
    }

    public void Open(string selected, System.Action endAction = null)
    {
        _selectedId = selected;

        // A drawer that has finished closing is Inactive, so it is reactivated and passes through
        // Closed in this same call, then falls into the opening branch below.
        if (_state.Is(DrawerState.Inactive))
        {
            Activate();
            _state.SetState(DrawerState.Closed);
        }

        if (_state.Is(DrawerState.Closed))
        {
            _openedActions.Add(endAction);
            _state.SetState(DrawerState.Opening);
        }
        else
        {
            // The drawer is already Opening, Open or Closing, so no animation starts and the
            // callback runs now, even while the drawer is still animating.
            if (endAction != null)
                endAction();
        }
    }

    protected void Opened()
    {
        _state.SetState(DrawerState.Open);
        RunOpenedActions();
    }

    public void Close(System.Action endAction = null)
    {
        if (!_state.Is(DrawerState.Open))
        {
            // A Close during Opening is deferred: pending open callbacks are discarded and
            // replaced by a retry of Close, which Opened runs once the drawer is fully open.
            if (_state.Is(DrawerState.Opening))
            {
                _openedActions.Clear();
                _openedActions.Add(() =>
                {
                    Close(endAction);
                });
            }
            else if (_state.Is(DrawerState.Closing))
            {
                // A close already under way keeps only the newest callback and drops earlier ones.
                _closedActions.Clear();
                _closedActions.Add(endAction);
            }
            else
            {
                if (endAction != null)
                    endAction();
            }

            return;
        }

        _closedActions.Add(endAction);
        _state.SetState(DrawerState.Closing);
    }

    private void RunOpenedActions()
    {
        for (int i = 0; i < _openedActions.Count; i++)
        {
            // Null entries come from Open called without a callback and are skipped.
            if (_openedActions[i] != null)
                _openedActions[i]();
        }

        _openedActions.Clear();
    }
    
    private void RunClosedActions()
    {
        for (int i = 0; i < _closedActions.Count; i++)
        {
            if (_closedActions[i] != null)
                _closedActions[i]();
        }

        _closedActions.Clear();
    }

    protected void Closed()
    {
        // Order matters here: the module is destroyed and the state is set to Inactive before the
        // callbacks run, so a callback that calls Open again starts from Inactive and reactivates
        // the drawer.
        Deactivate();
        _state.SetState(DrawerState.Inactive);
        Signal.Send(SignalType.ColoringDrawerClosed, Type);
        
        Reset(_myController);
        RunClosedActions();
    }
}

public enum ColorDrawer
{
    None,
    Tools,
    Colors,
    Stickers,
    Templates,
    Effects,
    Patterns,
    Stamps,
}
