/*
 * Holds the root module category panel of the picker.
 */
using UnityEngine;
using ShipBuilding.Modules;
using UnityEngine.UI;
namespace UI {
public class ModulePicker : NonPersistentSingleton<ModulePicker> {
    [SerializeField]
    ModuleCategory m_moduleCategoryPrefab;

    float m_height;
    ModuleCategory m_category;

    void Start() {

    }

    /// <summary>
    /// Setup replaces any earlier root with a new instance of the category prefab. That instance
    /// covers every category, is marked as the root, and is sized to exactly fill this object's
    /// RectTransform.
    /// </summary>
    public void Setup() {
        if(m_category != null) {
            Destroy(m_category.gameObject);
        }
        m_category = Instantiate(m_moduleCategoryPrefab);
        m_category.moduleMask = ModuleCategories.All;
        m_category.transform.SetParent(transform);
        m_category.isRoot = true;
        RectTransform rect = m_category.transform as RectTransform;
        // Anchors are pinned to the parent's centre, so offsets of half the parent's size make the
        // child fill it. For a 400x300 parent this gives offsetMin (-200,-150) and offsetMax
        // (200,150).
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        RectTransform parentRect = transform as RectTransform;
        rect.offsetMin = new Vector2(-parentRect.rect.width / 2, -parentRect.rect.height / 2);
        rect.offsetMax = new Vector2(parentRect.rect.width / 2, parentRect.rect.height / 2);
        // SetParent keeps world transforms by default, which can leave a non-unit scale, so scale
        // is reset.
        rect.localScale = new Vector3(1, 1, 1);
    }

    public ModuleCategory moduleCategoryPrefab {
		get {
            return m_moduleCategoryPrefab;
        }
    }
}
}
