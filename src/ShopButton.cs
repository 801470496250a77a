/*
 * Shop entry for one in-app purchase: Init fills the price, hard-currency amount and bonus labels
 * from the Biller and Settings singletons, and OnButton forwards a purchase of that product to the
 * owning ShopPopup. Init must run before OnButton, since the product id and popup are only stored
 * there.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Utils;
using UI.Popup;
using UnityEngine.UI;
using Utils.Localization;

public class ShopButton : MonoBehaviour
{
    [SerializeField]
    private Text m_priceText;
    [SerializeField]
    private Text m_hardText;
    [SerializeField]
    private Text m_bonusText;
    [SerializeField]
    private string m_bonusTextFormat;
    [SerializeField]
    private string m_bonusTextLocaleId;

    private string m_iap;
    private ShopPopup m_shopPopup;

    public void Init(string iap, ShopPopup shopPopup)
    {
        // m_hardText keeps N/A when no iaps entry matches the id; the price label is overwritten
        // below.
        m_priceText.text = "N/A";
        m_hardText.text = "N/A";

        m_iap = iap;
        m_shopPopup = shopPopup;

        // Localized price and currency joined by a space, e.g. "0.99" and "USD" give "0.99 USD".
        m_priceText.text = BehaviourSingleton<Biller>.Instance.GetLocalizedPrice(iap) + " " + BehaviourSingleton<Biller>.Instance.GetLocalizedCurrency(iap);

        // Every entry is scanned, so with duplicate keys the last match wins.
        foreach (System.Collections.Generic.KeyValuePair<string, int> kv in BehaviourSingleton<Settings>.Instance.iaps) {
            if (kv.Key == iap) {
                m_hardText.text = kv.Value.ToString();
            }
        }

        foreach(KeyValuePair<string, int> kv in BehaviourSingleton<Settings>.Instance.iap_bonuses)
        {
            if(kv.Key == iap)
            {
                // Positive bonus: format slot {0} gets the amount and {1} the localized label,
                // falling back to BONUS when the lookup is empty. A zero or negative bonus hides
                // the label; with no matching entry it is left as authored.
                if(kv.Value > 0)
                {                    
                    string bonus = BehaviourSingleton<Localizer>.Instance.Convert(m_bonusTextLocaleId);
                    if(string.IsNullOrEmpty(bonus))
                    {
                        bonus = "BONUS";
                    }

                    m_bonusText.text = string.Format(m_bonusTextFormat, kv.Value.ToString(), bonus);
                }
                else
                {
                    m_bonusText.gameObject.SetActive(false);
                }
            }
        }
    }

    public void OnButton()
    {
        // Does nothing when no popup was given or it has been destroyed; the try-buy event is
        // tracked before the purchase starts.
        if(m_shopPopup)
        {
            BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_ShopTryBuy);

            m_shopPopup.BuyPackage(m_iap);
        }
    }	
}
