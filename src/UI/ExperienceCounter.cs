/*
 * Animates experience gained into a circular level bar. SetStats records the starting experience
 * and level, fills the circle and writes "0" as the count. Animate then counts up frame by frame.
 * Each time the next level's requirement is met, it fills the circle, raises the level, shows the
 * level-up popup and queues an unlock popup for each blueprint of that level. It sets isDone at
 * the end, which FFABattle polls before showing popupQueue.
 */
using System.Collections;
using System.Collections.Generic;
using Data;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ExperienceCounter : MonoBehaviour
    {
        [SerializeField]
        private TimeoutPopup m_levelUpPopup;
        [SerializeField]
        private Image m_experienceCircleFill;
        [SerializeField]
        private Text m_playerLevelText;
        [SerializeField]
        private Text m_experienceAmount;
        [SerializeField]
        private Popup.BlueprintUnlockPopup m_blueprintUnlockPopupPrefab;

        private long m_experienceGained;
        private long m_playerExperience;
        private int m_playerLevel;
        public bool isDone;

        private List<Popup.Popup> m_popupQueue = new List<Popup.Popup>();

        public List<Popup.Popup> popupQueue { get { return m_popupQueue; } }

        public Text experienceAmount { get { return m_experienceAmount; } }
        
        public void SetStats(long experienceGained, long playerExperience, int playerLevel)
        {
            m_experienceGained = experienceGained;
            m_playerExperience = playerExperience;
            m_playerLevel = playerLevel;

            // Experience is treated as progress within the current level. For example, 40
            // experience with a requirement of 100 for the next level fills the circle to 0.4.
            float progress = (float)m_playerExperience / BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(m_playerLevel+1);

            m_experienceCircleFill.fillAmount = progress;
            experienceAmount.text = "0";
            m_playerLevelText.text = m_playerLevel.ToString();
        }

        public void Animate()
        {
            StartCoroutine(AnimationCoroutine());
        }

        IEnumerator AnimationCoroutine()
        {
            // The count starts from the displayed text, which SetStats has just set to "0"; that
            // is why SetStats must run first.
            long current = System.Convert.ToInt32(m_experienceAmount.text);
            long target = m_experienceGained;
            int currentLevel = m_playerLevel;
            long currentExperience = m_playerExperience;
            int nextLevel = m_playerLevel + 1;
            long nextLevelExperience = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(nextLevel);
            float experiencePercentage = (float)m_playerExperience / nextLevelExperience;
            TimeoutPopup levelUpPopup = m_levelUpPopup;

            // With zero experience gained the loop never runs and isDone is set at once.
            while (current < target)
            {
                long amountLeft = target - current;
                long amountToFill = nextLevelExperience - currentExperience;
                if (amountLeft < amountToFill)
                {
                    // The step is one hundredth of the remaining amount, clamped to 1..100. For
                    // example, 250 left gives 2, and 50000 left gives 500, clamped to 100, so
                    // large rewards still finish in a bounded number of frames.
                    long increase = (long)(amountLeft / 100F);
                    increase = Mathf.Clamp((int)increase, 1, 100);
                    
                    current += increase;
                    if (current > target)
                    {
                        increase = current - target;
                        current = target;
                    }

                    currentExperience += increase;
                    m_experienceAmount.text = TextNumberDotDivider.Convert(current.ToString());
                    float fillAmount = (float)currentExperience / nextLevelExperience;
                    Holoville.HOTween.HOTween.To(m_experienceCircleFill, 0.1f, "fillAmount", fillAmount);
                    yield return null;
                }
                else
                {
                    // Enough experience remains to finish this level. The count jumps by exactly
                    // what the level still needs, and the circle fills completely.
                    current += amountToFill;
                    m_experienceAmount.text = TextNumberDotDivider.Convert(current.ToString());
                    Holoville.HOTween.HOTween.To(m_experienceCircleFill, 0.2f, "fillAmount", 1.0f);
                    
                    // The level after the one just reached; currentLevel goes up below.
                    nextLevel = currentLevel + 2;
                    nextLevelExperience = BehaviourSingleton<Settings>.Instance.GetXPRequirementForLevel(nextLevel);
                    // The leftover fraction is measured against the following level's requirement.
                    // For example, 50 left with 20 needed and a next requirement of 100 tweens the
                    // circle to 0.3.
                    float leftOverPercentage = (amountLeft - amountToFill) / (float)nextLevelExperience;
                    Holoville.HOTween.HOTween.To(m_experienceCircleFill, 0.2f, "fillAmount", leftOverPercentage);
                    yield return new WaitForSeconds(0.4f);
                
                    // The new level starts from zero; the leftover is counted in later iterations
                    // against the new requirement.
                    currentExperience = 0;
                    currentLevel += 1;
                    m_playerLevelText.text = currentLevel.ToString();
                    levelUpPopup.Show();

                    var unlockableBlueprints = BehaviourSingleton<BlueprintDatabase>.Instance.GetAllBlueprints();
                    foreach (Data.Blueprint blueprint in unlockableBlueprints)
                    {
                        // Every blueprint whose requiredLevel equals the newly reached level gets
                        // a queued unlock popup. A jump over several levels queues popups for each
                        // of them.
                        if (blueprint.requiredLevel == currentLevel)
                        {
                            Popup.BlueprintUnlockPopup blueprintPopup = Instantiate(m_blueprintUnlockPopupPrefab);
                            m_popupQueue.Add(blueprintPopup);
                            blueprintPopup.blueprint = blueprint;
                            blueprintPopup.IconImage.sprite = blueprint.icon;
                            blueprintPopup.TitleText.text = UI.Popup.BlueprintUnlockPopup.UNLOCKED_MESSAGE + blueprint.name;
                        }
                    }

                    // Counting pauses until the level-up popup is inactive, so each level-up is
                    // shown before counting resumes.
                    while (levelUpPopup != null && levelUpPopup.gameObject.activeInHierarchy)
                    {
                        yield return null;
                    }
                }
            }

            isDone = true;
        }
    }
}
