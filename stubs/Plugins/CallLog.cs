// Shared by the SDK stand-ins in this folder: prints each call they get and keeps it for a reader.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Plugins
{
	public static class CallLog
	{
		public static readonly List<string> Lines = new List<string>();

		internal static void Add(string sdk, string call, params object[] args)
		{
			string line = sdk + "." + call + "(" + string.Join(", ", args.Select(Show)) + ")";
			Lines.Add(line);
			UnityEngine.Debug.Log(line);
		}

		private static string Show(object arg)
		{
			if (arg is IEnumerable list && !(arg is string))
			{
				return "{" + string.Join(", ", list.Cast<object>().Select(Show)) + "}";
			}
			return arg == null ? "null" : arg.ToString();
		}
	}
}
