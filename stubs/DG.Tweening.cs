// Small working replacement for DOTween (DG.Tweening), which no registry serves: tweens move and
// scale transforms over game time along their ease, sequences play tweens and callbacks in turn,
// and a MonoBehaviour of its own, made on first use and kept across scene loads, advances them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { InSine, OutSine, InBack, OutBack }

    public abstract class Tween
    {
        internal Ease? ease;
        internal TweenCallback onComplete;

        // Advances by dt; true once the tween is over.
        internal abstract bool Advance(float dt);

        protected bool Complete()
        {
            onComplete?.Invoke();
            return true;
        }
    }

    public sealed class Tweener : Tween
    {
        readonly Transform target;
        readonly Func<Vector3> getter;
        readonly Action<Vector3> setter;
        readonly Vector3 endValue;
        readonly float duration;
        Vector3 startValue;
        float elapsed = -1;

        internal Tweener(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            DOTween.Play(this);
        }

        internal override bool Advance(float dt)
        {
            // A tween whose target is destroyed is dropped without its callback.
            if (target == null)
                return true;
            if (elapsed < 0)
            {
                startValue = getter();
                elapsed = 0;
            }
            elapsed += dt;
            var t = Math.Min(1f, elapsed / duration);
            setter(startValue + (endValue - startValue) * Evaluate(t));
            return t >= 1 && Complete();
        }

        float Evaluate(float t)
        {
            const float overshoot = 1.70158f;
            // A tween without SetEase takes the default branch and runs linearly, unlike DOTween,
            // whose default ease is OutQuad.
            switch (ease)
            {
                case Ease.InSine:
                    return 1 - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InBack:
                    return t * t * ((overshoot + 1) * t - overshoot);
                case Ease.OutBack:
                    t -= 1;
                    return t * t * ((overshoot + 1) * t + overshoot) + 1;
                default:
                    return t;
            }
        }
    }

    public sealed class Sequence : Tween
    {
        readonly Queue<object> steps = new Queue<object>();

        public Sequence Append(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            steps.Enqueue(tween);
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            steps.Enqueue(callback);
            return this;
        }

        /// <summary>
        /// A step that finishes partway through a frame passes none of the rest of dt to the next
        /// tween, while DOTween plays a sequence's steps on one continuous timeline.
        /// </summary>
        internal override bool Advance(float dt)
        {
            while (steps.Count > 0)
            {
                if (steps.Peek() is Tween tween && !tween.Advance(dt))
                    return false;
                if (steps.Dequeue() is TweenCallback callback)
                    callback();
            }
            return Complete();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent component;

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            Play(sequence);
            return sequence;
        }

        internal static void Play(Tween tween)
        {
            if (component == null)
            {
                var gameObject = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                component = gameObject.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
        }
    }

    public sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            foreach (var tween in DOTween.tweens.ToArray())
            {
                if (tween.Advance(Time.deltaTime))
                    DOTween.tweens.Remove(tween);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, () => target.localPosition, value => target.localPosition = snapping
                ? new Vector3((float)Math.Round(value.x), (float)Math.Round(value.y), (float)Math.Round(value.z))
                : value, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, () => target.localScale, value => target.localScale = value, endValue, duration);
        }
    }
}
