/*
 * Confirmation popup for buying a ship. SetHardUsageAndName stores the purchase options and
 * appends the ship name to the localized prompt. Accept forwards those options to ShipyardUI and
 * then closes.
 */
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

public class ReplacePopup : Popup
{
	#region Variables
	[SerializeField]
	private Text	m_text;

	private bool	m_useHard;
	private bool	m_lockedBuy;
	#endregion



	#region Functions
	public void		SetHardUsageAndName(bool useHard, string name, bool lockedBuy = false)
	{
		m_useHard = useHard;
		m_text.text = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(m_text.text) + name + "?";
		m_lockedBuy = lockedBuy;
	}

	public void		Accept()
	{
		if (m_lockedBuy)
			NonPersistentSingleton<UI.ShipyardUI>.Instance.ActuallyBuyLocked();
		else
			NonPersistentSingleton<UI.ShipyardUI>.Instance.ActuallyBuyShip(m_useHard, false);
		Close();
	}

	public void		Cancel()
	{
		Close();
	}
	#endregion
}
