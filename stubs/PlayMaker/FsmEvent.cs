// Stand-in for PlayMaker (HutongGames.PlayMaker.FsmEvent): a named event. Events are global by name;
// an FSM follows the transition its active state (or its global transitions) holds for that name.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmEvent
    {
        static readonly Dictionary<string, FsmEvent> events = new Dictionary<string, FsmEvent>();

        /// <summary>Sent by the FSM when every action of the active state has finished.</summary>
        public static FsmEvent Finished => GetFsmEvent("FINISHED");

        public string Name { get; }

        FsmEvent(string name) { Name = name; }

        /// <summary>The event of that name (made on first use; the same instance afterwards).</summary>
        public static FsmEvent GetFsmEvent(string name)
        {
            lock (events)
            {
                if (!events.TryGetValue(name, out var e))
                {
                    e = new FsmEvent(name);
                    events[name] = e;
                }
                return e;
            }
        }

        public override string ToString() => Name;
    }
}
