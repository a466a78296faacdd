// Stand-in for PlayMaker (HutongGames.PlayMaker.Fsm): a plain finite state machine runner.
// States hold actions and event transitions and are built in code (FSM assets are not read):
//   var fsm = go.AddComponent<PlayMakerFSM>().Fsm;
//   fsm.AddState("Wait", new TORBENIAWaitAction { WaitTime = 2f });
//   fsm.AddState("End", new AndyEndJob());
//   fsm.AddTransition("Wait", "FINISHED", "End");
//   fsm.AddGlobalTransition("Cleanup", "End");             // taken from whichever state is active
//   var wait = fsm.AddVariable(new FsmFloat("WAITTIME") { Value = 30f });
// The first state added is the start state unless StartState names another. PlayMakerFSM starts the FSM on
// its Start and runs Update each frame. Start: every action's Awake once, then the start state is entered.
// Entering a state: OnEnter of each action in order. Each frame: OnUpdate of each action not yet finished.
// When all actions of the state have finished, FINISHED is sent once. Event(e) follows the active state's
// transition for e (else the global one; else the event is ignored): OnExit of the actions that were entered,
// then the next state is entered. An event sent from an action's OnEnter/OnUpdate switches at once and the
// rest of the old state's actions are skipped; events sent while a state is exiting are ignored.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        /// <summary>Most state switches allowed inside one another (an FSM whose states all finish at once loops).</summary>
        const int MaxLoopCount = 1000;

        // Not readonly: Instantiate copies them into the clone's FSM.
        PlayMakerFSM component;
        List<FsmState> states = new List<FsmState>();
        Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
        List<NamedVariable> variables = new List<NamedVariable>();

        FsmState activeState;
        bool running;
        bool exiting;
        bool finishedSent;
        int entryCount;     // moves on every state entry and on Stop, so a loop over actions sees it left
        int switchDepth;

        internal bool Initialized { get; private set; }

        internal Fsm(PlayMakerFSM component)
        {
            this.component = component;
        }

        /// <summary>The GameObject that owns this FSM.</summary>
        internal GameObject GameObject => component != null ? component.gameObject : null;

        /// <summary>The state Start enters (the first state added unless set).</summary>
        public string StartState { get; set; }

        /// <summary>The active state's name; empty when the FSM is not running.</summary>
        public string ActiveStateName => activeState != null ? activeState.Name : string.Empty;

        /// <summary>The last raycast hit an action stored on the FSM.</summary>
        public RaycastHit RaycastHitInfo { get; set; }

        #region Building

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A state needs a name.", nameof(name));
            if (FindState(name) != null) throw new ArgumentException("The FSM already has a state named " + name + ".", nameof(name));

            var state = new FsmState(name, actions);
            states.Add(state);
            if (StartState == null)
            {
                StartState = name;
            }

            foreach (var action in state.Actions)
            {
                Attach(action, state);
            }
            if (Initialized)
            {
                foreach (var action in state.Actions)
                {
                    action.Awake();
                }
            }
            return state;
        }

        /// <summary>In state fromState, the event eventName leads to state toState.</summary>
        public void AddTransition(string fromState, string eventName, string toState)
        {
            var from = FindState(fromState);
            if (from == null) throw new ArgumentException("No state named " + fromState + ".", nameof(fromState));
            if (FindState(toState) == null) throw new ArgumentException("No state named " + toState + ".", nameof(toState));
            from.Transitions[eventName] = toState;
        }

        /// <summary>From any state, the event eventName leads to state toState.</summary>
        public void AddGlobalTransition(string eventName, string toState)
        {
            if (FindState(toState) == null) throw new ArgumentException("No state named " + toState + ".", nameof(toState));
            globalTransitions[eventName] = toState;
        }

        /// <summary>Adds a named variable; actions holding the same instance share its value.</summary>
        public T AddVariable<T>(T variable) where T : NamedVariable
        {
            if (variable == null) throw new ArgumentNullException(nameof(variable));
            variables.Add(variable);
            return variable;
        }

        #endregion

        #region Lookups

        /// <summary>The float variable of that name, or null when the FSM has none.</summary>
        public FsmFloat GetFsmFloat(string name)
        {
            foreach (var variable in variables)
            {
                if (variable is FsmFloat f && f.Name == name)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>The owner's GameObject for UseOwner (and for an unset field), else the specified one.</summary>
        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null || ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return GameObject;
            }
            return ownerDefault.GameObject != null ? ownerDefault.GameObject.Value : null;
        }

        FsmState FindState(string name)
        {
            foreach (var state in states)
            {
                if (state.Name == name)
                {
                    return state;
                }
            }
            return null;
        }

        #endregion

        #region Running

        /// <summary>Enters StartState (after waking every action the first time). Does nothing while running.</summary>
        public void Start()
        {
            // An FSM without states (a component nobody filled in) simply does nothing.
            if (running || states.Count == 0)
            {
                return;
            }

            if (!Initialized)
            {
                Initialized = true;
                foreach (var state in states)
                {
                    foreach (var action in state.Actions)
                    {
                        Attach(action, state);
                        action.Awake();
                    }
                }
            }

            var start = FindState(StartState);
            if (start == null)
            {
                Debug.LogError(string.Format("{0} : FSM has no start state named '{1}'.", OwnerName, StartState));
                return;
            }

            running = true;
            SwitchState(start);
        }

        /// <summary>Back to not started, as a freshly loaded FSM (a copy made by Instantiate starts afresh).</summary>
        internal void Rewind()
        {
            activeState = null;
            running = exiting = finishedSent = false;
            switchDepth = 0;
            Initialized = false;
            foreach (var state in states)
            {
                foreach (var action in state.Actions)
                {
                    action.Entered = action.Finished = false;
                }
            }
        }

        /// <summary>Leaves the active state (OnExit of its entered actions); the FSM then ignores events until Start.</summary>
        public void Stop()
        {
            if (!running)
            {
                return;
            }

            ExitActiveState();
            activeState = null;
            running = false;
            entryCount++;
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
            {
                Event(fsmEvent.Name);
            }
        }

        public void Event(string eventName)
        {
            if (!running || exiting || activeState == null || string.IsNullOrEmpty(eventName))
            {
                return;
            }

            string target;
            if (!activeState.Transitions.TryGetValue(eventName, out target) && !globalTransitions.TryGetValue(eventName, out target))
            {
                return;
            }
            SwitchState(FindState(target));
        }

        /// <summary>One frame: OnUpdate of the active state's unfinished actions, then FINISHED if all are done.</summary>
        internal void Update()
        {
            if (!running || activeState == null)
            {
                return;
            }

            int entry = entryCount;
            foreach (var action in activeState.Actions)
            {
                if (!action.Finished)
                {
                    action.OnUpdate();
                    if (entry != entryCount)
                    {
                        return;
                    }
                }
            }
            SendFinishedIfDone();
        }

        void SwitchState(FsmState next)
        {
            if (switchDepth >= MaxLoopCount)
            {
                Debug.LogError(string.Format("{0} : FSM switched states {1} times at once; stopped entering '{2}' (loop?).", OwnerName, MaxLoopCount, next.Name));
                return;
            }

            switchDepth++;
            try
            {
                ExitActiveState();
                EnterState(next);
            }
            finally
            {
                switchDepth--;
            }
        }

        void ExitActiveState()
        {
            if (activeState == null)
            {
                return;
            }

            exiting = true;
            try
            {
                foreach (var action in activeState.Actions)
                {
                    if (action.Entered)
                    {
                        action.Entered = false;
                        action.OnExit();
                    }
                }
            }
            finally
            {
                exiting = false;
            }
        }

        void EnterState(FsmState state)
        {
            activeState = state;
            finishedSent = false;
            int entry = ++entryCount;

            foreach (var action in state.Actions)
            {
                action.Finished = false;
                action.Entered = false;
            }
            foreach (var action in state.Actions)
            {
                action.Entered = true;
                action.OnEnter();
                if (entry != entryCount)
                {
                    return;
                }
            }
            SendFinishedIfDone();
        }

        void SendFinishedIfDone()
        {
            if (finishedSent)
            {
                return;
            }
            foreach (var action in activeState.Actions)
            {
                if (!action.Finished)
                {
                    return;
                }
            }
            finishedSent = true;
            Event(FsmEvent.Finished);
        }

        void Attach(FsmStateAction action, FsmState state)
        {
            if (action == null) throw new ArgumentNullException(nameof(action), "State " + state.Name + " holds a null action.");
            action.Fsm = this;
            action.State = state;
            action.Owner = GameObject;
        }

        string OwnerName => GameObject != null ? GameObject.name : "(no owner)";

        #endregion
    }
}
