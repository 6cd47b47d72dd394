// Stand-in for Unity's UnityEngine.Object: instantiating a GameObject with its children and
// components, and destroying it.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Clones the object with its child objects and components under parent. Serialized fields
        /// that point into the original hierarchy are pointed at the clones; the clones are then
        /// woken as Unity wakes them.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clones = new Dictionary<Object, Object>();
            GameObject clone = original.CloneTree(clones);
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent);

            foreach (Object copy in clones.Values)
            {
                if (copy is Component component && !(copy is Transform))
                {
                    PointFieldsAtClones(component, clones);
                }
            }
            foreach (Object copy in clones.Values)
            {
                if (copy is MonoBehaviour behaviour)
                {
                    EngineLoop.Wake(behaviour);
                }
            }
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null);
                gameObject.MarkDestroyed();
            }
        }

        private static void PointFieldsAtClones(Component component, Dictionary<Object, Object> clones)
        {
            for (System.Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(field.FieldType) && field.GetValue(component) is Object value && clones.TryGetValue(value, out Object clone))
                    {
                        field.SetValue(component, clone);
                    }
                }
            }
        }
    }
}
