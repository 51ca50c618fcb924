/*
 * A dropped mine: Show places and activates it, a collider leaving the trigger arms one shown
 * disarmed, an armed mine touched by a local car reports to the game manager, and Hide starts a
 * one-second shrink after which it deactivates.
 */
using UnityEngine;
using System;

/// <summary>
/// A dropped mine that goes off once for a local car, then fades out over 1 second.
/// </summary>
public class TMine_Item : MonoBehaviour
{
    private Boolean FEnabled;
    private float FFadeOut_Time0;
    private float FFadeOut_Time1;
    public void Show(String _id, Vector3 _vec, Quaternion _rot, Boolean _enabled)
    {
        // False keeps the mine inert until the first collider leaves its trigger.
        FEnabled = _enabled;
        this.name = _id;
        this.transform.position = _vec;
        this.transform.rotation = _rot;
        this.transform.localScale = Vector3.one;
        this.gameObject.SetActive(true);
    }
    private void OnTriggerExit(Collider other)
    {
        if (!FEnabled)
        {
            FEnabled = true;
        }
    }
    private void Update()
    {
        if (FFadeOut_Time1 > 0f)
        {
            FFadeOut_Time1 -= Time.deltaTime;
            // FFadeOut_Time0 is 1 s, so after 0.25 s timeCounter is 0.25 and the scale 0.75.
            float timeCounter = 1f - FFadeOut_Time1 / FFadeOut_Time0;
            this.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, timeCounter);
            if (FFadeOut_Time1 <= 0f)
            {
                FFadeOut_Time1 = 0f;
                this.gameObject.SetActive(false);
            }
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        // Ignores triggers while fading, so one mine goes off only once.
        if (!FEnabled || FFadeOut_Time1 > 0f)
        {
            return;
        }
        // The car's collider sits two levels below the object that carries TUserCar.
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
        TUserCar _user_car = _car.GetComponent<TUserCar>();
        if (_user_car == null ||
            _user_car.Mode == TUserCar.TMode.Player)
        {
            return;
        }
        TGame_Manger.Instance.Trigger_Mine_Item(this, true);
    }   
    public void Hide()
    {
        FFadeOut_Time0 = FFadeOut_Time1 = 1f;
    }
}
