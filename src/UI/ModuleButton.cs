using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
	// A module of the shipyard's picker: pressing it starts dragging a new copy of the module onto the ship.
	public class ModuleButton : MonoBehaviour, IPointerDownHandler
	{
		[SerializeField]
		private Image m_icon;

		private Module m_modulePrefab;

		public Module module
		{
			set
			{
				m_modulePrefab = value;
				m_icon.sprite = value.icon;
			}
		}

		public Module GetModulePrefab()
		{
			return m_modulePrefab;
		}

		public Module GetModuleInstance()
		{
			return Instantiate(m_modulePrefab);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			NonPersistentSingleton<ModuleUIHandler>.Instance.ButtonDrag(this);
		}
	}
}
