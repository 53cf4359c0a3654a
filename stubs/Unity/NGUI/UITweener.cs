// Stands in for the NGUI UI library's tweens (UITweener, TweenAlpha, TweenPosition, TweenRotation, TweenScale).
// Holds only what the game calls: a tween moves its value over the frames, linearly, and fires onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	// Kept as given; the stand-in moves every tween linearly.
	public AnimationCurve animationCurve;
	public float delay;
	public float duration = 1f;
	// Wired by the scene or set by SetOnFinished; runs when a tween reaches its end.
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mStartTime;
	float mDuration;
	float mAmountPerDelta = 1000f;
	float mFactor;

	float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * (mAmountPerDelta < 0f ? -1f : 1f);
			}
			return mAmountPerDelta;
		}
	}

	/// <summary>
	/// The clock is always Time.time and Time.deltaTime, while NGUI's tweens ignore the time scale
	/// by default.
	/// </summary>
	protected void Update()
	{
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = Time.time + delay;
		}
		if (Time.time < mStartTime) return;

		mFactor += amountPerDelta * Time.deltaTime;
		// A tween always stops at its end, because NGUI's Loop and PingPong styles have no
		// counterpart here.
		if (duration == 0f || mFactor > 1f || mFactor < 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else OnUpdate(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		// NGUI's Play also calls Update at once, but this one only sets direction and enables, so
		// nothing moves before the next frame.
		enabled = true;
	}

	public void PlayForward() { Play(true); }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		OnUpdate(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		onFinished.Add(new EventDelegate(del));
	}

	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.enabled = true;
		return comp;
	}

	// What the typed Begin calls do after setting from and to: a zero duration lands at once.
	protected void BeginNow()
	{
		if (duration > 0f) return;
		OnUpdate(1f, true);
		enabled = false;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : 0f; }
		set { UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.BeginNow();
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localPosition = Vector3.Lerp(from, to, factor); }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.from = go.transform.localPosition;
		comp.to = pos;
		comp.BeginNow();
		return comp;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localRotation = Quaternion.Euler(new Vector3(Mathf.Lerp(from.x, to.x, factor), Mathf.Lerp(from.y, to.y, factor), Mathf.Lerp(from.z, to.z, factor)));
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished) { transform.localScale = Vector3.Lerp(from, to, factor); }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
		comp.from = go.transform.localScale;
		comp.to = scale;
		comp.BeginNow();
		return comp;
	}
}
