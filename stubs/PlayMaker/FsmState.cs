// Stand-in for PlayMaker (HutongGames.PlayMaker.FsmState): a named state holding its actions (run in order)
// and its transitions (event name -> next state name). Built in code through Fsm.AddState / Fsm.AddTransition.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmState
    {
        // Settable only so that Instantiate copies them into a cloned FSM.
        public string Name { get; private set; }
        public FsmStateAction[] Actions { get; private set; }

        internal Dictionary<string, string> Transitions = new Dictionary<string, string>();

        internal FsmState(string name, FsmStateAction[] actions)
        {
            Name = name;
            Actions = actions ?? new FsmStateAction[0];
        }

        public override string ToString() => Name;
    }
}
