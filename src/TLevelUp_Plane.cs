/*
 * Shows a level-up panel that slides in, plays an unlock effect, holds, then slides out, queueing
 * requests that arrive while it is visible. FShow_State drives Update: state 1 slides down from y
 * 168 to -168 over 0.25 seconds, then plays the unlock sound; 2 scales the lock image from 1 to 2
 * and fades it over 0.5 seconds; 3 holds for 2.5 seconds; -1 slides back up over 0.25 seconds,
 * deactivates and shows the next queued request. State 0 is idle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TLevelUp_Plane: MonoBehaviour {
	public class TLevelUp_Data {
		public int Level;
		public int Car_No;
	}

	private static TLevelUp_Plane FInstance;
	public static TLevelUp_Plane Instance { get { return FInstance; } }
	public static bool Is_Active { get { if(FInstance == null) { return false; } return FInstance.gameObject.activeSelf; } }

	private RectTransform FSelf_RectTransform;
 
	public AudioClip Level_Up_AudioClip;
	public AudioClip Unlocked_AudioClip;

	private Image Locked_Image;
	private Image Car_Image;
	private Text Car_No_Text;
	private Text Message_Text;

 	private int FShow_State;
 
	private float FShow_Time0;
	private float FShow_Time1;

	/// <summary>
	/// Requests made while the panel is visible; one is taken each time a cycle ends.
	/// </summary>
	private Queue<TLevelUp_Data> FCmd_Queue = new Queue<TLevelUp_Data>();

 	void Awake () {
		FInstance = this;
	
		FSelf_RectTransform = GetComponent<RectTransform>();

		Locked_Image = THelper.GetChild_Component<Image>(gameObject, "Locked_Image");
		Car_Image = THelper.GetChild_Component<Image>(gameObject, "Car_Image");
		Car_No_Text = THelper.GetChild_Component<Text>(gameObject, "Car_No_Text");
		Message_Text = THelper.GetChild_Component<Text>(gameObject, "Message_Text");
	}
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		float r;

		// 지연시간
		if(FShow_Time1 > 0) {
			FShow_Time1 -= Time.deltaTime;
			if(FShow_Time1 < 0) { FShow_Time1 = 0; }

			// Fraction done; with 0.125 of 0.25 seconds left, r = 0.5.
			r = 1-(FShow_Time1/FShow_Time0);

			if(FShow_State == -1) {
				FSelf_RectTransform.anchoredPosition = Vector2.Lerp(new Vector2(0, -168), new Vector2(0, 168), Mathfx.easeInQuint(0, 1, r));
			} else if(FShow_State == 1) {
				FSelf_RectTransform.anchoredPosition = Vector2.Lerp(new Vector2(0, 168), new Vector2(0, -168), Mathfx.easeOutQuint(0, 1, r));
			} else if(FShow_State == 2) {
				Locked_Image.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 2, r);
				Locked_Image.color = new Color(1,1,1, 1-r);
			}

			// Transitions happen only when the timer is clamped to exactly zero.
			if(FShow_Time1 == 0) {
				if(FShow_State == 1) {
					TGame_Manger.Instance.PlaySound(Unlocked_AudioClip);
					FShow_State = 2;
					FShow_Time1 = FShow_Time0 = 0.5f;
				} else if(FShow_State == 2) {
					FShow_State = 3;
					FShow_Time1 = FShow_Time0 = 2.5f;
				} else if(FShow_State == 3) {
					FShow_State = -1;
					FShow_Time1 = FShow_Time0 = 0.25f;
				} else if(FShow_State == -1) {
					FShow_State = 0;
					// Deactivating before calling Show makes it take the direct branch instead of
					// queueing the request again.
					gameObject.SetActive(false);

					if(FCmd_Queue.Count > 0) {
						TLevelUp_Data rLevelUp_Data = FCmd_Queue.Dequeue();
						Show(rLevelUp_Data.Level, rLevelUp_Data.Car_No);
					}
				}
			}
		}
	}

	public void Display_Data(int _level, int _car_no) {
		FShow_State = 1;
		FShow_Time1 = FShow_Time0 = 0.25f;

		// State 2 leaves the lock image enlarged and transparent, so it is reset for each display.
		Locked_Image.transform.localScale = Vector3.one;
		Locked_Image.color = Color.white;

		Car_No_Text.text = string.Format("Car #{0}", _car_no);
		// Car number 3 loads the sprite at "Cars/Car3".
		Car_Image.sprite = Resources.Load<Sprite>(string.Format("Cars/Car{0}", _car_no));
		Message_Text.text = string.Format("Level {0} Up !!!", _level);	

		FSelf_RectTransform.anchoredPosition = new Vector2(0, 168);
		// Moves the panel to the end of its parent's children so it draws over its siblings.
		FSelf_RectTransform.SetAsLastSibling();

		TGame_Manger.Instance.PlaySound(Level_Up_AudioClip);
	}

	public void Show(int _level, int _car_no) {
		// While a cycle is running, the request waits in FCmd_Queue.
		if(gameObject.activeSelf) {
			TLevelUp_Data rLevelUp_Data = new TLevelUp_Data { Level = _level, Car_No = _car_no };
			FCmd_Queue.Enqueue(rLevelUp_Data);
		} else {
			Display_Data(_level, _car_no);
			gameObject.SetActive(true);
		}
	}

	public static void Off() {
		if(FInstance == null) { return; }
		FInstance.gameObject.SetActive(false);
	}
}
