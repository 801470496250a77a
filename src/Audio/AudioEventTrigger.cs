/*
 * Plays a UI click sound, normal or invalid depending on whether the sibling Button was
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Audio
{
	public class AudioEventTrigger : MonoBehaviour, IEventSystemHandler, IPointerClickHandler
	{
		private Button m_button;

		private bool m_buttonWasInteractable;

		private void Start()
		{
			m_button = GetComponent<Button>();
		}

		private void Update()
		{
			if (m_button != null)
			{
				m_buttonWasInteractable = m_button.interactable;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (m_button != null)
			{
				// Uses the state cached in the last Update, so a change to interactable during
				// this click does not change which sound plays.
				if (m_buttonWasInteractable)
				{
					BehaviourSingleton<UIAudio>.Instance.PlayButton();
				}
				else
				{
					BehaviourSingleton<UIAudio>.Instance.PlayButtonInvalid();
				}
			}
		}
	}
}
