/*
 * A timed popup that announces hard currency gained, with an icon that callers can set.
 */
namespace UI.Popup {

	using UnityEngine;
	using UnityEngine.UI;

	public class HardCurrencyGainPopup : TimeoutPopup {

		[SerializeField] private Text		m_text;
		[SerializeField] private Image		m_icon;

		public HardCurrencyGainPopup() {
			
		}

		/// <summary>
		/// Builds three lines: localized text A, the amount floored to an integer, then localized
		/// text B. For example, 12.7 shows as 12.
		/// </summary>
		public float amount {
			set { m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%HARD_CURRENCY_GAIN_A%") + "\n"  + Mathf.FloorToInt(value) + "\n" + BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%HARD_CURRENCY_GAIN_B%"); }
		}

		public Sprite icon {
			set { m_icon.sprite = value; }
		}
	}}
