/*
 * A spinning marker that, when touched by a non-player car, reports itself to TGame_Manger. After
 * Hide is called, it grows from one to four times its size over half a second, then resets and
 * deactivates itself. Get_Flag is 0 while the marker can be collected and 1 while it is fading.
 */
using UnityEngine;

public class TSplotch_Point : MonoBehaviour {

	[HideInInspector]
	public int Get_Flag;

	GameObject Icon_Item;

	TUserCar	FUserCar = null;

	Vector3 FRotation = new Vector3(0,80,0);

	float	FallOut_Time0	= 0.5f;
	float	FallOut_Time1	= 0.5f;

	public int Id
	{
		get 
		{
			int ret = 0;
			// A name that is not a number gives 0.
			int.TryParse(name,out ret);
			return ret;
		}
	}

	void Awake()
	{
		Icon_Item = THelper.GetChild_GameObject(gameObject, "Icon_Item", true);
		tag = "Splotch_Point";
		GetComponent<Collider>().isTrigger = true;
		
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		transform.Rotate(FRotation * Time.deltaTime, Space.Self);

		if(Get_Flag == 1)
		{
			FallOut_Time1 -= Time.deltaTime;
			if(FallOut_Time1 < 0)
				FallOut_Time1 = 0;

			// Progress runs from 0 to 1; for example, with 0.2 s left of 0.5 it is 0.6, giving a
			// scale of 2.8.
			float lf_deltaTime = 1.0f - FallOut_Time1 / FallOut_Time0;

			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 4, lf_deltaTime);

			// An exact comparison works here because the value is clamped to 0 above.
			if(FallOut_Time1 == 0)
			{
				transform.localScale = Vector3.one;
				Get_Flag = 0;
				gameObject.SetActive(false);
			}
		}
	}

	void OnTriggerEnter(Collider other) 
	{
		
		if(Get_Flag != 0)
			return;


		// The TUserCar is looked up two levels above the collider that touched this marker.
		Transform lo_tNewCar = other.transform.parent;
		if(lo_tNewCar == null)
			return;
		lo_tNewCar = lo_tNewCar.parent;
		if(lo_tNewCar == null)
			return;

		FUserCar = lo_tNewCar.GetComponent<TUserCar>();
		if(FUserCar == null || FUserCar.Mode == TUserCar.TMode.Player)
			return;

		TGame_Manger.Instance.Get_Splotch_Point(this);
	}

	public void Hide()
	{
		Get_Flag = 1;	
		FallOut_Time1 = FallOut_Time0;
	}
}
