/*
 * Draws a segmented bar. SetSegments hides the container when total is zero; otherwise it destroys
 * the old segments and clones the template image once per unit, white up to current and clear
 * after it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DurabilityBar : NonPersistentSingleton<DurabilityBar> {

    [SerializeField]
    private Image m_defaultSegment;
    [SerializeField]
    private GameObject m_segmentContainer;
    [SerializeField]
    private GameObject m_container;

    public void SetSegments(int total, int current)
    {
        if (total == 0)
        {
            m_container.SetActive(false);
        }
        else
        {
            m_container.SetActive(true);

            // Destroy current count
            foreach (Transform child in m_segmentContainer.transform) Destroy(child.gameObject);

            for (int i = 1; i <= total; i++)
            {
                var colorMe = Instantiate(m_defaultSegment);
                // Example: total 5, current 3 gives segments 1 to 3 white and 4 to 5 clear;
                // because i starts at 1, current 0 leaves every segment clear.
                colorMe.color = i <= current ? Color.white : Color.clear;
                colorMe.transform.SetParent(m_segmentContainer.transform, false);
            }
            m_defaultSegment.color = Color.clear;
        }
    }
}
