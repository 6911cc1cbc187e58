// Stand-in for the Unity engine's coroutine types (not the engine itself): Coroutine, YieldInstruction, WaitForSeconds
// (scaled time) and WaitForEndOfFrame. A yielded IEnumerator runs nested at once; a yielded Coroutine is waited for;
// anything else (null, 0) waits for the next frame. The engine loop resumes them after Update.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done, atEndOfFrame;
        Coroutine waitingOn;
        int readyFrame;
        double readyTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Ready => !done && waitingOn == null && !atEndOfFrame && Time.frameCount >= readyFrame && Time.timeD >= readyTime;

        internal void Stop()
        {
            if (done) return;
            done = true;
            foreach (Coroutine w in waiters) w.waitingOn = null; // resumes next frame
        }

        /// <summary>Runs until the next yield that waits.</summary>
        internal void Step()
        {
            waitingOn = null;
            atEndOfFrame = false;
            while (!done)
            {
                if (!owner || !owner.gameObject.activeInHierarchy) { Stop(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Stop(); Engine.Report(e); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    done = true;
                    foreach (Coroutine w in waiters.ToArray()) if (w.waitingOn == this) w.Step();
                    return;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case Coroutine c when c.done: continue;
                    case Coroutine c: waitingOn = c; c.waiters.Add(this); return;
                    case WaitForSeconds w: readyFrame = Time.frameCount + 1; readyTime = Time.timeD + w.seconds; return;
                    // Unity resumes these after rendering, just before the frame is shown. Here
                    // Engine.Frame steps them right after LateUpdate, with no rendering in
                    // between.
                    case WaitForEndOfFrame: atEndOfFrame = true; return;
                    default: readyFrame = Time.frameCount + 1; readyTime = 0; return;
                }
            }
        }
    }
}
