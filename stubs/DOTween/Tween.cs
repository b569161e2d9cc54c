// Plain stand-in for DOTween (DG.Tweening): tweens, sequences, eases and loops, ticked by the engine each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only five eases exist here, while real DOTween has many more; a tween with no ease set falls
    /// to the default branch of Eased, the OutQuad curve that is also real DOTween's default.
    /// </summary>
    public enum Ease { Linear, InOutSine, OutBack, OutCubic, OutExpo }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween
    {
        internal object target, id;
        internal float delay, duration, time;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal Ease? ease;
        internal bool unscaled, started, dead;
        internal TweenCallback onComplete;

        internal virtual void Startup() { }
        internal abstract void Apply(float p);
        internal virtual void NextLoop() { }

        // Runs dt seconds; returns the time left over once finished, or -1 while still running.
        internal float Advance(float dt)
        {
            if (dead) return dt;
            if (target is UnityEngine.Object o && !o)
            {
                dead = true;
                return dt;
            }
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return -1;
                dt = -delay;
                delay = 0;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            time += dt;
            while (time >= duration)
            {
                loopsDone++;
                if (duration <= 0 || (loops >= 0 && loopsDone >= loops))
                {
                    float left = time - Math.Max(duration, 0);
                    Finish();
                    return left;
                }
                time -= duration;
                if (loopType == LoopType.Incremental) NextLoop();
            }
            float p = time / duration;
            Apply(loopType == LoopType.Yoyo && loopsDone % 2 == 1 ? 1 - p : p);
            return -1;
        }

        internal void Complete()
        {
            if (dead) return;
            if (!started)
            {
                started = true;
                Startup();
            }
            Finish();
        }

        void Finish()
        {
            Apply(loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? 0 : 1);
            dead = true;
            onComplete?.Invoke();
        }

        internal static float Eased(Ease? e, float t)
        {
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return (1 - (float)Math.Cos(Math.PI * t)) / 2;
                case Ease.OutBack:
                    float u = t - 1;
                    return 1 + 2.70158f * u * u * u + 1.70158f * u * u;
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal abstract void MakeFrom();
    }

    sealed class ValueTween<T> : Tweener
    {
        readonly DOGetter<T> get;
        readonly DOSetter<T> set;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> adjustEnd;
        T start, end;

        internal ValueTween(object target, DOGetter<T> get, DOSetter<T> set, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> adjustEnd = null)
        {
            this.target = target;
            this.get = get;
            this.set = set;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
            this.adjustEnd = adjustEnd;
            DOTween.tweens.Add(this);
        }

        internal override void Startup()
        {
            start = get();
            if (adjustEnd != null) end = adjustEnd(start, end);
        }

        internal override void Apply(float p) => set(lerp(start, end, Eased(ease, p)));

        internal override void NextLoop()
        {
            T next = lerp(start, end, 2);
            start = end;
            end = next;
        }

        internal override void MakeFrom()
        {
            start = end;
            end = get();
            started = true;
            set(start);
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();
        float pending, done;
        int index;

        internal Sequence()
        {
            DOTween.tweens.Add(this);
        }

        internal void Add(Tween t)
        {
            DOTween.tweens.Remove(t);
            duration += t.delay + t.duration * Math.Max(t.loops, 1);
            t.delay += pending;
            pending = 0;
            items.Add(t);
        }

        internal void AddInterval(float seconds)
        {
            pending += seconds;
            duration += seconds;
        }

        /// <summary>
        /// Ease is never applied here: a Sequence passes plain elapsed time to its children, while
        /// real DOTween lets SetEase shape the timeline of a whole Sequence.
        /// </summary>
        internal override void Apply(float p)
        {
            float dt = p * duration - done;
            done = p * duration;
            for (; index < items.Count; index++)
            {
                if (p >= 1) items[index].Complete();
                else if ((dt = items[index].Advance(dt)) < 0) break;
            }
        }
    }

    sealed class TweenWait : YieldInstruction
    {
        readonly Tween tween;

        internal TweenWait(Tween tween)
        {
            this.tween = tween;
        }

        protected internal override bool KeepWaiting => !tween.dead;
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new ValueTween<float>(null, getter, setter, endValue, duration, Lerp.Float);

        public static Sequence Sequence() => new Sequence();

        public static int Kill(object targetOrId)
        {
            int n = 0;
            if (targetOrId == null) return 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.dead && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId)))
                {
                    t.dead = true;
                    n++;
                }
            }
            tweens.RemoveAll(t => t.dead);
            return n;
        }

        public static int KillAll()
        {
            int n = tweens.Count;
            foreach (var t in tweens) t.dead = true;
            tweens.Clear();
            return n;
        }

        internal static int Complete(object target)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.dead && Equals(t.target, target))
                {
                    t.Complete();
                    n++;
                }
            }
            return n;
        }

        static void Tick(float scaled, float unscaled)
        {
            foreach (var t in tweens.ToArray())
            {
                try
                {
                    t.Advance(t.unscaled ? unscaled : scaled);
                }
                catch (Exception e)
                {
                    t.dead = true;
                    UnityEngine.Debug.LogWarning("DOTween: a tween was killed after an error: " + e.Message);
                }
            }
            tweens.RemoveAll(t => t.dead);
        }

        /// <summary>
        /// Real DOTween updates itself through its own component on a hidden GameObject; in this
        /// stub the engine host drives every tick and kills all tweens on reset.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineHost.TweenUpdate += Tick;
            EngineHost.ResetAll += () => KillAll();
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) =>
            new ValueTween<float>(null, () => from, v => onVirtualUpdate(v), to, duration, Lerp.Float);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            t.target = target;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete) t.Complete();
            t.dead = true;
            DOTween.tweens.Remove(t);
        }

        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
    }
}
