using System.Collections.Generic;
namespace Priority_Queue
{
    /// <summary>
    /// TPriority is contravariant and must be comparable to itself, so the queue can order nodes.
    /// </summary>
    interface IFixedSizePriorityQueue<TItem, in TPriority> : IPriorityQueue<TItem, TPriority>, IEnumerable<TItem>
        where TPriority : System.IComparable<TPriority>
    {
        /// <summary>
        /// Changes the capacity that MaxSize reports.
        /// </summary>
        void Resize(int maxNodes);
        int MaxSize { get; }
        void ResetNode(TItem node);
    }
}
