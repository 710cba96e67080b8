// Stand-in for DOTween's shortcuts (DG.Tweening.ShortcutExtensions and its Sprite, Audio and
// TextMeshPro modules): tweens of a transform, renderer, text, material or audio value, with the
// object as the tween's target.
using System;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Builds tweens for transform position and scale, sprite, text and material colours, material
    /// floats and audio volume by handing DOTween.To a getter, a setter and a lerp, with the
    /// tweened object as target. Fades tween only the alpha, rereading the other channels on each
    /// step. DOKill kills the active tweens whose target is that very object and returns how many
    /// it killed.
    /// </summary>
    public static class ShortcutExtensions
    {
        static Tweener FloatTween(object target, Func<float> get, Action<float> set, float end, float duration)
            => DOTween.To<float, FloatOptions>(target, get, set, end, duration, DOTween.Lerp);
        static Tweener VectorTween(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
            => DOTween.To<Vector3, VectorOptions>(target, get, set, end, duration, Vector3.LerpUnclamped);
        static Tweener ColorTween(object target, Func<Color> get, Action<Color> set, Color end, float duration)
            => DOTween.To<Color, ColorOptions>(target, get, set, end, duration, (a, b, t) => a + (b - a) * t);
        /// <summary>Tweens the alpha alone, leaving the colour's other channels to whoever sets them.</summary>
        static Tweener FadeTween(object target, Func<Color> get, Action<Color> set, float end, float duration)
            => FloatTween(target, () => get().a, a => { var c = get(); c.a = a; set(c); }, end, duration);

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
            => VectorTween(t, () => t.position, v => t.position = v, endValue, duration);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
            => VectorTween(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
            => FloatTween(t, () => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), endValue, duration);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
            => FloatTween(t, () => t.localPosition.y, y => t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z), endValue, duration);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
            => VectorTween(t, () => t.localScale, v => t.localScale = v, endValue, duration);
        public static Tweener DOScale(this Transform t, float endValue, float duration)
            => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
            => FloatTween(t, () => t.localScale.x, x => t.localScale = new Vector3(x, t.localScale.y, t.localScale.z), endValue, duration);
        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
            => FloatTween(t, () => t.localScale.y, y => t.localScale = new Vector3(t.localScale.x, y, t.localScale.z), endValue, duration);

        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
            => ColorTween(r, () => r.color, c => r.color = c, endValue, duration);
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
            => FadeTween(r, () => r.color, c => r.color = c, endValue, duration);

        public static Tweener DOColor(this TMP_Text text, Color endValue, float duration)
            => ColorTween(text, () => text.color, c => text.color = c, endValue, duration);
        public static Tweener DOFade(this TMP_Text text, float endValue, float duration)
            => FadeTween(text, () => text.color, c => text.color = c, endValue, duration);

        public static Tweener DOColor(this Material m, Color endValue, float duration)
            => ColorTween(m, () => m.color, c => m.color = c, endValue, duration);
        public static Tweener DOColor(this Material m, Color endValue, string property, float duration)
            => ColorTween(m, () => m.GetColor(property), c => m.SetColor(property, c), endValue, duration);
        public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
            => FloatTween(m, () => m.GetFloat(property), v => m.SetFloat(property, v), endValue, duration);

        public static Tweener DOFade(this AudioSource a, float endValue, float duration)
            => FloatTween(a, () => a.volume, v => a.volume = v, Mathf.Clamp01(endValue), duration);

        /// <summary>Kills the live tweens whose target is this object (completing them first if asked).</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            DOTween.Sync();
            int n = 0;
            foreach (var t in DOTween.tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.Kill(complete); n++; }
            return n;
        }
    }
}
