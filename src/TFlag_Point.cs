/*
 * A flag marker used as a trigger collider. When a car not in Player mode enters, the marker
 * reports itself to TGame_Manger.Get_Flag_Point. Hide sets Checked to 1, which grows the marker to
 * four times its size over half a second and then deactivates it.
 */
using UnityEngine;

public class TFlag_Point : MonoBehaviour {

    [HideInInspector]
    public int Checked = 0;
    TUserCar FUserCar;

    float FallOut_Time0 = 0.5f,FallOut_Time1 = 0.5f;
    public int Id
    {
        // Parses the object's name as the id; a non-numeric name gives 0.
        get
        {
            int L_result = 0;
            int.TryParse(this.name, out L_result);
            return L_result;
        }
    }
    void Awake()
    {
        this.tag = "Flag_Point";
        this.GetComponent<Collider>().isTrigger = true;
    }

    void Start () {
	    
	}
    void Update () {
        if (Checked == 1)
        {
            FallOut_Time1 -= Time.deltaTime; if (FallOut_Time1 < 0) { FallOut_Time1 = 0.0f; }
            float L_diff = 1.0f - FallOut_Time1 / FallOut_Time0;
            this.transform.localScale = Vector3.Lerp(Vector3.one,Vector3.one * 4.0f,L_diff);

            if(FallOut_Time1 == 0)
            {
                // Restores the scale so a reactivated marker starts at normal size.
                this.transform.localScale = Vector3.one;
                Checked = 0;
                this.gameObject.SetActive(false);
            }
        }
	}
    void OnTriggerEnter(Collider other)
    {
        if (Checked != 0)
        {
            return;
        }
        // The TUserCar component is looked for two levels above the touching collider's transform.
        Transform L_obj = other.transform.parent;
        if(L_obj == null)
        {
            return;
        }
        L_obj = L_obj.parent;
        if(L_obj == null)
        {
            return;
        }
        FUserCar= L_obj.GetComponent<TUserCar>();
        if(FUserCar == null || FUserCar.Mode == TUserCar.TMode.Player)
        {
            return;
        }
        TGame_Manger.Instance.Get_Flag_Point(this);
    }
    //=============================================
    public void Hide()
    {
        this.Checked = 1;
        this.FallOut_Time1 = FallOut_Time0;
    }
}
