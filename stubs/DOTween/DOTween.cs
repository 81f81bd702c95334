// Stand-in for the DOTween tweening library: a small working replacement written from the game's calls
// (this file: the list of running tweens, the hidden driver object, and control by id).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Keeps the running tweens and advances them once a frame, by scaled time (Time.deltaTime),
    /// from the Update of a hidden persistent object made with the first tween. When that object has
    /// been destroyed (the host resets the engine), every old tween is dropped and the next tween
    /// makes a new one.
    /// </summary>
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static TweenDriver driver;

        /// <summary>
        /// Tweens a float from getter() (read now) to endValue through setter; it has no target.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = getter();
            return Add(new Tweener(null, duration, p => setter(start + (endValue - start) * p)));
        }

        /// <summary>
        /// Pauses the playing tweens with this id; returns how many.
        /// </summary>
        public static int Pause(object id)
        {
            return PauseWhere(t => t.id != null && Equals(t.id, id));
        }

        /// <summary>
        /// Plays the paused tweens with this id; returns how many.
        /// </summary>
        public static int Play(object id)
        {
            DropIfReset();
            int count = 0;
            foreach (Tween t in tweens)
            {
                if (!t.killed && !t.playing && t.id != null && Equals(t.id, id))
                {
                    t.playing = true;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Removes the tweens with this id; with complete, each first jumps to its end value and
        /// calls its OnComplete. Returns how many.
        /// </summary>
        public static int Kill(object id, bool complete = false)
        {
            return KillWhere(t => t.id != null && Equals(t.id, id), complete);
        }

        /// <summary>
        /// Removes the tweens that match, as Kill does; returns how many.
        /// </summary>
        internal static int KillWhere(Predicate<Tween> match, bool complete = false)
        {
            DropIfReset();
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || !match(t))
                    continue;
                count++;
                if (complete)
                    t.Complete();
                t.killed = true;
            }
            tweens.RemoveAll(t => t.killed);
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            DropIfReset();
            if (driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<TweenDriver>();
            }
            tweens.Add(tween);
            return tween;
        }

        /// <summary>
        /// Pauses the playing tweens that match; returns how many.
        /// </summary>
        internal static int PauseWhere(Predicate<Tween> match)
        {
            DropIfReset();
            int count = 0;
            foreach (Tween t in tweens)
            {
                if (!t.killed && t.playing && match(t))
                {
                    t.playing = false;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Advances every playing tween; tweens whose target was destroyed are dropped silently.
        /// Tweens made during this step start on the next one. An exception from a tween's setter or
        /// callback kills that tween and is written to the error output, as the library's safe mode
        /// does.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed)
                    continue;
                if (t.TargetGone)
                {
                    t.killed = true;
                    continue;
                }
                if (!t.playing)
                    continue;
                try
                {
                    t.Step(dt);
                }
                catch (Exception e)
                {
                    t.killed = true;
                    Console.Error.WriteLine("DOTween: a tween failed and was killed: " + e);
                }
            }
            tweens.RemoveAll(t => t.killed);
        }

        private static void DropIfReset()
        {
            if (driver == null)
                tweens.Clear();
        }
    }

    /// <summary>
    /// The hidden object's behaviour: advances the tweens each frame.
    /// </summary>
    internal class TweenDriver : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }
}
