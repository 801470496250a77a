/*
 * Gives UI code single calls that play fixed inspector-assigned clips on the AudioManager UI
 * channel. Button and module sounds therefore share its source pool, its 0.15-second repeat
 * throttle and its top priority. The returned source is ignored.
 */
namespace Audio
{
    using UnityEngine;

    public class UIAudio : BehaviourSingleton<UIAudio>
    {
        /// <summary>
        /// A clip left null here only makes AudioManager count it and warn.
        /// </summary>
        [SerializeField] private AudioClip m_buttonAudioClip = null;
        [SerializeField] private AudioClip m_buttonInvalidAudioClip = null;
        [SerializeField] private AudioClip m_modulePlaced = null;
        [SerializeField] private AudioClip m_moduleDragSound = null;

        public void PlayButton()
        {
            AudioManager.Instance.Play(AudioManager.Channel.UI, m_buttonAudioClip);
        }

        internal void PlayButtonInvalid()
        {
            AudioManager.Instance.Play(AudioManager.Channel.UI, m_buttonInvalidAudioClip);
        }

        public void PlayModulePlaceSound()
        {
            AudioManager.Instance.Play(AudioManager.Channel.UI, m_modulePlaced);
        }

        public void PlayModuleDragSound()
        {
            AudioManager.Instance.Play(AudioManager.Channel.UI, m_moduleDragSound);
        }
    }
}
