// Plain stand-in for Unity time and coroutines (UnityEngine): simulated frame time, yield instructions, the coroutine runner.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double scaledNow, unscaledNow;
        private static float scale = 1;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }

        public static float time => (float)scaledNow;

        public static float unscaledTime => (float)unscaledNow;

        public static int frameCount { get; private set; }

        /// <summary>
        /// Each call advances the clock by the fixed EngineHost.FrameTime, multiplied by timeScale
        /// for deltaTime. Unity instead measures the real time that passed between frames. For
        /// example, with FrameTime 0.02 and timeScale 0.5, time grows by 0.01 each frame here.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = EngineHost.FrameTime;
            deltaTime = EngineHost.FrameTime * scale;
            scaledNow += deltaTime;
            unscaledNow += unscaledDeltaTime;
        }

        internal static void Reset()
        {
            scaledNow = unscaledNow = 0;
            scale = 1;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
        }
    }

    public class YieldInstruction
    {
        protected internal virtual bool KeepWaiting => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    /// <summary>
    /// This class gets no special handling. A coroutine that yields it resumes like one that yields
    /// null: on the next frame, once frameCount reaches notBefore. Unity resumes it at the end of
    /// the same frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        protected internal override bool KeepWaiting => !isDone;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Component owner;
        internal object wait;
        internal double until;
        internal bool done, timed, real;
        internal int notBefore;

        protected internal override bool KeepWaiting => !done;
    }

    public static partial class EngineHost
    {
        static readonly List<Coroutine> routines = new List<Coroutine>();

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!Ready(owner))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            routines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopRoutines(Component owner)
        {
            foreach (Coroutine co in routines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        static void StepRoutines()
        {
            int n = routines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = routines[i];
                if (!co.done && Time.frameCount >= co.notBefore && Resumes(co)) Advance(co);
            }
            routines.RemoveAll(c => c.done);
        }

        static bool Resumes(Coroutine co)
        {
            if (co.timed) return (co.real ? Time.unscaledNow : Time.scaledNow) >= co.until - 1e-5;
            return !(co.wait is YieldInstruction y && y.KeepWaiting);
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.notBefore = Time.frameCount + 1;
                co.real = y is WaitForSecondsRealtime;
                co.timed = co.real || y is WaitForSeconds;
                co.until = y is WaitForSeconds ws ? Time.scaledNow + ws.seconds : y is WaitForSecondsRealtime wr ? Time.unscaledNow + wr.seconds : 0;
                return;
            }
        }
    }
}
