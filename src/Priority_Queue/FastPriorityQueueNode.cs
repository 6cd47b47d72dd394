namespace Priority_Queue
{
    public class FastPriorityQueueNode
    {
        /// <summary>
        /// Only the queue assembly or derived types can set these, so callers cannot corrupt a
        /// node's position.
        /// </summary>
        public float Priority { get; protected internal set; }
        public int QueueIndex { get; internal set; }
    }
}
