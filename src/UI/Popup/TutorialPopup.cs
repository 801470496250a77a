/*
 * Tutorial dialog that starts empty and types its text in later. The text setter substitutes the
 * player nickname and splits the text at [BR] into a first part and a remainder. AnimateText
 * tweens the visible text to the first part with a looping sound. Close hands any remainder to
 * FirstTimeFlow before playing the hide animation and destroying the dialog after a delay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class TutorialPopup : Popup
	{
		#region Variables
		[SerializeField]
		private Text		m_text;
		[SerializeField]
		private string		m_textString;
		[SerializeField]
		private Animator	m_animator;
		public bool			dontAnimate;

		private AudioSource	m_audioSource;
		[SerializeField]
		private AudioClip	m_textAudioClip;
		[SerializeField]
		private AudioClip	m_showAudioClip;
		[SerializeField]
		private AudioClip	m_hideAudioClip;

		private bool		m_isTwoPart = false;
		private string		m_endString;
		#endregion



		#region MonoBehaviour functions
		private void	Start()
		{
			Show();
		}
		#endregion



		#region Functions
		public void		Show()
		{
			m_text.text = string.Empty;
			if (dontAnimate == false)
			{
				BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.UI, m_showAudioClip, 0.0f);
				m_animator.Play("Show");
			}
		}

		public override void	Close()
		{
			if (m_isTwoPart == true)
			{
				BehaviourSingleton<FirstTimeFlow>.Instance.ShowDialog(m_endString);
				m_isTwoPart = false;
				// The flag is cleared before the recursive call, so the second pass takes the hide
				// branch.
				Close();
			}
			else
			{
				BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.UI, m_hideAudioClip, 0.0f);
				if (m_audioSource != null && m_audioSource.isPlaying)
					m_audioSource.Stop();
				m_animator.Play("Hide");
				// The 0.45 second delay leaves time for the Hide animation before the object is
				// destroyed.
				Destroy(gameObject, 0.45f);
			}
		}

		private void	OnDestroy()
		{
			if (m_audioSource != null && m_audioSource.isPlaying)
				m_audioSource.Stop();
		}

		public string	text
		{
			set
			{
				m_textString = value;
				if (m_textString.Contains("%PLAYER%"))
					m_textString = m_textString.Replace("%PLAYER%", PlayerData.nickname);
				int index = m_textString.IndexOf("[BR]");
				if (index != -1)
				{
					string firstPart = m_textString.Substring(0, index);
					// Only the first [BR] splits the text, and its four characters are skipped.
					// For example, "Hi[BR]Bye[BR]End" shows "Hi" and keeps "Bye[BR]End" for Close.
					m_endString = m_textString.Substring(index + 4);
					m_textString = firstPart;
					m_isTwoPart = true;
				}
			}
		}

		public Animator	animator
		{
			get { return m_animator; }
		}

		public void		AnimateText()
		{
			m_audioSource = BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.UI, m_textAudioClip, 0.0f);
			if (m_audioSource != null)
				m_audioSource.loop = true;
			// The text tween runs linearly for one second, and its completion stops the looping
			// sound.
			Holoville.HOTween.HOTween.To(m_text, 1.0f, new Holoville.HOTween.TweenParms().Prop("text", m_textString).OnComplete(OnTextAnimationDone).Ease(Holoville.HOTween.EaseType.Linear));
		}

		private void	OnTextAnimationDone()
		{
			if (m_audioSource != null)
				m_audioSource.Stop();
		}
		#endregion
	}
}
