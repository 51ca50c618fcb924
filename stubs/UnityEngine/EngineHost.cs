// Stand-in for the Unity engine's player loop (the part Unity itself runs): scenes, prefabs, lifecycle messages, coroutines, frames.
// Plain, written from the game's calls and the host's needs.
//
// EngineHost (the host's hooks):
//   RegisterScene(name, build)    SceneManager.LoadScene(name) (done at the end of the frame) destroys the current scene's
//                                 objects (not DontDestroyOnLoad ones), then runs build; while build runs no lifecycle
//                                 messages are sent; afterwards Awake+OnEnable run for every component on an active object.
//   BuildingPrefabs (settable)    while true, new GameObjects are prefab assets: never in a scene, never woken.
//   RegisterPrefab(path, asset)   Resources.Load<T>(path) answers it (for a component type T: asset's GetComponent<T>()).
//                                 Unregistered Sprite/AudioClip/Material/Texture2D paths give a blank placeholder named by
//                                 the path; an unregistered prefab gives null.
//   Step(deltaTime)               one frame (deltaTime capped at 1/3 s as Unity does): Time; Start; FixedUpdate + physics
//                                 each 0.02 s; Update; coroutines (null, WWW, Coroutine, nested IEnumerator); LateUpdate;
//                                 audio; OnGUI; WaitForEndOfFrame; due Destroy calls; a pending scene load.
//   PressKey(key)                 Input.GetKeyDown(key) is true during the next frame only.
//   Dump()                        the active UI hierarchy (RectTransform objects) and GUI.Label texts, then the Debug lines
//                                 logged since the previous Dump.
//   QuitRequested                 set by Application.Quit.
//   Find<T>(name)                 the active object with that name (or path "Parent/Child", earlier names being ancestors
//                                 at any depth) holding a T; the last in hierarchy order wins (the topmost window).
//   Click(name)                   Button (interactable): onClick.
//   PointerDown(name), PointerUp(name)  EventTrigger: its PointerDown / PointerUp entries.
//   Type(name, text)              InputField (interactable): text set, then onEndEdit(text).
//   Slide(name, value)            Slider (interactable): value set (onValueChanged when it changes).
//   Each answers false when no active object of that name holds the component, or it is not interactable.
//   Exceptions thrown by the game's handlers are logged (Debug) as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// Runs the game's MonoBehaviours outside Unity. The host registers scenes and prefabs, then
	/// calls Step once per frame. Engine walks the Roots hierarchy, sends lifecycle messages by
	/// reflection, resumes coroutines, and ends the frame with due destroys and any pending scene
	/// load. Find, Click and the other input hooks act on the last active match and run its UI
	/// callbacks under Guard, so an exception is logged instead of reaching the host.
	/// </summary>
	public static class EngineHost
	{
		public static bool BuildingPrefabs { get; set; }
		public static bool QuitRequested { get; set; }

		public static void RegisterScene(string name, Action build) => Engine.Scenes[name] = build;
		public static void RegisterPrefab(string path, Object asset) => Engine.Prefabs[path] = asset;
		public static void Step(float deltaTime) => Engine.Step(deltaTime);
		public static void PressKey(KeyCode key) => Input.Pending.Add(key);

		public static T Find<T>(string path) where T : Component {
			string[] parts = path.Split('/');
			T found = null;
			Engine.Walk(go => {
				if(go.name != parts[parts.Length - 1]) return;
				int k = parts.Length - 2;
				for(Transform p = go.transform.parent; p != null && k >= 0; p = p.parent) if(p.name == parts[k]) k--;
				var c = k < 0 ? go.GetComponent<T>() : null;
				if(c != null) found = c;
			}, false);
			return found;
		}
		public static bool Click(string name) {
			var b = Find<Button>(name);
			if(b == null || !b.interactable) return false;
			Engine.Guard(() => b.onClick.Invoke());
			return true;
		}
		public static bool PointerDown(string name) {
			var t = Find<EventTrigger>(name);
			if(t == null) return false;
			Engine.Guard(() => t.OnPointerDown(new PointerEventData()));
			return true;
		}
		public static bool PointerUp(string name) {
			var t = Find<EventTrigger>(name);
			if(t == null) return false;
			Engine.Guard(() => t.OnPointerUp(new PointerEventData()));
			return true;
		}
		public static bool Type(string name, string text) {
			var f = Find<InputField>(name);
			if(f == null || !f.interactable) return false;
			Engine.Guard(() => { f.text = text; f.onEndEdit.Invoke(f.text); });
			return true;
		}
		public static bool Slide(string name, float value) {
			var s = Find<Slider>(name);
			if(s == null || !s.interactable) return false;
			Engine.Guard(() => s.value = value);
			return true;
		}

		public static string Dump() {
			var sb = new StringBuilder();
			sb.Append("== Scene ").Append(Engine.SceneName).Append(" ==\n");
			foreach(var r in Engine.Roots.ToArray()) DumpTree(sb, r, 0);
			foreach(var l in GUI.Labels) sb.Append("GUI: ").Append(l).Append('\n');
			sb.Append("-- log --\n");
			lock(Debug.Lines) { foreach(var l in Debug.Lines) sb.Append(l).Append('\n'); Debug.Lines.Clear(); }
			return sb.ToString();
		}
		static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
		static void DumpTree(StringBuilder sb, GameObject go, int depth) {
			if(!go.Live) return;
			bool ui = go.transform is RectTransform;
			if(ui) {
				sb.Append(' ', depth * 2).Append(go.name);
				foreach(var c in go.FComponents) {
					switch(c) {
						case Text t: sb.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"'); break;
						case Image i:
							if(i.sprite != null) sb.Append(" sprite=").Append(i.sprite.name);
							if(i.fillAmount != 1f) sb.Append(" fill=").Append(F(i.fillAmount));
							if(i.color != Color.white) sb.Append(" color=(").Append(F(i.color.r)).Append(',').Append(F(i.color.g)).Append(',').Append(F(i.color.b)).Append(',').Append(F(i.color.a)).Append(')');
							break;
						case InputField f: sb.Append(" input=\"").Append(f.text).Append('"'); break;
						case Slider s: sb.Append(" value=").Append(F(s.value)); break;
					}
					if(c is Selectable sel && !sel.interactable) sb.Append(" interactable=false");
				}
				sb.Append('\n');
			}
			foreach(var ch in go.transform.FChildren.ToArray()) DumpTree(sb, ch.gameObject, ui ? depth + 1 : depth);
		}
	}

	// The engine's state and player loop.
	internal static class Engine
	{
		internal static readonly Stopwatch Clock = Stopwatch.StartNew();
		internal static List<GameObject> Roots = new List<GameObject>();
		internal static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();
		static Dictionary<string, Object> FPlaceholders = new Dictionary<string, Object>();
		internal static string SceneName = "";
		internal static string PendingScene;
		internal static bool Building;
		static List<Coroutine> FCoroutines = new List<Coroutine>();
		static List<(Object obj, float due)> FDestroys = new List<(Object, float)>();
		static List<Action> FLater = new List<Action>();
		static bool FAtEndOfFrame;

		// ---- messages ----
		static Dictionary<(Type, string, bool), MethodInfo> FMethods = new Dictionary<(Type, string, bool), MethodInfo>();
		// The most derived method of that name (private too); one taking the argument preferred when there is one.
		static MethodInfo Method(Type type, string name, bool hasArg) {
			if(FMethods.TryGetValue((type, name, hasArg), out var m)) return m;
			for(Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach(var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					int n = mi.GetParameters().Length;
					if(mi.Name != name || n > 1 || mi.IsGenericMethodDefinition) continue;
					if(m == null || n == (hasArg ? 1 : 0)) m = mi;
				}
			return FMethods[(type, name, hasArg)] = m;
		}
		// Calls a message if the behaviour has it; exceptions are logged and the loop goes on, as in Unity.
		internal static object Call(MonoBehaviour mb, string name, object arg = null) {
			var m = Method(mb.GetType(), name, arg != null);
			if(m == null) return null;
			try { return m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch(TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch(ArgumentException e) { Debug.LogException(e); }
			return null;
		}
		internal static void Guard(Action a) {
			try { a(); } catch(Exception e) { Debug.LogException(e); }
		}
		internal static void Send(GameObject go, string name, object arg) {
			foreach(var c in go.FComponents.ToArray())
				if(c is MonoBehaviour mb && mb.FAwoken && !mb.FDestroyed) Call(mb, name, arg);
		}

		// ---- lifecycle ----
		internal static void Wake(MonoBehaviour mb) {
			if(!mb.FAwoken) { mb.FAwoken = true; Call(mb, "Awake"); }
			if(mb.gameObject.Live && mb.enabled && !mb.FOnEnabled && !mb.FDestroyed) CallEnable(mb);
		}
		internal static void CallEnable(MonoBehaviour mb) { mb.FOnEnabled = true; Call(mb, "OnEnable"); }
		internal static void CallDisable(MonoBehaviour mb) { mb.FOnEnabled = false; Call(mb, "OnDisable"); }

		internal static void Activate(GameObject go) {
			if(Building) return;
			foreach(var c in go.FComponents.ToArray()) {
				if(!go.Live) return;
				if(c.FDestroyed) continue;
				if(c is MonoBehaviour mb) Wake(mb);
				else if(c is AudioSource a) a.LiveChanged(true);
			}
			foreach(var ch in go.transform.FChildren.ToArray())
				if(go.Live && ch.gameObject.FActiveSelf && !ch.FDestroyed) Activate(ch.gameObject);
		}
		internal static void Deactivate(GameObject go) {
			foreach(var c in go.FComponents.ToArray()) {
				if(c is MonoBehaviour mb) {
					if(mb.FOnEnabled) CallDisable(mb);
					StopCoroutines(mb, null);
				} else if(c is AudioSource a) a.LiveChanged(false);
			}
			foreach(var ch in go.transform.FChildren.ToArray())
				if(ch.gameObject.FActiveSelf) Deactivate(ch.gameObject);
		}

		// Live behaviours in hierarchy order.
		static List<MonoBehaviour> LiveBehaviours() {
			var l = new List<MonoBehaviour>();
			Walk(go => { foreach(var c in go.FComponents) if(c is MonoBehaviour mb) l.Add(mb); }, false);
			return l;
		}
		internal static void Walk(Action<GameObject> visit, bool includeInactive) {
			foreach(var r in Roots.ToArray()) WalkTree(r, visit, includeInactive);
		}
		static void WalkTree(GameObject go, Action<GameObject> visit, bool includeInactive) {
			if(go.FDestroyed || go.FAsset || (!includeInactive && !go.FActiveSelf)) return;
			visit(go);
			foreach(var ch in go.transform.FChildren.ToArray()) WalkTree(ch.gameObject, visit, includeInactive);
		}
		internal static List<T> FindObjects<T>() where T : Object {
			var l = new List<T>();
			Walk(go => { foreach(var c in go.FComponents) if(c is T t && !c.FDestroyed) l.Add(t); }, false);
			return l;
		}

		static void RunStarts() {
			foreach(var mb in LiveBehaviours())
				if(mb.FAwoken && mb.FOnEnabled && !mb.FStarted && !mb.FDestroyed && mb.gameObject.Live) {
					mb.FStarted = true;
					if(Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
				}
		}
		static void CallAll(string name) {
			foreach(var mb in LiveBehaviours())
				if(mb.FStarted && mb.FOnEnabled && !mb.FDestroyed && mb.gameObject.Live) Call(mb, name);
		}

		// ---- frame ----
		internal static void Step(float dt) {
			dt = Math.Min(Math.Max(dt, 0f), 1f / 3f);
			Time.frameCount++;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.Down.Clear();
			Input.Down.UnionWith(Input.Pending);
			Input.Pending.Clear();

			var later = FLater.ToArray();
			FLater.Clear();
			foreach(var a in later) Guard(a);
			RunStarts();
			float frameDelta = Time.deltaTime;
			while(Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
				Time.fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				CallAll("FixedUpdate");
				Physics.Step(Time.fixedDeltaTime);
			}
			Time.deltaTime = frameDelta;
			RunStarts();
			CallAll("Update");
			ResumeCoroutines(false);
			CallAll("LateUpdate");
			foreach(var a in AudioSource.All.ToArray()) {
				if(a.FDestroyed) AudioSource.All.Remove(a);
				else Guard(() => a.Advance(Time.deltaTime));
			}
			GUI.Labels.Clear();
			CallAll("OnGUI");
			FAtEndOfFrame = true;
			ResumeCoroutines(true);
			FAtEndOfFrame = false;
			foreach(var d in FDestroys.ToArray())
				if(d.due <= Time.time) { FDestroys.Remove(d); if(!d.obj.FDestroyed) DestroyNow(d.obj); }
			if(PendingScene != null) LoadSceneNow();
			Input.Down.Clear();
		}

		internal static void Later(Action a) => FLater.Add(a);

		static void LoadSceneNow() {
			string name = PendingScene;
			PendingScene = null;
			// The current scene is destroyed before the name is looked up, so an unregistered name
			// leaves only the DontDestroyOnLoad objects, with SceneName set to that name; Unity
			// instead logs the error and keeps the current scene.
			foreach(var r in Roots.ToArray()) if(!r.FDontDestroy) DestroyNow(r);
			foreach(var d in FDestroys.ToArray()) if(d.obj.FDestroyed) FDestroys.Remove(d);
			SceneName = name;
			if(!Scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded (not registered)"); return; }
			Building = true;
			try { build(); } catch(Exception e) { Debug.LogException(e); }
			finally { Building = false; }
			foreach(var r in Roots.ToArray()) if(r.Live) Activate(r);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine) {
			if(routine == null) return null;
			if(!mb.gameObject.Live) {
				Debug.LogError(string.Format("Coroutine couldn't be started because the the game object '{0}' is inactive!", mb.name));
				return null;
			}
			var c = new Coroutine { FOwner = mb };
			c.FStack.Push(routine);
			FCoroutines.Add(c);
			Advance(c);
			return c;
		}
		static void Advance(Coroutine c) {
			while(!c.FDone) {
				var top = c.FStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch(Exception e) { Debug.LogException(e); c.FDone = true; return; }
				if(c.FDone) return;
				if(!more) {
					c.FStack.Pop();
					if(c.FStack.Count == 0) c.FDone = true;
					continue;
				}
				object cur = top.Current;
				if(cur is IEnumerator e2) { c.FStack.Push(e2); continue; }
				c.FWait = cur;
				c.FYieldFrame = Time.frameCount;
				c.FYieldAtEnd = FAtEndOfFrame;
				return;
			}
		}
		static void ResumeCoroutines(bool endOfFrame) {
			foreach(var c in FCoroutines.ToArray()) {
				if(c.FDone || c.FOwner.FDestroyed) { c.FDone = true; FCoroutines.Remove(c); continue; }
				object w = c.FWait;
				bool ready;
				// Besides WaitForEndOfFrame, WWW and Coroutine, any other value a coroutine yields
				// that is not an IEnumerator resumes it once, one frame later, whatever that value
				// is.
				if(endOfFrame) ready = w is WaitForEndOfFrame && (Time.frameCount > c.FYieldFrame || !c.FYieldAtEnd);
				else if(w is WaitForEndOfFrame) ready = false;
				else if(Time.frameCount <= c.FYieldFrame) ready = false;
				else if(w is WWW www) ready = www.isDone;
				else if(w is Coroutine other) ready = other.FDone;
				else ready = true;
				if(ready) Advance(c);
				if(c.FDone) FCoroutines.Remove(c);
			}
		}
		internal static void StopCoroutines(MonoBehaviour mb, IEnumerator routine) {
			foreach(var c in FCoroutines)
				if(c.FOwner == (object)mb && (routine == null || c.FStack.ToArray()[c.FStack.Count - 1] == routine)) c.FDone = true;
		}

		// ---- destroy ----
		internal static void Destroy(Object obj, float t) => FDestroys.Add((obj, Time.time + t));
		internal static void DestroyNow(Object obj) {
			if(obj.FDestroyed) return;
			switch(obj) {
				case GameObject go:
					if(go.Live) Deactivate(go);
					DestroyTree(go);
					var p = go.transform.FParent;
					if(p != null) p.FChildren.Remove(go.transform);
					else Roots.Remove(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted.");
					break;
				case Component c:
					if(c is MonoBehaviour mb) {
						if(mb.FOnEnabled) CallDisable(mb);
						StopCoroutines(mb, null);
						if(mb.FAwoken) Call(mb, "OnDestroy");
					} else if(c is AudioSource a) a.LiveChanged(false);
					c.gameObject.FComponents.Remove(c);
					c.FDestroyed = true;
					break;
				default:
					obj.FDestroyed = true;
					break;
			}
		}
		static void DestroyTree(GameObject go) {
			go.FDestroyed = true;
			foreach(var c in go.FComponents.ToArray()) {
				if(c is MonoBehaviour mb) { StopCoroutines(mb, null); if(mb.FAwoken) Call(mb, "OnDestroy"); }
				c.FDestroyed = true;
			}
			foreach(var ch in go.transform.FChildren.ToArray()) DestroyTree(ch.gameObject);
		}

		// ---- resources ----
		internal static Object LoadResource(string path, Type type) {
			if(Prefabs.TryGetValue(path, out var asset)) {
				if(type.IsInstanceOfType(asset)) return asset;
				GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
				if(go == null) return null;
				if(type == typeof(GameObject)) return go;
				return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
			}
			// Unity's Resources.Load gives null for a path it does not have. Here Sprite,
			// AudioClip, Material and Texture2D get a blank object instead, cached by path and
			// type name, so repeated loads return the same instance.
			if(FPlaceholders.TryGetValue(path + "|" + type.Name, out var ph)) return ph;
			Object o = null;
			if(type == typeof(Sprite)) { var t = new Texture2D(2, 2) { name = path }; o = Sprite.Create(t, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)); }
			else if(type == typeof(AudioClip)) o = new AudioClip(path, 0, 1, 44100);
			else if(type == typeof(Material)) o = new Material();
			else if(type == typeof(Texture2D)) o = new Texture2D(2, 2);
			if(o == null) return null;
			o.name = path;
			return FPlaceholders[path + "|" + type.Name] = o;
		}

		// ---- instantiate ----
		internal static Object Instantiate(Object original) {
			if(!(original is GameObject) && !(original is Component)) return original.CloneShallow();
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			GameObject root = CloneTree(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			foreach(var (a, b) in pairs) CopyFields(a, b, map, 0);
			if(!root.FAsset) Roots.Add(root);
			if(root.Live && !Building) Activate(root);
			return map[original];
		}
		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
			var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			Roots.Remove(go);
			map[src] = go;
			go.tag = src.tag; go.FActiveSelf = src.FActiveSelf;
			go.transform.CopyLocal(src.transform);
			map[src.transform] = go.transform;
			pairs.Add((src.transform, go.transform));
			if(parent != null) { go.transform.FParent = parent; parent.FChildren.Add(go.transform); }
			foreach(var c in src.FComponents) {
				if(c is Transform) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.FGameObject = go;
				go.FComponents.Add(n);
				n.OnAdded();
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach(var ch in src.transform.FChildren) CloneTree(ch.gameObject, go.transform, map, pairs);
			return go;
		}

		// Copies what Unity serializes: for game types the public and [SerializeField] fields of serializable types; for
		// engine types every field not marked [NonSerialized]. References into the copied hierarchy point to the copies.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth) {
			for(Type t = dst.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach(var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(f.IsNotSerialized || f.IsInitOnly) continue;
					bool engine = t.Assembly == typeof(Object).Assembly;
					if(!engine && ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || !Serializable(f.FieldType))) continue;
					if(engine && f.Name.Contains("k__BackingField")) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
				}
		}
		static bool Serializable(Type t) {
			if(t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
			if(t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if(typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.Assembly == typeof(object).Assembly) return false;
			return t.IsValueType ? t.Assembly == typeof(Object).Assembly || t.IsSerializable : t.IsSerializable;
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth) {
			switch(v) {
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Events.UnityEventBase e: {
					var n = (Events.UnityEventBase)Activator.CreateInstance(e.GetType(), true);
					n.CopyFrom(e, x => map.TryGetValue(x, out var y) ? y : x);
					return n;
				}
				case Array a: {
					var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for(int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
					return n;
				}
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>): {
					var n = (IList)Activator.CreateInstance(v.GetType());
					foreach(var x in l) n.Add(CopyValue(x, map, depth));
					return n;
				}
			}
			Type t = v.GetType();
			if(t.IsValueType || t.Assembly == typeof(object).Assembly || depth >= 10) return v;
			object c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, c, map, depth + 1);
			return c;
		}
	}
}
