/*
 * Lists each stored retention battle as a row cloned from a template, colored and labeled by its
 * result. Each row plays its win or lose animation after a staggered delay. Closing clears the
 * battle list held by ServerManager, so the same battles are not listed again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
	public class RetentionDetailPopup : Popup
	{
		#region Variables
		[SerializeField]
		private	GameObject	m_element;
		[SerializeField]
		private	ScrollRect	m_scrollRect;
		[SerializeField]
		private	RectTransform m_container;
		[SerializeField]
		private	Color		m_winColor;
		[SerializeField]
		private	Color		m_loseColor;
		[SerializeField]
		private	float		m_animationDelayStep = 0.4f;
		#endregion



		#region MonoBehaviour functions
		private void	Start()
		{
			// The first row animates after 1 second and each later row one step later. With the
			// default step of 0.4, rows start at 1.0, 1.4 and 1.8 seconds.
			float delay = 1.0f;

			// We need to show a row for every battle
			foreach (RetentionBattleData battle in BehaviourSingleton<ServerManager>.Instance.retentionBattles)
			{
				GameObject row = Instantiate(m_element);
				Animator animator = row.GetComponent<Animator>();
				row.transform.SetParent(m_container, false);
				row.GetComponent<Image>().color = battle.result ? m_winColor : m_loseColor;

				// We'll need to set up some values so that the animation shows correctly
				row.transform.FindChild("EnemyName").GetComponent<Text>().text = PlayerData.GetEnemyName();
				row.transform.FindChild("EnemyShip").GetComponent<Text>().text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(BehaviourSingleton<Data.BlueprintDatabase>.Instance.GetBlueprint(battle.blueprint).bpName);
				row.transform.FindChild("PlayerName").GetComponent<Text>().text = PlayerData.nickname;
				row.transform.FindChild("PlayerShip").GetComponent<Text>().text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(NonPersistentSingleton<ShipyardUI>.Instance.GetShip(battle.slot).GetName());
				if (battle.result)
				{
					StartCoroutine(AnimateElement(animator, "BattleDetailBoxWin", delay));
					// Only winning rows fill the Win/SoftGain reward label.
					row.transform.FindChild("Win/SoftGain").GetComponent<Text>().text = battle.rewardMoney.ToString();
				}
				else
					StartCoroutine(AnimateElement(animator, "BattleDetailBoxLose", delay));

				delay += m_animationDelayStep;
			}
			// A normalized position of (0, 1) scrolls the list to its top.
			m_scrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);
			// The template row is destroyed once every clone has been made from it.
			Destroy(m_element);
		}

		public override void	Close()
		{
			base.Close();
			BehaviourSingleton<ServerManager>.Instance.retentionBattles.Clear();
		}
		#endregion



		#region Private functions
		private IEnumerator		AnimateElement(Animator animator, string animation, float delay)
		{
			// The coroutine runs on this popup, so destroying the popup before the delay ends
			// stops the row from animating.
			yield return new WaitForSeconds(delay);
			animator.Play("BattleDetailBox");
			animator.Play(animation);
		}
		#endregion
	}
}
