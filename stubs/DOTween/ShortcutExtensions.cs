// Stand-in for the DOTween tweening library: a small working replacement written from the game's calls
// (this file: the DO... shortcuts on Transform and Material).
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens started on a Transform or a Material. Each reads its start value now, when it is made;
    /// the Transform or Material is the tween's target (DOPause, dropped when destroyed).
    /// </summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Moves along x only: every frame reads position and replaces its x, so tweens on other axes
        /// combine with it. DOMoveY and DOMoveZ are the same on their axes.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOMoveAxis(target, Vector3.right, endValue, duration, snapping);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOMoveAxis(target, Vector3.up, endValue, duration, snapping);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return DOMoveAxis(target, Vector3.forward, endValue, duration, snapping);
        }

        static Tweener DOMoveAxis(Transform target, Vector3 axis, float endValue, float duration, bool snapping)
        {
            float start = Vector3.Dot(target.position, axis);
            return DOTween.Add(new Tweener(target, duration, p =>
            {
                Vector3 v = target.position;
                target.position = v + axis * (Snap(start + (endValue - start) * p, snapping) - Vector3.Dot(v, axis));
            }));
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = target.position;
            return DOTween.Add(new Tweener(target, duration, p => target.position = Snap(start + (endValue - start) * p, snapping)));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = target.localPosition;
            return DOTween.Add(new Tweener(target, duration, p => target.localPosition = Snap(start + (endValue - start) * p, snapping)));
        }

        /// <summary>
        /// Turns eulerAngles from their current values (see RotateMode). With LoopType.Incremental
        /// the turn is added again each loop, so it keeps spinning.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = target.eulerAngles;
            Vector3 change = Turn(start, endValue, mode);
            return DOTween.Add(new Tweener(target, duration, p => target.eulerAngles = start + change * p));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Vector3 start = target.localEulerAngles;
            Vector3 change = Turn(start, endValue, mode);
            return DOTween.Add(new Tweener(target, duration, p => target.localEulerAngles = start + change * p));
        }

        /// <summary>
        /// Swings localPosition along punch and back, vibrato half-swings a second (at least one),
        /// shrinking to nothing at the end, so it ends at the start. The swing away from punch is
        /// scaled by elasticity (0: none, 1: as far as towards it).
        /// </summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            Vector3 start = target.localPosition;
            float swings = Math.Max(1, vibrato * duration);
            return DOTween.Add(new Tweener(target, duration, p =>
            {
                float s = MathF.Sin(MathF.PI * swings * p);
                if (s < 0)
                    s *= elasticity;
                target.localPosition = Snap(start + punch * (s * Math.Max(0, 1 - p)), snapping);
            }));
        }

        /// <summary>
        /// Moves localPosition to random offsets (each axis within +-strength, from UnityEngine.Random),
        /// a new one vibrato times a second (at least once), shrinking to nothing at the end, so it
        /// ends at the start. randomness is not used.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false)
        {
            Vector3 start = target.localPosition;
            int shakes = Math.Max(1, (int)MathF.Round(vibrato * duration));
            int shake = -1;
            Vector3 offset = Vector3.zero;
            return DOTween.Add(new Tweener(target, duration, p =>
            {
                int now = (int)(p * shakes);
                if (now != shake)
                {
                    shake = now;
                    offset = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * strength;
                }
                target.localPosition = Snap(start + offset * Math.Max(0, 1 - p), snapping);
            }));
        }

        /// <summary>
        /// Moves position in a straight line to endValue, plus numJumps arcs (at least one) of height
        /// jumpPower on y.
        /// </summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = target.position;
            int jumps = Math.Max(1, numJumps);
            return DOTween.Add(new Tweener(target, duration, p =>
            {
                Vector3 v = start + (endValue - start) * p;
                float arc = p * jumps - MathF.Floor(p * jumps);
                v.y += 4 * jumpPower * arc * (1 - arc);
                target.position = Snap(v, snapping);
            }));
        }

        /// <summary>
        /// Pauses every playing tween whose target is this transform; returns how many.
        /// </summary>
        public static int DOPause(this Transform target)
        {
            return DOTween.PauseWhere(t => ReferenceEquals(t.target, target));
        }

        /// <summary>
        /// Removes every tween whose target is this transform, without completing it; returns how many.
        /// </summary>
        public static int DOKill(this Transform target)
        {
            return DOTween.KillWhere(t => ReferenceEquals(t.target, target));
        }

        /// <summary>
        /// Blends material.color (all four channels) to endValue.
        /// </summary>
        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            Color start = target.color;
            return DOTween.Add(new Tweener(target, duration, p => target.color = new Color(
                start.r + (endValue.r - start.r) * p,
                start.g + (endValue.g - start.g) * p,
                start.b + (endValue.b - start.b) * p,
                start.a + (endValue.a - start.a) * p)));
        }

        /// <summary>
        /// Pauses every playing tween whose target is this material; returns how many.
        /// </summary>
        public static int DOPause(this Material target)
        {
            return DOTween.PauseWhere(t => ReferenceEquals(t.target, target));
        }

        /// <summary>
        /// The turn per axis: Fast takes the shortest way to the target angle (an exact half turn
        /// keeps the sign of the difference), FastBeyond360 turns by the given angles.
        /// </summary>
        private static Vector3 Turn(Vector3 start, Vector3 endValue, RotateMode mode)
        {
            if (mode == RotateMode.FastBeyond360)
                return endValue;
            return new Vector3(Shortest(start.x, endValue.x), Shortest(start.y, endValue.y), Shortest(start.z, endValue.z));
        }

        private static float Shortest(float from, float to)
        {
            float d = (to - from) % 360;
            if (d > 180)
                d -= 360;
            else if (d < -180)
                d += 360;
            return d;
        }

        private static float Snap(float value, bool snapping)
        {
            return snapping ? MathF.Round(value) : value;
        }

        private static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
        }
    }
}
