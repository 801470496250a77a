/*
 * Builds a grid of image cells for showing a module's footprint. SetSize destroys the cells from
 * the previous call, then picks one square cell size so the longer side fits about 250 units,
 * capped at 150. It fixes the GridLayoutGroup's row or column count to that longer side and
 * creates x * y copies of the template image under the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModuleInfoGrid : MonoBehaviour {
    [SerializeField]
    Image m_image;

    [SerializeField]
    GridLayoutGroup m_grid;

    [SerializeField]
    RectTransform m_transform;

    List<Image> m_cells = new List<Image>();

    /// <summary>
    /// Input where x and y are both zero reaches the else branch and divides by zero, which throws
    /// DivideByZeroException.
    /// </summary>
    public void SetSize(int x, int y) {
        foreach(Image cell in m_cells) {
            Destroy(cell.gameObject);
        }
        m_cells.Clear();
        int w = 0;
        // 250 is my width that i want the fit big images into.
        if(x < y) {
            // Integer division: x=2, y=3 gives 250/3 = 83, so cells are 83 units across and there
            // are 3 fixed rows; x=y=1 gives 250, capped to 150.
            w = Mathf.FloorToInt(250 / y);
            w = Mathf.Min(150, w);
            m_grid.cellSize = new Vector2(w, w);
            m_grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            m_grid.constraintCount = y;
        } else {
            w = Mathf.FloorToInt(250 / x);
            w = Mathf.Min(150, w);
            m_grid.cellSize = new Vector2(w, w);
            m_grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            m_grid.constraintCount = x;
        }

        // Each copy is parented under the grid with its scale reset to one and sized to the
        // computed cell width.
        for(int i = 0; i < x * y; i++) {
            Image image = Instantiate(m_image);
            image.rectTransform.SetParent(m_transform);
            image.rectTransform.localScale = new Vector3(1, 1, 1);
            image.rectTransform.sizeDelta = new Vector2(w, w);
            m_cells.Add(image);
        }
	}
}
