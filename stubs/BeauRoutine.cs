// Small working replacement for BeauRoutine (the maker's coroutine library). There is no frame loop here,
// so a routine runs at once to its end.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BeauRoutine
{
    /// <summary>
    /// Handle to a routine, kept in a field.
    /// </summary>
    public struct Routine
    {
        private bool m_Running;

        /// <summary>
        /// Runs the routine at once to its end, stepping into each IEnumerator it yields.
        /// </summary>
        public void Replace(MonoBehaviour inHost, IEnumerator inRoutine)
        {
            m_Running = true;
            try
            {
                Stack<IEnumerator> stack = new Stack<IEnumerator>();
                stack.Push(inRoutine);
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                        stack.Pop();
                    else if (top.Current is IEnumerator nested)
                        stack.Push(nested);
                }
            }
            finally
            {
                m_Running = false;
            }
        }

        /// <summary>
        /// Returns if the routine is running.
        /// </summary>
        public bool Exists()
        {
            return m_Running;
        }

        /// <summary>
        /// Routine that ends once this one no longer runs.
        /// </summary>
        public IEnumerator Wait()
        {
            while (m_Running)
                yield return null;
        }

        static public class Settings
        {
            /// <summary>
            /// Time that routines may take each frame, in milliseconds.
            /// </summary>
            static public float FrameDurationBudgetMS = 1000f / 60;
        }
    }
}
