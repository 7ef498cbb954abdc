// Stand-in for the project's copy of Gamelogic Extensions' StateMachine<TLabel>: labelled states
// whose start and stop handlers receive the (previous, next) labels.
using System;
using System.Collections.Generic;

namespace Gamelogic.Extensions
{
    /// <summary>
    /// A state machine over labels. Setting CurrentState runs the old state's onStop (while
    /// CurrentState still reads the old label), then the new state's onStart (CurrentState reads the
    /// new label); both get (previous label, next label). Update runs the current state's onUpdate.
    /// </summary>
    public class StateMachine<TLabel>
    {
        private readonly Dictionary<TLabel, State> _states = new Dictionary<TLabel, State>();
        private State _current;
        private TLabel _currentLabel;

        /// <summary>
        /// The current label; default(TLabel) before the first state is set.
        /// </summary>
        public TLabel CurrentState
        {
            get { return _currentLabel; }
            set { ChangeState(value); }
        }

        /// <summary>Adds a state; each handler may be null.</summary>
        public void AddState(TLabel label, Action<TLabel, TLabel> onStart = null, Action onUpdate = null, Action<TLabel, TLabel> onStop = null)
        {
            _states.Add(label, new State(onStart, onUpdate, onStop));
        }

        /// <summary>Runs the current state's onUpdate, if any.</summary>
        public void Update()
        {
            if (_current != null && _current.OnUpdate != null)
            {
                _current.OnUpdate();
            }
        }

        private void ChangeState(TLabel next)
        {
            State nextState;
            if (!_states.TryGetValue(next, out nextState))
            {
                throw new KeyNotFoundException("State " + next + " was not added to the state machine.");
            }

            TLabel previous = _currentLabel;
            if (_current != null && _current.OnStop != null)
            {
                _current.OnStop(previous, next);
            }

            _current = nextState;
            _currentLabel = next;
            if (nextState.OnStart != null)
            {
                nextState.OnStart(previous, next);
            }
        }

        private sealed class State
        {
            public readonly Action<TLabel, TLabel> OnStart;
            public readonly Action OnUpdate;
            public readonly Action<TLabel, TLabel> OnStop;

            public State(Action<TLabel, TLabel> onStart, Action onUpdate, Action<TLabel, TLabel> onStop)
            {
                OnStart = onStart;
                OnUpdate = onUpdate;
                OnStop = onStop;
            }
        }
    }
}
