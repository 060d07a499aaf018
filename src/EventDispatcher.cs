using System;
using System.Collections.Generic;

/// <summary>
/// Named events with one argument: listeners added by name, all called in order on trigger.
/// </summary>
public static class EventDispatcher
{
    private static Dictionary<string, Delegate> m_events = new Dictionary<string, Delegate>();

    public static void AddEventListener<T>(string eventType, Action<T> handler)
    {
        Delegate old = null;
        m_events.TryGetValue(eventType, out old);
        m_events[eventType] = Delegate.Combine(old, handler);
    }

    public static void TriggerEvent<T>(string eventType, T arg)
    {
        Delegate all = null;
        if (!m_events.TryGetValue(eventType, out all) || all == null)
        {
            return;
        }
        foreach (Delegate d in all.GetInvocationList())
        {
            // A listener whose script has been destroyed is skipped.
            UnityEngine.Object target = d.Target as UnityEngine.Object;
            if (d.Target is UnityEngine.Object && target == null)
            {
                continue;
            }
            Action<T> handler = d as Action<T>;
            if (handler != null)
            {
                handler(arg);
            }
        }
    }
}
