/*
 * Builds the scrollable list of ship categories the player can buy from. InitList filters and
 * groups the blueprints by category, finds the first category that holds a ship above the player's
 * level, and creates one ShipCategory row per group, locked or unnamed depending on where it falls
 * relative to that category. It also sizes the container, sets the scroll position and decides
 * whether Show should skip straight to the first row. InitList ends hidden, so Show must be called
 * before the list appears.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ShipPurchaseCategorySelector : NonPersistentSingleton<ShipPurchaseCategorySelector>
    {
        [SerializeField]
        private ScrollRect m_scrollRect;
        [SerializeField]
        private ShipCategory m_categoryTemplate;
        [SerializeField]
        private RectTransform m_categoryContainer;

        //Animation
        [SerializeField]
        private Animator m_animator;
        
        private ShipCategory m_firstCategory;
        private bool m_skipSelection;

        public void InitList()
        {
            m_firstCategory = null;
            // m_firstCategory is reset so CreateCategory records the first new row. Destroy is
            // deferred until the end of the frame.
            foreach (Transform child in m_categoryContainer)
            {
                Destroy(child.gameObject);
            }

            //Group purchasable ships by category
            List<Data.Blueprint> resultList = new List<Data.Blueprint>(Data.BlueprintDatabase.Instance.values);
            // Blueprints with a negative required level are left out of the list.
            resultList.RemoveAll(x => x.requiredLevel < 0);
            resultList.RemoveAll(x => x.category == Data.Blueprint.ShipCategory.Hidden); //Remove anything with category Hidden
            // The query is deferred and runs again in each foreach. Groups come out in ascending
            // category order.
            var orderedByCategory = resultList.OrderBy(ship => ship.category).GroupBy(ship => ship.category, ship => ship);

            int count = 0;
            bool hasFoundShipNotAvailable = false;
            // Keeps this default when no remaining ship requires more than the player's level.
            Data.Blueprint.ShipCategory lastOpenCategory = Data.Blueprint.ShipCategory.Supercarrier;
            // This tiny non-zero value stays in place when no locked ship is found, so the scroll
            // division below never divides by zero.
            float numberOfCats = 1e-05f;
            string shipToGoTo = PlayerPrefs.GetString("NewShip");
            DebugWrapper.Log("newship" + shipToGoTo);

            foreach (var group in orderedByCategory)
            {
                count++;
                var list = group.ToList();

                // Records the first category, in order, that has a ship above the player level.
                // With level 5 and a second group that needs level 7, count is 2 and that group
                // becomes lastOpenCategory.
                if (!hasFoundShipNotAvailable)
                {
                    foreach (var d in list)
                    {
                        if (d.requiredLevel > PlayerData.playerLevel)
                        {
                            numberOfCats = count;
                            hasFoundShipNotAvailable = true;
                            lastOpenCategory = group.Key;
                            break;
                        }
                    }
                }
            }

            foreach (var group in orderedByCategory)
            {
                bool showNewFlap = false;
                foreach (var ship in group)
                {
                    if (ship.bpName.Equals(shipToGoTo))
                    {
                        showNewFlap = true;
                        break;
                    }
                }

                // Categories up to lastOpenCategory can be clicked. The name is also shown for the
                // next enum value; later rows show "?". If lastOpenCategory has value 2, rows 0 to
                // 2 are clickable, row 3 is named but locked, and row 4 shows "?".
                CreateCategory(group.Key, group.ToList(), lastOpenCategory >= group.Key, (int)lastOpenCategory + 1 >= (int)group.Key, showNewFlap, shipToGoTo);
            }

            // The template is hidden only after it has been cloned; each clone is activated in
            // CreateCategory.
            m_categoryTemplate.gameObject.SetActive(false);

            //Set amount of containers
            float containerHeight = (m_categoryTemplate.transform.GetComponent<RectTransform>().sizeDelta.y + m_categoryContainer.GetComponent<VerticalLayoutGroup>().spacing) * count;
            m_categoryContainer.sizeDelta = new Vector2(m_categoryContainer.sizeDelta.x, containerHeight);
            // With 5 groups and the locked ship found in group 2, this assigns 5 / 2 = 2.5.
            m_scrollRect.verticalNormalizedPosition = count / numberOfCats;

            //Skip category selection if only fighter is unlocked.
            m_skipSelection = lastOpenCategory == Data.Blueprint.ShipCategory.Fighter;

            HideInstant();
        }

        private void CreateCategory(Data.Blueprint.ShipCategory shipCategory, List<Data.Blueprint> list, bool isInteractable, bool showName, bool showNewFlap, string shipToGoTo)
        {
            ShipCategory cat = Instantiate(m_categoryTemplate);
            cat.gameObject.SetActive(true);
            cat.Init(shipCategory, list, isInteractable, showName, showNewFlap, shipToGoTo);
            cat.transform.SetParent(m_categoryContainer, false);
            // The first row created is the lowest category, and Show clicks it when selection is
            // skipped.
            if (m_firstCategory == null)
            {
                m_firstCategory = cat;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            // When only Fighter is open, the first row's click takes the player straight into the
            // shipyard without the show animation.
            if (m_skipSelection)
                m_firstCategory.OnClick();
            else
                m_animator.Play("Show");
        }

        public void Hide()
        {
            m_animator.Play("Hide");
        }

        internal void HideInstant()
        {
            // Deactivates the selector and puts the animator in its Hidden state, so the next Show
            // starts from hidden.
            gameObject.SetActive(false);
            m_animator.Play("Hidden");
        }
    }
}
