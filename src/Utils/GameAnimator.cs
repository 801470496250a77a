/*
 * On Awake, initializes the HOTween engine and forces the TimeCounter singleton to be created.
 */
using UnityEngine;
using Holoville.HOTween;

namespace Utils
{
    public class GameAnimator : MonoBehaviour
    {
        public void Awake()
        {
            HOTween.Init(false, true, true);
            TimeCounter time = TimeCounter.Instance; //puts into memory
        }
    }
}
