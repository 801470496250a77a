/*
 * After the base singleton setup in Awake, creates a copy of each configured prefab under the
 * first Canvas found on this object or its children. Each copy's scale is reset to one and its
 * world position to the origin.
 */
using UnityEngine;

namespace UI
{
    public class PersistentUI : BehaviourSingleton<PersistentUI>
    {
        [SerializeField]
        private GameObject[] _dinamicComponents;
        private Canvas _canvas;

        protected override void Awake()
        {
            base.Awake();
            _canvas = GetComponentInChildren<Canvas>();


            foreach (GameObject currentComponent in _dinamicComponents)
            {
                GameObject instance = Instantiate(currentComponent);

                instance.transform.SetParent(_canvas.transform);
                instance.transform.localScale = Vector3.one;
                instance.transform.position = Vector3.zero;
            }

        }

    }

}
