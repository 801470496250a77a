/*
 * Creates and parents every UI popup under this object, localizing titles, messages and button
 * texts through the Localizer before display. Several lists track popups by role: warnings keyed
 * by title, popups that CloseAllClosable may dismiss, and an ordered queue that shows one popup at
 * a time. The queue relies on Popup.Close calling QueueClose for popups flagged as queued, which
 * moves on to the next entry and runs a completion callback once the list is empty. The shop is
 * held as one instance until ShopClosed clears it, and the loading popup is a scene object that is
 * only toggled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Popup
{
    /// <summary>
    /// Handles popups. Lets you instantiate easily any popup
    /// </summary>
    public class PopupManager : BehaviourSingleton<PopupManager>
    {
        [SerializeField]
        private GenericPopup m_okPopupPrefab;

        [SerializeField]
        private YesNoPopup m_yesNoPopup;

        [SerializeField]
        private NotEnoughHardPopup m_notEnoughHard;

        [SerializeField]
        private NotEnoughSoftPopup m_notEnoughSoft;

        [SerializeField]
        private ShopPopup m_shopPopupPrefab;

        [SerializeField]
        private Popup m_loadPopupPrefab;

        [SerializeField]
        private ModuleInfoPopup m_moduleInfoPopup;

        [SerializeField]
        private ShipEmptiedPopup m_shipEmptiedPopup;

        [SerializeField]
        private YesNoPopup m_rateGamePrefab;
        
        /// <summary>
        /// Scene instance that is shown and hidden, never instantiated; IsLoading reports its
        /// active state.
        /// </summary>
        [SerializeField]
        private Popup m_loadingPopup;

        // all warning popups should add themselves to this stack
        private List<GenericPopup> m_warningPopups = new List<GenericPopup>();
        // closable popups
        private List <Popup> m_closablePopups = new List<Popup>();
        /// <summary>
        /// The caller's list itself, not a copy; QueueClose removes entries from it as popups
        /// close.
        /// </summary>
        private List<Popup> m_popupQueue;
        /// <summary>
        /// Popup currently shown from the queue; once destroyed, Unity's null comparison makes it
        /// count as null here.
        /// </summary>
        private Popup m_queuePopup;
        private bool m_queueIsComplete;
        /// <summary>
        /// Run by ShowNextPopupInQueue when the queue runs out.
        /// </summary>
        private System.Action m_onQueueCompleteCallback;

        /// <summary>
        /// Open shop instance; ShowShop reuses it, so a second shop is not created until ShopClosed
        /// clears it.
        /// </summary>
        private ShopPopup m_shopPopup;

        /// <summary>
        /// Shows ok popup
        /// Hides itself when OK button is clicked        
        /// </summary>
        /// <param name="title">Title text</param>
        /// <param name="message">Main text</param>
        /// <param name="buttonText">Text on the button</param>
        /// <param name="callback">Optional callback to run when button is pressed</param>
        public void ShowOkPopup(string title, string message, string buttonText = "OK", System.Action callback = null)
        {
            GenericPopup popup = Instantiate(m_okPopupPrefab);
            popup.title = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(title);
            popup.message = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(message);
            popup.buttonText = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(buttonText);
            // Parenting with worldPositionStays false keeps the prefab's local layout under this
            // manager's transform.
            popup.transform.SetParent(transform, false);
            popup.callback = callback;
        }

        /// <summary>
        /// Destroyed entries are skipped by Unity's null check; the list is cleared afterwards, so
        /// each popup is closed at most once per call.
        /// </summary>
        public void CloseAllClosable()
        {
            for(int i = 0; i < m_closablePopups.Count; ++i)
            {
                if (m_closablePopups[i] != null)
                    m_closablePopups[i].Close();
            }

            m_closablePopups.Clear();
        }

        public void ShowWarningPopup(string title, string message, string buttonText= "OK", System.Action callback = null)
        {
            GenericPopup existingPopup = null;

            // Find if an existing warning popup exists
            for (int i = 0; i < m_warningPopups.Count; ++i)
            {
                // Stops at the first entry that is destroyed or whose title equals the localized
                // title, so only one old entry is closed and removed per call.
                if (m_warningPopups[i] == null || m_warningPopups[i].title == BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(title))
                {
                    existingPopup = m_warningPopups[i];
                    break;
                }
            }

            if (existingPopup != null)
                existingPopup.Close();

            // Runs even when no entry matched, so the new popup is added alongside the existing
            // ones.
            m_warningPopups.Remove(existingPopup);

            GenericPopup popup = Instantiate(m_okPopupPrefab);
            popup.title = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(title);
            popup.message = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(message);
            popup.buttonText = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(buttonText);
            popup.transform.SetParent(transform, false);
            popup.callback = callback;
            m_warningPopups.Add(popup);
        }

        /// <summary>
        /// Shows popup with two buttons
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="yesText"></param>
        /// <param name="noText"></param>
        /// <param name="yesCallback"></param>
        /// <param name="noCallback"></param>
        public void ShowYesNoPopup(string title, string message, string yesText = "YES", string noText = "NO", System.Action yesCallback = null, System.Action noCallback = null, bool closable = false)
        {
            YesNoPopup popup = Instantiate(m_yesNoPopup);
            popup.title = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(title);
            popup.message = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(message);
            popup.transform.SetParent(transform, false);

            popup.okButtonText = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(yesText);
            popup.yesCallback = yesCallback;

            popup.noButtonText = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(noText);
            popup.noCallback = noCallback;

            // Only popups opened with closable true are closed by CloseAllClosable.
            if(closable)
                m_closablePopups.Add(popup);
        }

        /// <summary>
        /// Same setup as ShowYesNoPopup but built from the rate-game prefab and never added to the
        /// closable list.
        /// </summary>
        public void ShowRateGamePopup(string title, string message, string yesText = "YES", string noText = "NO", System.Action yesCallback = null, System.Action noCallback = null)
        {
            YesNoPopup popup = Instantiate(m_rateGamePrefab);
            popup.title = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(title);
            popup.message = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(message);
            popup.transform.SetParent(transform, false);

            popup.okButtonText = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(yesText);
            popup.yesCallback = yesCallback;

            popup.noButtonText = BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(noText);
            popup.noCallback = noCallback;
        }
        
        public void ShowLoadPopup()
        {
            m_loadingPopup.gameObject.SetActive(true);
        }

        public void HideLoadPopup()
        {
            m_loadingPopup.gameObject.SetActive(false);
        }

        public bool IsLoading()
        {
            return m_loadingPopup.gameObject.activeSelf;
        }

        /// <summary>
        /// Shows popups one after another in a queue
        /// When the queue is complete, runs the callback
        /// </summary>        
        public void ShowPopupQueue(List<Popup> popupQueue, System.Action onCompleteCallback = null)
        {
            // A queue already showing a popup is cut off before the new one starts.
            if (m_queuePopup != null)
            {
                // The old queue is dropped: its popup closes without showing the next one
                m_queuePopup.isQueued = false;
                m_queuePopup.Close();
            }

            m_onQueueCompleteCallback = onCompleteCallback;
            m_popupQueue = popupQueue;
            // Every queued popup is hidden and flagged up front, so closing any of them reports
            // back through QueueClose.
            foreach(Popup popup in m_popupQueue)
            {
                popup.gameObject.SetActive(false);
                popup.isQueued = true;
            }
            // With an empty list this goes straight to the completion branch and runs the callback
            // at once.
            ShowNextPopupInQueue();

            m_queueIsComplete = false;
        }

        /// <summary>
        /// Called from Popup.Close; removes the closing popup and shows whichever popup is now
        /// first.
        /// </summary>
        public void QueueClose(Popup popup)
        {
            m_popupQueue.Remove(popup);

            ShowNextPopupInQueue();
        }

        private void ShowNextPopupInQueue()
        {
            // If queue continues
            if (m_popupQueue.Count > 0)
            {
                // The popup at index 0 is the next one; it is activated and parented only when its
                // turn comes.
                m_queuePopup = m_popupQueue[0];
                m_queuePopup.gameObject.SetActive(true);
                m_queuePopup.transform.SetParent(transform, false);
            }
            else
            {
                // Run callback when queue is complete                
                m_queueIsComplete = true;
                // The callback is optional and stays stored, so a later empty advance would run it
                // again.
                if (m_onQueueCompleteCallback != null)
                    m_onQueueCompleteCallback();
            }
        }

        /// <summary>
        /// Shows any popup
        /// </summary>
        /// <param name="popup">The popup you want to show</param>
        public void ShowCustomPopup(Popup popup, bool addToClosable = false)
        {
            // Takes an existing popup instance and only reparents it; the caller creates it.
            popup.transform.SetParent(transform, false);

            if(addToClosable)
                m_closablePopups.Add(popup);
        }

        /// <summary>
        /// Must be called when the shop closes, or ShowShop keeps the stale reference and won't
        /// open another.
        /// </summary>
        public void ShopClosed()
        {
            m_shopPopup = null;
        }

        public void ShowShop()
        {
            if(m_shopPopup == null)
            {
                m_shopPopup = Instantiate(m_shopPopupPrefab);

                // Ensure shop popup is parented to popup manager
                m_shopPopup.transform.SetParent(transform, false);
            }
        }

        /// <summary>
        /// Closable so CloseAllClosable can dismiss it; its own button closes it and opens the
        /// shop.
        /// </summary>
        internal void ShowNotEnoughHard()
        {
            NotEnoughHardPopup popup = Instantiate(m_notEnoughHard);
            popup.transform.SetParent(transform, false);

            m_closablePopups.Add(popup);
        }

        /// <summary>
        /// The buy button on this popup closes it and then calls the given callback, so the
        /// callback must not be null.
        /// </summary>
        internal void ShowNotEnoughSoft(int softAmount, int hardAmount, System.Action callback)
        {
            NotEnoughSoftPopup popup = Instantiate(m_notEnoughSoft);
            popup.transform.SetParent(transform, false);

            popup.SetAmounts(softAmount, hardAmount);
            popup.callback = callback;

            m_closablePopups.Add(popup);
        }

        /// <summary>
        /// A price of -1 with no callback means plain info: the price area stays hidden, though
        /// SetPrice still writes the value.
        /// </summary>
        public void ShowModuleInfo(ShipBuilding.Modules.Module module, System.Action onBuyCallback = null, long price = -1)
        {
            ModuleInfoPopup popup = Instantiate(m_moduleInfoPopup);           

            popup.SetPrice(price);

            // The price area opens when a price is given or when a buy callback exists, even with
            // the default price.
            if(price > -1 || onBuyCallback != null)
                popup.ShowPriceMenu();
            
            if (onBuyCallback != null)
                popup.ShowButtons();

            if (onBuyCallback != null)
            {                
                // The buy button closes the popup before running the callback, so the callback
                // runs with the popup already on its way out.
                popup.techYes.onClick.AddListener(delegate { popup.Close(); onBuyCallback(); });
            }

            popup.transform.SetParent(transform, false);

            // The module is set last, after parenting; this triggers SetInfo and draws the
            // content.
            popup.module = module;       
        }

        /// <summary>
        /// Not tracked in any list, so CloseAllClosable leaves it open.
        /// </summary>
        internal void ShowShipEmptiedPopup(int hardReward, int slot)
        {
            ShipEmptiedPopup popup = Instantiate(m_shipEmptiedPopup);

            popup.SetValues(hardReward, slot);

            popup.transform.SetParent(transform, false);
        }

        /// <summary>
        /// Instantiates any popup and sets it parent to popup manager. Use sparingly
        /// </summary>
        /// <param name="prefab"></param>
        /// <returns></returns>
        internal Popup InstantiateCustom(Popup prefab)
        {
            // The returned popup is not added to the closable list or the queue, so the caller
            // decides how it is closed.
            Popup popup = Instantiate(prefab);

            popup.transform.SetParent(transform, false);

            return popup;
        }
    }
}
