// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines): plain, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool FDestroyed;
		[NonSerialized] string FName = "";
		static int FNextId;
		[NonSerialized] readonly int FId = ++FNextId;

		public string name {
			get { return this is Component c ? c.gameObject.FName : FName; }
			set { if(this is Component c) c.gameObject.FName = value ?? ""; else FName = value ?? ""; }
		}
		public int GetInstanceID() => FId;
		internal Object CloneShallow() => (Object)MemberwiseClone();

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.FDestroyed;
		public static bool operator ==(Object a, Object b) {
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : o == null && FDestroyed;
		public override int GetHashCode() => FId;
		public override string ToString() => string.Format("{0} ({1})", name, GetType().FullName);

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if(!IsNull(obj)) Engine.Destroy(obj, t); }
		/// <summary>
		/// The flag goes on the root of the target's hierarchy, so a child object keeps its whole
		/// tree; Unity instead acts only on root objects and logs a warning for a child.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if(go != null) go.transform.root.gameObject.FDontDestroy = true;
		}
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects<T>().ToArray();
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> FComponents = new List<Component>();
		[NonSerialized] internal Transform FTransform;
		[NonSerialized] internal bool FActiveSelf = true;
		[NonSerialized] internal bool FAsset;
		[NonSerialized] internal bool FDontDestroy;
		string FTag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			FAsset = EngineHost.BuildingPrefabs;
			bool rect = false;
			foreach(Type t in components) rect |= t == typeof(RectTransform);
			FTransform = rect ? new RectTransform() : new Transform();
			FTransform.FGameObject = this;
			FComponents.Add(FTransform);
			if(!FAsset) Engine.Roots.Add(this);
			foreach(Type t in components) if(t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
		}

		public GameObject gameObject => this;
		public Transform transform => FTransform;
		/// <summary>
		/// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
		/// defined in the project.
		/// </summary>
		public string tag { get { return FTag; } set { FTag = value; } }
		public bool activeSelf => FActiveSelf;
		public bool activeInHierarchy => FActiveSelf && (FTransform.FParent == null || FTransform.FParent.gameObject.activeInHierarchy);
		// Live: in a scene (not a prefab asset), not destroyed and active in the hierarchy.
		internal bool Live => !FAsset && !FDestroyed && activeInHierarchy;

		public void SetActive(bool value) {
			if(FActiveSelf == value || FDestroyed) return;
			bool was = Live;
			FActiveSelf = value;
			bool now = Live;
			if(!was && now) Engine.Activate(this);
			else if(was && !now) Engine.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if(type == typeof(RectTransform)) {
				if(!(FTransform is RectTransform)) FTransform.BecomeRect();
				return FTransform;
			}
			if(type == typeof(Transform)) return FTransform;
			if(typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) && !(FTransform is RectTransform)) FTransform.BecomeRect();
			var c = (Component)Activator.CreateInstance(type, true);
			c.FGameObject = this;
			FComponents.Add(c);
			c.OnAdded();
			if(c is MonoBehaviour mb && Live && !Engine.Building) Engine.Wake(mb);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) {
			foreach(var c in FComponents) if(type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() {
			var l = new List<T>();
			foreach(var c in FComponents) if(c is T t) l.Add(t);
			return l.ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var l = new List<T>();
			Collect(this, l, includeInactive);
			return l.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> l, bool inactive) {
			if(!inactive && !go.activeInHierarchy) return;
			foreach(var c in go.FComponents) if(c is T t) l.Add(t);
			foreach(var ch in go.FTransform.FChildren) Collect(ch.gameObject, l, inactive);
		}
		public T GetComponentInParent<T>() {
			// Inactive GameObjects are searched too, unlike Unity, whose GetComponentInParent
			// without includeInactive skips inactive GameObjects.
			for(Transform t = FTransform; t != null; t = t.FParent) { T c = t.gameObject.GetComponent<T>(); if(c != null) return c; }
			return default;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject FGameObject;
		public GameObject gameObject => FGameObject;
		public Transform transform => FGameObject.FTransform;
		public string tag { get { return FGameObject.tag; } set { FGameObject.tag = value; } }
		internal virtual void OnAdded() { }
		public T GetComponent<T>() => FGameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => FGameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled {
			get { return m_Enabled; }
			set {
				if(m_Enabled == value) return;
				m_Enabled = value;
				if(this is MonoBehaviour mb && mb.FAwoken && gameObject.Live && !Engine.Building) {
					if(value) Engine.CallEnable(mb); else Engine.CallDisable(mb);
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool FAwoken, FStarted, FOnEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour FOwner;
		internal Stack<IEnumerator> FStack = new Stack<IEnumerator>();
		internal object FWait;
		internal int FYieldFrame;
		internal bool FYieldAtEnd, FDone;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
