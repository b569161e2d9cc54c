// Plain stand-in for DOTween (DG.Tweening): shortcut tweens on transforms, UI and materials.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    static class Lerp
    {
        internal static readonly Func<float, float, float, float> Float = (a, b, t) => a + (b - a) * t;
        internal static readonly Func<Vector3, Vector3, float, Vector3> V3 = (a, b, t) => a + (b - a) * t;
        internal static readonly Func<Vector2, Vector2, float, Vector2> V2 = (a, b, t) => a + (b - a) * t;
        internal static readonly Func<Color, Color, float, Color> Col = (a, b, t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        // End angles moved to the nearest turn from the start, so rotations take the short way round.
        internal static Vector3 Shortest(Vector3 s, Vector3 e) =>
            new Vector3(s.x + Delta(s.x, e.x), s.y + Delta(s.y, e.y), s.z + Delta(s.z, e.z));

        static float Delta(float a, float b)
        {
            float d = (b - a) % 360f;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }

        // Out along the punch, then back and forth (the backswings scaled by elasticity), dying to the start.
        internal static Func<Vector3, Vector3, float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity) =>
            (s, _, t) =>
            {
                float w = (float)Math.Sin(t * (vibrato + 1) * Math.PI);
                return s + punch * ((w < 0 ? w * elasticity : w) * (1 - t));
            };

        /// <summary>
        /// Picks a fresh random offset every frame, fading linearly to nothing; real DOTween
        /// instead shakes through a fixed path of points set by its vibrato and randomness
        /// settings.
        /// </summary>
        internal static Func<Vector3, Vector3, float, Vector3> Shake(float strength) =>
            (s, _, t) => s + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f),
                UnityEngine.Random.Range(-1f, 1f)) * (strength * (1 - t));
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration) =>
            new ValueTween<Vector3>(t, () => t.position, v => t.position = v, endValue, duration, Lerp.V3);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            new ValueTween<Vector3>(t, () => t.localScale, v => t.localScale = v,
                new Vector3(endValue, endValue, endValue), duration, Lerp.V3);

        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            new ValueTween<float>(t, () => t.localScale.x, v =>
            {
                var s = t.localScale;
                s.x = v;
                t.localScale = s;
            }, endValue, duration, Lerp.Float);

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            new ValueTween<Vector3>(t, () => t.rotation.eulerAngles, v => t.rotation = Quaternion.Euler(v),
                endValue, duration, Lerp.V3, Lerp.Shortest);

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode)
        {
            if (mode == RotateMode.Fast)
                return new ValueTween<Vector3>(t, () => t.localRotation.eulerAngles,
                    v => t.localRotation = Quaternion.Euler(v), endValue, duration, Lerp.V3, Lerp.Shortest);
            var from = Quaternion.identity;
            return new ValueTween<Vector3>(t, () =>
            {
                from = t.localRotation;
                return Vector3.zero;
            }, v => t.localRotation = from * Quaternion.Euler(v), endValue, duration, Lerp.V3);
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1) =>
            new ValueTween<Vector3>(t, () => t.localScale, v => t.localScale = v, punch, duration,
                Lerp.Punch(punch, vibrato, elasticity));

        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1)
        {
            var from = Quaternion.identity;
            return new ValueTween<Vector3>(t, () =>
            {
                from = t.localRotation;
                return Vector3.zero;
            }, v => t.localRotation = from * Quaternion.Euler(v), punch, duration, Lerp.Punch(punch, vibrato, elasticity));
        }

        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1) =>
            new ValueTween<Vector3>(t, () => t.localScale, v => t.localScale = v, Vector3.zero, duration,
                Lerp.Shake(strength));

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration) =>
            new ValueTween<Vector2>(t, () => t.sizeDelta, v => t.sizeDelta = v, endValue, duration, Lerp.V2);

        public static Tweener DOFade(this CanvasGroup g, float endValue, float duration) =>
            new ValueTween<float>(g, () => g.alpha, v => g.alpha = v, endValue, duration, Lerp.Float);

        public static Tweener DOFade(this Graphic g, float endValue, float duration) =>
            new ValueTween<float>(g, () => g.color.a, v =>
            {
                var c = g.color;
                c.a = v;
                g.color = c;
            }, endValue, duration, Lerp.Float);

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            new ValueTween<Color>(g, () => g.color, v => g.color = v, endValue, duration, Lerp.Col);

        public static Tweener DOColor(this Material m, Color endValue, float duration) =>
            new ValueTween<Color>(m, () => m.color, v => m.color = v, endValue, duration, Lerp.Col);

        public static Tweener DOColor(this Material m, Color endValue, string property, float duration) =>
            new ValueTween<Color>(m, () => m.GetColor(property), v => m.SetColor(property, v), endValue, duration,
                Lerp.Col);

        public static int DOComplete(this Component c) => DOTween.Complete(c);

        public static int DOComplete(this Material m) => DOTween.Complete(m);

        public static int DOKill(this Component c) => DOTween.Kill(c);
    }
}
