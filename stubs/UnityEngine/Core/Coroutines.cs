// Stand-in for Unity's coroutines and yield instructions: not the engine; only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Game time: affected by Time.timeScale.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Unscaled time: runs on while Time.timeScale is 0.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1f;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        // What it waits for before its next step.
        internal int resumeFrame;
        internal float resumeTime = -1f;
        internal CustomYieldInstruction custom;
        internal Coroutine child, waiter;
        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.resumeFrame = Time.frameCount + 1; co.resumeTime = -1f; co.custom = null; co.child = null;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.done) return;
            if (!more)
            {
                // One waiting on it with yield return goes on at once, as in Unity.
                co.done = true;
                if (co.waiter != null && !co.waiter.done && ReferenceEquals(co.waiter.child, co)) Step(co.waiter);
                return;
            }
            switch (co.routine.Current)
            {
                case WaitForSeconds w: co.resumeTime = Time.time + w.seconds; break;
                case CustomYieldInstruction c: co.custom = c; break;
                // If a second coroutine yields the same Coroutine, it takes over the waiter slot
                // here, and the first one only resumes on a later Tick once the child is done.
                // Unity logs an error that another coroutine is already waiting for it.
                case Coroutine c: co.child = c; c.waiter = co; co.resumeFrame = 0; break;
                case IEnumerator e: co.child = Start(co.owner, e); co.child.waiter = co; co.resumeFrame = 0; break;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.child != null) return co.child.done;
            if (Time.frameCount < co.resumeFrame) return false;
            if (co.resumeTime >= 0f && Time.time < co.resumeTime) return false;
            return co.custom == null || !co.custom.keepWaiting;
        }

        // Once a frame, after Update.
        internal static void Tick()
        {
            foreach (Coroutine co in running.ToArray())
                if (!co.done && Ready(co)) Step(co);
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in running)
                if (ReferenceEquals(co.owner, owner) && which(co)) co.done = true;
        }

        internal static void Clear()
        {
            foreach (Coroutine co in running) co.done = true;
            running.Clear();
        }
    }
}
