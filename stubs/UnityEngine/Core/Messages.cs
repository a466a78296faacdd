// Stand-in for the Unity engine: Unity messages (Awake, Update, OnLevelWasLoaded, SendMessage targets...) found by name through reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        // Every instance method of that name on the type or its bases (private ones too, as Unity does), nearest first.
        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && !list.Any(o => SameSignature(o, m))) list.Add(m);
                found = list.ToArray();
                cache[(type, name)] = found;
                return found;
            }
        }

        static bool SameSignature(MethodInfo a, MethodInfo b)
            => a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));

        internal static bool Has(Type type, string name) => Find(type, name).Length > 0;

        // Picks the overload that fits the arguments: same count and assignable types, else none-parameter one.
        static MethodInfo Pick(MethodInfo[] methods, object[] args, out object[] callArgs)
        {
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length != args.Length) continue;
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                    ok = args[i] == null ? !ps[i].ParameterType.IsValueType : ps[i].ParameterType.IsInstanceOfType(args[i]);
                if (ok) { callArgs = args; return m; }
            }
            foreach (MethodInfo m in methods)
                if (m.GetParameters().Length == 0) { callArgs = new object[0]; return m; }
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && args.Length == 0)
                {
                    callArgs = new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
                    return m;
                }
            }
            callArgs = null;
            return null;
        }

        // Calls the method by name on the target; returns its result. found=false when there is no such method.
        internal static object Invoke(object target, string name, object[] args, out bool found)
        {
            MethodInfo m = Pick(Find(target.GetType(), name), args ?? new object[0], out object[] callArgs);
            found = m != null;
            if (m == null) return null;
            try
            {
                return m.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        // Sends a Unity message to one component; a message returning IEnumerator runs as a coroutine.
        internal static bool Send(Component target, string name, params object[] args)
        {
            object result = Invoke(target, name, args, out bool found);
            if (found && result is IEnumerator routine && target is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy)
                mb.StartCoroutine(routine);
            return found;
        }

        // SendMessage: every component of the object that has the method.
        internal static bool SendToObject(GameObject go, string name, object value)
        {
            bool received = false;
            object[] args = value == null ? new object[0] : new[] { value };
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed || !Has(c.GetType(), name)) continue;
                received = true;
                Send(c, name, args);
            }
            return received;
        }
    }
}
