// Stand-in for Unity's Coroutine and yield instructions.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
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

    public sealed class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }

        internal float seconds { get; }
    }
}
