using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Wrapper which calls DontDestroyOnLoad in Awake()
    /// </summary>
    public class DontDestroyOnLoad : MonoBehaviour
    {
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
