// Stand-in for DOTween, a working replacement: each tween moves its value from where it is to the end
// value over its duration, with its ease, one step a frame of the engine stand-in.
using System;
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InBack,
        OutBack,
        InOutBack
    }

    public class Tweener
    {
        /// <summary>
        /// A tween whose ease is never set runs linearly here, whereas DOTween's default ease is
        /// OutQuad.
        /// </summary>
        internal Ease ease;

        public Tweener SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }
    }

    public static class DOTween
    {
        const float Overshoot = 1.70158f;

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            To(() => new Vector3(target.alpha, 0), value => target.alpha = value.x, new Vector3(endValue, 0), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            To(() => target.localScale, value => target.localScale = value, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            To(() => target.position, value => target.position = value, endValue, duration);

        static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            Tweener tween = new Tweener();
            Coroutine.Start(Run(tween, getter(), setter, endValue, duration));
            return tween;
        }

        static IEnumerator Run(Tweener tween, Vector3 start, Action<Vector3> setter, Vector3 end, float duration)
        {
            for (float t = 0; t < duration;)
            {
                yield return null;
                t = Math.Min(duration, t + Time.deltaTime);
                setter(start + (end - start) * Evaluate(tween.ease, t / duration));
            }
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InBack:
                    return t * t * ((Overshoot + 1) * t - Overshoot);
                case Ease.OutBack:
                    t -= 1;
                    return t * t * ((Overshoot + 1) * t + Overshoot) + 1;
                case Ease.InOutBack:
                    float s = Overshoot * 1.525f;
                    t *= 2;
                    if (t < 1)
                        return 0.5f * (t * t * ((s + 1) * t - s));
                    t -= 2;
                    return 0.5f * (t * t * ((s + 1) * t + s) + 2);
                default:
                    return t;
            }
        }
    }
}
