using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
	// A module of the shipyard's picker: a short tap shows the module's info; a hold fills the handler's hold circle,
	// then starts dragging a new copy of the module onto the ship.
	public class ModuleButton : MonoBehaviour, IPointerDownHandler
	{
		[SerializeField]
		private Image m_icon;
		[SerializeField]
		private float m_holdTime = 0.5f;

		private Module m_modulePrefab;
		private bool m_pressed;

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
			m_pressed = true;
		}

		private void Update()
		{
			if (!m_pressed)
			{
				return;
			}
			ModuleUIHandler handler = NonPersistentSingleton<ModuleUIHandler>.Instance;
			if (!Input.GetMouseButton(0))
			{
				m_pressed = false;
				PopupManager.Instance.ShowModuleInfo(m_modulePrefab);
			}
			else if ((handler.buttonDownAmount += Time.deltaTime / m_holdTime) >= 1f)
			{
				m_pressed = false;
				handler.ButtonDrag(this);
			}
		}
	}
}
