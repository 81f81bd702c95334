// Stand-in for the DOTween tweening library: a small working replacement written from the game's calls
// (this file: the tween types, their timing, loops and eases).
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Ease curves the game uses. Flash goes back and forth between the start and end values
    /// (see Tween.Evaluate).
    /// </summary>
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        Flash
    }

    /// <summary>
    /// Restart jumps back to the start each loop, Yoyo plays every other loop backwards,
    /// Incremental adds the whole change again on each loop.
    /// </summary>
    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    /// <summary>
    /// Fast turns each Euler axis the shortest way to the target; FastBeyond360 turns by the full
    /// given angles, relative to the current rotation.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    /// <summary>
    /// A running animation: its timing, loops, ease, id, target and completion callback. The value
    /// it drives is set by the subclass from a "position": 0 at the start value, 1 at the end value
    /// (Incremental loops add the loop index to it).
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal object id;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal float overshootOrAmplitude = 1;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal TweenCallback onComplete;
        internal bool playing = true;
        internal bool killed;

        private float elapsed;
        private int loop;

        internal abstract void Apply(float position);

        /// <summary>
        /// True when the target is an engine object that has been destroyed.
        /// </summary>
        internal bool TargetGone
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        /// <summary>
        /// Advances by dt seconds; a tween of duration 0 completes on its first step.
        /// </summary>
        internal void Step(float dt)
        {
            int last = loops < 0 ? int.MaxValue : Math.Max(loops, 1) - 1;
            elapsed += dt;
            while (duration > 0 && elapsed >= duration && loop < last)
            {
                elapsed -= duration;
                loop++;
            }
            if (duration > 0 && elapsed < duration)
            {
                Apply(Position(loop, elapsed / duration));
                return;
            }
            Complete();
        }

        /// <summary>
        /// Sets the final value, kills the tween and calls OnComplete once.
        /// </summary>
        internal void Complete()
        {
            if (loops > 1)
                loop = loops - 1;
            Apply(Position(loop, 1));
            killed = true;
            if (onComplete != null)
                onComplete();
        }

        private float Position(int loopIndex, float t)
        {
            bool backwards = loopType == LoopType.Yoyo && loopIndex % 2 == 1;
            float p = Evaluate(backwards ? 1 - t : t);
            return loopType == LoopType.Incremental ? loopIndex + p : p;
        }

        /// <summary>
        /// The eased value of t (0..1). Flash with count n (rounded overshootOrAmplitude, at least
        /// 1) splits the time into n linear legs, start to end, end to start, and so on: an odd
        /// count ends at the end value, an even count ends back at the start value.
        /// </summary>
        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.InSine:
                    return 1 - MathF.Cos(t * MathF.PI / 2);
                case Ease.OutSine:
                    return MathF.Sin(t * MathF.PI / 2);
                case Ease.InOutSine:
                    return (1 - MathF.Cos(t * MathF.PI)) / 2;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2 - t);
                case Ease.Flash:
                    int count = Math.Max(1, (int)MathF.Round(overshootOrAmplitude));
                    int leg = Math.Min((int)(t * count), count - 1);
                    float f = t * count - leg;
                    return leg % 2 == 0 ? f : 1 - f;
                default:
                    return t;
            }
        }
    }

    /// <summary>
    /// A tween that drives one value through a setter given the position (see Tween).
    /// </summary>
    public class Tweener : Tween
    {
        private readonly Action<float> setter;

        internal Tweener(object target, float duration, Action<float> setter)
        {
            this.target = target;
            this.duration = duration;
            this.setter = setter;
        }

        internal override void Apply(float position)
        {
            setter(position);
        }
    }

    /// <summary>
    /// Settings chained on a tween; each returns the tween itself.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>
        /// overshootOrAmplitude is used by Ease.Flash only, as its count (see Tween.Evaluate).
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease, float overshootOrAmplitude) where T : Tween
        {
            t.ease = ease;
            t.overshootOrAmplitude = overshootOrAmplitude;
            return t;
        }

        /// <summary>
        /// loops is the number of plays in all (0 and 1 play once), -1 loops forever.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>
        /// The id that DOTween.Pause, Play and Kill look for (compared with Equals).
        /// </summary>
        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        /// <summary>
        /// Called once, when the last loop finishes (never for endless loops or killed tweens).
        /// </summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t.playing = false;
            return t;
        }
    }
}
