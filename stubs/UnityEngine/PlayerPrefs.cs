// Stand-in for the Unity engine: PlayerPrefs, kept in "<persistentDataPath>/PlayerPrefs.json" and written on each change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> ms_values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Values => ms_values ??= File.Exists(FilePath)
			? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
			: new Dictionary<string, object>();

		public static string GetString(string key) => Values.TryGetValue(key, out object v) && v is string s ? s : "";
		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}

		internal static void Reset()
		{
			ms_values = null;
		}
	}
}
