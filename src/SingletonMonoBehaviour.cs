using UnityEngine;

/// <summary>
/// 单例基类: X.Instance 与 SingletonMonoBehaviour&lt;X&gt;.Instance 是同一个静态实例。
/// Awake registers the newest instance; a root object (the Config scene's managers) is kept
/// across scene loads. Before Awake, or after the instance is destroyed, Instance looks the
/// object up in the scene.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(T)) as T;
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        _instance = this as T;
        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
