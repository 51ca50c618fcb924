// The host's building helpers: objects, UI pieces and placeholder art, made as the editor would make them.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

static class Make
{
	// A plain object (parent optional).
	public static GameObject Go(string name, Transform parent = null) {
		var go = new GameObject(name);
		if(parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static GameObject Go(string name, Transform parent, Vector3 position) {
		var go = Go(name, parent);
		go.transform.localPosition = position;
		return go;
	}

	// A UI object (RectTransform).
	public static GameObject Ui(string name, Transform parent = null) {
		var go = new GameObject(name, typeof(RectTransform));
		if(parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	public static T Ui<T>(string name, Transform parent = null) where T : Component => Ui(name, parent).AddComponent<T>();

	// The scene's root "Canvas", filling the screen (720 x 1280).
	public static Transform Root_Canvas() {
		var rt = (RectTransform)Ui("Canvas").transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		return rt;
	}

	// A fixed size (the scrollers show the cells that fit their height).
	public static T Size<T>(T c, float w, float h) where T : Component {
		((RectTransform)c.transform).sizeDelta = new Vector2(w, h);
		return c;
	}

	public static Image Img(string name, Transform parent) => Ui<Image>(name, parent);

	public static Text Txt(string name, Transform parent, string text = "") {
		var t = Ui<Text>(name, parent);
		t.text = text;
		return t;
	}

	// A button: Image + Button (or a Button subclass), with a "Text" child holding its label when one is given.
	public static T Btn<T>(string name, Transform parent, string label = null) where T : Button {
		var go = Ui(name, parent);
		go.AddComponent<Image>();
		var b = go.AddComponent<T>();
		if(label != null) Txt("Text", go.transform, label);
		return b;
	}

	public static Button Btn(string name, Transform parent, string label = null) => Btn<Button>(name, parent, label);

	// Image + EventTrigger: a button held down (PointerDown/PointerUp).
	public static Image Pad(string name, Transform parent, string label) {
		var img = Img(name, parent);
		img.gameObject.AddComponent<EventTrigger>();
		Txt("Text", img.transform, label);
		return img;
	}

	public static Slider Sld(string name, Transform parent) => Ui<Slider>(name, parent);

	public static InputField Field(string name, Transform parent) {
		var go = Ui(name, parent);
		go.AddComponent<Image>();
		return go.AddComponent<InputField>();
	}

	// A component on an object that also shows an Image (TProFile_Image, TFlag_Image, TFlash_Image ...).
	public static T ImgWith<T>(string name, Transform parent) where T : Component {
		var img = Img(name, parent);
		return img.gameObject.AddComponent<T>();
	}

	// The twelve dots of a busy spinner: Loading_Image0..11.
	public static T Busy<T>(string name, Transform parent) where T : Component {
		var go = Ui(name, parent);
		for(int i = 0; i < 12; i++) Img(string.Format("Loading_Image{0}", i), go.transform);
		return go.AddComponent<T>();
	}

	public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false) {
		var c = go.AddComponent<BoxCollider>();
		c.center = center;
		c.size = size;
		c.isTrigger = trigger;
		return c;
	}

	// Blank placeholder art for every AudioClip, Sprite and Material field left empty on c (arrays get
	// `count` entries), as the inspector holds them; the engine hands out a blank for each path.
	public static T Art<T>(T c, int count = 3) where T : Component {
		foreach(FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			if(f.GetValue(c) != null) continue;
			Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
			if(t != typeof(AudioClip) && t != typeof(Sprite) && t != typeof(Material)) continue;
			if(!f.FieldType.IsArray) { f.SetValue(c, Blank(t, "Art/" + f.Name)); continue; }
			Array a = Array.CreateInstance(t, count);
			for(int i = 0; i < count; i++) a.SetValue(Blank(t, string.Format("Art/{0}{1}", f.Name, i)), i);
			f.SetValue(c, a);
		}
		return c;
	}

	static UnityEngine.Object Blank(Type t, string path) {
		if(t == typeof(AudioClip)) return Resources.Load<AudioClip>(path);
		if(t == typeof(Sprite)) return Resources.Load<Sprite>(path);
		return Resources.Load<Material>(path);
	}
}
