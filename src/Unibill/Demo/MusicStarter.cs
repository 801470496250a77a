/*
 * Plays the serialized music track through AudioManager once, when this object's Start runs.
 */
using Audio;
using UnityEngine;

namespace Unibill.Demo
{
    public class MusicStarter : MonoBehaviour
    {
        [SerializeField] private AudioManager.Music m_musicType;

        private void Start()
        {
            AudioManager.Instance.PlayMusic(m_musicType, false, true);
        }
    }
}
