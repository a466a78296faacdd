// Stand-in for the Unity engine (UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimatorOverrideController,
// AnimatorControllerParameter, StateMachineBehaviour): the animator keeps its parameters and its current state; no clip is sampled,
// so nothing moves by root motion (deltaPosition stays zero and OnAnimatorMove is not sent).
// Controller assets are not part of the sources: the host or a test describes a controller in code (AddParameter, AddState,
// AddTransition); the animator then runs it frame by frame: a transition fires on its trigger (consumed) or bool, a state with a
// length returns to the default state when its time is up, and the states' StateMachineBehaviours hear OnStateEnter/OnStateExit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Every name ever hashed, so parameters set by hash can still report their names.
        static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

        readonly Dictionary<int, AnimatorControllerParameter> values = new Dictionary<int, AnimatorControllerParameter>();
        RuntimeAnimatorController controller;
        readonly Dictionary<Type, StateMachineBehaviour> behaviours = new Dictionary<Type, StateMachineBehaviour>();
        string currentState; // name of the state playing (null: none yet)
        float stateTime;

        RuntimeAnimatorController.State Current => currentState == null ? null : controller?.States.FirstOrDefault(s => s.name == currentState);

        public bool applyRootMotion { get; set; }

        // No clip is sampled, so the animation never displaces the object.
        public Vector3 deltaPosition => Vector3.zero;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                if (ReferenceEquals(controller, value)) return;
                ExitCurrent();
                controller = value;
                behaviours.Clear();
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                if (controller != null)
                    foreach (AnimatorControllerParameter declared in controller.Declared)
                        list.Add(values.TryGetValue(declared.nameHash, out AnimatorControllerParameter set) ? set.Copy() : declared.Copy());
                foreach (AnimatorControllerParameter set in values.Values)
                    if (!list.Any(p => p.nameHash == set.nameHash)) list.Add(set.Copy());
                return list.ToArray();
            }
        }

        // Unity hashes names with CRC32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = unchecked((int)~crc);
            lock (hashNames) hashNames[hash] = name;
            return hash;
        }

        AnimatorControllerParameter Param(int id, AnimatorControllerParameterType type)
        {
            if (!values.TryGetValue(id, out AnimatorControllerParameter p))
            {
                AnimatorControllerParameter declared = controller?.Declared.FirstOrDefault(d => d.nameHash == id);
                string name;
                lock (hashNames) hashNames.TryGetValue(id, out name);
                p = declared != null ? declared.Copy() : new AnimatorControllerParameter { name = name ?? id.ToString(), nameHash = id, type = type };
                values[id] = p;
            }
            return p;
        }

        AnimatorControllerParameter Find(int id)
        {
            if (values.TryGetValue(id, out AnimatorControllerParameter p)) return p;
            return controller?.Declared.FirstOrDefault(d => d.nameHash == id);
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Param(id, AnimatorControllerParameterType.Trigger).defaultBool = true;
        public void ResetTrigger(int id) => Param(id, AnimatorControllerParameterType.Trigger).defaultBool = false;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Param(id, AnimatorControllerParameterType.Bool).defaultBool = value;
        public bool GetBool(int id) => Find(id)?.defaultBool ?? false;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Param(id, AnimatorControllerParameterType.Float).defaultFloat = value;

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            if (controller == null) return null;
            foreach (RuntimeAnimatorController.State s in controller.States)
                foreach (Type t in s.behaviourTypes)
                    if (typeof(T).IsAssignableFrom(t)) return (T)Behaviour(t);
            return null;
        }

        // Each animator has its own instance of every behaviour of its controller, as in Unity.
        StateMachineBehaviour Behaviour(Type t)
        {
            if (!behaviours.TryGetValue(t, out StateMachineBehaviour b))
            {
                b = (StateMachineBehaviour)Activator.CreateInstance(t, true);
                behaviours[t] = b;
            }
            return b;
        }

        AnimatorStateInfo Info(RuntimeAnimatorController.State s) => new AnimatorStateInfo(s.hash, s.length, s.length > 0f ? stateTime / s.length : 0f);

        void Enter(RuntimeAnimatorController.State state)
        {
            currentState = state.name;
            stateTime = 0f;
            AnimatorStateInfo info = Info(state);
            foreach (Type t in state.behaviourTypes) Behaviour(t).OnStateEnter(this, info, 0);
        }

        void ExitCurrent()
        {
            RuntimeAnimatorController.State leaving = Current;
            currentState = null;
            if (leaving == null) return;
            AnimatorStateInfo info = Info(leaving);
            foreach (Type t in leaving.behaviourTypes) Behaviour(t).OnStateExit(this, info, 0);
        }

        // One animator step per frame while enabled.
        void Update()
        {
            if (controller == null || controller.States.Count == 0) return;
            RuntimeAnimatorController.State current = Current;
            if (current == null) { Enter(controller.States[0]); return; }

            foreach (RuntimeAnimatorController.Transition t in controller.Transitions)
            {
                if (t.from != null && t.from != current.name) continue;
                AnimatorControllerParameter p = Find(StringToHash(t.parameter));
                if (p == null || p.defaultBool != t.when) continue;
                RuntimeAnimatorController.State target = controller.States.FirstOrDefault(s => s.name == t.to);
                if (target == null) continue;
                bool trigger = p.type == AnimatorControllerParameterType.Trigger;
                if (!trigger && target == current) continue; // a held bool does not restart its own state
                if (trigger) p.defaultBool = false;
                ExitCurrent();
                Enter(target);
                return;
            }

            stateTime += Time.deltaTime;
            if (current.length > 0f && stateTime >= current.length && current != controller.States[0])
            {
                ExitCurrent();
                Enter(controller.States[0]);
            }
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int nameHash;
        readonly float stateLength;
        readonly float time;

        internal AnimatorStateInfo(int nameHash, float length, float normalizedTime)
        {
            this.nameHash = nameHash;
            stateLength = length;
            time = normalizedTime;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            public string name;
            public int hash;
            public float length;
            public Type[] behaviourTypes;
        }

        internal sealed class Transition
        {
            public string from;
            public string parameter;
            public bool when;
            public string to;
        }

        internal readonly List<AnimatorControllerParameter> Declared = new List<AnimatorControllerParameter>();
        internal readonly List<State> States = new List<State>();
        internal readonly List<Transition> Transitions = new List<Transition>();

        // ---- Describing a controller in code (not a Unity API: the host and tests stand in for the asset) ----
        public void AddParameter(string name, AnimatorControllerParameterType type)
            => Declared.Add(new AnimatorControllerParameter { name = name, nameHash = Animator.StringToHash(name), type = type });

        // The first state added is the default one. A state with a length > 0 returns to the default state when it has played.
        public void AddState(string name, float length, params Type[] behaviours)
            => States.Add(new State { name = name, hash = Animator.StringToHash(name), length = length, behaviourTypes = behaviours ?? new Type[0] });

        // From the state named `from` (null: any state) to `to` when the bool or trigger `parameter` equals `when`.
        public void AddTransition(string from, string parameter, string to, bool when = true)
            => Transitions.Add(new Transition { from = from, parameter = parameter, to = to, when = when });
    }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }
        public int nameHash { get; internal set; }
        public AnimatorControllerParameterType type { get; internal set; }
        internal bool defaultBool;
        internal float defaultFloat;

        internal AnimatorControllerParameter Copy() => (AnimatorControllerParameter)MemberwiseClone();
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
