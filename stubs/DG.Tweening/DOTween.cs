// Stand-in for DOTween (DG.Tweening): tweens, sequences and virtual tweens that run over the
// engine's frame loop (Engine.afterUpdate), with delays, eases, callbacks, kill and complete.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Imitates DOTween: each new tween joins a shared list, and a hook on the engine's
    /// after-update step moves every live tween on by the frame's time, starting it once its delay
    /// is over, applying an eased value and killing it at its end; a sequence takes its children
    /// off that list and drives them on its own timeline.
    /// </summary>
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only these eight eases exist in this stub, a small part of DOTween's set, so any other ease
    /// would not compile.
    /// </summary>
    public enum Ease { Linear, InSine, InOutSine, InQuad, OutQuad, InCubic, OutCubic, OutBack }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }

    public abstract class Tween
    {
        internal object target;
        internal float delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool ignoreTimeScale, active = true, started;
        internal readonly int createdFrame = Time.frameCount;
        internal Sequence owner;
        internal TweenCallback onComplete, onPlay;

        protected Tween() { DOTween.Sync(); DOTween.tweens.Add(this); }

        internal abstract float Duration { get; }
        /// <summary>Reads the start value, once the delay is over.</summary>
        internal abstract void Begin();
        /// <summary>Shows the tween at the given time after its delay.</summary>
        internal abstract void Render(float time, bool done);

        /// <summary>Moves the tween to the given time since it was made (delay included); starts it
        /// once the delay is over and completes it at the end. A destroyed target kills it (safe mode).</summary>
        internal void Goto(float time)
        {
            if (!active) return;
            if (target is UnityEngine.Object o && !o) { Die(); return; }
            elapsed = time;
            if (!started)
            {
                if (elapsed < delay) return;
                started = true;
                Begin();
                Call(onPlay);
                if (!active) return;
            }
            bool done = elapsed >= delay + Duration;
            Render(elapsed - delay, done);
            // A finished tween always dies here, since this stub has no loops and no way to keep a
            // tween alive after its end, as DOTween's SetAutoKill(false) does.
            if (done && active) { Die(); Call(onComplete); }
        }

        internal void GotoEnd() { if (active) Goto(delay + Duration); }

        internal virtual void Die()
        {
            active = false;
            if (owner == null) DOTween.tweens.Remove(this);
        }

        static void Call(TweenCallback callback) { if (callback != null) Engine.Run(() => callback()); }
    }

    public abstract class Tweener : Tween
    {
        internal float duration;
        internal override float Duration => duration;
        internal override void Render(float time, bool done) => Apply(done ? 1 : Evaluate(ease, time / duration));
        internal abstract void Apply(float t);

        static float Evaluate(Ease e, float t)
        {
            float u = t - 1;
            return e switch
            {
                Ease.InSine => 1 - MathF.Cos(t * MathF.PI / 2),
                Ease.InOutSine => (1 - MathF.Cos(t * MathF.PI)) / 2,
                Ease.InQuad => t * t,
                Ease.OutQuad => t * (2 - t),
                Ease.InCubic => t * t * t,
                Ease.OutCubic => 1 + u * u * u,
                Ease.OutBack => 1 + 2.70158f * u * u * u + 1.70158f * u * u,
                _ => t,
            };
        }
    }

    /// <summary>Tweens placed on a timeline; each runs when the sequence's time reaches its place.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> children = new List<(float, Tween)>();

        internal override float Duration => children.Count == 0 ? 0 : children.Max(c => c.at + c.tween.delay + c.tween.Duration);
        internal override void Begin() { }
        internal override void Render(float time, bool done)
        {
            foreach (var (at, tween) in children.OrderBy(c => c.at).ToList())
            {
                if (!active) return;
                if (done) tween.GotoEnd();
                else if (time >= at) tween.Goto(time - at);
            }
        }
        internal override void Die()
        {
            base.Die();
            foreach (var c in children) c.tween.Die();
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.tweens.Remove(t);
            t.owner = this;
            children.Add((atPosition, t));
            return this;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static readonly Action hook = Step;
        static DOTween() => Engine.reset += () => { foreach (var t in tweens.ToList()) t.Die(); };

        /// <summary>
        /// This stub ignores all three arguments, unlike DOTween, where they set recycling, safe
        /// mode and logging; here Init only hooks the frame loop.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) => Sync();
        public static Sequence Sequence() => new Sequence();

        /// <summary>Keeps the frame hook on (Engine.Reset clears afterUpdate; it kills the tweens of that run).</summary>
        internal static void Sync()
        {
            Engine.afterUpdate -= hook;
            Engine.afterUpdate += hook;
        }

        /// <summary>Advances every live tween by this frame's time; tweens made this frame wait for the next.</summary>
        static void Step()
        {
            foreach (var t in tweens.ToList())
            {
                if (!t.active || t.createdFrame == Time.frameCount) continue;
                try { t.Goto(t.elapsed + (t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)); }
                catch (Exception e) { t.Die(); Engine.Report(e); }
            }
        }

        internal static TweenerCore<T, T, TOptions> To<T, TOptions>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
            where TOptions : struct
            => new TweenerCore<T, T, TOptions> { target = target, getter = getter, setter = setter, endValue = endValue, duration = duration, lerp = lerp };

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => new Sequence { delay = delay, onComplete = callback, ignoreTimeScale = ignoreTimeScale };

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var t = DOTween.To<float, FloatOptions>(null, null, v => onVirtualUpdate(v), to, duration, DOTween.Lerp);
            t.startValue = from;
            return t;
        }

        public static Tweener Int(int from, int to, float duration, TweenCallback<int> onVirtualUpdate)
        {
            var t = DOTween.To<int, NoOptions>(null, null, v => onVirtualUpdate(v), to, duration, (a, b, k) => (int)Math.Round(a + (b - a) * k));
            t.startValue = from;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null) t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onPlay = action; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
    }

    /// <summary>Control of a tween; all are safe on null and on dead tweens.</summary>
    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t)
        {
            DOTween.Sync();
            return t != null && t.active;
        }

        public static void Complete(this Tween t) { if (t.IsActive()) t.GotoEnd(); }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.IsActive()) return;
            if (complete) t.GotoEnd();
            t.Die();
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>A tween of one value: read with the getter when it starts (unless the start is
    /// given), written with the setter each frame.</summary>
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal Func<T1> getter;
        internal Action<T1> setter;
        internal Func<T1, T2, float, T1> lerp;
        internal T1 startValue;
        internal T2 endValue;

        internal override void Begin() { if (getter != null) startValue = getter(); }
        internal override void Apply(float t) => setter(lerp(startValue, endValue, t));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
}
