// Stand-in for the Unity engine: Resources read from GAME_RESOURCES (default <app folder>/Resources); TextAsset.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("GAME_RESOURCES");
				return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Resources") : root;
			}
		}

		// Text from "<path>.<any extension>"; art and sound are blank placeholders named after the path; other kinds (prefabs) are not there.
		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(TextAsset))
			{
				string dir = Path.GetDirectoryName(Path.Combine(Root, path));
				string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
				return file == null ? null : (T)(Object)Text(file);
			}
			if (typeof(GameObject) == typeof(T) || typeof(Component).IsAssignableFrom(typeof(T)) || typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
			{
				return null;
			}
			// A placeholder is made whether or not any file exists for the path, where Unity gives
			// null for an asset it cannot find.
			T placeholder = (T)Activator.CreateInstance(typeof(T));
			placeholder.name = Path.GetFileName(path);
			return placeholder;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			string dir = Path.Combine(Root, path);
			if (typeof(T) != typeof(TextAsset) || !Directory.Exists(dir))
			{
				return new T[0];
			}
			return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).Select(f => (T)(Object)Text(f)).ToArray();
		}

		static TextAsset Text(string file)
		{
			return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Finishes at once here; in Unity the unload runs asynchronously and isDone turns true
			// later.
			return new AsyncOperation { isDone = true };
		}
	}

	public class TextAsset : Object
	{
		readonly string m_text;

		public TextAsset(string text)
		{
			m_text = text;
		}

		public string text => m_text;
	}
}
