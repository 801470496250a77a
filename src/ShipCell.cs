/*
 * Represents one square of a ship's grid. Init must run first: it stores the grid position and
 * module flags, adds a sprite renderer and a unit-size box collider on the ship's layer, and
 * parents the cell to the ship. The cell holds at most one module reference.
 */
using ShipBuilding.Modules;
using UnityEngine;

public class ShipCell : MonoBehaviour
{
	private IntVector2 m_gridPosition;

	private int m_moduleFlags;

	private Module m_module;

	private SpriteRenderer m_renderer;

	public void Init(Transform ship, IntVector2 gridPosition, Vector3 localPosition, int moduleFlags, Sprite sprite)
	{
		m_gridPosition = gridPosition;
		m_moduleFlags = moduleFlags;
		m_renderer = gameObject.AddComponent<SpriteRenderer>();
		m_renderer.sprite = sprite;
		gameObject.AddComponent<BoxCollider2D>().size = Vector2.one;
		gameObject.layer = ship.gameObject.layer;
		// Passing false keeps the local transform, so the localPosition set next is relative to
		// the ship.
		transform.SetParent(ship, false);
		transform.localPosition = localPosition;
	}

	public IntVector2 GridPosition
	{
		get
		{
			return m_gridPosition;
		}
	}

	public int GetModuleFlags()
	{
		return m_moduleFlags;
	}

	public Module GetModule()
	{
		return m_module;
	}

	public void SetModule(Module module)
	{
		m_module = module;
	}

	public void SetColor(Color color)
	{
		m_renderer.color = color;
	}

	public void SetVisible(bool visible)
	{
		m_renderer.enabled = visible;
	}
}
