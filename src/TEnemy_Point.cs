using UnityEngine;

/// <summary>
/// An enemy that walks a circle around its item point (TItem_Point). Its place on the circle comes
/// from TGame_Manger.Walk_Tick (the smoothed server tick), so every client shows it at the same spot.
/// A local car touching it reports to the game manager; after Hide it grows and vanishes.
/// </summary>
public class TEnemy_Point : TItem_Point {

	private Vector3 FCenter;

	private float FWalk_Radius = 3.0f;
	// Radians per second of server time.
	private float FWalk_Speed = 0.5f;

	/// <summary>
	/// Places the enemy on its walk around _pos and activates it; the pool sets the name (id)
	/// first.
	/// </summary>
	public void Show(Vector3 _pos) {
		FCenter = _pos;
		Get_Flag = 0;
		transform.localScale = Vector3.one;
		Idle();
		gameObject.SetActive(true);
	}

	// The id shifts the start angle, so enemies on nearby points do not walk in step.
	protected override void Idle() {
		float AAngle = TGame_Manger.Instance.Walk_Tick * FWalk_Speed + Id;
		transform.position = FCenter + new Vector3(Mathf.Cos(AAngle), 0, Mathf.Sin(AAngle)) * FWalk_Radius;
		// Faces along the circle, the way it walks.
		transform.rotation = Quaternion.Euler(0, -AAngle * Mathf.Rad2Deg, 0);
	}

	protected override void Report() {
		TGame_Manger.Instance.Get_Enemy_Point(this);
	}
}
