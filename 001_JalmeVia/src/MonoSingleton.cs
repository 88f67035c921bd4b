using UnityEngine;

/// <summary>
/// One instance of T. Instance finds it, or creates it on an object of its own, kept across scene
/// loads, the first time it is asked for; IsInstantiated tells whether one lives without creating
/// it.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T mInstance;

    public static T Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType<T>();
                if (mInstance == null)
                {
                    var lObject = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(lObject);
                    lObject.AddComponent<T>();
                }
            }
            return mInstance;
        }
    }

    public static bool IsInstantiated
    {
        get { return mInstance != null; }
    }

    /// <summary>
    /// A second instance is destroyed with its object; the first one gets Init once.
    /// </summary>
    private void Awake()
    {
        if (mInstance != null && mInstance != this)
        {
            Destroy(gameObject);
            return;
        }
        mInstance = (T)this;
        Init();
    }

    protected virtual void Init()
    {
    }
}
