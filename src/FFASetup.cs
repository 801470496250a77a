/*
 * Builds the free-for-all fleet screen and handles buying ships for it and entering battle.
 * OnEnable gates the screen by player level, shows a one-time help popup, fills the nine fleet
 * slots with owned ships, and lists each non-hidden, level-unlocked blueprint with its FFA price
 * and a buy button. BuyShip prices the ship in soft currency and, when soft runs short, offers
 * hard currency through a popup whose callback retries with hard allowed. It then subscribes to
 * the server purchase event before sending the request. OnShipPurchased unsubscribes, applies the
 * server's currency values, records the ship on success and returns to the FFA menu.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Data;
using UI;
using UI.Popup;
using Utils.Localization;
using UnityEngine.UI;

public class FFASetup : NonPersistentSingleton<FFASetup>
{

	[SerializeField]
	private FFAFleetView m_fleetView;
	[SerializeField]
	private GameObject m_shipTemplate;
	[SerializeField]
	private GameObject m_ffaLocked;
	[SerializeField]
	private RectTransform m_shipsContainer;
	[SerializeField]
	private ScrollRect m_scrollRect;
	[SerializeField]
	private Sprite m_emptySlotIcon;
	[SerializeField]
	private Text m_flagShipBonusText;
	[SerializeField]
	private Text m_slotsText;
	[SerializeField]
	private Text m_ffaButtonText;
	[SerializeField]
	private Button m_ffaButton;
	/// <summary>
	/// Static so the scroll position outlives this object. OnScrolled writes it and OnEnable
	/// restores it; 1 is the top of the vertical scroll range.
	/// </summary>
	private static float m_lastScrollRectPosition = 1f;
	[SerializeField]
	private Popup m_helpPopup;

	/// <summary>
	/// Ship added to PlayerData.FFAShips when the purchase event reports success.
	/// </summary>
	private string m_purchaseShipBp;
	/// <summary>
	/// Set before the soft-currency check, so BuyShipUseHard can retry the same blueprint after the
	/// not-enough-soft popup.
	/// </summary>
	private string m_lastPurchaseBp;

	public Sprite emptySlotIcon
	{
		get
		{
			return m_emptySlotIcon;
		}
	}

	void Update()
	{
		if (PlayerData.FFATimer > 0)
		{
			// Example: a timer of 3725.4 gives 3725 seconds and 62 minutes, then 1 hour; the
			// modulos reduce these to 2 minutes and 5 seconds. minutes / 60 is integer division,
			// so the floor is already applied.
			int seconds = Mathf.FloorToInt(PlayerData.FFATimer);
			int minutes = Mathf.FloorToInt(PlayerData.FFATimer / 60);
			int hours = Mathf.FloorToInt(minutes / 60);
			minutes = minutes % 60;
			seconds = seconds % 60;
			m_ffaButtonText.text = hours + ":" + Utils.StringUtil.WrapZeroFront(minutes.ToString(), 2) + ":" + Utils.StringUtil.WrapZeroFront(seconds.ToString(), 2);

			m_ffaButton.interactable = false;
		}
		else
		{
			m_ffaButtonText.text = Localizer.Instance.Convert("%FFA_COMBAT%");

			m_ffaButton.interactable = true;
		}
	}

	void OnEnable()
	{
		// Below the level requirement only the locked overlay is shown, and the rest of the setup
		// is skipped.
		if (PlayerData.playerLevel < Settings.Instance.ffaLevelRequirement)
		{
			m_ffaLocked.gameObject.SetActive(true);
			return;
		}
		else
		{
			m_ffaLocked.gameObject.SetActive(false);
		}

		// The achievement counter serves as a seen flag, so the help popup is shown on the first
		// qualifying enable only.
		if (Achievements.Instance.Get("FFA_Setup") == 0)
		{
			PopupManager.Instance.ShowCustomPopup(Instantiate(m_helpPopup), false);
			Achievements.Instance.Set("FFA_Setup", 1);
		}

		// OnEnable runs each time the screen is shown, so rows from the previous build are
		// destroyed first.
		foreach (Transform child in m_shipsContainer)
		{
			Destroy(child.gameObject);
		}
		// Nine is the fleet cap; it also appears in the slot text and in both fleet-full checks.
		for (int i = 0; i < 9; i++)
		{
			m_fleetView.SetSlotIcon(i, m_emptySlotIcon);
		}

		List<Blueprint> fleet = new List<Blueprint>();
		foreach (string bp in PlayerData.FFAShips)
		{
			fleet.Add(BlueprintDatabase.Instance.GetBlueprint(bp));
		}
		m_slotsText.text = PlayerData.FFAShips.Count + "/9";

		fleet.Sort(HighestLevelFirst);
		for (int i = 0; i < fleet.Count; i++)
		{
			m_fleetView.SetSlotIcon(i, fleet[i].icon);
		}

		// Ascending sort followed by Reverse gives highest required level first. This reorders the
		// shared database list in place.
		BlueprintDatabase.Instance.values.Sort(LowestLevelFirst);
		BlueprintDatabase.Instance.values.Reverse();
		// The template stays hidden; each clone is activated on its own.
		m_shipTemplate.SetActive(false);
		int count = 0;
		foreach (Blueprint bp in BlueprintDatabase.Instance.values)
		{
			// Skipped blueprints are not counted, so the container height matches the visible
			// rows.
			if (bp.category == Blueprint.ShipCategory.Hidden || PlayerData.playerLevel < bp.requiredLevel)
			{
				continue;
			}

			count++;
			GameObject shiptmpl = Instantiate(m_shipTemplate) as GameObject;
			shiptmpl.SetActive(true);
			shiptmpl.transform.SetParent(m_shipsContainer, false);

			// Example: cost 1000, discount 0.2 and multiplier 1.5 give ceil(1000 × 0.8 × 1.5) =
			// 1200; an ffaPriceExtra of 50 makes 1250. BuyShip and GoToBattle repeat this formula,
			// so all three must stay in step.
			float discount = 1f;
			discount -= Settings.Instance.GetBPDiscount(bp.requiredLevel);

			int price = Mathf.CeilToInt(bp.cost * discount * Settings.Instance.ffaPriceMultiplier);
			price += bp.ffaPriceExtra;

			shiptmpl.transform.FindChild("ShipIcon").GetComponent<Image>().sprite = bp.icon;
			shiptmpl.transform.FindChild("ShipName").GetComponent<Text>().text = Localizer.Instance.Convert(bp.bpName);
			shiptmpl.transform.FindChild("CreditsArea/Soft").GetComponent<Text>().text = TextNumberDotDivider.Convert(price.ToString());

			// Local copy so that each listener captures its own blueprint name.
			string copy = bp.name;
			Button button = shiptmpl.transform.FindChild("PlusIcon").GetComponent<Button>();
			button.onClick.AddListener(() => BuyShip(copy));

			// Buy buttons are disabled on a full fleet; BuyShip checks the cap again.
			button.interactable = (PlayerData.FFAShips.Count < 9);
		}

		// Example: 2 ships with a bonus of 0.25 give floor(2 × 0.25 × 100) = 50, shown as 50%.
		int bonusAmount = Mathf.FloorToInt(PlayerData.FFAShips.Count * Settings.Instance.ffaFlagDmgBonus * 100);
		int bonusHP = Mathf.FloorToInt(PlayerData.FFAShips.Count * Settings.Instance.ffaFlagHPBonus * 100);
		m_flagShipBonusText.text = Localizer.Instance.Convert("%FFA_FLAG_SHIP_BONUS% HP: " + bonusHP + "%, DMG: " + bonusAmount + "%");

		float maxHeight = ((RectTransform)m_shipTemplate.transform).sizeDelta.y * count;
		m_shipsContainer.sizeDelta = new Vector2(m_shipsContainer.sizeDelta.x, maxHeight);
		m_scrollRect.verticalNormalizedPosition = m_lastScrollRectPosition;
	}

	public void OnScrolled()
	{
		m_lastScrollRectPosition = m_scrollRect.verticalNormalizedPosition;
	}

	/// <summary>
	/// useHard is false on a tap and true on the retry from BuyShipUseHard.
	/// </summary>
	public void BuyShip(string bp, bool useHard = false)
	{
		if (PlayerData.FFAShips.Count >= 9)
		{
			PopupManager.Instance.ShowOkPopup("%FLEET_FULL%", "%FLEET_FULL_MESSAGE%", "OK", null);
			return;
		}

		m_lastPurchaseBp = bp;

		Blueprint blueprint = BlueprintDatabase.Instance.GetBlueprint(bp);
		float discount = 1f;
		discount -= Settings.Instance.GetBPDiscount(blueprint.requiredLevel);

		int price = Mathf.CeilToInt(blueprint.cost * discount * Settings.Instance.ffaPriceMultiplier);
		price += blueprint.ffaPriceExtra;

		// convert the cost to a hard cost if the player does not have enough soft
		int hardCost = 0;
		// hardCost is computed only when soft currency is short. Otherwise it stays 0, and the
		// hard-currency check below passes.
		if (PlayerData.softCurrency < price)
		{
			hardCost = Mathf.CeilToInt(Utils.MathUtil.ShipPriceSoftToHardWithDiscount(blueprint, PlayerData.softCurrency, price, blueprint.hardCost) * Settings.Instance.ffaPriceMultiplier);
		}

		// On a first attempt the purchase stops here, and the popup gets BuyShipUseHard as its
		// continuation.
		if (PlayerData.softCurrency < price && !useHard)
		{
			PopupManager.Instance.ShowNotEnoughSoft(PlayerData.softCurrency, hardCost, BuyShipUseHard);
			return;
		}

		if (PlayerData.hardCurrency >= hardCost)
		{
			// Subscribing before the request ensures the response is not missed; OnShipPurchased
			// removes the subscription.
			EventManager.Attach<ServerManager.FFAShipPurchaseEvent>(OnShipPurchased);
			m_purchaseShipBp = bp;
			ServerManager.Instance.PurchaseFFAShip(bp, PlayerData.FFAShips.Count);

			AnalyticsManager.Instance.TrackCurrencyUse("FFAPurchase", hardCost, price, bp);

			PopupManager.Instance.ShowLoadPopup();
		}
		else
		{
			PopupManager.Instance.ShowNotEnoughHard();
		}
	}

	/// <summary>
	/// Repeats the last attempted purchase with hard currency allowed.
	/// </summary>
	private void BuyShipUseHard()
	{
		BuyShip(m_lastPurchaseBp, true);
	}

	private void OnShipPurchased(ServerManager.FFAShipPurchaseEvent e)
	{
		EventManager.Detach<ServerManager.FFAShipPurchaseEvent>(OnShipPurchased);

		DebugWrapper.Log("ermahgerd");
		// Currency balances are taken from the server result whether or not the purchase
		// succeeded.
		PlayerData.hardCurrency = e.newHardValue;
		PlayerData.softCurrency = e.newSoftValue;
		PopupManager.Instance.HideLoadPopup();

		if (e.success)
		{
			DebugWrapper.Log("Success");
			PlayerData.FFAShips.Add(m_purchaseShipBp);
		}

		PlayerMenu.Instance.GoToFFA();
	}

	/// <summary>
	/// Sums the FFA price of every owned ship for tracking, then enters battle. An empty fleet only
	/// shows a popup.
	/// </summary>
	public void GoToBattle()
	{
		if (PlayerData.FFAShips.Count > 0)
		{
			int totalCost = 0;
			foreach (string bp in PlayerData.FFAShips)
			{
				Blueprint blueprint = BlueprintDatabase.Instance.GetBlueprint(bp);
				float discount = 1f;
				discount -= Settings.Instance.GetBPDiscount(blueprint.requiredLevel);

				int price = Mathf.CeilToInt(blueprint.cost * discount * Settings.Instance.ffaPriceMultiplier);
				price += blueprint.ffaPriceExtra;
				totalCost += price;
			}
			TrackerManager.Instance.SendEvent(TrackEventName.TE_BattleFleetArena, "Fleet Costs", totalCost);
			ServerManager.Instance.EnterFFABattle();
			PlayerMenu.Instance.GoToFFABattle();
		}
		else
		{
			PopupManager.Instance.ShowOkPopup("%FLEET_EMPTY%", "%FLEET_EMPTY_MESSAGE%", "OK", null);
		}
	}

	/// <summary>
	/// Applies the level discount only, without the FFA multiplier or extra, so this figure differs
	/// from the listed FFA price.
	/// </summary>
	public int GetCost(Blueprint bp)
	{
		float discount = 1f;
		discount -= Settings.Instance.GetBPDiscount(bp.requiredLevel);
		return Mathf.CeilToInt(bp.cost * discount);
	}

	private int LowestLevelFirst(Blueprint x, Blueprint y)
	{
		return x.requiredLevel.CompareTo(y.requiredLevel);
	}

	/// <summary>
	/// Reversed comparison sorts by descending required level.
	/// </summary>
	private int HighestLevelFirst(Blueprint x, Blueprint y)
	{
		return y.requiredLevel.CompareTo(x.requiredLevel);
	}
}
