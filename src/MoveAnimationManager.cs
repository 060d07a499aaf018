using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lazily created singleton that starts scale and position tweens on a GameObject. Each call
/// removes any tween of the same kind and adds a new one with the given from, to, duration and
/// delay. Both kinds share one curve, which rises steeply from 0 (start tangent 3) and levels off
/// at 1 (end tangent 0).
/// </summary>
public class MoveAnimationManager  {

       static MoveAnimationManager m_moveAnimation;
       AnimationCurve mTweenCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 3f), new Keyframe(1f, 1f, 0f, 0f));

       public static MoveAnimationManager Instance()
       {
           if (m_moveAnimation == null)
           {
               m_moveAnimation = new MoveAnimationManager();
           }
           return m_moveAnimation;
       }

       public void EnterScale(GameObject obj,Vector3 start,Vector3 end,float duration,float delay = 0f)
       {
           TweenScale scale = obj.GetComponent<TweenScale>();
           if (scale != null)
           {
			   // Destroy takes effect at the end of the frame, so the old tween and the new one
			   // both exist until then.
			   Object.Destroy(scale);
           }
           
           scale = obj.AddComponent<TweenScale>();
           scale.animationCurve = mTweenCurve;
           scale.from = start;
           scale.to = end;
           scale.duration = duration;
           scale.delay = delay;
       }

       public void EnterScrene(GameObject obj, Vector3 start, Vector3 end, float duration, float delay)
       {
           TweenPosition position = obj.GetComponent<TweenPosition>();
           if (position != null)
           {
			   Object.Destroy(position);
           }
           position = obj.AddComponent<TweenPosition>();
           position.animationCurve = mTweenCurve;
           position.from = start;
           position.to = end;
           position.duration = duration;
           position.delay = delay;
           position.onFinished = new List<EventDelegate>() { new EventDelegate(EnterScreneEnd) };
       }

       void EnterScreneEnd()
       {
       }
}
