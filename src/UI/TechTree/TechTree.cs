/*
 * Builds a scrollable three-column tech tree of module buttons, grouped into rows by required
 * player level, and handles buying those modules. A rebuild runs as a coroutine that clears the
 * columns, adds a spacer row, one row per level that has modules and a footer, then tweens the
 * scroll to the first row holding a module the player's level allows but that is unbought, or else
 * the first locked row. Purchases go either to the first-time flow's fake state, which triggers a
 * rebuild through the UnlockedTechsLoaded event, or to the server, whose TechPurchaseEvent reply
 * updates currencies and animates the matching button. The purchased module is held in a field
 * between request and reply.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using ShipBuilding;
using ShipBuilding.Modules;
using Data;
using Utils;
using UI.Popup;
using UnityEngine.UI;
using Utils.Localization;
using DG.Tweening;

namespace UI.TechTree
{
    public class TechTree : NonPersistentSingleton<TechTree>
    {
        [SerializeField]
        private Transform m_weaponsContainer;
        [SerializeField]
        private Transform m_defenseContainer;
        [SerializeField]
        private Transform m_utilityContainer;
        [SerializeField]
        private TechTreeButton m_techTemplate;
        [SerializeField]
        private Sprite m_unlockedBackground;

        [SerializeField]
        private ScrollRect m_scrollRect;

        private int m_unlockedLevel;
        private TechTreeButton m_firstUnlockedTech;

        /// <summary>
        /// True while PopulateTechList runs; OnScroll ignores positions produced by the rebuild's
        /// own scroll resets.
        /// </summary>
        private bool m_isPopulating;

        /// <summary>
        /// Module of the pending purchase, set before the server request and read when
        /// TechPurchaseEvent arrives; only one pending purchase is held.
        /// </summary>
        private Module m_modulePurchased;

        /// <summary>
        /// Every button created since the last rebuild, including empty placeholders; searched by
        /// module in OnTechPurchase.
        /// </summary>
        private List<TechTreeButton> m_techTreeButtons = new List<TechTreeButton>();

        /// <summary>
        /// Static, so the stored position is shared by all instances and outlives any one of them;
        /// starts at the top (1.0).
        /// </summary>
        static float m_lastVerticalNormalizedPosition = 1.0f;

        void Start()
        {            
            // Builds the tree once; later rebuilds come from the UnlockedTechsLoaded event.
            ShowTechs();
        }

        private void OnEnable()
        {
            ShipyardUI.Instance.HideTechNotification();

            // Rebuilds only react to tech loads while this object is enabled; OnDisable removes
            // the same handler.
            EventManager.Attach<ServerManager.UnlockedTechsLoaded>(OnTechsLoaded);
        }

        private void OnDisable()
        {
            EventManager.Detach<ServerManager.UnlockedTechsLoaded>(OnTechsLoaded);
        }

        private void OnTechsLoaded(ServerManager.UnlockedTechsLoaded e)
        {
            DebugWrapper.Log("On techs loaded");
            ShowTechs();
        }

        public void OnScroll(Vector2 pos)
        {
            if(!m_isPopulating)
                m_lastVerticalNormalizedPosition = pos.y;
        }

        private void ShowTechs()
        {
            // Stopping first abandons any rebuild already in progress, so two runs never
            // interleave and add duplicate buttons.
            StopAllCoroutines();
            StartCoroutine(PopulateTechList());
        }

        private IEnumerator PopulateTechList()
        {
            m_isPopulating = true;                  

            // The load popup stays up until all rows are built and is hidden just before the
            // scroll tween.
            PopupManager.Instance.ShowLoadPopup();

            m_firstUnlockedTech = null;

            // Destroy is deferred to the end of the frame, so each container's old children go
            // away across the yields below.
            foreach (Transform t in m_weaponsContainer)
            {
                Destroy(t.gameObject);
            }
            yield return null;

            foreach (Transform t in m_defenseContainer)
            {
                Destroy(t.gameObject);
            }
            yield return null;

            foreach (Transform t in m_utilityContainer)
            {
                Destroy(t.gameObject);
            }
            yield return null;

            m_techTreeButtons.Clear();

            List<Module> modules = ModuleDatabase.Instance.GetModulesOfCategory(ModuleCategories.All);

            List<string> unlockedList = PlayerData.techUnlocks;

            // Header spacer row: one empty button per column with level -1, which hides its level
            // label; rowCount starts at 1 to count it.
            CreateTechButton(m_weaponsContainer, null, -1);
            CreateTechButton(m_defenseContainer, null, -1);
            CreateTechButton(m_utilityContainer, null, -1);

            // Forces a layout pass so new buttons are sized, then pins the view to the top while
            // rows are still being added.
            Canvas.ForceUpdateCanvases();
            m_scrollRect.verticalNormalizedPosition = 1.0f;

            yield return null;

            // rowCount counts the header plus each non-empty level row; the footer is not counted.
            // Both indices stay -1 until a matching module is found.
            int rowCount = 1;
            int firstUnlockableIndex = -1;

            int firstLockedIndex = -1;

            // Levels 1 to 50 are scanned in order; a level with no modules adds no row, and
            // modules above level 50 get no button.
            for(int i = 1; i <= 50; i++)
            {
                List<Module> modulesOnLevel = modules.Where(e => e.requiredPlayerLevel == i).ToList();

                if (modulesOnLevel.Count > 0)
                {
                    rowCount++;

                    bool weaponsPut = false;
                    bool defensePut = false;
                    bool utilityPut = false;

                    foreach (Module m in modulesOnLevel)
                    {
                        // The first module the player's level allows but that is not in the unlock
                        // list sets firstUnlockableIndex; the first module above the player's
                        // level sets firstLockedIndex. Both use rowCount - 3, so the first level
                        // row maps to -1 and the second to 0.
                        if (m.requiredPlayerLevel <= PlayerData.playerLevel)
                        {
                            if(firstUnlockableIndex == -1 && !unlockedList.Contains(m.name))
                                firstUnlockableIndex = rowCount - 3;
                        }else if(firstLockedIndex == -1)
                        {
                            firstLockedIndex = rowCount - 3;
                        }


                        // Category is a flag set: a module with several category bits gets a
                        // button in each matching column. Weapon and defense buttons show the
                        // level; utility buttons pass -1 and hide it.
                        if ((m.category & ModuleCategories.Weapons) > 0)
                        {
                            weaponsPut = true;
                            CreateTechButton(m_weaponsContainer, m, i);
                        }
                        if ((m.category & ModuleCategories.Defense) > 0)
                        {
                            defensePut = true;
                            CreateTechButton(m_defenseContainer, m, i);
                        }
                        if ((m.category & ModuleCategories.Utility) > 0)
                        {
                            utilityPut = true;
                            CreateTechButton(m_utilityContainer, m, -1);
                        }
                    }

                    // A column with no module at this level gets an empty placeholder so the row
                    // still has a cell there.
                    if(!weaponsPut)
                    {
                        CreateTechButton(m_weaponsContainer, null, i);
                    }

                    if(!defensePut)
                    {
                        CreateTechButton(m_defenseContainer, null, i);
                    }

                    if(!utilityPut)
                    {
                        CreateTechButton(m_utilityContainer, null, -1);
                    }

                    Canvas.ForceUpdateCanvases();
                    m_scrollRect.verticalNormalizedPosition = 1.0f;

                    // Yielding after each level spreads button creation over frames.
                    yield return null;
                }                
            }

            // Footer spacer row, not counted in rowCount.
            CreateTechButton(m_weaponsContainer, null, -1);
            CreateTechButton(m_defenseContainer, null, -1);
            CreateTechButton(m_utilityContainer, null, -1);

            Canvas.ForceUpdateCanvases();
            m_scrollRect.verticalNormalizedPosition = 1.0f;

            yield return null;

            // Prefers the first unbought but level-available row, otherwise the first locked row;
            // if neither exists the index stays -1.
            int scrollIndex = firstUnlockableIndex;
            if(scrollIndex < 0)
            {
                scrollIndex = firstLockedIndex;
            }

            // Normalized position 1 is the top. Example: scrollIndex 4 with rowCount 10 gives 0.6;
            // an index of -1 gives a value above 1, clamped to the top.
            float pos = 1.0f - ((float)scrollIndex / rowCount);
            pos = Mathf.Clamp01(pos);

            PopupManager.Instance.HideLoadPopup();

            // Tweens from the current position to the target over 0.1 seconds.
            DOTween.To(
                () => m_scrollRect.verticalNormalizedPosition,
                x => m_scrollRect.verticalNormalizedPosition = x,
                pos,
                0.1f
            );

            // Cleared right after the tween starts, so OnScroll no longer ignores positions
            // reported during the tween.
            m_isPopulating = false;
        }

        /// <summary>
        /// A null module makes an empty placeholder; the module setter runs before the level label
        /// is set, and the button is recorded for lookup after a purchase.
        /// </summary>
        private void CreateTechButton(Transform container, Module m, int level)
        {                       
            TechTreeButton techButton = Instantiate(m_techTemplate);

            techButton.module = m;
            // worldPositionStays false keeps the template's local layout under the container.
            techButton.transform.SetParent(container, false);
            techButton.gameObject.SetActive(true);

            techButton.SetLevel(level);

            m_techTreeButtons.Add(techButton);
        }

        /// <summary>
        /// With enough soft currency the tech is charged in soft; otherwise the player is offered
        /// to pay in hard currency through SpendHardOnUnlock. The soft check reads the real
        /// PlayerData balance even in the first-time flow.
        /// </summary>
        public void Unlock(Module module)
        {
            if (PlayerData.softCurrency >= module.cost)
            {
                // If FirstTimeFlow active, fake state
                if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
                {
                    // The fake path never contacts the server: it adjusts the flow's fake balance
                    // and unlock list, then sends UnlockedTechsLoaded with that list, which
                    // reaches OnTechsLoaded and rebuilds the tree.
                    FirstTimeFlow.FlowData data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
                    BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft -= module.cost;
                    BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs.Add(module.name);
                    data.OnTechUnlock.Invoke();
                    EventManager.Send<ServerManager.UnlockedTechsLoaded>(new ServerManager.UnlockedTechsLoaded() { unlockList = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs });
                }
                else
                {                    
                    PopupManager.Instance.ShowLoadPopup();
                    m_modulePurchased = module;

                    // Tracked as 0 hard and module.cost soft.
                    BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("TechPurchase", 0, module.cost, module.name);

                    // Attached before the request so the reply handler is in place when the
                    // response event is sent.
                    EventManager.Attach<ServerManager.TechPurchaseEvent>(OnTechPurchase);

                    ServerManager.Instance.UnlockTech(module.name);
                }
            }
            else
            {
                // The hard cost depends on the current soft balance.
                int cost = module.GetHardCost(PlayerData.softCurrency);

                PopupManager.Instance.ShowNotEnoughSoft(PlayerData.softCurrency, cost, () =>
                {
                    SpendHardOnUnlock(module);
                });
            }            
        }

        private void SpendHardOnUnlock(Module module)
        {
            // Recomputed when the player confirms, so it reflects the soft balance at that moment.
            int cost = module.GetHardCost(PlayerData.softCurrency);
            int beforeSoft = PlayerData.softCurrency;

            if (PlayerData.hardCurrency < cost)
            {
                PopupManager.Instance.ShowNotEnoughHard();
            }
            else
            {
                // Tracked with the hard cost and the soft balance before purchase.
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("TechPurchase", cost, beforeSoft, module.name);
                m_modulePurchased = module;

                EventManager.Attach<ServerManager.TechPurchaseEvent>(OnTechPurchase);

                ServerManager.Instance.UnlockTech(module.name);
            }
        }

        /// <summary>
        /// Handles one server reply: it detaches itself, so later TechPurchaseEvents are ignored
        /// until the next request reattaches it.
        /// </summary>
        private void OnTechPurchase(ServerManager.TechPurchaseEvent e)
        {
            PopupManager.Instance.HideLoadPopup();

            EventManager.Detach<ServerManager.TechPurchaseEvent>(OnTechPurchase);

            // The server's balances are applied whether or not the purchase succeeded.
            PlayerData.softCurrency = e.newSoftValue;
            PlayerData.hardCurrency = e.newHardValue;

            if (e.success)
            {
                BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_BuyTech, "Tech", m_modulePurchased.name);

                PlayerData.techUnlocks.Add(m_modulePurchased.name);

                // Reassigning the module reruns the button's setter, which now finds the name in
                // techUnlocks and shows the unlocked look before the animation plays. If no button
                // holds the module, only the data changes.
                TechTreeButton techButton = m_techTreeButtons.FirstOrDefault(x => x.module == m_modulePurchased);

                if (techButton != null)
                {
                    techButton.module = m_modulePurchased;
                    techButton.AnimateUnlock();
                }
            }
            else
            {
                // Shows the server's reason in an OK popup.
                PopupManager.Instance.ShowOkPopup("%ERROR%", e.reason, "OK", null);
            }
        }
    }
}
