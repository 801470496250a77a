// Stand-in for the Unity engine: Object, the base of engine objects (fake null, Instantiate, Destroy, searches).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		string m_name;
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		// A destroyed object equals null and tests false, as in the engine.
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.m_destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			return ReferenceEquals(a, b) || (!a && !b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = (original as GameObject) ?? (original as Component)?.gameObject;
			Object copy;
			if (root != null)
			{
				CloneTree(root, null, map);
				copy = (Object)map[original];
				root = (GameObject)map[root];
			}
			else
			{
				copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map);
			}
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			(root ?? copy).name = original.name + "(Clone)";
			if (root != null && root.activeInHierarchy)
			{
				EngineLoop.SetActiveTree(root, true);
			}
			return (T)copy;
		}

		static void CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, source.transform.GetType());
			go.m_activeSelf = source.m_activeSelf;
			go.layer = source.layer;
			map[source] = go;
			map[source.transform] = go.transform;
			CopyFields(source.transform, go.transform, map);
			// The top clone is a root placed where the original is in the world.
			go.transform.localPosition = parent == null ? source.transform.position : source.transform.localPosition;
			go.transform.localRotation = parent == null ? source.transform.rotation : source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			go.transform.m_parent = parent;
			parent?.m_children.Add(go.transform);
			foreach (Component c in source.m_components)
			{
				if (!(c is Transform))
				{
					Component copy = go.Attach(c.GetType());
					if (c is Behaviour b)
					{
						((Behaviour)copy).m_enabled = b.m_enabled;
					}
					map[c] = copy;
				}
			}
			foreach (Transform child in source.transform.m_children)
			{
				CloneTree(child.gameObject, go.transform, map);
			}
		}

		static readonly Dictionary<Type, List<FieldInfo>> ms_fields = new Dictionary<Type, List<FieldInfo>>();

		// Every instance field below the engine's own bases is copied; delegates stay as the new object made them.
		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			if (!ms_fields.TryGetValue(source.GetType(), out List<FieldInfo> fields))
			{
				fields = new List<FieldInfo>();
				for (Type t = source.GetType(); t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform) && t != typeof(Object); t = t.BaseType)
				{
					fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				}
				ms_fields[source.GetType()] = fields;
			}
			// Private fields without SerializeField are copied too, while a Unity clone starts
			// such fields at their defaults.
			foreach (FieldInfo f in fields)
			{
				object value = f.GetValue(source);
				if (!(value is Delegate))
				{
					f.SetValue(target, Remap(value, map));
				}
			}
		}

		// Objects inside the clone become their clones, outside ones are kept; containers and serialisable data are copied.
		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return value;
			}
			if (map.TryGetValue(value, out object copy) || value is Object)
			{
				return copy ?? value;
			}
			Type type = value.GetType();
			if (value is Array array && array.Rank == 1)
			{
				Array a = (Array)array.Clone();
				map[value] = a;
				for (int i = 0; i < a.Length; i++)
				{
					a.SetValue(Remap(array.GetValue(i), map), i);
				}
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				map[value] = list;
				foreach (object item in (IList)value)
				{
					list.Add(Remap(item, map));
				}
				return list;
			}
			// Unity does not serialise dictionaries, so its clone keeps what the constructor made,
			// but here the entries are copied.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance(type);
				map[value] = dict;
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					dict[Remap(e.Key, map)] = Remap(e.Value, map);
				}
				return dict;
			}
			if (type.Assembly == typeof(Object).Assembly || (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System")))
			{
				copy = RuntimeHelpers.GetUninitializedObject(type);
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			// A Transform is queued and removed like any component, while Unity refuses to destroy
			// one and logs an error.
			EngineLoop.QueueDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			((target as GameObject) ?? ((Component)target).gameObject).m_persistent = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		// Components of active objects, in creation order.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in EngineLoop.ms_objects)
			{
				if (go.activeInHierarchy)
				{
					// Only components are examined, so asking for GameObject finds nothing, while
					// Unity returns every active GameObject.
					foreach (Component c in go.m_components)
					{
						if (c is T t)
						{
							found.Add(t);
						}
					}
				}
			}
			return found.ToArray();
		}
	}
}
