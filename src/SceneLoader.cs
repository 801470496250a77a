/*
 * Loads the configured scene once loadDelay seconds of scaled game time have passed since the
 * component was enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    [SerializeField] private string sceneName;
    float timeToLoad;
    [SerializeField]
    private float loadDelay = 2f;

    private void OnEnable()
    {
        // Each enable restarts the countdown; with the default of 2, enabling at time 10 loads
        // after time 12.
        timeToLoad = Time.time + loadDelay;
    }

    void Update()
    {
        if (Time.time > timeToLoad)
        {
            SceneManager.LoadScene(sceneName);
        }
    }
}
