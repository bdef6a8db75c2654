// Stand-in for the Unity engine: coroutines and yield instructions, AsyncOperation.
using System.Collections;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        /// <summary>What the routine waits on, and the frame it yielded in.</summary>
        internal object m_Wait;
        internal int m_Frame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) => waitTime = time;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) Reset();
                return wait;
            }
        }

        public override void Reset() => m_WaitUntilTime = -1f;
    }

    /// <summary>
    /// An operation that finishes off the main thread. The one who runs it calls <see cref="SetDone"/> (from any thread) once;
    /// until then the engine paces frames to real time so simulated time does not run ahead of the work.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_Done;

        public AsyncOperation() => Engine.OperationStarted();

        public bool isDone => m_Done;

        /// <summary>Marks the operation done; isDone turns true on the main thread at its next pump.</summary>
        internal void SetDone() => Engine.Post(() =>
        {
            if (m_Done) return;
            m_Done = true;
            Engine.OperationFinished();
        });
    }
}
