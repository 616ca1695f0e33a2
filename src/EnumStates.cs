/*
 * Runs a finite state machine keyed by values of T, where each state carries optional enter,
 * update, fixed-update and exit callbacks plus per-target transition callbacks. States are created
 * first, then callbacks are attached, then Begin enters the initial state. Each transition runs
 * the old state's OnExit, then its link callback for the target, records LastState, and finally
 * runs the new state's OnEnter. Nothing here invokes OnUpdate or OnFixedUpdate.
 */
using System.Collections.Generic;
using UnityEngine;


public class EnumStates<T>
{
    public class State
    {
        private T name;
        public T Name
        {
            get { return name; }
        }

        public StateFunc OnEnter;
        public StateFunc OnUpdate;
        public StateFunc OnFixedUpdate;
        public StateFunc OnExit;

        private Dictionary<T, StateFunc> links = new Dictionary<T, StateFunc>();

        public State(T pName)
        {
            this.name = pName;
        }

        /// <summary>
        /// Rejects a null callback or a second link to the same target, logging instead of
        /// throwing.
        /// </summary>
        public void AddLinkTo(T toState, StateFunc logic)
        {
            if(logic == null || links.ContainsKey(toState))
            {
                Debug.Log("Add StateLink Error");
                return;
            }
            links.Add(toState, logic);
        }

        public void ProcessLinkTo(T next)
        {
            if (links.ContainsKey(next))
            {
                links[next]();
            }
        }
    }




    private Dictionary<T, State> stateList = new Dictionary<T, State>();

    public bool showDebugLog;
    public string Name;

    private State currentState;
    public T CurrentState
    {
        get { return currentState != null ? currentState.Name : default(T); }
    }


    private T lastState;
    public T LastState
    {
        get { return lastState; }
    }

    private bool hasBegun = false;

    public EnumStates(string name)
    {
        Name = name;
    }


    public void CreateStates(T[] states)
    {
        for(int i = 0; i < states.Length; i++)
        {
            CreateState(states[i]);
        }
    }


    /// <summary>
    /// Returns null for a duplicate key, so callers that chain on the result must handle that.
    /// </summary>
    public State CreateState(T state)
    {
        if(stateList.ContainsKey(state))
        {
            Debug.Log("Error creating State " + state + ": must have a unique name.");
            return null;
        }

        var s = new State(state);
        stateList.Add(state, s);
        return s;
    }


    public State GetState(T name)
    {
        // Throws KeyNotFoundException for a state that was never created.
        return stateList[name];
    }


    public bool Is(T state)
    {
        // Reads the current state directly, so call this only after Begin.
        return EqualityComparer<T>.Default.Equals(currentState.Name, state);
    }

    //  Call this after attaching functions to every state.
    public void Begin(T beginState)
    {
        hasBegun = true;
        SetState(beginState);
    }


    /// <summary>
    /// Before Begin this only warns and still changes state.
    /// </summary>
    public void SetState(T toState)
    {
        if (!hasBegun)
        {
            Debug.LogWarning(Name + ": You must call Begin() first.");
        }

        if (!stateList.ContainsKey(toState))
        {
            Debug.LogWarning("You are attempting to set an invalid state: " + toState);
            return;
        }

        SetStateInternal(toState);
    }


    private bool SetStateInternal(T nextState)
    {
        if (!stateList.ContainsKey(nextState))
        {
            Debug.LogWarning(Name + "State " + nextState + "not found.");
            return false;
        }

        // Setting the state that is already current still runs its OnExit and OnEnter.
        if (currentState != null)
        {
            if (currentState.OnExit != null)
                currentState.OnExit();

            currentState.ProcessLinkTo(nextState);

            lastState = currentState.Name;
        }

        currentState = stateList[nextState];

        nextState = default(T); 

        if (currentState != null && currentState.OnEnter != null)
            currentState.OnEnter();

        return true;
    }
}
