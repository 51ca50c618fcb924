// Stand-in for the Unity engine (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, GUI): plain, written from the game's calls.
// Nothing is drawn; EngineHost.Dump prints the hierarchy instead. The host delivers clicks, presses, typing and slides.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners are called in the order they were added. Instantiate keeps only listeners bound to engine
	// objects (as Unity keeps the inspector's persistent calls), re-bound to the copies.
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> FCalls = new List<Delegate>();
		public void RemoveAllListeners() => FCalls.Clear();
		internal void CopyFrom(UnityEventBase src, Func<Object, Object> remap) {
			FCalls.Clear();
			foreach(var d in src.FCalls) {
				if(!(d.Target is Object o)) continue;
				var t = remap(o);
				FCalls.Add(ReferenceEquals(t, o) ? d : Delegate.CreateDelegate(d.GetType(), t, d.Method));
			}
		}
	}
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => FCalls.Add(call);
		public void Invoke() { foreach(UnityAction d in FCalls.ToArray()) d(); }
	}
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => FCalls.Add(call);
		public void Invoke(T0 arg0) { foreach(UnityAction<T0> d in FCalls.ToArray()) d(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }

	public class BaseEventData { }
	public class PointerEventData : BaseEventData { }

	public enum EventTriggerType { PointerDown = 2, PointerUp = 3, PointerClick = 4 }

	public class EventTrigger : MonoBehaviour
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable] public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData data) {
			foreach(var e in triggers.ToArray()) if(e.eventID == id && e.callback != null) e.callback.Invoke(data);
		}
		/// <summary>
		/// Only PointerDown and PointerUp entries are run by this class; Unity's EventTrigger also
		/// has OnPointerClick, so entries left at the default PointerClick are not run by either
		/// method here.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
		public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		float FFill = 1f;
		public float fillAmount { get { return FFill; } set { FFill = Mathf.Clamp01(value); } }
	}

	public class Text : Graphic
	{
		string FText = "";
		public string text { get { return FText; } set { FText = value ?? ""; } }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		float FValue;
		// 0..1; a change calls onValueChanged.
		public float value {
			get { return FValue; }
			set {
				float v = Mathf.Clamp01(value);
				if(v == FValue) return;
				FValue = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit = new SubmitEvent();
		string FText = "";
		public string text { get { return FText; } set { FText = value ?? ""; } }
	}
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0 }

	public class GUIStyleState { public Color textColor = Color.black; }
	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	// GUI.Label in OnGUI: the texts are captured for EngineHost.Dump.
	public static class GUI
	{
		internal static List<string> Labels = new List<string>();
		public static void Label(Rect position, string text, GUIStyle style) => Labels.Add(text);
	}
}
