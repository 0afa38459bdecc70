// Stand-in for UnityEngine.AsyncOperation (Unity engine), written for this project: finished by
// the frame loop; a coroutine that yields it resumes once it is done.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;

        internal bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void Finish()
        {
            if (isDone) return;
            isDone = true;
            if (m_Completed != null) m_Completed(this);
        }
    }
}
