/*
 * On Awake, keeps this object across scene loads, initializes HOTween and reads the TimeCounter
 * singleton so it is created now. It then instantiates each listed prefab under itself.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class SingletonSpawner : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> m_singletons = new List<GameObject>();
    
    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
        HOTween.Init(false, true, true);
        TimeCounter tc = Singleton<TimeCounter>.Instance;
        for (int i = 0; i < m_singletons.Count; ++i )
        {
            GameObject newInstance = Instantiate(m_singletons[i]);
            // Children of an object marked DontDestroyOnLoad persist along with it.
            newInstance.transform.SetParent(transform);
        }
    }
}
