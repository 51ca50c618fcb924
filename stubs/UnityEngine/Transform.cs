// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): plain, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component
	{
		[NonSerialized] internal Transform FParent;
		[NonSerialized] internal List<Transform> FChildren = new List<Transform>();
		[NonSerialized] Vector3 FLocalPosition;
		[NonSerialized] Quaternion FLocalRotation = Quaternion.identity;
		[NonSerialized] Vector3 FLocalScale = Vector3.one;

		public Vector3 localPosition { get { return FLocalPosition; } set { FLocalPosition = value; } }
		public Quaternion localRotation { get { return FLocalRotation; } set { FLocalRotation = Quaternion.Normalize(value); } }
		public Vector3 localScale { get { return FLocalScale; } set { FLocalScale = value; } }

		public Vector3 position {
			get { return FParent == null ? FLocalPosition : FParent.TransformPoint(FLocalPosition); }
			set { FLocalPosition = FParent == null ? value : FParent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return FParent == null ? FLocalRotation : FParent.rotation * FLocalRotation; }
			set { localRotation = FParent == null ? value : Quaternion.Inverse(FParent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale => FParent == null ? FLocalScale : Vector3.Scale(FParent.lossyScale, FLocalScale);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;

		public Vector3 TransformPoint(Vector3 p) {
			p = FLocalPosition + FLocalRotation * Vector3.Scale(FLocalScale, p);
			return FParent == null ? p : FParent.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if(FParent != null) p = FParent.InverseTransformPoint(p);
			p = Quaternion.Inverse(FLocalRotation) * (p - FLocalPosition);
			return new Vector3(Div(p.x, FLocalScale.x), Div(p.y, FLocalScale.y), Div(p.z, FLocalScale.z));
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.Euler(eulers);
			if(relativeTo == Space.Self) localRotation = FLocalRotation * q;
			else rotation = q * rotation;
		}

		// Hierarchy.
		public Transform parent { get { return FParent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while(t.FParent != null) t = t.FParent; return t; } }

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			if(p == FParent) return;
			GameObject go = gameObject;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = go.Live;
			if(FParent != null) FParent.FChildren.Remove(this);
			else Engine.Roots.Remove(go);
			FParent = p;
			if(p != null) p.FChildren.Add(this);
			else if(!go.FAsset) Engine.Roots.Add(go);
			if(worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				FLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			bool now = go.Live;
			if(!was && now) Engine.Activate(go);
			else if(was && !now) Engine.Deactivate(go);
		}

		/// <summary>
		/// This is private here, while Unity's Transform.SetSiblingIndex is public, so callers can
		/// only reach it through SetAsFirstSibling and SetAsLastSibling.
		/// </summary>
		void SetSiblingIndex(int index) {
			IList l = FParent != null ? (IList)FParent.FChildren : Engine.Roots;
			object me = FParent != null ? (object)this : gameObject;
			l.Remove(me);
			l.Insert(Math.Clamp(index, 0, l.Count), me);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public void SetAsFirstSibling() => SetSiblingIndex(0);

		// AddComponent<RectTransform> (or a UI component) turns the Transform into a RectTransform in place.
		internal void BecomeRect() {
			var r = new RectTransform();
			r.FGameObject = FGameObject;
			r.FParent = FParent;
			r.FChildren = FChildren;
			r.FLocalPosition = FLocalPosition; r.FLocalRotation = FLocalRotation; r.FLocalScale = FLocalScale;
			foreach(var c in FChildren) c.FParent = r;
			if(FParent != null) FParent.FChildren[FParent.FChildren.IndexOf(this)] = r;
			FGameObject.FComponents[FGameObject.FComponents.IndexOf(this)] = r;
			FGameObject.FTransform = r;
			FDestroyed = true;
		}
		internal void CopyLocal(Transform src) {
			FLocalPosition = src.FLocalPosition; FLocalRotation = src.FLocalRotation; FLocalScale = src.FLocalScale;
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2Scale(sizeDelta, pivot); }
			set {
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2Scale(sizeDelta, Vector2.one - pivot); }
			set {
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2Scale(d, pivot);
			}
		}
		// Size from the parent's rect (the screen for a root), the anchors and sizeDelta.
		public Rect rect {
			get {
				Vector2 ps = FParent is RectTransform pr ? pr.rect.size : new Vector2(Screen.width, Screen.height);
				float w = ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
		static Vector2 Vector2Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
	}
}
