using System;
using System.Collections.Generic;

namespace Assets.Scripts.GridMapPathFinding
{
    /// <summary>
    /// Sorts keys from the highest to the lowest, so the lowest key is last. Equal keys are never
    /// reported as equal, which lets a SortedList hold several entries with the same key.
    /// </summary>
    public class DuplicateKeyComparerDesc<TKey> : IComparer<TKey> where TKey : IComparable
    {
        public int Compare(TKey x, TKey y)
        {
            int result = y.CompareTo(x);
            return result == 0 ? 1 : result;
        }
    }
}
