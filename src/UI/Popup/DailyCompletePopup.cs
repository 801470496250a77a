/*
 * Shows daily completion rewards and plays the experience animation. When the animation finishes,
 * any popups the counter queued are passed on to PopupManager.
 */
namespace UI.Popup {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public class DailyCompletePopup : Popup {

		[SerializeField] private Text					m_softCount;
		[SerializeField] private Text					m_hardCount;
		[SerializeField] private ExperienceCounter		m_experienceCounter;

		public DailyCompletePopup()
		{

		}

		public void SetRewards( int hard, int soft, long exp ) {
			// The counts are formatted with TextNumberDotDivider. exp goes to the counter together
			// with the player's current experience and level.
			m_softCount.text = TextNumberDotDivider.Convert( soft.ToString() );
			m_hardCount.text = TextNumberDotDivider.Convert( hard.ToString() );
			
			m_experienceCounter.SetStats( exp, PlayerData.playerExperience, PlayerData.playerLevel );
			m_experienceCounter.Animate();

			StartCoroutine( WaitForCounter() );
		}

		/// <summary>
		/// Polls every 0.1 seconds until the counter reports that it is done. An empty queue shows
		/// nothing.
		/// </summary>
		System.Collections.IEnumerator WaitForCounter()
		{
			while (!m_experienceCounter.isDone)
			{
				yield return new WaitForSeconds (0.1f);
			}

			if (m_experienceCounter.popupQueue.Count > 0)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowPopupQueue (m_experienceCounter.popupQueue);
			}
		}
	}
}
