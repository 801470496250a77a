/*
 * A persistent singleton that, on Awake, instantiates each configured prefab as a child placed at
 * the manager's own position.
 */
using UnityEngine;

namespace Utils
{
    public class SingletonManager : BehaviourSingleton<SingletonManager>
    {
        [SerializeField]
        GameObject[] _singletones;

        protected override void Awake()
        {
            // Runs first so the singleton registration and persistence are set up before children
            // are created.
            base.Awake();

            foreach (GameObject singleton in _singletones)
            {
                GameObject fab = Instantiate(singleton);
                fab.transform.SetParent(transform);
                fab.transform.localPosition = Vector3.zero;
            }
        }
    }

}
