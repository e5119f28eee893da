// Stand-in for NGUI's TweenAlpha: fades the alpha of the widget on its object (or of the widgets
// under it) from `from` to `to` over `duration` seconds, once, then disables itself.
using UnityEngine;

public class TweenAlpha : MonoBehaviour
{
	public float from = 1f;
	public float to = 1f;
	public float duration = 1f;

	bool mStarted = false;
	float mFactor = 0f;
	float mDirection = 1f;

	public float value
	{
		get
		{
			UIWidget[] widgets = Widgets();
			return widgets.Length > 0 ? widgets[0].alpha : 1f;
		}
		set
		{
			foreach (UIWidget w in Widgets()) w.alpha = value;
		}
	}

	UIWidget[] Widgets()
	{
		UIWidget own = GetComponent<UIWidget>();
		if (own != null) return new UIWidget[] { own };
		return GetComponentsInChildren<UIWidget>();
	}

	float amountPerDelta
	{
		get { return mDirection * (duration > 0f ? 1f / duration : 1000f); }
	}

	void Update()
	{
		float delta = Time.deltaTime;
		// The first step after a (re)start only samples the current point.
		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
		}
		mFactor += amountPerDelta * delta;
		if (mFactor > 1f || mFactor < 0f)
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor);
			enabled = false;
		}
		else
		{
			Sample(mFactor);
		}
	}

	void Sample(float factor)
	{
		value = from + (to - from) * factor;
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor);
	}

	public void PlayForward()
	{
		mDirection = 1f;
		enabled = true;
		Update();
	}

	/// <summary>
	/// Fades go's alpha from its current value to alpha, adding the tween if go has none.
	/// </summary>
	static public TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = go.GetComponent<TweenAlpha>();
		if (comp == null) comp = go.AddComponent<TweenAlpha>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.from = comp.value;
		comp.to = alpha;
		comp.enabled = true;
		if (duration <= 0f)
		{
			comp.Sample(1f);
			comp.enabled = false;
		}
		return comp;
	}
}
