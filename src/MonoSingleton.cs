using UnityEngine;

/// <summary>
/// One component of type T for the whole game. GetInstance takes the one the scene holds, or
/// creates a GameObject named after T that outlives scene loads, and runs Init once on it.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _instance;

    public static T GetInstance()
    {
        // A destroyed instance reads as null, so the next call finds or creates a new one.
        if (_instance == null)
        {
            _instance = (T)FindObjectOfType(typeof(T));
            if (_instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            _instance.Init();
        }
        return _instance;
    }

    /// <summary>
    /// Set-up that a subclass needs once, when GetInstance first hands out the instance.
    /// </summary>
    public virtual void Init()
    {
    }
}
