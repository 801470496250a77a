// Stand-in for the Unity engine: GameObject, a named, activatable holder of components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_persistent;
		internal bool m_asset;
		Transform m_transform;

		public int layer { get; set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, typeof(Transform))
		{
		}

		internal GameObject(string name, Type transformType)
		{
			this.name = name;
			m_transform = (Transform)Attach(transformType);
			EngineLoop.ms_objects.Add(this);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		public bool activeSelf => m_activeSelf;
		// Prefabs (EngineLoop.CreatePrefab) are never active in the hierarchy, as prefab assets in the engine.
		public bool activeInHierarchy => m_activeSelf && !m_asset && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (activeInHierarchy != was)
			{
				EngineLoop.SetActiveTree(this, !was);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(r.m_type) == null)
				{
					AddComponent(r.m_type);
				}
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				// A RectTransform takes the place of the plain Transform.
				Transform old = m_transform;
				m_components.Remove(old);
				m_transform = (Transform)Attach(type);
				m_transform.Replace(old);
				return m_transform;
			}
			Component c = Attach(type);
			if (c is MonoBehaviour mb && activeInHierarchy)
			{
				EngineLoop.Wake(mb);
			}
			return c;
		}

		internal Component Attach(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (c is MonoBehaviour mb)
			{
				EngineLoop.ms_behaviours.Add(mb);
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			return m_components.Find(type.IsInstanceOfType);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			return m_components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();
		}

		// Components of this object and its descendants that are active in the hierarchy.
		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			Collect(this, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found)
		{
			if (go.activeInHierarchy)
			{
				found.AddRange(go.GetComponents<T>());
				foreach (Transform child in go.m_transform.m_children)
				{
					Collect(child.gameObject, found);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default;
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
				{
					return c;
				}
			}
			return default;
		}

		public static GameObject Find(string name)
		{
			// Matches the whole name only, while Unity's Find also reads a name containing '/' as
			// a path through the hierarchy.
			return EngineLoop.ms_objects.Find(go => go.name == name && go.activeInHierarchy);
		}
	}
}
