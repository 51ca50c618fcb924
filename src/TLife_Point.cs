/*
 * Life pickup that spins constantly and, when a car that is not in Player mode touches it, reports
 * itself to the game manager. Hide starts a 0.5-second animation that grows it to four times its
 * size, then resets its scale and flag and deactivates it so it can be reused. Get_Flag is 1
 * during that animation, which blocks further triggers.
 */
using UnityEngine;

public class TLife_Point : MonoBehaviour {

	[HideInInspector]
	public int Get_Flag;

	// 예쁘게 가장한 부분 변수
	private GameObject Life_Item;

	private TUserCar FUserCar;

	private Vector3 FRotation = new Vector3(0, 80, 0);

	private float FallOut_Time0 = 0.5f;
	private float FallOut_Time1 = 0.5f;

	public int Id { 
		get { 
			int rValue = 0;
			// A name that is not an integer leaves the id at 0.
			int.TryParse(name, out rValue);
			return rValue; 
		} 
	}

	void Awake() {
		Life_Item = THelper.GetChild_GameObject(gameObject, "Life_Item");
		
		tag = "Life_Point";
		GetComponent<Collider>().isTrigger = true;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(FRotation * Time.deltaTime, Space.World);

		if(Get_Flag == 1) {
			FallOut_Time1 -= Time.deltaTime;
			if(FallOut_Time1 < 0) { FallOut_Time1 = 0; }

			float r = 1 - (FallOut_Time1/FallOut_Time0);
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 4, r);

			if(FallOut_Time1 == 0) {
				transform.localScale = Vector3.one;
				Get_Flag = 0;
				gameObject.SetActive(false);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		if(Get_Flag != 0) { return; }

		// 충돌시 찾기
		Transform FParent = other.transform.parent;
		if(FParent == null) { return; }

		FParent = FParent.parent;
		if(FParent == null) { return; }
	
		FUserCar = FParent.GetComponent<TUserCar>();
		if(FUserCar == null) { return; }

		// Cars in Player mode do not collect the pickup.
		if(FUserCar.Mode == TUserCar.TMode.Player) { return; }
		TGame_Manger.Instance.Get_Life_Point(this);
	}
    
	public void Hide() {
		Get_Flag = 1;
		// Restarts the grow timer from full length, which a reused pickup needs.
		FallOut_Time1 = FallOut_Time0;
	}
}
