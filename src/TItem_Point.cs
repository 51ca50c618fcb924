using UnityEngine;

/// <summary>
/// Base of the item point pickups written beside TLife_Point (coin, oil can, mine, enemy): a local
/// car touching one reports it through Report; after Hide it grows to 4x over 0.5 s and then
/// deactivates, scale reset, for reuse by the pool.
/// </summary>
public abstract class TItem_Point : MonoBehaviour {

	[HideInInspector]
	public int Get_Flag;

	private TUserCar FUserCar;

	private Vector3 FRotation = new Vector3(0, 80, 0);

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

	// Calls the game manager's Get_X_Point for this pickup.
	protected abstract void Report();

	void Awake() {
		// The tag is the class name without its T: "Coin_Point", "Oil_Point" ...
		tag = GetType().Name.Substring(1);
		GetComponent<Collider>().isTrigger = true;
	}

	// While it waits to be picked up, a pickup spins.
	protected virtual void Idle() {
		transform.Rotate(FRotation * Time.deltaTime, Space.Self);
	}

	void Update() {
		if(Get_Flag == 0) {
			Idle();
			return;
		}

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

	void OnTriggerEnter(Collider other) {
		// Ignores further triggers while the pickup is already playing its collect animation.
		if(Get_Flag != 0) { return; }

		// The car's collider sits two levels below the object that carries TUserCar.
		Transform AParent = other.transform.parent;
		if(AParent == null) { return; }

		AParent = AParent.parent;
		if(AParent == null) { return; }

		FUserCar = AParent.GetComponent<TUserCar>();
		if(FUserCar == null || FUserCar.Mode == TUserCar.TMode.Player) { return; }

		Report();
	}

	public void Hide() {
		Get_Flag = 1;
		FallOut_Time1 = FallOut_Time0;
	}
}
