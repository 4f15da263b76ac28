// Stand-in for the Unity engine (not Unity's code): objects, components and the scene graph,
// only the members that the game's scripts call. EngineHost runs their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj != null)
			{
				EngineHost.doomed.Add((obj, Time.time + t));
			}
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			go.kept = true;
		}

		// A destroyed object equals null, as in Unity.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object obj) => obj != null;

		public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;

		public override int GetHashCode() => base.GetHashCode();

		internal virtual void Kill()
		{
			destroyed = true;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool kept;

		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name = "New Game Object", params Type[] components)
		{
			this.name = name;
			// Only RectTransform is honoured among the given types here; Unity also adds every
			// other component type passed.
			transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			Attach(transform);
			EngineHost.objects.Add(this);
		}

		internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new()
		{
			// Awake runs here even on an inactive object and no OnEnable follows; Unity delays
			// Awake until the object is active and then calls OnEnable.
			T component = Attach(new T());
			(component as MonoBehaviour)?.Call("Awake");
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// This stub also searches inactive objects, while Unity by default returns components only
		/// from active ones.
		/// </summary>
		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			foreach (Transform child in transform.children)
			{
				if (found != null) break;
				found = child.gameObject.GetComponentInChildren<T>();
			}
			return found;
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
			{
				behaviour.Call(methodName, value);
			}
		}

		private T Attach<T>(T component) where T : Component
		{
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			return component;
		}

		internal override void Kill()
		{
			if (destroyed) return;
			base.Kill();
			// No OnDisable or OnDestroy runs here when an object goes, unlike Unity.
			components.ToList().ForEach(c => c.Kill());
			transform.children.ToList().ForEach(child => child.gameObject.Kill());
			transform.SetParent(null);
			EngineHost.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		internal override void Kill()
		{
			base.Kill();
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(this, routine);
			if (coroutine.Step())
			{
				EngineHost.coroutines.Add(coroutine);
			}
			return coroutine;
		}

		// Calls a lifecycle or message method by name, public or private, as Unity does.
		internal void Call(string methodName, params object[] args)
		{
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method == null) return;
			try
			{
				method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException.ToString());
			}
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

		public Transform parent
		{
			get => parentTr;
			set => SetParent(value);
		}

		private Transform parentTr;

		// No world space here: local values are kept whatever worldPositionStays says.
		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			parentTr?.children.Remove(this);
			parentTr = newParent;
			newParent?.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}
}
