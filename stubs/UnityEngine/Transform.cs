// Stand-in for the Unity engine: Transform (hierarchy, local and world placement) and RectTransform (plain layout values).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
		public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
		public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
		public Vector3 up => rotation * Vector3.up;

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			p = m_localRotation * Vector3.Scale(m_localScale, p) + m_localPosition;
			return m_parent == null ? p : m_parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_parent != null)
			{
				p = m_parent.InverseTransformPoint(p);
			}
			p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
			return new Vector3(p.x / m_localScale.x, p.y / m_localScale.y, p.z / m_localScale.z);
		}

		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

		public void Rotate(Vector3 eulers)
		{
			m_localRotation = m_localRotation * Quaternion.Euler(eulers);
		}

		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			m_parent?.m_children.Remove(this);
			m_parent = parent;
			parent?.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 p = parent == null ? Vector3.one : parent.lossyScale;
				m_localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
			}
			if (gameObject.activeInHierarchy != wasActive)
			{
				EngineLoop.SetActiveTree(gameObject, !wasActive);
			}
		}

		public void SetAsLastSibling()
		{
			// A root transform keeps its place here, whereas Unity moves it to the end of the
			// scene's root objects.
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
				m_parent.m_children.Add(this);
			}
		}

		// A direct child by name, or a path of names like "a/b"; inactive children are found too.
		public Transform FindChild(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.m_children.Find(c => c.name == part);
				if (t == null)
				{
					break;
				}
			}
			return t;
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}

		// Takes over the place, values, parent and children of the transform it replaces.
		internal void Replace(Transform old)
		{
			m_localPosition = old.m_localPosition;
			m_localRotation = old.m_localRotation;
			m_localScale = old.m_localScale;
			m_parent = old.m_parent;
			if (m_parent != null)
			{
				m_parent.m_children[m_parent.m_children.IndexOf(old)] = this;
			}
			m_children.AddRange(old.m_children);
			m_children.ForEach(c => c.m_parent = this);
			m_gameObject.m_components.Remove(this);
			m_gameObject.m_components.Insert(0, this);
			old.m_destroyed = true;
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// These values are only stored: unlike Unity, setting anchoredPosition, sizeDelta, anchors
		/// or offsets neither moves the transform nor changes the others, so rect and
		/// GetWorldCorners follow sizeDelta alone.
		/// </summary>
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 offsetMin { get; set; }
		public Vector2 offsetMax { get; set; }

		// Centred on the pivot in the middle: -size/2 .. size/2.
		public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

		public void GetWorldCorners(Vector3[] corners)
		{
			Rect r = rect;
			corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}
	}
}
