/*
 * A spinning pickup, turning 80 degrees per second, that reports a touch by a car to TGame_Manger.
 * After Hide it grows to four times its size over half a second, then resets its scale and
 * deactivates. Get_Flag is 1 during that animation and blocks further triggers.
 */
using UnityEngine;
using System;

public class TRocket_Point : MonoBehaviour
{
    [HideInInspector]
    public Int32 Get_Flag;
    private GameObject Icon_Item;
    private TUserCar FUserCar;
    private Vector3 FRotation = new Vector3(0f, 80f, 0f);
    private float FallOut_Time0 = 0.5f;
    private float FallOut_Time1 = 0.5f;
    /// <summary>
    /// Parses the object's name as the id, and gives 0 when the name is not a number.
    /// </summary>
    public Int32 Id
    {
        get
        {
            Int32 value = 0;
            Int32.TryParse(this.name, out value);
            return value;
        }
    }   
	private void Awake ()
    {
        Icon_Item = THelper.GetChild_GameObject(this.gameObject, "Icon_Item", true);
        this.tag = "Rocket_Point";
        this.GetComponent<Collider>().isTrigger = true;
    }
	private void Start ()
    {
	
	}
	private void Update ()
    {
        this.transform.Rotate(FRotation * Time.deltaTime, Space.Self);
        if (Get_Flag == 1)
        {
            FallOut_Time1 -= Time.deltaTime;
            if (FallOut_Time1 < 0f)
            {
                FallOut_Time1 = 0f;
            }
            // With 0.25 s left of 0.5, timeCounter is 0.5, which gives a scale of 2.5.
            float timeCounter = 1f - FallOut_Time1 / FallOut_Time0;
            this.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 4f, timeCounter);
            if (FallOut_Time1 == 0f)
            {
                this.transform.localScale = Vector3.one;
                Get_Flag = 0;
                this.gameObject.SetActive(false);
            }
        }
	}   
    private void OnTriggerEnter(Collider other)
    {
        if (Get_Flag != 0)
        {
            return;
        }
        // The touching collider must sit two transform levels below a TUserCar. Cars in Player
        // mode are ignored.
        Transform _car = other.transform.parent;
        if (_car == null)
        {
            return;
        }
        _car = _car.parent;
        if (_car == null)
        {
            return;
        }
        FUserCar = _car.GetComponent<TUserCar>();
        if (FUserCar == null ||
            FUserCar.Mode == TUserCar.TMode.Player)
        {
            return;
        }
        TGame_Manger.Instance.Get_Rocket_Point(this);
    }
    public void Hide()
    {
        Get_Flag = 1;
        FallOut_Time1 = FallOut_Time0;
    }
}
