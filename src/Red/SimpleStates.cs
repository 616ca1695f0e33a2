using System;
using System.Collections.Generic;
using UnityEngine;

namespace Red
{
    /// <summary>
    /// A small state machine of named states, each with optional enter and exit actions. Begin
    /// sets the first state; SetState leaves the current state (its OnExit) and enters the new one
    /// (its OnEnter), with CurrentState already changed when OnEnter runs.
    /// </summary>
    public class SimpleStates
    {
        public class State
        {
            public string Name { get; private set; }
            public Action OnEnter;
            public Action OnExit;

            public State(string name)
            {
                Name = name;
            }
        }

        private readonly string _name;
        private readonly Dictionary<string, State> _states = new Dictionary<string, State>();
        private State _current;

        public SimpleStates(string name)
        {
            _name = name;
        }

        /// <summary>Name of the current state; null before Begin.</summary>
        public string CurrentState
        {
            get { return _current != null ? _current.Name : null; }
        }

        public State CreateState(string name)
        {
            State state;
            if (!_states.TryGetValue(name, out state))
            {
                state = new State(name);
                _states.Add(name, state);
            }
            return state;
        }

        public State GetState(string name)
        {
            State state;
            _states.TryGetValue(name, out state);
            return state;
        }

        public bool Is(string name)
        {
            return _current != null && _current.Name == name;
        }

        /// <summary>
        /// Enters the first state; no exit action runs.
        /// </summary>
        public void Begin(string name)
        {
            _current = null;
            SetState(name);
        }

        public void SetState(string name)
        {
            State next = GetState(name);
            if (next == null)
            {
                Debug.LogError(_name + ": no state named " + name);
                return;
            }

            State previous = _current;
            if (previous != null && previous.OnExit != null)
            {
                previous.OnExit();
            }

            _current = next;
            if (next.OnEnter != null)
            {
                next.OnEnter();
            }
        }
    }
}
