// Stand-in for the Unity engine (UnityEngine.Coroutine and the yield instructions): coroutines stepped by UnityRuntime each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;  // what the coroutine waits for (null: next frame)
        float resumeAt;             // for WaitForSeconds (scaled game time)
        internal bool atEndOfFrame;
        internal int lastFrame = -1; // frame in which it last yielded; resumes on a later frame

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            UnityRuntime.AddCoroutine(this);
        }

        internal void Stop()
        {
            done = true;
            owner?.coroutines.Remove(this);
        }

        // Finished by itself: a coroutine waiting on it goes on in the same frame, as in Unity.
        void Finish()
        {
            Stop();
            foreach (Coroutine w in UnityRuntime.CoroutinesWaitingOn(this)) w.Advance();
        }

        // Whether the coroutine may continue now (frame phase; end-of-frame ones are handled apart).
        internal bool Ready()
        {
            if (done || atEndOfFrame || lastFrame >= Time.frameCount) return false;
            switch (waitingOn)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case Coroutine c: return c.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs the coroutine until its next yield that has to wait.
        internal void Advance()
        {
            atEndOfFrame = false;
            waitingOn = null;
            while (!done)
            {
                if (owner != null && !Object.IsAlive(owner)) { Stop(); return; }
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, owner);
                    Stop();
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object current = top.Current;
                lastFrame = Time.frameCount;
                switch (current)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        waitingOn = w; resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _:
                        atEndOfFrame = true; return;
                    case Coroutine c:
                        if (c.done) continue;
                        waitingOn = c; return;
                    case CustomYieldInstruction cy:
                        if (!cy.keepWaiting) continue;
                        waitingOn = cy; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        waitingOn = op; return;
                    case IEnumerator nested:
                        stack.Push(nested); continue;
                    default:
                        return; // any other value: wait one frame
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // A yield that holds the coroutine while keepWaiting is true (checked each frame).
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // A background operation (a scene load) that a coroutine can wait on.
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}
