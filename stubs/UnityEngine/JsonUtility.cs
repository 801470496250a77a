// Stand-in for the Unity engine: JsonUtility, which reads public fields and [SerializeField] private fields only.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerSettings ms_settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

		public static T FromJson<T>(string json)
		{
			// Newtonsoft also reads top-level arrays, dictionaries and nested classes lacking
			// [Serializable], which Unity's JsonUtility rejects or skips.
			return JsonConvert.DeserializeObject<T>(json, ms_settings);
		}

		class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type type)
			{
				var members = new List<MemberInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						{
							members.Add(f);
						}
					}
				}
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}
	}
}
