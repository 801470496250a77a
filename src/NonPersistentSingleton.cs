/*
 * The first awakened component of type T becomes Instance, and later duplicates destroy their
 * GameObject. DontDestroyOnLoad is never called, so the instance lasts only as long as its scene.
 */
using UnityEngine;

public class NonPersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T ms_instance;

    public static T Instance
    {
        get
        {
            return ms_instance;
        }
    }

    protected virtual void Awake()
    {
        if (NonPersistentSingleton<T>.ms_instance == null)
        {
            NonPersistentSingleton<T>.ms_instance = this as T;
        }
        else
        {
            GameObject.Destroy(this.gameObject);
        }
    }
}
