// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType): a replacement written from
// the game's calls. Tweens run over time, eased, with their callbacks, driven each frame by the Update of a
// hidden object that survives scene loads (made by the first tween). A tween whose object is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
	linear,
	easeOutBack,
	easeOutElastic,
}

public class LTDescr
{
	internal UnityEngine.Object Target;		// null: a value or a delayed call
	internal float Time, Passed;
	internal LeanTweenType Ease;
	internal Action Init;					// reads the start value on the first frame
	internal Action<float> Apply;			// applies an eased ratio
	internal Action<float> OnUpdate;
	internal Action OnComplete;
	internal bool Started;

	public LTDescr setEase(LeanTweenType ease) { Ease = ease; return this; }
	public LTDescr setEaseOutElastic() { return setEase(LeanTweenType.easeOutElastic); }
	public LTDescr setEaseOutBack() { return setEase(LeanTweenType.easeOutBack); }
	public LTDescr setOnUpdate(Action<float> onUpdate) { OnUpdate = onUpdate; return this; }
	public LTDescr setOnComplete(Action onComplete) { OnComplete = onComplete; return this; }

	internal float Eased(float t)
	{
		switch (Ease)
		{
			case LeanTweenType.easeOutBack:
				{
					const float c1 = 1.70158f;
					float u = t - 1f;
					return 1f + (c1 + 1f) * u * u * u + c1 * u * u;
				}
			case LeanTweenType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * (2f * MathF.PI / 3f)) + 1f;
			default:
				return t;
		}
	}
}

public class LeanTween : MonoBehaviour
{
	static LeanTween FDriver;
	static List<LTDescr> FTweens = new List<LTDescr>();

	static LTDescr Add(UnityEngine.Object target, float time)
	{
		if (FDriver == null)
		{
			var go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			FDriver = go.AddComponent<LeanTween>();
		}
		var d = new LTDescr { Target = target, Time = time };
		FTweens.Add(d);
		return d;
	}

	// The colour alpha of the object's UI graphics.
	public static LTDescr alpha(RectTransform rectTrans, float to, float time)
	{
		var d = Add(rectTrans, time);
		Graphic[] graphics = null;
		float from = 0f;
		d.Init = () => {
			graphics = rectTrans.gameObject.GetComponents<Graphic>();
			if (graphics.Length > 0) from = graphics[0].color.a;
		};
		d.Apply = e => {
			foreach (var g in graphics)
			{
				Color c = g.color;
				c.a = from + (to - from) * e;
				g.color = c;
			}
		};
		return d;
	}

	public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time)
	{
		return Scale(rectTrans, rectTrans, to, time);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return Scale(gameObject, gameObject.transform, to, time);
	}

	static LTDescr Scale(UnityEngine.Object target, Transform trans, Vector3 to, float time)
	{
		var d = Add(target, time);
		Vector3 from = Vector3.zero;
		d.Init = () => { from = trans.localScale; };
		d.Apply = e => { trans.localScale = from + (to - from) * e; };
		return d;
	}

	// Hands the value to setOnUpdate each frame.
	public static LTDescr value(float from, float to, float time)
	{
		var d = Add(null, time);
		d.Apply = e => { if (d.OnUpdate != null) d.OnUpdate(from + (to - from) * e); };
		return d;
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return Add(null, delayTime).setOnComplete(callback);
	}

	// Tweens run in the order they were made; one made by a callback starts on the next frame.
	void Update()
	{
		foreach (var d in FTweens.ToArray())
		{
			if (d.Target is not null && d.Target == null)
			{
				FTweens.Remove(d);
				continue;
			}
			if (!d.Started)
			{
				d.Started = true;
				if (d.Init != null) d.Init();
			}
			d.Passed += UnityEngine.Time.deltaTime;
			float t = d.Time <= 0f ? 1f : Math.Min(1f, d.Passed / d.Time);
			if (t >= 1f) FTweens.Remove(d);
			if (d.Apply != null) d.Apply(d.Eased(t));
			if (t >= 1f && d.OnComplete != null) d.OnComplete();
		}
	}
}
