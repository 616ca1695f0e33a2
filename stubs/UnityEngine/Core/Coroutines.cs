// Stand-in for the Unity engine (UnityEngine): the coroutine scheduler behind MonoBehaviour.StartCoroutine
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines as the engine does: StartCoroutine runs to the first yield at once; afterwards a
    /// coroutine is resumed once per frame after Update when what it waits for is over (yield null: the
    /// next frame; WaitForSeconds: scaled time; a Coroutine: until it ends; an AsyncOperation: until isDone),
    /// or at the end of the frame for WaitForEndOfFrame. A yielded IEnumerator (also a CustomYieldInstruction)
    /// runs nested, on top of the one that yielded it.
    /// </summary>
    internal static class CoroutineScheduler
    {
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            s_Running.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_Finished)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Finished) return; // stopped from inside itself
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    co.m_Stack.Push(nested);
                    continue;
                }
                co.m_Wait = yielded;
                co.m_WaitFrame = Time.frameCount;
                WaitForSeconds seconds = yielded as WaitForSeconds;
                if (seconds != null) co.m_WaitUntilTime = Time.time + seconds.m_Seconds;
                return;
            }
        }

        private static bool IsReady(Coroutine co)
        {
            object wait = co.m_Wait;
            if (wait is WaitForEndOfFrame) return false;
            Coroutine other = wait as Coroutine;
            if (other != null) return other.m_Finished;
            AsyncOperation op = wait as AsyncOperation;
            if (op != null) return op.isDone;
            if (Time.frameCount <= co.m_WaitFrame) return false;
            if (wait is WaitForSeconds) return Time.time >= co.m_WaitUntilTime;
            return true;
        }

        /// <summary>The resume point after Update.</summary>
        internal static void ResumeAfterUpdate()
        {
            foreach (Coroutine co in s_Running.ToArray())
                if (!co.m_Finished && IsReady(co)) Advance(co);
        }

        /// <summary>The resume point at the end of the frame.</summary>
        internal static void ResumeAtEndOfFrame()
        {
            foreach (Coroutine co in s_Running.ToArray())
                if (!co.m_Finished && co.m_Wait is WaitForEndOfFrame) Advance(co);
        }

        private static void Finish(Coroutine co)
        {
            co.m_Finished = true;
            s_Running.Remove(co);
        }

        internal static void Stop(Coroutine co)
        {
            if (!co.m_Finished) Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Routine, routine)) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
        }

        internal static void Reset()
        {
            foreach (Coroutine co in s_Running) co.m_Finished = true;
            s_Running.Clear();
        }
    }
}
