// Stand-in for the Unity engine: the frame loop, time, input, scenes, logging and attributes (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Player
	{
		static long frames;

		/// <summary>
		/// Each frame here runs exactly one FixedUpdate and one physics step, where Unity may run
		/// none or several per frame depending on elapsed time.
		/// </summary>
		public static void Frame()
		{
			Time.time = (float)(++frames * (double)Time.fixedDeltaTime);
			StartAll();
			Broadcast("FixedUpdate");
			Physics.Simulate();
			Coroutine.Resume(c => c.wait is WaitForFixedUpdate);
			StartAll();
			Input.down = Input.pressed;
			Input.pressed = new HashSet<KeyCode>();
			Broadcast("Update");
			Coroutine.Resume(c => c.wait == null || (c.wait is WaitForSeconds && Time.time >= c.until - 1e-4f));
			Input.down.Clear();
			Broadcast("LateUpdate");
			Object.DestroyPending();
			SceneManager.Apply();
		}

		public static void Run(float seconds)
		{
			Application.quitting = false;
			for (var end = Time.time + seconds - 1e-4f; Time.time < end && !Application.quitting;)
			{
				Frame();
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToArray();
		}

		static void StartAll()
		{
			for (var fresh = Behaviours().Where(b => !b.started).ToArray(); fresh.Length > 0; fresh = Behaviours().Where(b => !b.started).ToArray())
			{
				foreach (var b in fresh)
				{
					b.started = true;
					b.Call("Start");
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (var b in Behaviours())
			{
				if (b && b.started && b.enabled && b.gameObject.activeInHierarchy)
				{
					b.Call(message);
				}
			}
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		/// <summary>
		/// deltaTime is fixed at 0.02 in this stub, while Unity gives the measured duration of the
		/// last frame.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
		public static float fixedDeltaTime { get { return 0.02f; } }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		D = 100,
		R = 114,
	}

	public static class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

		public static void SetAxis(string axis, float value)
		{
			axes[axis] = value;
		}

		public static float GetAxis(string axis)
		{
			// Unlike Unity, which applies Input Manager settings such as smoothing and throws an
			// ArgumentException for an axis that is not set up, this returns the SetAxis value at
			// once and 0 for an axis never set.
			return axes.TryGetValue(axis, out var value) ? value : 0f;
		}

		public static void PressKey(KeyCode key)
		{
			pressed.Add(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}
	}

	public static class Application
	{
		internal static bool quitting;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static void Quit()
		{
			quitting = true;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void Log(object message, Object context)
		{
			Console.WriteLine(message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception);
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
		{
		}

		public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
		{
		}
	}

	public abstract class PropertyAttribute : Attribute
	{
	}

	public class SerializeField : Attribute
	{
	}

	public class HideInInspector : Attribute
	{
	}

	public class DisallowMultipleComponent : Attribute
	{
	}

	public class SelectionBase : Attribute
	{
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip)
		{
		}
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public readonly Type type;

		public RequireComponent(Type type)
		{
			this.type = type;
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (var call in listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	public static class SceneManager
	{
		public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static string active = "";
		static string requested;

		public static Scene GetActiveScene()
		{
			return new Scene { name = active };
		}

		public static void LoadScene(string sceneName)
		{
			requested = sceneName;
		}

		internal static void Apply()
		{
			if (requested == null)
			{
				return;
			}
			foreach (var g in GameObject.all.Where(g => !g.transform.parent && !g.keep).ToArray())
			{
				g.DestroyNow();
			}
			active = requested;
			requested = null;
			builders[active]();
		}
	}
}

namespace UnityEngine.UI
{
	class Marker
	{
	}
}
