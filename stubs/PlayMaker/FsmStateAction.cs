// Stand-in for PlayMaker (HutongGames.PlayMaker.FsmStateAction): the base of an action inside an FSM state.
// The runner (Fsm) calls Awake once when the FSM starts, OnEnter when the state is entered, OnUpdate each frame
// until the action calls Finish, and OnExit when the state is left. Reset is the editor's defaults hook: the
// runner never calls it.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        /// <summary>The FSM running this action.</summary>
        public Fsm Fsm { get; internal set; }

        /// <summary>The GameObject that owns the FSM.</summary>
        public GameObject Owner { get; internal set; }

        /// <summary>True once Finish was called during the current visit of the state.</summary>
        public bool Finished { get; internal set; }

        internal FsmState State { get; set; }
        internal bool Entered { get; set; }

        public virtual void Reset() { }

        public virtual void Awake() { }

        public virtual void OnEnter() { }

        public virtual void OnUpdate() { }

        public virtual void OnExit() { }

        /// <summary>Marks this action done; when every action of the state is done the FSM sends FINISHED.</summary>
        public void Finish()
        {
            Finished = true;
        }

        public void LogError(string text)
        {
            Debug.LogError(string.Format("{0} : {1} : {2} : {3}",
                Owner != null ? Owner.name : "(no owner)", State != null ? State.Name : "(no state)", GetType().Name, text));
        }
    }
}
