// Stand-in for the Unity engine (UnityEngine): coroutines and the things they yield.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
                internal bool done, endOfFrame;
        internal object wait;
        internal float until;
        internal int frame;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    internal static class CoroutineRunner
    {
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy || owner.m_destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            Engine.coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.wait = null;
            c.endOfFrame = false;
            c.frame = Time.frameCount;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c.done)
            {
                Finish(c);
                return;
            }
            object y = c.routine.Current;
            if (y is WaitForSeconds w)
                c.until = Time.time + w.m_Seconds;
            else if (y is WaitForEndOfFrame)
                c.endOfFrame = true;
            else if (y is IEnumerator e)
                y = Start(c.owner, e);
            if (y is Coroutine inner)
            {
                if (inner.done)
                    return;
                inner.waiters.Add(c);
            }
            c.wait = y;
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            Engine.coroutines.Remove(c);
            foreach (Coroutine w in c.waiters.ToArray())
                if (!w.done && w.wait == c)
                    Step(w);
        }

        internal static void Run(bool endOfFrame)
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
            {
                if (c.done || c.endOfFrame != endOfFrame)
                    continue;
                if (!endOfFrame && c.frame >= Time.frameCount)
                    continue;
                object y = c.wait;
                if (y is Coroutine || (y is WaitForSeconds && Time.time < c.until) || (y is WWW www && !www.isDone))
                    continue;
                Step(c);
            }
        }

        internal static void Stop(MonoBehaviour owner)
        {
            foreach (Coroutine c in Engine.coroutines.ToArray())
                if (c.owner == (object)owner)
                {
                    c.done = true;
                    Engine.coroutines.Remove(c);
                }
        }
    }
}
