/*
 * Draws one row of the ship-purchase category list. Init sets the lock, the "new" flap, the
 * category name (or "?" when it is hidden), the icon, and the level range of the row's blueprints.
 * A click closes the doors, and once they have closed it opens the shipyard buy UI filtered to
 * this row's blueprints, jumps to the flagged new ship, and hides the category selector at once.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;

namespace UI
{
    public class ShipCategory : MonoBehaviour
    {
        [SerializeField]
        private Image m_icon;
        [SerializeField]
        private Image m_lock;
        [SerializeField]
        private GameObject m_newFlap;
        [SerializeField]
        private Text m_categoryText;
        [SerializeField]
        private Text m_levelText;
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private string shipLevelStringFormat = "{0} {1} - {2}";

        [SerializeField]
        ShipCategoryLocales locales;

        [System.Serializable]
        class ShipCategoryLocales
        {
            public string levelId = "%LEVEL%";
        }

        private List<Data.Blueprint> m_list;
        private string m_shipToGoTo;
        
        public void Init(Data.Blueprint.ShipCategory shipCategory, List<Data.Blueprint> blueprints, bool isInteractable, bool showName, bool showNewFlap, string shipToGoTo)
        {
            m_button.interactable = isInteractable;
            // The lock icon is shown exactly when the row cannot be clicked.
            m_lock.gameObject.SetActive(!isInteractable);

            m_newFlap.SetActive(showNewFlap);
            // The target ship is kept only when the flap is shown; otherwise it is left empty so a
            // click does not jump to any ship.
            if (showNewFlap)
                m_shipToGoTo = shipToGoTo;
            else
                m_shipToGoTo = string.Empty;

            m_list = blueprints;

            m_categoryText.text = showName ? Data.BlueprintDatabase.Instance.LocalizedCategoryName(shipCategory) : "?";
            m_icon.sprite = Data.BlueprintDatabase.Instance.CategoryIcon(shipCategory);

            //Update level range
            int minLevel = blueprints.Min(e => e.requiredLevel);
            // Min and Max throw on an empty list. The selector passes only non-empty category
            // groups.
            int maxLevel = blueprints.Max(e => e.requiredLevel);

            // Blueprints that require levels 3, 5 and 8 show the localized level label followed by
            // "3 - 8".
            m_levelText.text = string.Format(shipLevelStringFormat, Localizer.Instance.Convert(locales.levelId), minLevel, maxLevel);
        }

        public void OnClick()
        {
            // The shipyard switch is deferred to OnDoorsClosed so it runs only after the doors
            // have closed.
            BehaviourSingleton<Doors>.Instance.CloseWithCallback(OnDoorsClosed);
        }

        //Wait for doors close animation
        private void OnDoorsClosed()
        {
            NonPersistentSingleton<ShipyardUI>.Instance.ShowBuyUI();
            NonPersistentSingleton<ShipyardUI>.Instance.UpdateShips(true, m_list);
            NonPersistentSingleton<ShipyardUI>.Instance.ShowSlotWithShip(m_shipToGoTo);
            NonPersistentSingleton<ShipPurchaseCategorySelector>.Instance.HideInstant();
        }
    }
}
