// Stand-in for the Unity engine: UnityEngine.UI widgets hold their values and fire their events; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Image : MaskableGraphic
	{
		float m_fillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get => m_fillAmount; set => m_fillAmount = Mathf.Clamp01(value); }

		public void SetNativeSize()
		{
			if (sprite != null)
			{
				rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			}
		}
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	// A click (the event system's pointer click) runs onClick while the button is shown and interactable.
	public class Button : Selectable, EventSystems.IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public void OnPointerClick(EventSystems.PointerEventData eventData)
		{
			if (gameObject.activeInHierarchy && enabled && interactable)
			{
				onClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool m_isOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get => m_isOn;
			set
			{
				if (m_isOn != value)
				{
					m_isOn = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
	}

	public class ScrollRect : MonoBehaviour
	{
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }

		/// <summary>
		/// Positions are only stored here; no content moves, as it would in Unity.
		/// </summary>
		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set
			{
				horizontalNormalizedPosition = value.x;
				verticalNormalizedPosition = value.y;
			}
		}
	}

	/// <summary>
	/// Layout groups never place or size their children here, unlike Unity; their settings are only
	/// held.
	/// </summary>
	public abstract class LayoutGroup : MonoBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint
		{
			Flexible,
			FixedColumnCount,
			FixedRowCount
		}

		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}
}
