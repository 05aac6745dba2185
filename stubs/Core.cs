// Stand-in for the Unity engine: objects, components, their lifecycle and cloning (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string nameField = "";
		internal bool destroyed;
		internal static readonly List<Object> pendingDestroy = new List<Object>();

		public virtual string name { get { return nameField; } set { nameField = value; } }

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool Alive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return Alive(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static void Destroy(Object obj)
		{
			if (obj)
			{
				pendingDestroy.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj is GameObject g)
			{
				g.DestroyNow();
			}
			else if (obj is Component c)
			{
				c.DestroyNow();
			}
			else if (!ReferenceEquals(obj, null))
			{
				obj.destroyed = true;
			}
		}

		internal static void DestroyPending()
		{
			var list = pendingDestroy.ToArray();
			pendingDestroy.Clear();
			foreach (var obj in list)
			{
				DestroyImmediate(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var g = target as GameObject ?? ((Component)target).gameObject;
			// Unlike Unity, where DontDestroyOnLoad only works on root GameObjects and warns when
			// given a child, this stub marks the target's root, so the whole tree survives scene
			// loads.
			g.transform.root.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (original is Mesh)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			return Clone(original, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Clone(original, parent, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Clone(original, null, t =>
			{
				t.position = position;
				t.rotation = rotation;
			});
		}

		static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object
		{
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var copy = CloneHierarchy(source, map);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map.ToArray())
			{
				if (pair.Key is Component from && !(from is Transform))
				{
					CopyFields(from, (Component)pair.Value, map);
				}
			}
			if (parent)
			{
				copy.transform.SetParentRaw(parent);
			}
			place?.Invoke(copy.transform);
			if (copy.activeInHierarchy)
			{
				copy.Activate();
			}
			return (T)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf };
			map[source] = copy;
			map[source.transform] = copy.transform;
			var t = copy.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (var c in source.components.Skip(1))
			{
				map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			}
			foreach (Transform child in source.transform)
			{
				CloneHierarchy(child.gameObject, map).transform.SetParentRaw(t);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (var type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
			{
				bool engine = type.Assembly == typeof(Object).Assembly;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine || Serialized(f))
					{
						f.SetValue(to, CopyValue(f.GetValue(from), map));
					}
				}
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			var type = value?.GetType();
			if (value == null || type.IsPrimitive || type.IsEnum || value is string || value is Delegate || (type.IsValueType && type.Assembly == typeof(Object).Assembly))
			{
				return value;
			}
			if (value is Object o)
			{
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			}
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
			{
				var copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}

		internal static bool Serialized(FieldInfo f)
		{
			return f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute), false) : f.IsDefined(typeof(SerializeField), false);
		}
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool keep;
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; internal set; } = true;

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			Attach(new Transform());
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(r.type) == null)
				{
					AddComponent(r.type);
				}
			}
			var c = Attach((Component)Activator.CreateInstance(type, true));
			for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var ft = f.FieldType;
					if (Serialized(f) && f.GetValue(c) == null && !typeof(Object).IsAssignableFrom(ft) && (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) || ft.IsDefined(typeof(SerializableAttribute), false)))
					{
						f.SetValue(c, ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft, true));
					}
				}
			}
			if (activeInHierarchy && c is MonoBehaviour b)
			{
				b.Wake();
			}
			return c;
		}

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		internal Component GetComponent(Type type)
		{
			return components.FirstOrDefault(type.IsInstanceOfType);
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value)
			{
				return;
			}
			bool was = activeInHierarchy;
			activeSelf = value;
			if (!was && activeInHierarchy)
			{
				Activate();
			}
			else if (was && !activeInHierarchy)
			{
				Deactivate();
			}
		}

		internal void Activate()
		{
			foreach (var b in components.OfType<MonoBehaviour>().ToArray())
			{
				b.Wake();
			}
			foreach (var child in transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					child.gameObject.Activate();
				}
			}
		}

		/// <summary>
		/// Deactivating here only sends OnDisable; coroutines of these behaviours keep running,
		/// while Unity stops a MonoBehaviour's coroutines when its GameObject is deactivated.
		/// </summary>
		void Deactivate()
		{
			foreach (var b in components.OfType<MonoBehaviour>().ToArray())
			{
				if (b.enabled)
				{
					b.Call("OnDisable");
				}
			}
			foreach (var child in transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					child.gameObject.Deactivate();
				}
			}
		}

		internal void Send(string message, object arg)
		{
			foreach (var b in components.OfType<MonoBehaviour>().ToArray())
			{
				if (b)
				{
					b.Call(message, arg);
				}
			}
		}

		internal void DestroyNow()
		{
			if (destroyed)
			{
				return;
			}
			foreach (var child in transform.children.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			for (int i = components.Count - 1; i > 0; i--)
			{
				components[i].DestroyNow();
			}
			transform.SetParentRaw(null);
			destroyed = true;
			all.Remove(this);
		}
	}

	public class Component : Object
	{
		internal bool awoken;
		internal bool started;
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return gameObject.components.OfType<T>().ToArray();
		}

		public T GetComponentInParent<T>()
		{
			// This walk checks every parent, active or not, while Unity's GetComponentInParent by
			// default skips components on inactive GameObjects.
			for (var t = transform; t; t = t.parent)
			{
				var c = t.GetComponent<T>();
				if (c != null)
				{
					return c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			var found = new List<T>();
			Collect(transform, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, List<T> found)
		{
			if (t.gameObject.activeInHierarchy)
			{
				found.AddRange(t.gameObject.components.OfType<T>());
				foreach (var child in t.children)
				{
					Collect(child, found);
				}
			}
		}

		internal void DestroyNow()
		{
			if (destroyed || this is Transform)
			{
				return;
			}
			if (this is MonoBehaviour b && awoken)
			{
				if (b.enabled && gameObject.activeInHierarchy)
				{
					b.Call("OnDisable");
				}
				b.Call("OnDestroy");
			}
			Coroutine.running.RemoveAll(r => r.owner == this);
			gameObject.components.Remove(this);
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool enabledField = true;

		public bool enabled
		{
			get { return enabledField; }
			set
			{
				if (enabledField == value)
				{
					return;
				}
				enabledField = value;
				if (awoken && gameObject.activeInHierarchy && this is MonoBehaviour b)
				{
					b.Call(value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine { owner = this, routine = routine };
			c.Step();
			return c;
		}

		public void StopAllCoroutines()
		{
			Coroutine.running.RemoveAll(r => r.owner == this);
		}

		internal void Wake()
		{
			if (!awoken)
			{
				awoken = true;
				Call("Awake");
			}
			if (enabled && gameObject.activeInHierarchy && this)
			{
				Call("OnEnable");
			}
		}

		internal void Call(string message, object arg = null)
		{
			var key = (GetType(), message);
			if (!messages.TryGetValue(key, out var method))
			{
				for (var t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == message);
				}
				messages[key] = method;
			}
			try
			{
				method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}
	}

	public class YieldInstruction
	{
	}

	public class WaitForFixedUpdate : YieldInstruction
	{
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float until;

		internal void Step()
		{
			running.Remove(this);
			try
			{
				if (!routine.MoveNext())
				{
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return;
			}
			wait = routine.Current;
			// Player.Frame only ever resumes on null, WaitForFixedUpdate and WaitForSeconds; any
			// other yielded value, such as a nested Coroutine, leaves this coroutine waiting for
			// good, whereas Unity resumes it once the nested coroutine finishes.
			until = Time.time + ((wait as WaitForSeconds)?.seconds ?? 0);
			running.Add(this);
		}

		internal static void Resume(Func<Coroutine, bool> due)
		{
			foreach (var c in running.Where(due).ToArray())
			{
				if (running.Contains(c) && c.owner)
				{
					c.Step();
				}
			}
		}
	}
}
