using Holoville.HOTween;
using UnityEngine;

namespace UI
{
	// The shipyard camera: frames the shown ship as ShipyardUI lays out its slot, and scrolls with a dragged module near the screen's edge.
	public class BuildCamera : NonPersistentSingleton<BuildCamera>
	{
		[SerializeField]
		private float m_emptySlotZoomOutOrthosize = 8f;
		[SerializeField]
		private float m_dragEdge = 0.1f;
		[SerializeField]
		private float m_dragScrollSpeed = 10f;

		private Camera m_camera;
		private Ship m_ship;
		private bool m_scrollWithDrag;

		public float emptySlotZoomOutOrthosize
		{
			get
			{
				return m_emptySlotZoomOutOrthosize;
			}
		}

		public Ship ship
		{
			set
			{
				m_ship = value;
			}
		}

		public bool isBuyingShip { get; set; }

		protected override void Awake()
		{
			base.Awake();
			m_camera = GetComponent<Camera>();
		}

		// Without a ship (empty or locked slot) only the size changes: ShipyardUI moves the camera to the slot itself.
		public void ZoomOutToShip(float duration = 0.5f)
		{
			ShipyardUI yard = NonPersistentSingleton<ShipyardUI>.Instance;
			float size = m_emptySlotZoomOutOrthosize;
			HOTween.Kill(m_camera);
			if (m_ship != null)
			{
				size = yard.GetCameraSize();
				HOTween.Kill(transform);
				HOTween.To(transform, duration, "position", yard.GetCameraPosition());
			}
			HOTween.To(m_camera, duration, new TweenParms().Prop("orthographicSize", size).OnComplete(OnMoveStopped));
		}

		private void OnMoveStopped()
		{
			if (NonPersistentSingleton<ShipyardUI>.Instance.showShipGridAtStop)
			{
				EventManager.Send(new ShipyardUI.ShowShipGridEvent());
			}
		}

		// A drag from the picker starts at the screen's edge: it scrolls only once it has entered the view.
		public void OnModuleDragStart(bool fromShip)
		{
			HOTween.Kill(transform);
			HOTween.Kill(m_camera);
			m_scrollWithDrag = fromShip;
		}

		public void OnModuleDrag()
		{
			Vector3 pointer = new Vector3(Input.mousePosition.x / Screen.width - 0.5f, Input.mousePosition.y / Screen.height - 0.5f, 0f);
			if (Mathf.Abs(pointer.x) < 0.5f - m_dragEdge && Mathf.Abs(pointer.y) < 0.5f - m_dragEdge)
			{
				m_scrollWithDrag = true;
				return;
			}
			if (!m_scrollWithDrag || m_ship == null)
			{
				return;
			}
			Vector3 position = transform.position + pointer.normalized * m_dragScrollSpeed * Time.deltaTime;
			Vector3 centre = m_ship.transform.position;
			position.x = Mathf.Clamp(position.x, centre.x - m_ship.gridSize.x / 2f, centre.x + m_ship.gridSize.x / 2f);
			position.y = Mathf.Clamp(position.y, centre.y - m_ship.gridSize.y / 2f, centre.y + m_ship.gridSize.y / 2f);
			transform.position = position;
		}

		public void OnModuleDragEnd()
		{
			ZoomOutToShip();
		}
	}
}
