// Stand-in for Unity's Component: a part of a GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Finds components on an object and, depth first, on its descendants; unlike Unity's
    /// parameterless GetComponentsInChildren, components on inactive objects are included.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// The first T on this object or, depth first, on its descendants.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform node, List<T> found)
        {
            T component = node.gameObject.GetComponent<T>();
            if (component != null)
            {
                found.Add(component);
            }
            foreach (Transform child in node)
            {
                Collect(child, found);
            }
        }

        internal Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }
}
