// Stand-in for the game engine's player loop: the host API (EngineHost), Time, scenes, messages,
// coroutines, Invoke, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static readonly List<string> Heard = new List<string>();
		public static readonly List<string> Printed = new List<string>();

		static string prefsFile;
		public static string PlayerPrefsFile
		{
			get => prefsFile;
			set { prefsFile = value; if (value != null) PlayerPrefs.LoadFile(value); }
		}
		public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static void Reset()
		{
			foreach (GameObject go in Engine.objects) Engine.MarkDestroyed(go);
			Engine.objects.Clear();
			Engine.deferred.Clear();
			Engine.deferDepth = 0;
			Engine.coroutines.Clear();
			Engine.invokes.Clear();
			Engine.pendingDestroy.Clear();
			Engine.scenes.Clear();
			Engine.prefabBuilders.Clear();
			Engine.pendingScene = -1;
			Engine.activeScene = new Scene(-1, "");
			SceneManager.ClearHandlers();
			Time.Reset();
			PlayerPrefs.Clear();
			prefsFile = null;
			Input.Clear();
			Heard.Clear();
			Printed.Clear();
			Random.InitState(0);
			Resources.Clear();
			Social.Clear();
		}

		public static void RegisterScene(int buildIndex, string name, Action build)
		{
			Engine.scenes[buildIndex] = (name, build);
		}

		public static void RegisterPrefab(string path, Func<GameObject> build)
		{
			Engine.prefabBuilders[path] = build;
			Resources.Forget(path);
		}

		public static GameObject MakePrefab(GameObject root)
		{
			foreach (GameObject go in Engine.Hierarchy(root)) go.asset = true;
			return root;
		}

		public static void LoadFirstScene() { Engine.LoadScene(0); }

		public static void Frame(float seconds) { Engine.Frame(seconds); }

		public static void Run(float seconds)
		{
			const float step = 1f / 60f;
			int frames = (int)Math.Floor(seconds * 60.0 + 1e-6);
			for (int i = 0; i < frames; i++) Engine.Frame(step);
			double rest = seconds - frames / 60.0;
			if (rest > 1e-6) Engine.Frame((float)rest);
		}

		public static void Tap() { Input.pendingTouches.Add(new Touch { phase = TouchPhase.Began, fingerId = 0 }); }
		public static void Key(KeyCode key) { Input.pendingKeys.Add(key); }

		public static bool Press(string name)
		{
			foreach (GameObject go in ActiveObjects())
			{
				if (go.name != name) continue;
				UI.Button b = go.GetComponent<UI.Button>();
				if (b == null || !b.enabled || !b.interactable) continue;
				Engine.Guard(() => b.onClick.Invoke());
				return true;
			}
			return false;
		}

		public static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (GameObject go in Engine.objects.ToArray())
				if (!go.destroyed && !go.asset && go.activeInHierarchy) yield return go;
		}
	}

	public static class Time
	{
		internal static double t, real;
		public static float time => (float)t;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float unscaledTime => (float)real;
		/// <summary>
		/// This advances only by the dt handed to each simulated frame, so it follows simulated
		/// time, unlike Unity, where realtimeSinceStartup reads the real clock and keeps moving
		/// between frames.
		/// </summary>
		public static float realtimeSinceStartup => (float)real;
		public static int frameCount { get; private set; }
		static float scale = 1f;
		public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }

		internal static void Advance(float dt)
		{
			real += dt;
			unscaledDeltaTime = dt;
			deltaTime = dt * scale;
			t += deltaTime;
			frameCount++;
		}
		internal static void Reset()
		{
			t = real = 0;
			deltaTime = unscaledDeltaTime = 0;
			frameCount = 0;
			scale = 1f;
		}
	}

	internal sealed class InvokeEntry
	{
		public MonoBehaviour owner;
		public string method;
		public double due;
		public float repeat;   // < 0 for a single call
		public long seq;
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<GameObject> deferred = new List<GameObject>();
		internal static int deferDepth;
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();
		internal static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
		internal static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
		internal static int pendingScene = -1;
		internal static Scene activeScene = new Scene(-1, "");
		static bool inEndOfFrame;
		static long invokeSeq;

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			if (deferDepth > 0) { go.pendingAwake = true; deferred.Add(go); }
		}

		internal static List<GameObject> Hierarchy(GameObject root)
		{
			var list = new List<GameObject>();
			void Walk(Transform t) { list.Add(t.gameObject); foreach (Transform c in t.children.ToArray()) Walk(c); }
			Walk(root.transform);
			return list;
		}

		// ---- messages ----

		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

		// Any access level, most-derived first, user base classes included.
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			if (methodCache.TryGetValue((type, name, argc), out MethodInfo m)) return m;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(flags))
					if (mi.Name == name && mi.GetParameters().Length == argc) { m = mi; break; }
			methodCache[(type, name, argc)] = m;
			return m;
		}

		// Calls a message if the script has it; exceptions are logged and the game goes on, as in the engine.
		internal static object Send(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = FindMethod(b.GetType(), name, args.Length);
			if (m == null) return null;
			try { return m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			return null;
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// ---- activation ----

		internal static void Refresh(GameObject root)
		{
			foreach (GameObject go in Hierarchy(root))
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour b) RefreshBehaviour(b);
		}

		// Awake once when first active; OnEnable/OnDisable as active-and-enabled changes; coroutines stop when inactive.
		internal static void RefreshBehaviour(MonoBehaviour b)
		{
			GameObject go = b.gameObject;
			if (b.destroyed || go == null || go.asset || go.pendingAwake) return;
			if (!b.awakened)
			{
				if (!go.activeInHierarchy) return;
				b.awakened = true;
				Send(b, "Awake");
			}
			bool want = !b.destroyed && go.activeInHierarchy && b.enabled;
			if (want && !b.enabledState) { b.enabledState = true; Send(b, "OnEnable"); }
			else if (!want && b.enabledState) { b.enabledState = false; Send(b, "OnDisable"); }
			if (!go.activeInHierarchy) StopCoroutines(c => c.owner == b);
		}

		// Runs `build` with awakening deferred, then awakens what it created (Awake, OnEnable on active ones).
		internal static T Deferred<T>(Func<T> build)
		{
			deferDepth++;
			T result;
			try { result = build(); }
			finally { deferDepth--; }
			if (deferDepth == 0)
			{
				var list = deferred.ToArray();
				deferred.Clear();
				foreach (GameObject go in list) go.pendingAwake = false;
				foreach (GameObject go in list)
					if (!go.destroyed && !go.asset)
						foreach (Component c in go.components.ToArray())
							if (c is MonoBehaviour b) RefreshBehaviour(b);
			}
			return result;
		}

		// ---- frame ----

		internal static void Frame(float dt)
		{
			Time.Advance(dt);
			Input.BeginFrame();

			foreach (MonoBehaviour b in Behaviours())
				if (b.enabledState && !b.started && !b.destroyed)
				{
					b.started = true;
					if (Send(b, "Start") is IEnumerator e) StartCoroutine(b, e);
				}

			// Physics.Step is called once per frame, and scripts never receive a FixedUpdate
			// message, unlike Unity, which sends FixedUpdate at a fixed time step that may run
			// zero or several times in one frame.
			Physics.Step();

			foreach (MonoBehaviour b in Behaviours())
				if (b.enabledState && b.started && !b.destroyed) Send(b, "Update");

			RunInvokes();
			RunCoroutines(false);

			foreach (MonoBehaviour b in Behaviours())
				if (b.enabledState && b.started && !b.destroyed) Send(b, "LateUpdate");

			inEndOfFrame = true;
			RunCoroutines(true);
			inEndOfFrame = false;

			FlushDestroy();
			if (pendingScene >= 0)
			{
				int index = pendingScene;
				pendingScene = -1;
				LoadScene(index);
			}
			Input.EndFrame();
		}

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && !go.asset && go.activeInHierarchy)
					foreach (Component c in go.components)
						if (c is MonoBehaviour b) list.Add(b);
			return list;
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.t + delay, repeat = repeat, seq = invokeSeq++ });
		}

		// Each due entry fires at most once per frame, earliest first.
		static void RunInvokes()
		{
			var due = invokes.FindAll(i => i.due <= Time.t + 1e-9);
			due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
			foreach (InvokeEntry inv in due)
			{
				if (!invokes.Contains(inv)) continue;
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (inv.repeat < 0) invokes.Remove(inv);
				else inv.due += inv.repeat;
				if (FindMethod(inv.owner.GetType(), inv.method, 0) == null)
					Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else Send(inv.owner, inv.method);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		// Runs the coroutine up to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			while (true)
			{
				bool more;
				try { more = c.routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; }
				if (c.done) return;
				if (!more) { Finish(c); return; }
				object y = c.routine.Current;
				c.frame = Time.frameCount;
				c.inEndOfFrame = inEndOfFrame;
				if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested);
				if (y is Coroutine inner)
				{
					if (inner.done) continue;
					c.kind = 3;
					inner.waiter = c;
				}
				else if (y is WaitForSeconds w) { c.kind = 1; c.resumeAt = Time.t + w.seconds; }
				else if (y is WaitForEndOfFrame) c.kind = 2;
				else c.kind = 0;
				return;
			}
		}

		// A finished nested coroutine resumes the one waiting for it at once.
		static void Finish(Coroutine c)
		{
			c.done = true;
			coroutines.Remove(c);
			Coroutine w = c.waiter;
			c.waiter = null;
			if (w != null && !w.done) Step(w);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				bool ready = endOfFrame
					? c.kind == 2 && (c.frame < Time.frameCount || !c.inEndOfFrame)
					: (c.kind == 0 && c.frame < Time.frameCount) ||
					  (c.kind == 1 && c.frame < Time.frameCount && Time.t + 1e-9 >= c.resumeAt);
				if (ready) Step(c);
			}
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines.FindAll(match)) { c.done = true; c.waiter = null; }
			coroutines.RemoveAll(match);
		}

		// ---- Destroy ----

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			pendingDestroy.Add((obj, Time.t + t));
		}

		internal static void FlushDestroy()
		{
			while (true)
			{
				int i = pendingDestroy.FindIndex(p => p.due <= Time.t + 1e-9);
				if (i < 0) return;
				Object obj = pendingDestroy[i].obj;
				pendingDestroy.RemoveAt(i);
				if (obj.destroyed) continue;
				if (obj is GameObject go) DestroyHierarchy(new List<GameObject>(Hierarchy(go)));
				else if (obj is Component c) DestroyComponent(c);
				else obj.destroyed = true;
			}
		}

		// OnDisable then OnDestroy, then the objects are gone (== null).
		internal static void DestroyHierarchy(List<GameObject> list)
		{
			foreach (GameObject go in list)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour b && b.enabledState) { b.enabledState = false; Send(b, "OnDisable"); }
			foreach (GameObject go in list)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour b && b.awakened && !b.destroyed) Send(b, "OnDestroy");
			foreach (GameObject go in list)
			{
				if (go.destroyed) continue;
				Transform p = go.transform.m_parent;
				if (p != null && !list.Contains(p.gameObject)) p.children.Remove(go.transform);
				MarkDestroyed(go);
			}
			objects.RemoveAll(go => go.destroyed);
		}

		static void DestroyComponent(Component c)
		{
			// Destroying a Transform is silently ignored here, while Unity refuses it and logs an
			// error.
			if (c is Transform) return;
			if (c is MonoBehaviour b)
			{
				if (b.enabledState) { b.enabledState = false; Send(b, "OnDisable"); }
				if (b.awakened) Send(b, "OnDestroy");
			}
			c.gameObject?.components.Remove(c);
			DropScripts(c);
			c.destroyed = true;
		}

		internal static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) { c.destroyed = true; DropScripts(c); }
		}

		static void DropScripts(Component c)
		{
			if (!(c is MonoBehaviour b)) return;
			StopCoroutines(x => x.owner == b);
			invokes.RemoveAll(i => i.owner == b);
		}

		// ---- scenes ----

		internal static void LoadScene(int index)
		{
			if (!scenes.TryGetValue(index, out var s)) throw new ArgumentException("Scene " + index + " is not registered");
			var unload = objects.FindAll(go => !go.destroyed && !go.asset && !go.transform.root.gameObject.dontDestroy);
			DestroyHierarchy(unload);
			activeScene = new Scene(index, s.name);
			Deferred(() => { s.build(); return 0; });
			FlushDestroy();
			SceneManager.RaiseLoaded(activeScene);
		}

		// ---- Instantiate ----

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		// Reference-type instance fields of a type and its bases, any access level.
		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		// References into the copied hierarchy point to the copy; lists and arrays are copied.
		internal static object Remap(object v, Dictionary<object, object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out object c) ? c : v;
				case Array a when a.Rank == 1:
					var copy = (Array)a.Clone();
					if (!a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
					return copy;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var lc = (IList)Activator.CreateInstance(v.GetType());
					foreach (object item in l) lc.Add(Remap(item, map));
					return lc;
				case Events.UnityEventBase e: return e.Copy(x => Remap(x, map));
				case Delegate d: return RemapDelegate(d, map);
				default: return v;
			}
		}

		// Rebinds a listener whose target (or lambda closure) refers into the copied hierarchy.
		static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
		{
			Delegate[] parts = d.GetInvocationList();
			if (parts.Length > 1) return Delegate.Combine(Array.ConvertAll(parts, p => RemapDelegate(p, map)));
			object target = d.Target, nt;
			if (target == null) return d;
			if (target is Object o) { if (!map.TryGetValue(o, out nt)) return d; }
			else if (target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
			{
				// A closure already being copied (its own listener refers back to it) reuses that copy.
				if (map.TryGetValue(target, out nt)) return Delegate.CreateDelegate(d.GetType(), nt, d.Method);
				nt = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
				map[target] = nt;
				bool changed = false;
				foreach (FieldInfo f in Fields(target.GetType()))
				{
					object old = f.GetValue(target), now = Remap(old, map);
					if (!ReferenceEquals(old, now)) { f.SetValue(nt, now); changed = true; }
				}
				if (!changed) { map[target] = target; return d; }
			}
			else return d;
			return Delegate.CreateDelegate(d.GetType(), nt, d.Method);
		}

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				if (original is Material m) return new Material(m);
				Object o = original.ShallowCopy();
				o.NewId();
				return o;
			}
			return Deferred(() => Copy(src, original, position, rotation, parent));
		}

		static Object Copy(GameObject src, Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var gos = Hierarchy(src);
			foreach (GameObject go in gos)
			{
				var cgo = (GameObject)go.ShallowCopy();
				cgo.NewId();
				map[go] = cgo;
				foreach (Component c in go.components)
				{
					var cc = (Component)c.ShallowCopy();
					cc.NewId();
					map[c] = cc;
				}
			}
			// Every reference field is remapped, including private and non-serialized ones, and
			// lists, arrays, events and closures are copied. Unity's Instantiate copies only
			// serialized data, and leaves non-serialized fields of the clone at their defaults.
			foreach (object o in new List<object>(map.Values))
				foreach (FieldInfo f in Fields(o.GetType()))
					f.SetValue(o, Remap(f.GetValue(o), map));
			foreach (GameObject go in gos)
			{
				var cgo = (GameObject)map[go];
				cgo.asset = cgo.dontDestroy = cgo.pendingAwake = false;
				Register(cgo);
				foreach (Component c in cgo.components)
				{
					if (c is MonoBehaviour b) b.awakened = b.started = b.enabledState = false;
					c.CopyOwnData();
				}
			}
			var root = (GameObject)map[src];
			root.name = src.name + "(Clone)";
			Transform rt = root.transform;
			rt.m_parent = null;
			rt.localScale = src.transform.localScale;
			rt.position = position ?? src.transform.position;
			rt.rotation = rotation ?? src.transform.rotation;
			if (parent != null) rt.SetParent(parent, position.HasValue);
			return (Object)map[original];
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; }
		public string name { get; }
		internal Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
		public bool IsValid() => buildIndex >= 0;
	}

	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public static class SceneManager
	{
		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() => Engine.activeScene;

		// Takes effect at the end of the frame.
		public static void LoadScene(int sceneBuildIndex)
		{
			// An index that has not been registered throws ArgumentException here. In Unity, a
			// scene missing from the build settings makes LoadScene log an error instead of
			// throwing.
			if (!Engine.scenes.ContainsKey(sceneBuildIndex)) throw new ArgumentException("Scene " + sceneBuildIndex + " is not registered");
			Engine.pendingScene = sceneBuildIndex;
		}
		public static void LoadScene(string sceneName)
		{
			foreach (var s in Engine.scenes)
				if (s.Value.name == sceneName) { Engine.pendingScene = s.Key; return; }
			// An unknown name also throws here, where Unity only logs an error.
			throw new ArgumentException("Scene '" + sceneName + "' is not registered");
		}

		internal static void ClearHandlers() { sceneLoaded = null; }
		internal static void RaiseLoaded(Scene scene)
		{
			if (sceneLoaded == null) return;
			foreach (Events.UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
				Engine.Guard(() => h(scene, LoadSceneMode.Single));
		}
	}
}
