/*
 * Holds one fleet's row of ship slots. FFABattle sets each slot's sprite and adds destroyed
 * markers beside a slot's icon. Clear removes those markers and resets every sprite to the
 * empty-slot icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FFAFleetView : MonoBehaviour
{
    [SerializeField]
    private List<Image> m_slotIcons;
    [SerializeField]
    private GameObject m_destroyedIcon;
    [SerializeField]
    private GameObject m_destroyedIconSlot0;

    public void SetSlotIcon(int slot, Sprite icon)
    {
        m_slotIcons[slot].sprite = icon;
    }

    public void ShowDestroyedIcon(int slot)
    {
        // Slot 0 uses its own marker template and is placed under the icon's parent, beside the
        // icon rather than inside it.
        var icon = Instantiate<GameObject>(slot == 0 ? m_destroyedIconSlot0 : m_destroyedIcon);
        icon.gameObject.SetActive(true);
        icon.transform.SetParent(m_slotIcons[slot].transform.parent, false);
    }

    internal void Clear()
    {
        foreach (var slot in m_slotIcons)
        {
            foreach (Transform tform in slot.transform.parent)
            {
                // The Icon and Flag children are kept, so only markers added by ShowDestroyedIcon
                // are removed.
                if (!tform.name.Equals("Icon") && !tform.name.Equals("Flag"))
                {
                    Destroy(tform.gameObject);
                }
            }
            slot.sprite = FFASetup.Instance.emptySlotIcon;
        }
    }
}
