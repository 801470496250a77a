/*
 * The first awakened component of type T becomes the shared Instance and is kept across scene
 * loads. Any later copy marks itself destroyed and destroys its own GameObject.
 */
using UnityEngine;

public class BehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T ms_instance;
    protected bool m_isDestroyed = false;

    public static T Instance
	{
		get
		{  
			return ms_instance;
		}
	}

	protected virtual void Awake()
	{
		if( BehaviourSingleton<T>.ms_instance == null )
		{
			GameObject.DontDestroyOnLoad( this.gameObject );
			BehaviourSingleton<T>.ms_instance = this as T;
		}
		else
		{            
            // Destroy only takes effect at the end of the frame, so subclasses check this flag to
            // skip work in the meantime.
            m_isDestroyed = true;
            GameObject.Destroy(this.gameObject);
        }
	}
}
