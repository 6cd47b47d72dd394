using UnityEngine;

/// <summary>
/// A component with one instance in the scene, reachable as Instance once Unity has woken it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }

    protected virtual void Awake()
    {
        Instance = this as T;
    }
}
