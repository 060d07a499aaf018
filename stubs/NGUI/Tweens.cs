// Stand-in for NGUI (the UI package): EventDelegate, the tweens (UITweener, TweenAlpha, TweenPosition, TweenScale) and SpringPosition.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    /// <summary>Calls the callback unless it belongs to a destroyed object.</summary>
    public bool Execute()
    {
        if (mCallback == null || (mCallback.Target is Object o && o == null))
            return false;
        mCallback();
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate d in list.ToArray())
            if (d != null)
                d.Execute();
    }

}

/// <summary>
/// Runs from 0 to 1 over duration seconds of game time after delay, sampling the curve each frame.
/// Once stops at the end (enabled = false) and runs onFinished; Loop restarts.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop }

    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mStartTime, mFactor;

    protected virtual void Update()
    {
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = Time.time + delay;
        }
        if (Time.time < mStartTime)
            return;
        mFactor += duration > 0f ? Time.deltaTime / duration : 1f;
        bool finished = false;
        if (style == Style.Loop)
            mFactor -= Mathf.Floor(mFactor);
        else if (mFactor >= 1f)
        {
            mFactor = 1f;
            finished = true;
        }
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(mFactor) : mFactor);
        if (finished)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    protected abstract void OnUpdate(float factor);

    /// <summary>Plays on from where the tween is, towards the end.</summary>
    public void Play() { enabled = true; }

    public void PlayForward() { Play(); }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        onFinished.Add(new EventDelegate(del));
    }
}

/// <summary>Fades the alpha of the object's UIWidget or UIPanel.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect mRect;

    public float value
    {
        get { return Rect() != null ? mRect.alpha : 1f; }
        set { if (Rect() != null) mRect.alpha = value; }
    }

    UIRect Rect()
    {
        if (mRect == null)
            mRect = GetComponent<UIRect>();
        return mRect;
    }

    protected override void OnUpdate(float factor) { value = from + (to - from) * factor; }
}

/// <summary>Moves the object's localPosition.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor) { value = from + (to - from) * factor; }
}

/// <summary>Scales the object's localScale.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor) { value = from + (to - from) * factor; }
}

/// <summary>Springs localPosition towards target; on arrival it disables itself and calls onFinished.</summary>
public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    protected virtual void Update()
    {
        Vector3 pos = NGUIMath.SpringLerp(transform.localPosition, target, strength, RealTime.deltaTime);
        bool arrived = (pos - target).sqrMagnitude < 0.01f;
        transform.localPosition = arrived ? target : pos;
        if (arrived)
        {
            enabled = false;
            if (onFinished != null)
                onFinished();
        }
    }
}
