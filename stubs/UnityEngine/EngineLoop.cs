// Stand-in for the Unity engine: the frame loop a host drives, lifecycle messages, coroutines, destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static float DeltaTime { get; set; } = 1f / 30f;
		public static bool QuitRequested { get; set; }
		public static Dictionary<string, Action> SceneBuilders { get; } = new Dictionary<string, Action>();
		public static string CurrentScene { get; private set; } = "";

		internal static readonly List<GameObject> ms_objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> ms_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> ms_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> ms_destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<AsyncOperation> ms_sceneOps = new List<AsyncOperation>();
		static readonly Dictionary<(Type, string, bool), MethodInfo> ms_methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static string ms_nextScene;
		static bool ms_building;

		// One frame: Start for new behaviours, physics and FixedUpdate, Update, coroutines, LateUpdate, end of frame.
		public static void Step()
		{
			Time.Advance();
			RunStarts();
			// Physics steps once per frame and ahead of FixedUpdate, while Unity runs FixedUpdate
			// first, then its physics, on a fixed timestep that can run several times or not at
			// all in a frame.
			Physics2D.Simulate(DeltaTime);
			Broadcast("FixedUpdate");
			RunStarts();
			Broadcast("Update");
			Resume(false);
			Broadcast("LateUpdate");
			Resume(true);
			for (int i = ms_destroys.FindIndex(d => Due(d.Value)); i >= 0; i = ms_destroys.FindIndex(d => Due(d.Value)))
			{
				Object o = ms_destroys[i].Key;
				ms_destroys.RemoveAt(i);
				DestroyNow(o);
			}
			if (ms_nextScene != null)
			{
				LoadScene();
			}
			Input.EndFrame();
		}

		public static void Run(float seconds)
		{
			for (float t = 0f; t < seconds - 1e-4f; t += DeltaTime)
			{
				Step();
			}
		}

		// Forgets every object, pending work, the scene, time, input and the cached PlayerPrefs (for tests).
		public static void Reset()
		{
			foreach (GameObject go in ms_objects)
			{
				go.m_destroyed = true;
				go.m_components.ForEach(c => c.m_destroyed = true);
			}
			ms_objects.Clear();
			ms_behaviours.Clear();
			ms_coroutines.Clear();
			ms_destroys.Clear();
			ms_sceneOps.Clear();
			ms_nextScene = null;
			CurrentScene = "";
			QuitRequested = false;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
		}

		// An object outside every scene, as a prefab asset: never awake or found, kept across loads; its clones live.
		public static GameObject CreatePrefab(string name)
		{
			return new GameObject(name) { m_asset = true };
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in ms_behaviours.ToArray())
			{
				if (mb.m_awoken && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
				{
					Send(mb, "OnApplicationPause", paused);
				}
			}
		}

		internal static void SendMessage(GameObject go, string method, object arg)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				// Disabled behaviours are skipped, unlike Unity, which sends messages to them too,
				// and a message nobody receives passes silently, where Unity's default logs an
				// error.
				if (c is MonoBehaviour mb && mb.m_enabled && !mb.m_destroyed)
				{
					Send(mb, method, arg);
				}
			}
		}

		// Finds the message by name on the class or its bases, private ones too, and calls it; its exceptions pass through.
		static void Send(MonoBehaviour mb, string message, object arg = null)
		{
			Type type = mb.GetType();
			if (!ms_methods.TryGetValue((type, message, arg != null), out MethodInfo m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
						x => x.Name == message && x.GetParameters().Length <= (arg == null ? 0 : 1));
				}
				ms_methods[(type, message, arg != null)] = m;
			}
			m?.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { arg }, null);
		}

		static bool Live(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_awoken && mb.m_enabled && mb.gameObject.activeInHierarchy;
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in ms_behaviours.ToArray())
			{
				if (mb.m_started && Live(mb))
				{
					Send(mb, message);
				}
			}
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in ms_behaviours.ToArray())
			{
				if (!mb.m_started && Live(mb))
				{
					mb.m_started = true;
					Send(mb, "Start");
				}
			}
		}

		// Awake once, then OnEnable if enabled; held back while a scene builder runs, as a scene wakes after it is loaded.
		internal static void Wake(MonoBehaviour mb)
		{
			if (ms_building)
			{
				return;
			}
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Send(mb, "Awake");
			}
			if (mb.m_enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				Send(mb, "OnEnable");
			}
		}

		// The object and its active children became active (or inactive) in the hierarchy.
		internal static void SetActiveTree(GameObject go, bool active)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					if (active)
					{
						Wake(mb);
					}
					else
					{
						if (mb.m_awoken && mb.m_enabled)
						{
							Send(mb, "OnDisable");
						}
						StopCoroutines(mb);
					}
				}
			}
			foreach (Transform t in go.transform.m_children.ToArray())
			{
				if (t.gameObject.m_activeSelf)
				{
					SetActiveTree(t.gameObject, active);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
			{
				Send(mb, mb.m_enabled ? "OnEnable" : "OnDisable");
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			ms_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static bool Due(float time)
		{
			return time <= Time.time + 1e-4f;
		}

		static void DestroyNow(Object o)
		{
			if (!o)
			{
				return;
			}
			if (o is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					SetActiveTree(go, false);
				}
				go.transform.m_parent?.m_children.Remove(go.transform);
				DestroyTree(go);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (Live(mb))
					{
						Send(mb, "OnDisable");
					}
					Retire(mb);
				}
				c.m_destroyed = true;
				c.gameObject.m_components.Remove(c);
			}
			o.m_destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Retire(mb);
				}
				c.m_destroyed = true;
			}
			go.m_destroyed = true;
			ms_objects.Remove(go);
			foreach (Transform t in go.transform.m_children.ToArray())
			{
				DestroyTree(t.gameObject);
			}
		}

		static void Retire(MonoBehaviour mb)
		{
			StopCoroutines(mb);
			if (mb.m_awoken)
			{
				Send(mb, "OnDestroy");
			}
			mb.m_destroyed = true;
			ms_behaviours.Remove(mb);
		}

		internal static AsyncOperation RequestScene(string name)
		{
			ms_nextScene = name;
			var op = new AsyncOperation();
			ms_sceneOps.Add(op);
			return op;
		}

		static void LoadScene()
		{
			string name = ms_nextScene;
			ms_nextScene = null;
			foreach (GameObject go in ms_objects.ToArray())
			{
				if (go.transform.m_parent == null && !go.m_persistent && !go.m_asset)
				{
					DestroyNow(go);
				}
			}
			CurrentScene = name;
			if (SceneBuilders.TryGetValue(name, out Action build))
			{
				ms_building = true;
				build();
				ms_building = false;
				foreach (MonoBehaviour mb in ms_behaviours.ToArray())
				{
					if (!mb.m_awoken && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
					{
						Wake(mb);
					}
				}
			}
			else
			{
				// Unity refuses an unknown scene with an error and keeps the current one, but here
				// the old scene is already gone and an empty one takes its name.
				Debug.Log("Engine: no builder for scene " + name + "; it loads empty");
			}
			// What waited for the load goes on before the new scene's Start, as a scene change's listeners expect.
			var loaded = new List<AsyncOperation>(ms_sceneOps);
			ms_sceneOps.Clear();
			loaded.ForEach(op => op.isDone = true);
			ms_coroutines.FindAll(c => loaded.Contains(c.m_wait as AsyncOperation)).ForEach(Advance);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because " + owner.name + " is inactive");
				return null;
			}
			var c = new Coroutine(owner, routine);
			ms_coroutines.Add(c);
			Advance(c);
			return c;
		}

		// Runs the coroutine to its next yield; a yielded IEnumerator runs nested, right away.
		static void Advance(Coroutine c)
		{
			while (!c.m_done && c.m_stack.Count > 0)
			{
				IEnumerator top = c.m_stack.Peek();
				if (!top.MoveNext())
				{
					c.m_stack.Pop();
				}
				else if (top.Current is IEnumerator nested)
				{
					c.m_stack.Push(nested);
				}
				else
				{
					c.m_wait = top.Current;
					c.m_frame = Time.frameCount;
					c.m_until = Time.time + ((top.Current as WaitForSeconds)?.m_seconds ?? 0f);
					return;
				}
			}
			c.m_done = true;
			ms_coroutines.Remove(c);
		}

		// After Update: null, WaitForSeconds, AsyncOperation and Coroutine waits from earlier frames; at the end of the frame: WaitForEndOfFrame.
		static void Resume(bool endOfFrame)
		{
			foreach (Coroutine c in ms_coroutines.ToArray())
			{
				object w = c.m_wait;
				bool ready = w is WaitForEndOfFrame ? endOfFrame
					: !endOfFrame && c.m_frame < Time.frameCount && (w is AsyncOperation op ? op.isDone : w is Coroutine n ? n.m_done : Due(c.m_until));
				if (ready && !c.m_done)
				{
					Advance(c);
				}
			}
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine c in ms_coroutines.FindAll(c => ReferenceEquals(c.m_owner, mb)))
			{
				c.m_done = true;
				ms_coroutines.Remove(c);
			}
		}
	}
}
