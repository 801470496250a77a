// Stands in for a persistent listener set in a scene or prefab (a button's click, a toggle's change): kept through
// Instantiate and pointed at the clone; the method's parameters take their default values.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public class OnClick : MonoBehaviour
	{
		public Component target;
		public string method;

		void Awake()
		{
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.onClick.AddListener(Run);
			}
			else
			{
				GetComponent<Toggle>().onValueChanged.AddListener(_ => Run());
			}
		}

		void Run()
		{
			MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(x => x.Name == method && x.GetParameters().All(p => p.HasDefaultValue));
			m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Select(p => p.DefaultValue).ToArray(), null);
		}
	}
}
