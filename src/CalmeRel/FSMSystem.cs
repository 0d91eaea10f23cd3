/*
 * Drives an owner through int-keyed states. AddState registers each state and links it back to
 * this system, and Initialize stores the owner and enters the first state. ChangeState exits the
 * current state before entering the next, and Update runs the current state's Execute. Update does
 * nothing until Initialize has made a state current.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeRel
{
    /// <summary>
    /// Finite state machine: states are kept by the id given to AddState.
    /// </summary>
    public class FSMSystem<T>
    {
        // No state entered yet.
        private const int NoStateID = -1;

        private Dictionary<int, FSMState<T>> _states = new Dictionary<int, FSMState<T>>();
        private FSMState<T> _currentState;
        private int _currentStateID = NoStateID;
        private T _owner;

        public int CurrentStateID { get { return _currentStateID; } }

        public bool ShowDebugLog { get; set; }

        public void AddState(int stateID, FSMState<T> state)
        {
            state.OwnerSystem = this;
            // Adding under an id already in use replaces the earlier state.
            _states[stateID] = state;
        }

        public void Initialize(T owner, int initialStateID)
        {
            _owner = owner;
            // The state that was current is dropped without its Exit being called.
            _currentState = null;
            _currentStateID = NoStateID;
            ChangeState(initialStateID);
        }

        public void ChangeState(int stateID, float value1 = 0f, float value2 = 0f)
        {
            FSMState<T> nextState;
            if (!_states.TryGetValue(stateID, out nextState))
            {
                Debug.LogError("[FSMSystem]Unknown state - " + stateID);
                // An unknown id leaves the current state running and calls neither Exit nor Enter.
                return;
            }

            if (ShowDebugLog)
            {
                Debug.Log(string.Format("[FSMSystem<{0}>]{1} -> {2}", typeof(T).Name, _currentStateID, stateID));
            }

            if (_currentState != null)
            {
                // Changing to the id that is already current still runs Exit and then Enter on
                // that same state.
                _currentState.Exit(_owner);
            }

            _currentState = nextState;
            _currentStateID = stateID;

            // The states read their values in Enter.
            nextState.Value1 = value1;
            nextState.Value2 = value2;
            nextState.Enter(_owner);
        }

        public void Update()
        {
            if (_currentState != null)
            {
                _currentState.Execute(_owner);
            }
        }
    }
}
