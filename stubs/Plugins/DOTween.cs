// Stands in for the DOTween tween engine (DG.Tweening): its tweens run on the HOTween stand-in's frame loop.
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T value);

	public class Tweener
	{
	}

	public static class DOTween
	{
		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			HOTween.Play(new Holoville.HOTween.Tweener(null, () => getter(), v => setter((float)v), duration, new TweenParms { m_value = endValue }));
			// The returned Tweener is an empty object with no link to the running tween, unlike
			// DOTween, whose To returns the tween itself.
			return new Tweener();
		}

		internal static Tweener To(object target, string prop, object endValue, float duration)
		{
			HOTween.To(target, duration, prop, endValue);
			return new Tweener();
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return DOTween.To(target, "color", endValue, duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.To(target, "localScale", endValue, duration);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
		{
			return DOTween.To(target, "anchoredPosition", endValue, duration);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.To(target, "alpha", endValue, duration);
		}
	}
}
