/*
 * A button for one module category: it shows a title and an icon looked up from the category's
 * module mask, and a press shows that category.
 */
using UnityEngine;
using UnityEngine.UI;
using ShipBuilding.Modules;
namespace UI {
public class ModuleCategoryButton : MonoBehaviour {
    [SerializeField]
    Text m_text;

    [SerializeField]
    Image m_icon;

    ModuleCategory m_category;

    /// <summary>
    /// Write-only; besides the label it renames the GameObject so the button can be found by its
    /// title.
    /// </summary>
    public string title {
        set {
            m_text.text = value;
            name = "CategoryButton: " + value;
        }
    }

    public ModuleCategory category {
        set {
            m_category = value;
            m_icon.sprite = BehaviourSingleton<Data.ModuleDatabase>.Instance.GetCategorySprite(
                m_category.moduleMask);
        }
    }
    /// <summary>
    /// The category setter must have run first, or m_category is null here.
    /// </summary>
    public void MouseDown() {
        m_category.Show();
	}
}
}
