// Stand-in for Unity's GameObject: a named object holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps components in the order they were added, and GetComponent returns the first match.
    /// </summary>
    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        internal bool destroyed { get; private set; }

        /// <summary>
        /// Only records the flag: no OnEnable or OnDisable runs, and coroutines go on, unlike
        /// Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Adds a component of type T and wakes it, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            // Wakes the component even on an inactive object; Unity delays Awake until the object
            // is activated.
            T component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Wake(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> clones)
        {
            var clone = new GameObject(name) { activeSelf = activeSelf };
            clones[this] = clone;
            clones[transform] = clone.transform;
            foreach (Component component in components)
            {
                if (!(component is Transform))
                {
                    Component copy = component.CloneFor(clone);
                    clone.components.Add(copy);
                    clones[component] = copy;
                }
            }
            foreach (Transform child in transform)
            {
                child.gameObject.CloneTree(clones).transform.SetParent(clone.transform);
            }
            return clone;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Transform child in transform)
            {
                child.gameObject.MarkDestroyed();
            }
        }
    }
}
