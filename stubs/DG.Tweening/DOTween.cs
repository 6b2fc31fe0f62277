// Replacement for DOTween (not served here): float tweens that run over game time, driven by the Update
// of a hidden behaviour; each ends when Time.time reaches its start time plus its duration.
namespace DG.Tweening
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>Only Linear is used; every tween here runs linearly.</summary>
    public enum Ease
    {
        Linear,
    }

    public sealed class Tweener
    {
        internal Action<float> setter;
        internal float from;
        internal float to;
        internal float start;
        internal float end;
        internal object target;
        internal Action onComplete;

        public Tweener SetEase(Ease ease) => this;

        public Tweener SetTarget(object target)
        {
            this.target = target;
            return this;
        }

        public Tweener OnComplete(Action action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>Sets the value for the current time; true when the tween has ended.</summary>
        internal bool Step()
        {
            float k = Time.time >= end ? 1 : (Time.time - start) / (end - start);
            setter(from + (to - from) * k);
            if (k < 1)
            {
                return false;
            }
            onComplete?.Invoke();
            return true;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tweener> Tweens = new List<Tweener>();
        private static Driver _driver;

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            if (_driver == null)
            {
                _driver = new GameObject("[DOTween]").AddComponent<Driver>();
            }
            Tweener tween = new Tweener { setter = setter, from = getter(), to = endValue, start = Time.time, end = Time.time + duration };
            Tweens.Add(tween);
            return tween;
        }

        /// <summary>Stops the tweens of that target without completing them.</summary>
        public static void Kill(object target) => Tweens.RemoveAll(t => t.target == target);

        private sealed class Driver : MonoBehaviour
        {
            private void Update()
            {
                foreach (Tweener tween in Tweens.ToArray())
                {
                    if (Tweens.Contains(tween) && tween.Step())
                    {
                        Tweens.Remove(tween);
                    }
                }
            }
        }
    }
}
