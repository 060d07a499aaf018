/*
 * One-shot and repeating timers driven by accumulated Time.deltaTime. They advance only while
 * something calls ServerTime.Update. A shared singleton keeps the list, and callbacks serve as
 * identities for reset, removal and lookup.
 */
using System.Collections.Generic;

public delegate void TimeCallBack();

public class TTime
{
    public float m_currentTime;
    public float m_triggerTime;
    public TimeCallBack m_callback;
    public bool m_loop;

    public TTime(float triggerTime, TimeCallBack call)
    {
        // This constructor leaves m_loop false, so the timer fires once.
        m_currentTime = 0f;
        m_triggerTime = triggerTime;
        m_callback = call;
    }

    public TTime(float triggerTime,bool loop, TimeCallBack call)
	{
		m_currentTime = 0f;
		m_loop = loop;
		m_triggerTime = triggerTime;
		m_callback = call;
	}

    public void Update()
    {
        m_currentTime += UnityEngine.Time.deltaTime;
        // A null callback never fires, so the timer never resets or completes.
        if (m_currentTime >= m_triggerTime && m_callback != null)
        {
            m_callback();
			
			if(m_loop)
			{
				// Resets to zero rather than subtracting the period, so overshoot is dropped: a 1
				// s timer reached at 1.05 s starts over from 0.
				m_currentTime = 0f;
			}
        }
    }
}

public class ServerTime
{
    public List<TTime> m_triggerTimes = new List<TTime>();

    private static ServerTime m_serverTime;

    public static ServerTime Instance()
    {
        if (m_serverTime == null)
            m_serverTime = new ServerTime();
        return m_serverTime;
    }

    public void Update()
    {
        if (m_triggerTimes.Count <= 0)
            return;
        // Count is read again on every pass, so a timer added by a callback is updated in the same
        // frame. A non-looping timer that fired is removed; a removed timer leaves its index to the next.
        for (int i = 0; i < m_triggerTimes.Count; i++ )
        {
            var timer = m_triggerTimes[i];
            if (timer != null)
            {
                timer.Update();
                if (!timer.m_loop && timer.m_currentTime >= timer.m_triggerTime) m_triggerTimes.Remove(timer);
                // Steps back when the slot at i now holds another timer, either through the
                // removal above or a change made by the callback. This keeps the timer that slid
                // into slot i from being skipped.
                if (i < m_triggerTimes.Count && m_triggerTimes[i] != timer) i--;
            }
        }
    }
    /// <summary>
    /// 注册定时事件
    /// </summary>
    /// <param name="triggerTime">触发秒数</param>
    /// <param name="call">回掉函数</param>
    public void RegisterTriggerTime(float triggerTime, TimeCallBack call)
    {
        if (call == null)
            return;
        m_triggerTimes.Add(new TTime(triggerTime, call));
    }

	public void RegisterTriggerTime(float triggerTime, bool loop, TimeCallBack call)
	{
		if (call == null)
			return;
		m_triggerTimes.Add(new TTime(triggerTime, loop, call));
	}

    /// <summary>
    /// Resets the first timer with an equal callback and leaves its loop flag as it was. If none
    /// matches, a new one-shot timer is added.
    /// </summary>
    public void RestRegisterTime(float newTime, TimeCallBack call)
    {
        if (call == null)
            return;
        bool hasFind = false;
        for( int i = 0; i < m_triggerTimes.Count; i++ )
        {
            var timer = m_triggerTimes[i];
            // Delegate == compares method and target, so a new delegate for the same method still
            // matches.
            if (timer.m_callback == call)
            {
                timer.m_currentTime = 0f;
                timer.m_triggerTime = newTime;
                hasFind = true;
                break;
            }
        }

        if (!hasFind)
            m_triggerTimes.Add(new TTime(newTime, call));
    }

    public void UnRegisterTriggerTime(TimeCallBack call)
    {
        // Runs backwards so RemoveAt never shifts entries still to be checked. Every match is
        // removed, not just the first.
        for (int i = m_triggerTimes.Count - 1; i >= 0; i-- )
        {
            if (m_triggerTimes[i].m_callback == call)
            {
                m_triggerTimes.RemoveAt(i);
            }
        }
    }

    public bool IsInTriggerEvent(TimeCallBack call)
    {
        for (int i = m_triggerTimes.Count - 1; i >= 0; i--)
        {
            if (m_triggerTimes[i].m_callback == call)
            {
                return true;
            }
        }
        
        return false;
    }
}
