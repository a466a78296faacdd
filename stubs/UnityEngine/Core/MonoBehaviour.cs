// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): the base of game scripts; coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        internal sealed class InvokeEntry
        {
            public string method;
            public float due;
            public float repeat; // < 0: once
        }

        public static void print(object message) => Debug.Log(message);

        // ---- Coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || gameObjectRef == null || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine co in coroutines.ToArray()) if (co.root == routine) co.Stop();
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray()) co.Stop();
        }

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => invokes.Add(new InvokeEntry { method = methodName, due = Time.time + Math.Max(0f, time), repeat = -1f });
        /// <summary>
        /// A repeatRate of zero or less gives a single call here, because RunInvokes only
        /// reschedules positive rates; Unity rejects such a rate with an exception.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => invokes.Add(new InvokeEntry { method = methodName, due = Time.time + Math.Max(0f, time), repeat = repeatRate });
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking() => invokes.Count > 0;
        public bool IsInvoking(string methodName) => invokes.Any(i => i.method == methodName);

        // Called by the runtime each frame: fires due invokes.
        internal void RunInvokes()
        {
            if (invokes.Count == 0) return;
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (destroyed) return;
                if (!invokes.Contains(e) || e.due > Time.time) continue;
                if (e.repeat > 0f) e.due += e.repeat;
                else invokes.Remove(e);
                Messages.Invoke(this, e.method, new object[0], out bool found);
                if (!found) Debug.LogError($"Trying to Invoke method: {GetType().Name}.{e.method} couldn't be called.");
            }
        }

        internal override void OnInactive() => StopAllCoroutines();

        internal override void Teardown()
        {
            base.Teardown();
            StopAllCoroutines();
            invokes.Clear();
        }
    }
}
