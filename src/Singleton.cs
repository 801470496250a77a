/*
 * Creates one shared T with its parameterless constructor the first time Instance is read.
 */
using UnityEngine;

public class Singleton<T> where T : new()
{
	private static T ms_instance;

	public static T Instance
	{
		get
		{
			if( Singleton<T>.ms_instance == null )
				Singleton<T>.ms_instance = new T();

			return Singleton<T>.ms_instance;
		}
	}
}
