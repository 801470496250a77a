// Stand-in for the Unity engine: cameras, sprites, materials and renderers hold their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;

		// The first enabled camera of an active object (the scene builder makes the main camera first).
		public static Camera main => System.Array.Find(FindObjectsOfType<Camera>(), c => c.enabled);

		float aspect => (float)Screen.width / Screen.height;

		/// <summary>
		/// Unlike Unity, which uses the camera's rotation and projection, this treats every camera
		/// as orthographic, unrotated and looking along +z, so only position, orthographicSize and
		/// the screen's aspect count.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 d = p - transform.position;
			return new Vector3(0.5f + d.x / (2f * orthographicSize * aspect), 0.5f + d.y / (2f * orthographicSize), d.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 v = WorldToViewportPoint(p);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float vx = p.x / Screen.width - 0.5f, vy = p.y / Screen.height - 0.5f;
			return transform.position + new Vector3(vx * 2f * orthographicSize * aspect, vy * 2f * orthographicSize, p.z);
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Sprite : Object
	{
		public Bounds bounds;
		public Rect rect;
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		internal Renderer m_owner;

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
		}

		public void SetFloat(string name, float value)
		{
			m_floats[name] = value;
		}

		public float GetFloat(string name) => m_floats.TryGetValue(name, out float v) ? v : 0f;

		public void SetTexture(string name, Texture value)
		{
			m_textures[name] = value;
		}
	}

	public class Renderer : Component
	{
		Material m_material;
		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }

		// Like the engine, the first read gives this renderer its own copy of a material it shares.
		public Material material
		{
			get
			{
				if (m_material != null && m_material.m_owner != this)
				{
					m_material = new Material(m_material) { m_owner = this };
				}
				return m_material;
			}
			set { m_material = value; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Canvas : Behaviour
	{
		/// <summary>
		/// Does nothing here, whereas Unity rebuilds canvas layouts that are pending.
		/// </summary>
		public static void ForceUpdateCanvases()
		{
		}
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}
	}

	public static class GUILayout
	{
		/// <summary>
		/// Gives back the value it was passed, so the toggle never changes, unlike Unity, which
		/// returns the flipped state when the user clicks it.
		/// </summary>
		public static bool Toggle(bool value, string text) => value;
	}
}
