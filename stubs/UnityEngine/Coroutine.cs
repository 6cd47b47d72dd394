// Stand-in for Unity's Coroutine and WaitForSeconds.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal MonoBehaviour owner { get; }

        internal IEnumerator routine { get; }

        /// <summary>
        /// The game time at which the routine may run again.
        /// </summary>
        internal double resumeTime { get; set; }

        internal bool stopped { get; set; }
    }

    public sealed class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }

        internal float seconds { get; }
    }
}
