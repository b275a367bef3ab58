// Stand-in for Unity's player loop (no Unity API of its own): the host runs frames, registers scene builders and
// builds prefabs here. A frame: Start for new behaviours, FixedUpdate, trigger enters, Update, coroutines,
// Invokes, scene loads, then the frame's Destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Player {
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Tuple<MonoBehaviour, string, float>> invokes = new List<Tuple<MonoBehaviour, string, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<Tuple<string, bool>> loads = new List<Tuple<string, bool>>();
		static readonly Dictionary<Tuple<Type, string, Type>, MethodInfo> methods = new Dictionary<Tuple<Type, string, Type>, MethodInfo>();
		static int assetDepth, buildDepth;

		/// <summary>Exceptions thrown by the game's code; like Unity, the player logs them and goes on.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>The live root objects, in creation order.</summary>
		public static GameObject[] Roots() { return live.FindAll(go => !go.destroyed && go.transform.parent == null).ToArray(); }

		/// <summary>Builds a prefab: its objects are not in any scene, never awake and never update.</summary>
		public static GameObject Asset(Func<GameObject> build) {
			assetDepth++;
			try { return build(); } finally { assetDepth--; }
		}

		public static void Frame(float deltaTime = 1f / 60f) {
			Time.advance(deltaTime);
			foreach (MonoBehaviour mb in behaviours())
				if (!mb.started) { mb.started = true; call(mb, "Start", null); }
			// FixedUpdate runs exactly once per frame, whatever deltaTime is. Unity runs it as
			// many times as fixed timesteps fit in the frame, which can be zero or several.
			foreach (MonoBehaviour mb in behaviours()) if (mb.started) call(mb, "FixedUpdate", null);
			Physics.step();
			foreach (MonoBehaviour mb in behaviours()) if (mb.started) call(mb, "Update", null);
			runCoroutines();
			foreach (Tuple<MonoBehaviour, string, float> inv in invokes.ToArray())
				if (Time.time >= inv.Item3) {
					invokes.Remove(inv);
					if (!inv.Item1.destroyed) call(inv.Item1, inv.Item2, null);
				}
			while (loads.Count > 0) {
				Tuple<string, bool> load = loads[0];
				loads.RemoveAt(0);
				loadScene(load.Item1, load.Item2);
			}
			// Destroyed behaviours get no OnDestroy call here, unlike Unity.
			foreach (Object obj in destroyQueue.ToArray()) {
				if (obj is GameObject go) destroyNow(go);
				else if (obj is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
				else obj.destroyed = true;
			}
			destroyQueue.Clear();
			live.RemoveAll(go => go.destroyed);
			Input.endFrame();
		}

		/// <summary>Whether a coroutine waits on a download, or has yet to go on after one.</summary>
		public static bool Downloading { get { return coroutines.Exists(co => !co.done && co.waitFor is WWW); } }

		/// <summary>Destroys every object and forgets pending work (between tests).</summary>
		public static void Reset() {
			foreach (GameObject go in live.ToArray()) if (go.transform.parent == null) destroyNow(go);
			live.Clear();
			destroyQueue.Clear();
			coroutines.Clear();
			invokes.Clear();
			loads.Clear();
			Physics.reset();
			Input.endFrame();
			Application.loadedLevelName = string.Empty;
		}

		internal static void queueLoad(string name, bool additive) { loads.Add(Tuple.Create(name, additive)); }

		static void loadScene(string name, bool additive) {
			if (!additive) {
				foreach (GameObject go in live.ToArray())
					if (!go.destroyed && go.transform.parent == null && !go.dontDestroy) destroyNow(go);
				live.RemoveAll(go => go.destroyed);
				Application.loadedLevelName = name;
			}
			Action build;
			if (!scenes.TryGetValue(name, out build)) return;
			int first = live.Count;
			buildDepth++;
			try { build(); } catch (Exception e) { report(e); } finally { buildDepth--; }
			foreach (GameObject go in live.GetRange(first, live.Count - first))
				if (go.transform.parent == null) awake(go);
		}

		internal static void register(GameObject go) {
			if (assetDepth > 0) go.isAsset = true;
			else live.Add(go);
		}

		/// <summary>Awakes the behaviours under root that are due: live, active, not yet awake, no scene being built.</summary>
		internal static void awake(GameObject root) {
			if (root.isAsset || buildDepth > 0 || !root.activeInHierarchy) return;
			foreach (Component c in root.components.ToArray())
				if (c is MonoBehaviour mb && !mb.awoken) { mb.awoken = true; call(mb, "Awake", null); }
			foreach (Transform child in root.transform) awake(child.gameObject);
		}

		static IEnumerable<MonoBehaviour> behaviours() {
			foreach (GameObject go in live.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is MonoBehaviour mb && mb.enabled && mb.awoken && !mb.destroyed && go.activeInHierarchy) yield return mb;
		}

		static void destroyNow(GameObject go) {
			if (go.transform.parent != null) go.transform.setParent(null, false);
			markDestroyed(go);
		}
		static void markDestroyed(GameObject go) {
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			foreach (Transform child in go.transform.children) markDestroyed(child.gameObject);
		}

		// Instantiate: a deep copy of the hierarchy; fields of the copies that point inside the original point inside the copy.
		internal static Object instantiate(Object original) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = copyTree(source, null, map);
			copy.name = source.name + "(Clone)";
			foreach (Object c in map.Values) if (c is Component && !(c is Transform)) remap(c, map);
			awake(copy);
			return map[original];
		}

		static GameObject copyTree(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			GameObject go = new GameObject(source.name);
			go.active = source.active;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.setParent(parent, false);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
				if (!(c is Transform)) { Component cc = c.copy(); go.attach(cc); map[c] = cc; }
			foreach (Transform child in source.transform.children) copyTree(child.gameObject, go.transform, map);
			return go;
		}

		static void remap(Object target, Dictionary<Object, Object> map) {
			for (Type t = target.GetType(); t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object value = f.GetValue(target);
					Object mapped;
					if (value is Object o && map.TryGetValue(o, out mapped)) f.SetValue(target, mapped);
					else if (value is IList list && value.GetType().IsGenericType) {
						IList copy = (IList)Activator.CreateInstance(value.GetType());
						foreach (object item in list) copy.Add(item is Object io && map.TryGetValue(io, out mapped) ? mapped : item);
						f.SetValue(target, copy);
					}
				}
		}

		// Messages: the method of that name, private or public, in the class or a base class, that fits the argument.
		internal static void call(MonoBehaviour mb, string name, object value) {
			Tuple<Type, string, Type> key = Tuple.Create(mb.GetType(), name, value == null ? null : value.GetType());
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) methods[key] = m = pick(mb.GetType(), name, value);
			if (m == null) return;
			try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }); } catch (TargetInvocationException e) { report(e.InnerException); }
		}

		static MethodInfo pick(Type type, string name, object value) {
			MethodInfo none = null, fits = null;
			for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0) none = none ?? m;
					else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) fits = fits ?? m;
				}
			return value != null ? fits ?? none : none ?? fits;
		}

		internal static void report(Exception e) {
			Exceptions.Add(e);
			Console.Error.WriteLine(e);
		}

		// Coroutines: run at once up to their first yield, then after Update when what they wait for is there.
		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			if (!alive(owner)) co.done = true;
			else step(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		internal static void stopCoroutines(MonoBehaviour owner) {
			foreach (Coroutine co in coroutines) if (co.owner == owner) co.done = true;
		}

		internal static void invoke(MonoBehaviour mb, string name, float time) { invokes.Add(Tuple.Create(mb, name, Time.time + time)); }

		static bool alive(MonoBehaviour mb) { return !mb.destroyed && mb.gameObject.activeInHierarchy; }

		static void runCoroutines() {
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done) continue;
				if (!alive(co.owner)) co.done = true;
				else if (ready(co)) step(co);
			}
			coroutines.RemoveAll(co => co.done);
		}

		static bool ready(Coroutine co) {
			object w = co.waitFor;
			if (w is Coroutine inner) return inner.done;
			if (w is WWW www) return www.isDone;
			if (Time.frameCount <= co.yieldFrame) return false;
			return !(w is WaitForSeconds) || Time.time >= co.resumeTime;
		}

		static void step(Coroutine co) {
			try {
				if (!co.routine.MoveNext()) { co.done = true; return; }
			} catch (Exception e) { co.done = true; report(e); return; }
			object current = co.routine.Current;
			if (current is IEnumerator nested) current = startCoroutine(co.owner, nested);
			co.waitFor = current;
			co.yieldFrame = Time.frameCount;
			if (current is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
		}
	}
}
