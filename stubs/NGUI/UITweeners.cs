// Stand-in for the NGUI UI toolkit (NGUI 2.x, with the studio's own changes): tweens.
// UITweener and TweenScale, TweenPosition, TweenColor. A tween runs while it is enabled, over `duration`
// seconds of game time (Time.deltaTime) after `delay`, applying its value each frame; a one-shot tween then
// calls onFinished and disables itself.
using UnityEngine;

public class UITweener : MonoBehaviour
{
	public delegate void OnFinished(UITweener tween);

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public OnFinished onFinished;

	bool mStarted = false;
	float mStartTime = 0f;
	float mFactor = 0f;
	bool mForward = true;

	float AmountPerDelta
	{
		get
		{
			float amount = (duration > 0f) ? 1f / duration : 1000f;
			return mForward ? amount : -amount;
		}
	}

	protected void Update()
	{
		float time = Time.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += AmountPerDelta * Time.deltaTime;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
			else if (mFactor < 0f) mFactor += 1f + Mathf.Floor(-mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mForward = false;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mForward = true;
			}
		}

		if (style == Style.Once && ((mForward && mFactor >= 1f) || (!mForward && mFactor <= 0f)))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			if (onFinished != null) onFinished(this);
			if (this == null) return;	// onFinished destroyed us

			// Stop, unless onFinished started it again (Reset/Play).
			if ((mForward && mFactor == 1f) || (!mForward && mFactor == 0f)) enabled = false;
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	// Plays towards `to` (forward) or back towards `from`, from where the tween stands.
	public void Play(bool forward)
	{
		mForward = forward;
		enabled = true;
	}

	// Puts the tween back at its start (from, or to when it plays backwards) and applies that value.
	public void Reset()
	{
		mStarted = false;
		mFactor = mForward ? 0f : 1f;
		Sample(mFactor, false);
	}

	protected void Sample(float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	// Applies the value at `factor` (0..1) to the object.
	protected virtual void OnUpdate(float factor, bool isFinished)
	{
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from = Vector3.zero;
	public Vector3 to = Vector3.zero;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

// Tweens the colour of the widget on the same object.
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null) widget.color = Color.Lerp(from, to, factor);
	}
}
