/*
 * Gives each subclass T one lazily found or created instance that survives scene loads. Instance
 * returns the cached component, else the first T in the scene, else a new GameObject named after
 * T. Awake keeps the first instance and destroys later duplicates' GameObjects.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Component
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    _instance = new GameObject { name = typeof(T).Name }.AddComponent<T>();
                }
            }
            return _instance;
        }

    }
    protected virtual void Awake()
    {
        // Subclasses that override Awake must call base.Awake to take part in this registration.
        if (_instance == null || _instance == this)
        {
            DontDestroyOnLoad(this);
            _instance = this as T;
        }
        else if (_instance != this)
        {
            Debug.Log(gameObject.name + " got destroyed");
            Destroy(gameObject);
        }
    }
}
