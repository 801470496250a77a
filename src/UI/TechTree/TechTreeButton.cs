/*
 * One cell of the tech tree. Assigning module rebuilds the cell's look from the unlock list and
 * player level, choosing empty, unlocked, available or locked; TechTree creates cells with it and
 * reassigns it after a purchase to refresh. ShowInfo opens the module popup and, only for an
 * available module, passes OnBuy, which routes the purchase back to TechTree.Unlock. While the
 * first-time flow fakes statistics, both the look and the popup read the flow's fake unlock list.
 */
using UnityEngine;
using ShipBuilding;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine.UI;
using Audio;

namespace UI.TechTree
{
    public class TechTreeButton : MonoBehaviour
    {
        [SerializeField]
        private Button m_button;

        [SerializeField]
        private Image m_lock;

        [SerializeField]
        private Image m_icon;

        [SerializeField]
        private Image m_background;

        [SerializeField]
        private Text m_nameText;

        [SerializeField]
        private Text m_levelText;

        [SerializeField]
        private Text m_costText;

        [SerializeField]
        private Sprite m_techUnlockedBackgroundSprite;
        [SerializeField]
        private Sprite m_techAvailableBackgroundSprite;
        [SerializeField]
        private Sprite m_techLockedBackgroundSprite;

        [SerializeField]
        private Color m_unlockedColor;
        [SerializeField]
        private Color m_lockedColor;
        [SerializeField]
        private Color m_availableColor;

        [SerializeField]
        private GameObject m_ftfHighlight;

        [SerializeField]
        private GameObject m_unlockedHighlight;
        [SerializeField]
        private GameObject m_unlock;

        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private AudioClip m_unlockClip;

        private Module m_module;

        public Module module
        {
            get { return m_module; }
            set
            {
                m_module = value;

                // A null module is an empty placeholder cell: all markers and images are hidden
                // and nothing else is read.
                if (m_module == null)
                {
                    m_unlock.gameObject.SetActive(false);
                    m_unlockedHighlight.gameObject.SetActive(false);
                    m_ftfHighlight.gameObject.SetActive(false);
                    m_background.gameObject.SetActive(false);
                    m_lock.gameObject.SetActive(false);
                    m_icon.gameObject.SetActive(false);

                    return;
                }
                else
                {
                    m_background.gameObject.SetActive(true);
                    m_lock.gameObject.SetActive(true);
                    m_icon.gameObject.SetActive(true);
                }

                m_icon.sprite = m_module.icon;

                // Unlock list source: the real PlayerData list, or the fake list while the
                // first-time flow fakes statistics, so fake purchases show as unlocked.
                System.Collections.Generic.List<string> unlocks = PlayerData.techUnlocks;
                if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
                {
                    unlocks = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs;
                }

                // Unlocked takes priority over level: a bought module looks unlocked even if its
                // required level exceeds the player's.
                if (unlocks.Contains(m_module.name))
                {
                    m_unlock.gameObject.SetActive(false);
                    m_unlockedHighlight.gameObject.SetActive(true);
                    m_lock.gameObject.SetActive(false);
                    m_icon.color = m_unlockedColor;
                    m_background.sprite = m_techUnlockedBackgroundSprite;
                }
                else
                {                    
                    // Not yet bought: available when the player's level meets the requirement,
                    // e.g. required 5 with player level 5; locked when the requirement is higher.
                    bool available = (m_module.requiredPlayerLevel <= PlayerData.playerLevel);
                    m_unlockedHighlight.gameObject.SetActive(false);
                    if(available)
                    {
                        m_lock.gameObject.SetActive(false);
                        m_unlock.gameObject.SetActive(true);
                        m_background.sprite = m_techAvailableBackgroundSprite;
                        m_icon.color = m_availableColor;
                    }
                    else
                    {                        
                        m_lock.gameObject.SetActive(true);
                        m_unlock.gameObject.SetActive(false);
                        m_background.sprite = m_techLockedBackgroundSprite;
                        m_icon.color = m_lockedColor;
                    }
                }

                // The tutorial highlight appears only on the Ballistic1x2 module during the Tech1
                // step and is cleared on every other assignment.
                if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Tech1 && m_module.name == "Ballistic1x2")
                {
                    m_ftfHighlight.gameObject.SetActive(true);
                }
                else
                    m_ftfHighlight.gameObject.SetActive(false);
            }
        }

        public Button button
        {
            get
            {
                return m_button;
            }
        }

        public void ShowInfo()
        {
            // Empty placeholders open nothing.
            if (m_module != null)
            {
                System.Collections.Generic.List<string> unlocks = PlayerData.techUnlocks;

                if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
                {
                    unlocks = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs;
                }

                if (unlocks.Contains(m_module.name))
                {
                    // Bought modules open with no buy action and -1 in place of a cost.
                    PopupManager.Instance.ShowModuleInfo(m_module, null, -1);
                }
                else
                {
                    bool available = m_module.requiredPlayerLevel <= PlayerData.playerLevel;

                    if (available)
                    {
                        // Only an available, unbought module gets the OnBuy callback; a locked one
                        // shows its cost but offers no buy action.
                        PopupManager.Instance.ShowModuleInfo(m_module, OnBuy, m_module.cost);
                    }
                    else
                    {
                        PopupManager.Instance.ShowModuleInfo(m_module, null, m_module.cost);
                    }
                }
            }
        }

        internal void SetLevel(int level)
        {
            // Zero and above are shown as text; -1 or below hides the label.
            if (level > -1)
            {
                m_levelText.text = level.ToString();
            }
            else
            {
                m_levelText.gameObject.SetActive(false);
            }
        }

        private void OnBuy()
        {
            // Goes through the TechTree singleton, so the tree must exist when the popup's buy is
            // pressed.
            TechTree.Instance.Unlock(m_module);
        }

        internal void AnimateUnlock()
        {
            // Plays the unlock sound on the UI channel and the TechTreeButtonUnlock animator
            // state; TechTree calls it after a successful server purchase.
            AudioManager.Instance.Play(AudioManager.Channel.UI, m_unlockClip);

            m_animator.Play("TechTreeButtonUnlock");
        }
    }
}
