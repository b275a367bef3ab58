// Stand-in for Unity's engine (UnityEngine): objects, game objects, components and behaviours, with Unity's
// "destroyed equals null", deferred Destroy and the Awake/Start/Update lifecycle run by Player.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objectName;
		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool isNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b) {
			bool an = isNull(a), bn = isNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		/// <summary>
		/// Unity's Object.ToString adds the type in brackets after the name; this stub gives the
		/// name alone.
		/// </summary>
		public override string ToString() { return name; }

		public static void Destroy(Object obj) { if (!isNull(obj)) Player.destroyQueue.Add(obj); }
		public static Object Instantiate(Object original) { return Player.instantiate(original); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Player.instantiate(original); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.dontDestroy = true;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in Player.live.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true, isAsset, dontDestroy;
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") {}
		public GameObject(string name) {
			this.name = name;
			transform = new Transform();
			attach(transform);
			Player.register(this);
		}
		internal void attach(Component c) { c.gameObject = this; components.Add(c); }

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		/// <summary>
		/// Unlike Unity, switching the object on or off calls no OnEnable or OnDisable. Switching
		/// it on only runs Awake for behaviours that have not yet woken.
		/// </summary>
		public void SetActive(bool value) {
			if (active == value) return;
			active = value;
			if (value) Player.awake(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			attach(c);
			Player.awake(this);
			return c;
		}
		public T GetComponent<T>() {
			foreach (Component c in components) if (c is T found) return found;
			return default(T);
		}
		public T GetComponentInChildren<T>() {
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() {
			List<T> found = new List<T>();
			collect(this, found);
			return found.ToArray();
		}
		static void collect<T>(GameObject go, List<T> found) {
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T t) found.Add(t);
			foreach (Transform child in go.transform.children) collect(child.gameObject, found);
		}

		/// <summary>"/A/B" starts at a root object, "A/B" at any object named A, "A" is any object named A; active only.</summary>
		public static GameObject Find(string path) {
			bool rooted = path.StartsWith("/");
			string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in Player.live.ToArray()) {
				if (go.destroyed || go.name != parts[0] || !go.activeInHierarchy || rooted && go.transform.parent != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		/// <summary>Calls the method on every MonoBehaviour here, the overload that fits the argument.</summary>
		public void SendMessage(string methodName, object value = null) {
			// A method name that no behaviour has is skipped silently here. Unity's SendMessage,
			// with its default options, logs an error when nothing receives the message.
			if (destroyed || !activeInHierarchy) return;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed) Player.call(mb, methodName, value);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }

		internal Component copy() {
			Component c = (Component)MemberwiseClone();
			c.destroyed = false;
			c.gameObject = null;
			if (c is MonoBehaviour mb) mb.awoken = mb.started = false;
			return c;
		}
	}

	public class Behaviour : Component {
		/// <summary>
		/// Here enabled is a plain field, so setting it calls no OnEnable or OnDisable, unlike
		/// Unity's property.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		/// <summary>
		/// On a destroyed or inactive object the coroutine is quietly marked done. Unity logs an
		/// error instead of starting it.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return Player.startCoroutine(this, routine); }
		public void StopAllCoroutines() { Player.stopCoroutines(this); }
		public void Invoke(string methodName, float time) { Player.invoke(this, methodName, time); }
	}

	public class YieldInstruction {}
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitFor;
		internal float resumeTime;
		internal int yieldFrame;
		internal bool done;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {}
}
