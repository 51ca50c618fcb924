using UnityEngine;

/// <summary>
/// An enemy that walks a circle around its item point. Its place on the circle comes from
/// TGame_Manger.Walk_Tick (the smoothed server tick), so every client shows it at the same spot.
/// A local car touching it reports to the game manager; after Hide it grows and vanishes.
/// </summary>
public class TEnemy_Point : MonoBehaviour {

	[HideInInspector]
	public int Get_Flag;

	private TUserCar FUserCar;

	private Vector3 FCenter;

	private float FWalk_Radius = 3.0f;
	// Radians per second of server time.
	private float FWalk_Speed = 0.5f;

	private float FallOut_Time0 = 0.5f;
	private float FallOut_Time1 = 0.5f;

	/// <summary>
	/// The pool stores the id as the object name; a non-numeric name gives 0.
	/// </summary>
	public int Id {
		get {
			int rValue = 0;
			int.TryParse(name, out rValue);
			return rValue;
		}
	}

	void Awake() {
		tag = "Enemy_Point";
		GetComponent<Collider>().isTrigger = true;
	}

	/// <summary>
	/// Places the enemy on its walk around _pos and activates it; the pool sets the name (id)
	/// first.
	/// </summary>
	public void Show(Vector3 _pos) {
		FCenter = _pos;
		Get_Flag = 0;
		transform.localScale = Vector3.one;
		Walk();
		gameObject.SetActive(true);
	}

	// The id shifts the start angle, so enemies on nearby points do not walk in step.
	private void Walk() {
		float AAngle = TGame_Manger.Instance.Walk_Tick * FWalk_Speed + Id;
		transform.position = FCenter + new Vector3(Mathf.Cos(AAngle), 0, Mathf.Sin(AAngle)) * FWalk_Radius;
		// Faces along the circle, the way it walks.
		transform.rotation = Quaternion.Euler(0, -AAngle * Mathf.Rad2Deg, 0);
	}

	void Update() {
		if(Get_Flag == 0) {
			Walk();
		} else {
			FallOut_Time1 -= Time.deltaTime;
			if(FallOut_Time1 < 0) { FallOut_Time1 = 0; }

			float r = 1 - (FallOut_Time1 / FallOut_Time0);
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 4, r);

			if(FallOut_Time1 == 0) {
				transform.localScale = Vector3.one;
				Get_Flag = 0;
				gameObject.SetActive(false);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		// Ignores further triggers while the enemy is already vanishing.
		if(Get_Flag != 0) { return; }

		// The car's collider sits two levels below the object that carries TUserCar.
		Transform AParent = other.transform.parent;
		if(AParent == null) { return; }

		AParent = AParent.parent;
		if(AParent == null) { return; }

		FUserCar = AParent.GetComponent<TUserCar>();
		if(FUserCar == null || FUserCar.Mode == TUserCar.TMode.Player) { return; }

		TGame_Manger.Instance.Get_Enemy_Point(this);
	}

	public void Hide() {
		Get_Flag = 1;
		FallOut_Time1 = FallOut_Time0;
	}
}
