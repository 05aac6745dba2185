/*
 * Lazy per-type singleton: Instance finds an existing T or creates a GameObject for it, and keeps
 * it across scene loads. Once any instance of this Singleton<T> is destroyed, Instance returns
 * null, which callers check before unregistering.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	private static object _lock = new object();

	private static bool applicationIsQuitting = false;

	/// <summary>
	/// Access singleton instance through this property plz.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (applicationIsQuitting)
			{
				return null;
			}

			if (instance == null)
			{
				lock (_lock)
				{
					if (instance == null)
					{
						instance = FindObjectOfType<T>();

						if (instance == null)
						{
							instance = new GameObject("[" + typeof(T).Name + "]").AddComponent<T>();
						}

						DontDestroyOnLoad(instance.gameObject);
					}
				}
			}

			return instance;
		}
	}

	public void OnDestroy()
	{
		applicationIsQuitting = true;
	}
}
