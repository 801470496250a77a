/*
 * Fills in and runs the end-of-battle result panel. SetStats writes the titles, currencies, gains
 * and rating change, then starts the experience counter animation and plays victory or defeat
 * music. If the rating rose into a different league, it also queues a LeagueUp popup, unlocks that
 * league's achievement and reports the change. A coroutine waits for the counter to finish, then
 * enables OK and shows any queued popups. OK hides the panel and leaves the match through
 * BattleManager.
 */
using System.Collections;
using Audio;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Utils.ReplayRecord;

namespace UI.Popup
{
	public class BattleResultPopup : NonPersistentSingleton<BattleResultPopup>
	{
		[SerializeField]
		private Text m_titleText;

		[SerializeField]
		private Text m_enemyNameText;

		[SerializeField]
		private Text m_reasonText;

		[SerializeField]
		private Text m_softText;

		[SerializeField]
		private Text m_softGainText;

		[SerializeField]
		private Text m_hardText;

		[SerializeField]
		private Text m_hardGainText;

		[SerializeField]
		private Text m_ratingText;

		[SerializeField]
		private Text m_ratingChangeText;

		[SerializeField]
		private Text m_enemyRatingText;

		[SerializeField]
		private Text m_tipText;

		[SerializeField]
		private ExperienceCounter m_experienceCounter;

		[SerializeField]
		private Button m_okButton;

		[SerializeField]
		private Button m_shareButton;

		[SerializeField]
		private GameObject m_content;

		[SerializeField]
		private LeagueUp m_leagueUpPrefab;

		public void SetStats(bool playerWon, string enemyName, string result, int playerLevel, long playerExperience, long experienceGain, int softCurrency, int hardCurrency, int softGain, int hardGain, int oldRating, int newRating, int enemyRating, string tip)
		{
			m_content.SetActive(true);
			string[] titles = playerWon ? Settings.Instance.victoryTexts : Settings.Instance.defeatTexts;
			// The title is picked at random from the victory or defeat texts each time.
			m_titleText.text = titles[Random.Range(0, titles.Length)];
			m_enemyNameText.text = enemyName;
			m_reasonText.text = Localizer.Instance.Convert(result);
			m_softText.text = TextNumberDotDivider.Convert(softCurrency.ToString());
			m_softGainText.text = "+" + softGain;
			m_hardText.text = TextNumberDotDivider.Convert(hardCurrency.ToString());
			m_hardGainText.text = "+" + hardGain;
			m_ratingText.text = newRating.ToString();
			// The minus sign comes from the number itself. For example, 1200 to 1230 shows "+30",
			// 1200 to 1180 shows "-20", and no change shows "+0".
			m_ratingChangeText.text = (newRating >= oldRating ? "+" : string.Empty) + (newRating - oldRating);
			m_enemyRatingText.text = enemyRating.ToString();
			m_tipText.text = tip;
			m_experienceCounter.SetStats(experienceGain, playerExperience, playerLevel);
			m_experienceCounter.Animate();
			// The share button appears only when a replay was recorded.
			m_shareButton.gameObject.SetActive(ReplayRecordManager.Instance.IsRecorded());
			BehaviourSingleton<AudioManager>.Instance.PlayMusic(playerWon ? AudioManager.Music.BattleVictory : AudioManager.Music.BattleDefeat, false, false);
			PlayerData.LeagueData league = PlayerData.GetLeagueForRating(newRating);
			// A league change is celebrated only on a gain; a drop into a lower league shows
			// nothing.
			if (newRating > oldRating && league != PlayerData.GetLeagueForRating(oldRating))
			{
				LeagueUp leagueUp = Instantiate(m_leagueUpPrefab);
				// The icon is taken at the league's index in PlayerData.leagueData, so leagueIcons
				// must follow the same order.
				leagueUp.EnterLeague(Localizer.Instance.Convert(league.name), Settings.Instance.leagueIcons[PlayerData.leagueData.IndexOf(league)], league);
				m_experienceCounter.popupQueue.Add(leagueUp);
				// This expects an achievement whose title equals the league's name.
				BehaviourSingleton<Achievements>.Instance.UnlockLeagueAchievement(Achievements.achievements.Find(a => a.title == league.name).id);
				// The league name is always reported in English, whatever the player's language.
				BehaviourSingleton<AnalyticsManager>.Instance.TrackLeagueIncrease(Localizer.Instance.ConvertLang(league.name, "English"));
			}
			StartCoroutine(WaitForCounter());
		}

		public void ShareReplay()
		{
			ReplayRecordManager.Instance.Share();
		}

		public void DisableOkButton()
		{
			m_okButton.interactable = false;
		}

		private IEnumerator WaitForCounter()
		{
			while (!m_experienceCounter.isDone)
			{
				yield return null;
			}
			// Until the counter finishes, OK stays as callers left it, for example after
			// DisableOkButton.
			m_okButton.interactable = true;
			// The queue may include the LeagueUp added in SetStats along with anything else placed
			// on the counter's queue.
			if (m_experienceCounter.popupQueue.Count > 0)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowPopupQueue(m_experienceCounter.popupQueue, null);
			}
		}

		public void OK()
		{
			m_content.SetActive(false);
			// A practice match and a normal battle each exit through their own BattleManager call.
			if (BehaviourSingleton<BattleManager>.Instance.isPracticeMatch)
			{
				BehaviourSingleton<BattleManager>.Instance.ExitPractice();
			}
			else
			{
				BehaviourSingleton<BattleManager>.Instance.ExitBattle();
			}
		}
	}
}
