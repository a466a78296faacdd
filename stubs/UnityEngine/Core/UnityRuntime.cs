// Stand-in for the Unity engine's player loop (not a Unity API): the host and the tests drive frames through UnityRuntime.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityRuntime
    {
        static readonly List<Object> live = new List<Object>();
        static readonly HashSet<Object> liveSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Action> later = new List<Action>();
        static readonly object laterLock = new object();
        internal static bool inStep;

        // ---- Registry ----
        internal static void Register(Object o)
        {
            if (liveSet.Add(o)) live.Add(o);
        }
        internal static void Unregister(Object o)
        {
            if (liveSet.Remove(o)) live.Remove(o);
        }
        internal static Object[] LiveObjects() => live.Where(o => !o.destroyed).ToArray();
        internal static IEnumerable<GameObject> LiveGameObjects() => live.OfType<GameObject>().Where(g => !g.destroyed).ToArray();
        internal static Component[] LiveComponents() => live.OfType<Component>().Where(c => !c.destroyed).ToArray();

        internal static object CreateInstance(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        internal static void QueueDestroy(Object o) => destroyQueue.Add(o);
        internal static void AddCoroutine(Coroutine c) => coroutines.Add(c);
        internal static Coroutine[] CoroutinesWaitingOn(Coroutine c) => coroutines.Where(w => !w.done && ReferenceEquals(w.waitingOn, c)).ToArray();

        // ---- Driver ----
        public static void RunLater(Action action)
        {
            lock (laterLock) later.Add(action);
        }

        public static void Broadcast(string message, params object[] args)
        {
            foreach (Component c in LiveComponents())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                if (Messages.Has(c.GetType(), message)) Messages.Send(c, message, args ?? new object[0]);
            }
        }

        public static void RegisterScene(string sceneName, Action build) => SceneManager.Register(sceneName, build);

        public static void RunFrames(int count, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < count; i++) Step(deltaTime);
        }

        public static void Step(float deltaTime)
        {
            inStep = true;
            try
            {
                Time.Advance(deltaTime);
                SceneManager.ProcessPending();

                // Start for every running behaviour that has not started yet, before anything of
                // this frame reaches it (as in Unity, where server answers come in the Update phase).
                foreach (Component c in LiveComponents())
                    if (c is Behaviour b && !b.started && b.IsRunning)
                    {
                        b.started = true;
                        Messages.Send(b, "Start");
                    }

                Action[] actions;
                lock (laterLock) { actions = later.ToArray(); later.Clear(); }
                foreach (Action a in actions)
                {
                    try { a(); }
                    catch (Exception e) { Debug.LogException(e); }
                }

                // Runs once per Step whatever the deltaTime. Unity runs FixedUpdate zero or more
                // times per frame, paced by its fixed timestep.
                SendToRunning("FixedUpdate");
                SendToRunning("Update");

                // Coroutines waiting on the frame, time or a condition.
                foreach (Coroutine co in coroutines.ToArray())
                    if (co.Ready()) co.Advance();

                foreach (Component c in LiveComponents())
                    if (c is MonoBehaviour mb && !mb.destroyed) mb.RunInvokes();

                SendToRunning("LateUpdate");

                GUI.BeginPass();
                // Each running behaviour gets one OnGUI call per frame here. Unity calls OnGUI
                // several times per frame, once for each layout, repaint and input event.
                SendToRunning("OnGUI");
                GUI.EndPass();

                foreach (Coroutine co in coroutines.ToArray())
                    if (!co.done && co.atEndOfFrame) co.Advance();
                coroutines.RemoveAll(c => c.done);

                FlushDestroys();
            }
            finally { inStep = false; }
        }

        static void SendToRunning(string message)
        {
            foreach (Component c in LiveComponents())
            {
                if (!Messages.Has(c.GetType(), message)) continue;
                if (c.destroyed || !c.IsRunning) continue;
                if (c is Behaviour b && !b.started) continue;
                Messages.Send(c, message);
            }
        }

        internal static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch)
                    if (!o.destroyed) o.DestroyNow();
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in LiveGameObjects().ToArray())
                if (!go.destroyed && go.transform.parentTransform == null) go.DestroyNow();
            foreach (Object o in live.ToArray()) o.DestroyNow();
            live.Clear();
            liveSet.Clear();
            destroyQueue.Clear();
            coroutines.Clear();
            lock (laterLock) later.Clear();
            SceneManager.ResetAll();
            PlayerPrefs.ResetAll();
            Time.ResetAll();
            Input.ResetAll();
            GUI.BeginPass();
            GUI.EndPass();
            Application.ResetAll();
        }
    }
}
