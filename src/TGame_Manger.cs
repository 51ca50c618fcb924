/*
 * Runs one driving game scene, from connecting and entering a room to restarting rounds and
 * handling game over. Awake binds the HUD widgets and the driving buttons and pools the cars
 * already in the scene. Start subscribes to TEventArgs and queues the first connect. Network
 * events from OnEventArgs and OnProc_GameCmd either update the UI directly or call Next to queue a
 * pending state, which Update applies once its delay has run out. Update also burns fuel, animates
 * the fuel, life and score displays, and ends the round when either bar empties. All outgoing and
 * incoming payloads go through one shared MemoryStream, written by FBw and read by FBr.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Works as a scene singleton: Awake stores the instance in FInstance and OnDestroy clears it, so
/// Instance and Is_Active are only meaningful while the scene is loaded.
/// </summary>
public class TGame_Manger : MonoBehaviour {

	/// <summary>
	/// Room_Id is sent with Area_Id in Req_Enter_Room. Area_Id is also set from the scene name in
	/// Awake and shifts the sky hour in Builder_Sky.
	/// </summary>
	public static int Room_Id = 0;
	public static int Area_Id = 0;

	public static int Mic_UId = 0;
	public static List<int> Free_Area_List	= new List<int>();
	public static List<int> Free_Car_List	= new List<int>();
    /// <summary>
    /// Free_Oil is added to TClient.Instance.Oil, and the sum, capped at 5, is the number of
    /// spare-oil slots for a round.
    /// </summary>
    public static int Free_Oil				= 0;
	
	private static TGame_Manger FInstance;

	public static TGame_Manger Instance {
		get { return FInstance; }
	}

	public static Boolean Is_Active {
		get { return FInstance != null; }
	}

	private Button		Retry_Button	, MiniMap_Button		, Options_Button, Shop_Button;
	private TButton		Rocket_Button;
	private Text		Rocket_Text;
	private TButton		Splotch_Button;
	private Text		Splotch_Text;
	private TButton		Mines_Button;
	private Text		Mines_Text;
	private Image		Left_Button		, Right_Button			,
						Brake_Button	, Front_Button			, Retreat_Button;
	/// <summary>
	/// Five slots, bound in Awake to children named Oil_Image0 to Oil_Image4 and coloured by
	/// Update_Oil_Image.
	/// </summary>
	private Image[]		Oil_Image_ary	= new Image[5];
	/// <summary>
	/// Five flag slots, bound to Owner_Flag_Image0 to Owner_Flag_Image4; Update_Owner_Flag_Image
	/// lights as many as the owner's Flag count.
	/// </summary>
	private Image[]		Owner_Flag_Image_ary = new Image[5];
	private Image		OilBar_Image0	, OilBar_Image			, LifeBar_Image;
	private Text		OwnerScore_Text		, Speed_Text;
    private TUserCar    FOwner_Car;
    private Light       Directional_Light;
    private RectTransform   Coin_Group;
    /// <summary>
    /// The coin count currently shown. Update_User_Coin counts up from it to the new total.
    /// </summary>
    private Int32       FCoin_Num = 0;
    private Text        Coin_Text;
    private Text        Player_OnLine_Text;
    private RectTransform   Content_Group;

    public AudioClip	TalkBeep_AudioClip;
	public AudioClip	Car_Breaking_AudioClip;
	public AudioClip	Trigger_Mine_AudioClip;
	public AudioClip	Trigger_Splotch_AudioClip;
	public AudioClip	Trigger_Rocket_AudioClip;
	public AudioClip	Trigger_Coin_AudioClip;
	public AudioClip	Trigger_Life_AudioClip;
	public AudioClip	Trigger_Oil_AudioClip;
	public AudioClip	Trigger_Rocket_Point_AudioClip;
	public AudioClip	Trigger_Splotch_Point_AudioClip;
	public AudioClip	Trigger_Mine_Point_AudioClip;
	public AudioClip	Trigger_Flag_Point_AudioClip;
    public AudioClip    Put_Mine_AudioClip;
    public AudioClip    Put_Splotch_AudioClip;
    public AudioClip    Put_Rocket_AudioClip;
    public AudioClip    Put_Error_AudioClip;
    public AudioClip[]  Explosions_AudioClip_ary;
    public AudioClip[]  Crashed_AudioClip_ary;
    public AudioClip[]  Hits_AudioClip_ary;
	public AudioClip	Damage_Music_AudioClip;
    public AudioClip    Add_Oil_AudioClip;
    public AudioClip    Start_Engine_AudioClip;
    public AudioClip    GameOver_AudioClip;
	public AudioClip	Get_Ready_AudioClip;
	public AudioClip	Mission_Complete_AudioClip;
	public AudioClip	Energy_Low_AudioClip;

    //Skybox
    public Material[]   Day_Mat_ary;
    public Material[]   Night_Mat_ary;
    public Material[]   SunRise_Mat_ary;

    /// <summary>
    /// Caches car prefabs by car type, so each Resources.Load in New_UserCar happens once per type
    /// found.
    /// </summary>
    private Dictionary<int, TUserCar>       FUserCar_Dict = new Dictionary<int, TUserCar>();
	/// <summary>
	/// Pool of every car instance, both the cars found in the scene at Awake and those made later.
	/// Hidden (inactive) cars are reused by type instead of being destroyed.
	/// </summary>
	private List<TUserCar>                  FUserCar_List = new List<TUserCar>();
    /// <summary>
    /// Pending state and its delay, set by Next and applied by Update. FGameState holds the state
    /// applied most recently.
    /// </summary>
    private TGameState						FNext_GameState;
	private TGameState						FGameState;
	private Single							FNext_Delay;
	/// <summary>
	/// Seconds until the next low-energy warning beep while no spare oil is left.
	/// </summary>
	private Single 			        		FEnergy_Low_Time;
	/// <summary>
	/// Sender id read from the last Car_Collider payload. It is sent again with Car_OutOfLife so
	/// the receiving client that matches it adds 10 score.
	/// </summary>
	private Int32							FCar_Collider_UId; 
	/// <summary>
	/// Set when the owner falls into water. It blocks repeat falls and all further negative life
	/// changes until Req_Start clears it.
	/// </summary>
	private Boolean							FFall_InTo_Water_Flag;
	private Boolean							FWinner_Flag;
	private Boolean							FInit_Flag;
	private Single							FTime_Tick0;
	private Single							FTime_Tick1;
	/// <summary>
	/// Per-car multiplier on fuel burn, pulled toward 1 in Req_Start.
	/// </summary>
	private Single							FFuel_Consumption_Value;
	/// <summary>
	/// Fuel left in the current tank, from 0 to 1. The fuel bar eases toward this value.
	/// </summary>
	private Single							FFuel_Value;
	/// <summary>
	/// FOwnerScore0 is the score on display and FOwnerScore1 the target it eases toward each frame.
	/// </summary>
	private Single							FOwnerScore0;
	private Single							FOwnerScore1;
	/// <summary>
	/// Spare tanks left this round. One is used each time the fuel bar empties.
	/// </summary>
	[HideInInspector] public Int32			Oil;
	/// <summary>
	/// Owner life from 0 to 1. The life bar eases toward it and the round ends when the bar reaches
	/// almost zero.
	/// </summary>
	private Single							FLife_Value;
	/// <summary>
	/// Text shown in the retry window. Each game-over state sets it before queuing
	/// Req_Retry_Game_Window.
	/// </summary>
	private String							FRetry_Game_Info = string.Empty;
	
	public static Single[]					Start_Point_ary;
	public static Single[]					Item_Point_ary;
	/// <summary>
	/// Indexed by item id when Event_Add_Items places items. Ids outside its range are skipped.
	/// </summary>
	public static Vector3[]					Item_Pos_ary;
	public static TGame_Client.TCmd_Item[]		Item_ary;
	public static TGame_Client.TCmd_Mine[]		Mine_ary;
	public static TGame_Client.TCmd_Splotch[]	Splotch_ary;

	/// <summary>
	/// States applied by Update. None means nothing is pending.
	/// </summary>
	private enum TGameState {
		None = 0,
		Ret_Connected = 1,
		Ret_Discounted = 2,
		Req_Login = 3,
		Ret_Login = 4,
		Req_Connect_Server = 5,
		Ret_Connect_Server_Err = 6,
		Req_Start = 7,
		Req_Enter_Room = 8,
		Ret_Enter_Room = 9,
		Ret_Enter_Room_Error1 = 10,
		Ret_Enter_Room_Error2 = 11,
		Req_Car_OutOfGas = 12,
		Req_Car_FallIntoWater = 13,
		Req_Car_OutOfLife = 14,
		Req_Car_Winner = 15,
		Req_Retry_Game_Window = 16,
	}
	
	/// <summary>
	/// Null between rounds and after Delete_UserCar removes the owner car.
	/// </summary>
	public TUserCar Owner_Car {
		get { return FOwner_Car; }
	}
	
	/// <summary>
	/// Wraps a parameterless action as an EventTrigger entry for one event type. The entry is
	/// appended, so entries already on the trigger stay.
	/// </summary>
	void AddEventTrigger(EventTrigger eventTrigger, EventTriggerType triggerType, UnityEngine.Events.UnityAction action) {
        var trigger = new EventTrigger.TriggerEvent();
        trigger.AddListener((eventData) => {
            action();
        });

        var entry = new EventTrigger.Entry {
            callback    = trigger,
            eventID     = triggerType 
        };

        eventTrigger.triggers.Add(entry);
    }
    
	/// <summary>
	/// Stored in PlayerPrefs as 1 or 0. A missing key reads as 0, so the minimap starts hidden
	/// until the player opens it.
	/// </summary>
	public Boolean MiniMap_Flag {
		get { return PlayerPrefs.GetInt("MiniMap_Flag", 0) == 0 ? false : true; }
		set { PlayerPrefs.SetInt("MiniMap_Flag", value ? 1 : 0);}
	}
	
	void Awake () {
		// Any scene name other than Game2, Game3 or Game4 gives Area_Id 1.
		switch(SceneManager.GetActiveScene().name) {
			case "Game2":	Area_Id = 2; break;
			case "Game3":	Area_Id = 3; break;
			case "Game4":	Area_Id = 4; break;
			default:		Area_Id = 1; break;
		}
		FInstance = this;

        GameObject root = THelper.Get_GameObject("Canvas");

        // Each driving pad gets a PointerDown entry that sets the control and a PointerUp entry
        // that clears it, so the input lasts only while the pad is held.
        Left_Button	= THelper.GetChild_Component<Image>(root, "Left_Button");
        EventTrigger ATrigger = Left_Button.GetComponent<EventTrigger>();
        AddEventTrigger(ATrigger, EventTriggerType.PointerUp, OnPointUp_Left_Button);
        AddEventTrigger(ATrigger, EventTriggerType.PointerDown, OnPointDown_Left_Button);
        Right_Button = THelper.GetChild_Component<Image>(root, "Right_Button");
		ATrigger = Right_Button.GetComponent<EventTrigger>();
        AddEventTrigger(ATrigger, EventTriggerType.PointerUp, OnPointUp_Right_Button);
        AddEventTrigger(ATrigger, EventTriggerType.PointerDown, OnPointDown_Right_Button);
        Brake_Button	= THelper.GetChild_Component<Image>(root, "Brake_Button");
        ATrigger = Brake_Button.GetComponent<EventTrigger>();
        AddEventTrigger(ATrigger, EventTriggerType.PointerUp, OnPointUp_Brake_Button);
        AddEventTrigger(ATrigger, EventTriggerType.PointerDown, OnPointDown_Brake_Button);
        Front_Button	= THelper.GetChild_Component<Image>(root, "Front_Button");
        ATrigger = Front_Button.GetComponent<EventTrigger>();
        AddEventTrigger(ATrigger, EventTriggerType.PointerUp, OnPointUp_Front_Button);
        AddEventTrigger(ATrigger, EventTriggerType.PointerDown, OnPointDown_Front_Button);
        Retreat_Button	= THelper.GetChild_Component<Image>(root, "Retreat_Button");
        ATrigger = Retreat_Button.GetComponent<EventTrigger>();
        AddEventTrigger(ATrigger, EventTriggerType.PointerUp, OnPointUp_Retreat_Button);
        AddEventTrigger(ATrigger, EventTriggerType.PointerDown, OnPointDown_Retreat_Button);
        
        // The Escape key in Update also invokes this. Exit clears any pending state through
        // Next(None) before fading to Title; Retry queues Req_Start.
        Retry_Button	= THelper.GetChild_Component<Button>(root, "Retry_Button");
		Retry_Button.onClick.AddListener(() => {
			TMessage_Window.Instance.Show("To retry again?", "Exit", () => {
				Next(TGameState.None);
				TFader_Image.Instance.FaderIn(0.25f, "Title");
			}, "Retry", () => {
				Next(TGameState.Req_Start);
			});
		});
		// Cars placed in the scene join the pool inactive, so New_UserCar can hand them out by
		// Car_Type before it instantiates anything.
		foreach(TUserCar ChildCar in FindObjectsOfType<TUserCar>()) {
			FUserCar_List.Add(ChildCar);
			ChildCar.gameObject.SetActive(false);
		}
		
        // Opening the map saves the choice and hides this button. The map's own button, wired in
        // Start, reverses both.
        MiniMap_Button = THelper.GetChild_Component<Button>(root, "MiniMap_Button");
		MiniMap_Button.onClick.AddListener(() => {
			MiniMap_Flag = true;
			TMiniMap.Instance.Show(FOwner_Car.gameObject);
			MiniMap_Button.gameObject.SetActive(false);
		});
        Options_Button = THelper.GetChild_Component<Button>(root, "Options_Button");
		Options_Button.onClick.AddListener(() => {
			TOptions_Window.Instance.Show();
        });
        Shop_Button = THelper.GetChild_Component<Button>(root, "Shop_Button");
        Shop_Button.onClick.AddListener(() => {
            TShop_Window.Instance.Show();
        });
        Directional_Light = THelper.GetChild_Component<Light>(gameObject, "Directional_Light");
        
        OilBar_Image0	= THelper.GetChild_Component<Image>(root, "OilBar_Image0");
		OilBar_Image	= THelper.GetChild_Component<Image>(root, "OilBar_Image");
		OilBar_Image.fillAmount = 1.0f;
        OwnerScore_Text	= THelper.GetChild_Component<Text>(root, "OwnerScore_Text");
		Speed_Text		= THelper.GetChild_Component<Text>(root, "Speed_Text");
		LifeBar_Image	= THelper.GetChild_Component<Image>(root, "LifeBar_Image");
		LifeBar_Image.fillAmount = 1.0f;

        Coin_Group = THelper.GetChild_Component<RectTransform>(root, "Coin_Button_Group");
        Coin_Text = THelper.GetChild_Component<Text>(root, "Coin_Text");
        Player_OnLine_Text = THelper.GetChild_Component<Text>(root, "Player_OnLine_Text");
       
        Content_Group = THelper.GetChild_Component<RectTransform>(root, "Content_Group");

        // One stream backs both the writer and the reader. Every encode or decode starts with
        // SetLength(0), which also pulls the position back to 0, and a decode must read its fields
        // before anything writes to the stream again.
        FMs = new MemoryStream();
		FBw = new BinaryWriter(FMs);
		FBr = new BinaryReader(FMs);
        
        // Needs a controllable owner car and at least one rocket. The ray starts 0.5 above the car
        // and is 1 unit long, so the car must be on the ground. The rocket spawns 3 units ahead
        // and 1 up.
        Rocket_Button = THelper.GetChild_Component<TButton>(root, "Rocket_Button");
        Rocket_Button.onClick.AddListener(() => {
            if(FOwner_Car == null || !FOwner_Car.Control_Flag) return;
            if(TClient.Instance.Rocket <= 0) {
                PlaySound(Put_Error_AudioClip);
                return;
            }
            RaycastHit ARH;
            Vector3 AVec = FOwner_Car.transform.TransformDirection(Vector3.up) * 0.5f;
            Vector3 AVec1 = FOwner_Car.transform.TransformDirection(Vector3.down);
            if(Physics.Raycast(FOwner_Car.transform.position + AVec, AVec1, out ARH, 1.0f)) {
                TGame_Client.Instance.Req_Add_Rocket();
                TRocket_Item_Group.Instance.Add(string.Empty, FOwner_Car.transform.position + FOwner_Car.transform.forward * 3.0f + FOwner_Car.transform.up * 1.0f, FOwner_Car.transform.rotation);
                PlaySound(Put_Rocket_AudioClip);
                // Shows the count minus one at once. Ret_Add_Rocket later refreshes it from
                // TClient.
                Rocket_Text.text = string.Format("{0}", TClient.Instance.Rocket - 1);
            } else
                PlaySound(Put_Error_AudioClip);
        });
        Rocket_Text     = THelper.GetChild_Component<Text>(root, "Rocket_Text");
        Splotch_Button  = THelper.GetChild_Component<TButton>(root, "Splotch_Button");
        // Refused with the error sound when none are left, within 10 units of a start point, or
        // within 3 units of another splotch or mine. It is placed where a 10-unit downward ray
        // hits, with a random yaw, and the local item's name is sent to the server.
        Splotch_Button.onClick.AddListener(() => {
            if(FOwner_Car == null || !FOwner_Car.Control_Flag) return;
			if(TClient.Instance.Splotch <= 0 
				|| TStart_Point_Group.Instance.Check_In_Range(FOwner_Car.transform.position, 10.0f)
				|| TSplotch_Item_Group.Instance.Check_In_Range(FOwner_Car.transform.position, 3.0f)
				|| TMine_Item_Group.Instance.Check_In_Range(FOwner_Car.transform.position, 3.0f)) {
                PlaySound(Put_Error_AudioClip);
                return;
            }
            RaycastHit ARH;
            Vector3 AVec = FOwner_Car.transform.TransformDirection(Vector3.up) * 0.5f;
            Vector3 AVec1 = FOwner_Car.transform.TransformDirection(Vector3.down);
            if(Physics.Raycast(FOwner_Car.transform.position + AVec, AVec1, out ARH, 10.0f)) {
                PlaySound(Put_Splotch_AudioClip);
                TSplotch_Item Item = TSplotch_Item_Group.Instance.Add(string.Empty, ARH.point, FOwner_Car.transform.rotation * Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0), false);
                TGame_Client.Instance.Req_Add_Splotch(Item.name, Item.transform.position, Item.transform.rotation);
                Splotch_Text.text = string.Format("{0}", TClient.Instance.Splotch - 1);
            } else
                PlaySound(Put_Error_AudioClip);
        });
        Splotch_Text    = THelper.GetChild_Component<Text>(root, "Splotch_Text");
        Mines_Button    = THelper.GetChild_Component<TButton>(root, "Mines_Button");
        // Same rules as the splotch button: 10 units from start points, 3 units from other
        // splotches or mines, and a 10-unit ground ray.
        Mines_Button.onClick.AddListener(() => {
            if(FOwner_Car == null || !FOwner_Car.Control_Flag) return;
            if(TClient.Instance.Mine <= 0
                || TStart_Point_Group.Instance.Check_In_Range(FOwner_Car.transform.position, 10.0f)
                || TSplotch_Item_Group.Instance.Check_In_Range(FOwner_Car.transform.position, 3.0f)
                || TMine_Item_Group.Instance.Check_In_Range(FOwner_Car.transform.position, 3.0f)) {
                PlaySound(Put_Error_AudioClip);
                return;
            }

            RaycastHit ARH;
            Vector3 AVec = FOwner_Car.transform.TransformDirection(Vector3.up) * 0.5f;
            Vector3 AVec1 = FOwner_Car.transform.TransformDirection(Vector3.down);
            if(Physics.Raycast(FOwner_Car.transform.position + AVec, AVec1, out ARH, 10.0f)) {
                PlaySound(Put_Mine_AudioClip);
                TMine_Item Item = TMine_Item_Group.Instance.Add(string.Empty, ARH.point, FOwner_Car.transform.rotation * Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0), false);
                TGame_Client.Instance.Req_Add_Mine(Item.name, Item.transform.position, Item.transform.rotation);
                Mines_Text.text = string.Format("{0}", TClient.Instance.Mine - 1);
            } else
                PlaySound(Put_Error_AudioClip);
        });
        Mines_Text      = THelper.GetChild_Component<Text>(root, "Mines_Text");

        // Binds child images by index, so the scene must contain all five names for each array.
        for(Int32 i = 0; i < 5; i++)
			Oil_Image_ary[i] = THelper.GetChild_Component<Image>(root, string.Format("Oil_Image{0}", i));

		for(Int32 i = 0; i < 5; i++)
			Owner_Flag_Image_ary[i] = THelper.GetChild_Component<Image>(root, string.Format("Owner_Flag_Image{0}", i));
    }
	
	/// <summary>
	/// Only one state can be pending: a later call replaces an earlier one that has not run yet.
	/// For example, Next(Req_Retry_Game_Window, 5) followed a second later by Next(Req_Start)
	/// starts the round and drops the window. Passing None also resets FGameState at once.
	/// </summary>
	private void Next(TGameState _state, Single delay = 0.0f) {
		FNext_Delay = delay;
		FNext_GameState = _state;
		if(_state == TGameState.None) FGameState = TGameState.None;
	}
    
    /// <summary>
    /// Starts at -1 so the first Builder_Sky call never matches and always sets the sky.
    /// </summary>
    private Int32 FHour = -1;
    public Int32 Hour {
        get { return FHour; }
    }

    /// <summary>
    /// Shifts the local hour by 6 per area above 1: at 10:00 in area 3, (10+12)%24 = 22, which is
    /// night. Night is 20 to 4, sunrise and sunset are 5 to 7 and 17 to 19, and day is 8 to 16. A
    /// random material is picked from the matching array. It returns early when the shifted hour
    /// has not changed, so calling it every round keeps the same sky within an hour.
    /// </summary>
    private void Builder_Sky() {
        
        Int32 Ah = System.DateTime.Now.Hour;
        Ah = (Ah + 6 * (Area_Id - 1)) % 24;
        if(FHour == Ah) return;
        FHour = Ah;
        if(Ah > 19 || Ah < 5) {
            RenderSettings.skybox = Night_Mat_ary[UnityEngine.Random.Range(0, Night_Mat_ary.Length)];
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientSkyColor = new Color(0.5f, 0.5f, 0.5f);
            Directional_Light.color = new Color(0.25f, 0.25f, 0.25f);
        } else if((Ah >= 5 && Ah <= 7) || (Ah >= 17 && Ah <= 19)) {
            RenderSettings.skybox = SunRise_Mat_ary[UnityEngine.Random.Range(0, SunRise_Mat_ary.Length)];
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientSkyColor = new Color(1.0f, 0.75f, 0.75f);
            Directional_Light.color = new Color(1.0f, 0.75f, 0.75f);
        } else {
            RenderSettings.skybox = Day_Mat_ary[UnityEngine.Random.Range(0, Day_Mat_ary.Length)];
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientSkyColor = new Color(1.0f, 0.950f, 0.830f);
            Directional_Light.color = new Color(1.0f, 0.950f, 0.830f);
        }
    }
    
	/// <summary>
	/// Hides the overlay panels, keeps the screen awake, subscribes to network events (OnDestroy
	/// removes the subscription) and queues Req_Connect_Server with no delay.
	/// </summary>
	void Start () {
        RadarArrows.Instance.Hide();
		UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
        THelper.Screen_FrameRate = 30;
		TMiniMap.Instance.Hiden(false);
		TFader_Image.Instance.Mask_On();
		TShop_Window.Off();
		TRetry_Game_Window.Off();
		TVoiceSP_Plane.Off();
	    TLevelUp_Plane.Off();
	    TInfo_Text.Off();
		TEventArgs.OnEventArgs += this.OnEventArgs;
		Next(TGameState.Req_Connect_Server);
		// Tapping the minimap hides it, remembers that choice and brings back the MiniMap button.
		Button MM_Button = TMiniMap.Instance.MMUIRoot.GetComponent<Button>();
		MM_Button.onClick.AddListener(() =>{
			MiniMap_Flag = false;
			TMiniMap.Instance.Hiden(true);
			MiniMap_Button.gameObject.SetActive(true);
		});
		// Kept hidden until Req_Start shows either the map or this button.
		MiniMap_Button.gameObject.SetActive(false);
		
		// Oil slots stay hidden until Update_Oil_Image runs in Req_Start.
		foreach(Image lImg in Oil_Image_ary)
			lImg.gameObject.SetActive(false);

        TFlag_Plane.Off();
        
        Builder_Sky();
	}
	
	/// <summary>
	/// Turns network events into pending states through Next, or into direct UI changes. Several
	/// state events in one frame leave only the last one pending.
	/// </summary>
	private void OnEventArgs(TEventArgs e) {
		Int32 AUId;
		TUserCar ACar;
		TGame_Client.TPlayer_Data Player_Data;
		TGame_Client.TGameCmd AType;
		switch(e.ID) {
			case TEventArgs.IDs.Ret_Connected:
				TMessage_Window.Off();
                TMessage_Toast.Off();
                Next(TGameState.Ret_Connected);
				break;
			case TEventArgs.IDs.Ret_Discounted:
				Next(TGameState.Ret_Discounted);
				break;
			case TEventArgs.IDs.Ret_Login:
				// A login that reports an error queues nothing, so the flow stops here.
				if(!e.Get<Boolean>("Error"))
					Next(TGameState.Ret_Login);
				break;
			case TEventArgs.IDs.Ret_Enter_Room:
				// Error_Flag 1 leads to the room-not-found message, 2 to the room-full message,
				// and any other value to normal entry.
				switch(e.Get<Int32>("Error_Flag")) {
					case 1:	Next(TGameState.Ret_Enter_Room_Error1); break;
					case 2:	Next(TGameState.Ret_Enter_Room_Error2); break;
					default:Next(TGameState.Ret_Enter_Room); break;
				} 
				break;
			case TEventArgs.IDs.Event_Update_Game:
				AType = e.Get<TGame_Client.TGameCmd>("Type");
                Int32            AUid = e.Get<Int32>("Id");
                String AName_Id = e.Get<String>("Name_Id");
                Byte[] ABytes	= e.Get<Byte[]>("Data");
                OnProc_GameCmd(AType, AUid, AName_Id, ABytes);
				break;
			case TEventArgs.IDs.Ret_Update_ProFile:
			case TEventArgs.IDs.Event_Update_ProFile: 
				AUId = e.Get<Int32>("UId");
				ACar = Get_UserCar(AUId);
                if(ACar != null) ACar.Show();
                TPlayer_State_Scroller.Instance.RefreshActiveCellViews();
				break;
			// The owner's car type changed, so the owner car is removed and the round restarts,
			// which makes New_UserCar build the new type.
			case TEventArgs.IDs.Ret_Update_CarType: 
				AUId = e.Get<Int32>("UId");
				Delete_UserCar(AUId);
				Next(TGameState.Req_Start);
				break;
			// Another player's car type changed. Removing the car makes the next Car_Move from
			// that player spawn the new type.
			case TEventArgs.IDs.Event_Update_CarType: 
				AUId = e.Get<Int32>("UId");
				Player_Data = TGame_Client.Instance.Get_Player_Data(AUId);
				Delete_UserCar(AUId);
				break;
			case TEventArgs.IDs.Event_Enter_Room: 
				Player_OnLine_Text.text = string.Format("{0} Player OnLine..", TGame_Client.Instance.Get_Player_Count());
				Player_Data = e.Get<TGame_Client.TPlayer_Data>("Player_Data");
				Update_Player_State(Player_Data, TGame_Client.TPlayerState.JoinGame);
				break;
			case TEventArgs.IDs.Event_Leave_Room: 
				Player_OnLine_Text.text = string.Format("{0} Player OnLine..", TGame_Client.Instance.Get_Player_Count());
				Player_Data = e.Get<TGame_Client.TPlayer_Data>("Player_Data");
				Delete_UserCar(Player_Data.User_Data.Id);
				Update_Player_State(Player_Data, TGame_Client.TPlayerState.LeaveGame);
				break;
			case TEventArgs.IDs.Ret_Open_Voice: 
			case TEventArgs.IDs.Event_Open_Voice: 
				if(e.ID == TEventArgs.IDs.Event_Open_Voice) PlaySound(TalkBeep_AudioClip);
			    TVoiceSP_Plane.Instance.Show_In(e.Get<Int32>("Mic_UId"), e.Get<Int32>("Record_Time"));
			    break;
			case TEventArgs.IDs.Ret_Close_Voice:  
			case TEventArgs.IDs.Event_Close_Voice:
				TVoiceSP_Plane.Instance.Show_Out();
				break;
			case TEventArgs.IDs.Event_Update_Voice:
				TVoiceSP_Plane.Instance.PlayMicrophoneData(e.Get<Byte[]>("Bin_Data"));
				break;
			// The server confirmed a pickup, so all item counters are refreshed from TClient. The
			// coin change is shown without a sound.
			case TEventArgs.IDs.Ret_Get_Item: 
				Update_User_Coin(false);
				Update_Mines_Text();
				Update_Rocket_Text();
				Update_Splotch_Text();
				break;
			// Another player took an item: it is hidden here too, and enemy points also show the
			// blood effect.
			case TEventArgs.IDs.Event_Get_Item: 
				Component item = TItem_Group.Instance.Get_Item(e.Get<Int32>("Id"));
				if(item != null) {
					if(item is TEnemy_Point) Display_Blood_FX(item.transform);
					item.gameObject.SetActive(false);
				}
				break;
			case TEventArgs.IDs.Event_Add_Items:
				if(Item_Pos_ary != null) {
					var TCmdItem_ary = e.Get<TGame_Client.TCmd_Item[]>("Add_Items_ary");
					RaycastHit AHit;
					// A ray from 1 unit above, 1 unit long, snaps the item onto ground within that
					// reach. Otherwise the stored position is kept.
					foreach(var Item in TCmdItem_ary) {
						if(Item.Id < 0 || Item.Id >= Item_Pos_ary.Length) continue;
						Vector3 ItemPos = Item_Pos_ary[Item.Id];
						if(Physics.Raycast(ItemPos + Vector3.up, Vector3.down, out AHit, 1.0f)) ItemPos = AHit.point;
						Debug.Log(ItemPos);
						TItem_Group.Instance.Add(Item.Id, Item.Type, ItemPos);
					}
				}
				break;
			// Ret_ cases confirm the owner's own placement and only refresh counters. Event_ cases
			// mirror other players' items by the id they sent.
			case TEventArgs.IDs.Ret_Add_Mine: 
				Update_Mines_Text();
				break;
			case TEventArgs.IDs.Event_Add_Mine: 
				TMine_Item_Group.Instance.Add(e.Get<String>("Mine_Id"), e.Get<Vector3>("Position"), e.Get<Quaternion>("Rotation"), false);
				break;
			case TEventArgs.IDs.Ret_Del_Mine: 
				break;
			case TEventArgs.IDs.Event_Del_Mine: 
				TMine_Item_Group.Instance.Del(e.Get<String>("Mine_Id"));
				break;
			case TEventArgs.IDs.Ret_Add_Splotch: 
				Update_Splotch_Text();
				break;
			case TEventArgs.IDs.Event_Add_Splotch: 
				TSplotch_Item_Group.Instance.Add(e.Get<String>("Splotch_Id"), e.Get<Vector3>("Position"), e.Get<Quaternion>("Rotation"), false);
				break;
			case TEventArgs.IDs.Ret_Del_Splotch:
				break;
			case TEventArgs.IDs.Event_Del_Splotch: 
				TSplotch_Item_Group.Instance.Del(e.Get<String>("Splotch_Id"));
				break;
			case TEventArgs.IDs.Ret_Add_Rocket: 
				Update_Rocket_Text();
				break;
			// Every client updates the player list, but only the levelling player sees the
			// level-up panel.
			case TEventArgs.IDs.Event_Level_Up: 
				AUId	= e.Get<Int32>("UId");
				Int32 ALevel	= e.Get<Int32>("Level");
				Int32 ACar_No	= e.Get<Int32>("Car_No");
			    Player_Data = TGame_Client.Instance.Get_Player_Data(AUId);
                if(Player_Data != null) Update_Player_State(Player_Data, TGame_Client.TPlayerState.Level_Up);
                if(TUsers.Instance.Owner.Id == AUId) TLevelUp_Plane.Instance.Show(ALevel, ACar_No);
				break;
			case TEventArgs.IDs.Event_New_Flag:
                TFlag_Plane.Instance.New_Flag();
				break;
			case TEventArgs.IDs.Event_Del_Flag:
                TFlag_Plane.Instance.Del_Flag();
				break;
            // Lights the flag slots only when the owner took the flag. The flag plane and player
            // list update for anyone.
            case TEventArgs.IDs.Event_Get_Flag:
				AUId = e.Get<Int32>("UId");
                if(AUId == TUsers.Instance.Owner.Id) Update_Owner_Flag_Image();
                TFlag_Plane.Instance.Get_Flag(AUId);
                Update_Player_State();
                break;
			// For the owner's own win, control stops and the target score comes from the player
			// data fetched with the argument 0, as elsewhere for the owner. Req_Car_Winner is
			// queued 5 seconds later for any winner id and acts only if the owner car still
			// exists.
			case TEventArgs.IDs.Event_Flag_Winner:
				AUId = e.Get<Int32>("UId");
				if (AUId == TUsers.Instance.Owner.Id) {
					FOwner_Car.Control_Flag = false;
					TGame_Client.TPlayer_Data AData = TGame_Client.Instance.Get_Player_Data(0);
					if(AData != null) {
						FOwnerScore1 = AData.Score;
					}
					PlaySound(Mission_Complete_AudioClip);
                    TInfo_Text.Instance.Show("Mission Complete");
				}
				TFlag_Plane.Instance.Flag_Winner(AUId);
				Update_Player_State();
				Next(TGameState.Req_Car_Winner, 5.0f);
				break;
		}
	}

	/// <summary>
	/// Returns when the text already matches, so the pop runs only on a change. The text jumps to
	/// 1.5 scale and eases back to 1 over 0.5 s, and the completion callback sets exactly 1.
	/// </summary>
	public void Update_Mines_Text() {
		String AText = string.Format("{0}", TClient.Instance.Mine);
		if(AText == Mines_Text.text) return;
		Mines_Text.text = AText;
		Mines_Text.gameObject.transform.localScale = Vector3.one * 1.5f;
		LeanTween.scale(Mines_Text.gameObject, Vector3.one, 0.5f).setEaseOutElastic().setOnComplete(() => {
			Mines_Text.gameObject.transform.localScale = Vector3.one;
		});
	}
	
	/// <summary>
	/// Same pop animation as Update_Mines_Text, for the rocket count.
	/// </summary>
	public void Update_Rocket_Text() {
		String AText = string.Format("{0}", TClient.Instance.Rocket);
		if(AText == Rocket_Text.text) return;
		Rocket_Text.text = AText;
		Rocket_Text.gameObject.transform.localScale = Vector3.one * 1.5f;
		LeanTween.scale(Rocket_Text.gameObject, Vector3.one, 0.5f).setEaseOutElastic().setOnComplete(() => {
			Rocket_Text.gameObject.transform.localScale = Vector3.one;
		});
	}
	
	/// <summary>
	/// Same pop animation as Update_Mines_Text, for the splotch count.
	/// </summary>
	public void Update_Splotch_Text() {
		String AText = string.Format("{0}", TClient.Instance.Splotch);
		if(AText == Splotch_Text.text) return;
		Splotch_Text.text = AText;
		Splotch_Text.gameObject.transform.localScale = Vector3.one * 1.5f;
		LeanTween.scale(Splotch_Text.gameObject, Vector3.one, 0.5f).setEaseOutElastic().setOnComplete(() => {
			Splotch_Text.gameObject.transform.localScale = Vector3.one;
		});
	}
	
	/// <summary>
	/// Leaves the room and unhooks the event handler, so a later scene gets no callbacks on this
	/// destroyed object.
	/// </summary>
	void OnDestroy() {
		TGame_Client.Instance.Req_Leave_Room();
		FInstance = null;
		TEventArgs.OnEventArgs -= this.OnEventArgs;
	}
	
	/// <summary>
	/// Decodes payloads from other players. Layouts: StartGame is an int score and a float life;
	/// Move starts with 3 position floats and 4 rotation floats; Update_Score is two ints (total,
	/// added); Update_Life is one float; Collider is an int sender id, 3 normal floats, mass and
	/// speed; FallInToWater is 3 position floats; OutOfLife is the int id of the credited player;
	/// Rock_Move starts with 3+4 floats; Rock_Disappear is one int.
	/// </summary>
	private void OnProc_GameCmd(TGame_Client.TGameCmd _type, Int32 _id, String _name_id, Byte[] _bytes) {
		TGame_Client.TPlayer_Data APlayer_Data;
		TUserCar ACar;
		switch(_type) {
			// Hides any old car for this id. A new one appears with the next Car_Move.
			case TGame_Client.TGameCmd.Car_StartGame:
				Delete_UserCar(_id);
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					FMs.SetLength(0);
					FMs.Write(_bytes, 0, _bytes.Length);
					FMs.Seek(0, SeekOrigin.Begin);
					APlayer_Data.Score = FBr.ReadInt32();
					APlayer_Data.Life = FBr.ReadSingle();
					APlayer_Data.Flag = 0;
					Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.StartGame);
				}				
				break;
			// The first Car_Move for an id spawns a non-controlled Player-mode car at the pose in
			// the payload. Every payload, including that first one, is then queued for the car to
			// consume.
			case TGame_Client.TGameCmd.Car_Move: 
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					ACar = Get_UserCar(_id);
					if(ACar == null) {
						ACar = New_UserCar(_id, APlayer_Data.Car_Type);
						FMs.SetLength(0);
						FMs.Write(_bytes, 0, _bytes.Length);
						FMs.Seek(0, SeekOrigin.Begin);
						ACar.Control_Flag = false;
						ACar.MaxSpeed = TGame_Ini.Instance.Get_Car_MaxSpeed(APlayer_Data.Car_Type);
						ACar.transform.position = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
						ACar.transform.rotation = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
						ACar.Mode = TUserCar.TMode.Player;
						ACar.Show();
					}
					ACar.Data_Queue.Enqueue(_bytes);
				}
				break;
			case TGame_Client.TGameCmd.Update_Score: 
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					FMs.SetLength(0);
					FMs.Write(_bytes, 0, _bytes.Length);
					FMs.Seek(0, SeekOrigin.Begin);
					APlayer_Data.Score		= FBr.ReadInt32(); 
					APlayer_Data.Add_Score	= FBr.ReadInt32(); 
					Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.Update_Score);
				}
				break;
			case TGame_Client.TGameCmd.Update_Life: 
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					FMs.SetLength(0);
					FMs.Write(_bytes, 0, _bytes.Length);
					FMs.Seek(0, SeekOrigin.Begin);
					// Add_Life holds the change scaled by 1000: life going from 0.8 to 0.6 gives
					// -200, shown as "Life -200".
					var prevLife    = APlayer_Data.Life;
					APlayer_Data.Life       = FBr.ReadSingle(); 
					APlayer_Data.Add_Life   = (Int32)((APlayer_Data.Life - prevLife) * 1000f);
					Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.Add_Life);

                    var ARC = Get_UserCar(APlayer_Data.User_Data.Id);
					if(ARC) ARC.Show_Damage_FX(APlayer_Data);
				}
				break;
			// Pushes the owner car and costs life interpolated between -0.1 and -1 by speed/200,
			// then plays a random explosion. The sender id is kept for out-of-life credit.
			case TGame_Client.TGameCmd.Car_Collider:
				if(FOwner_Car != null) {
					FMs.SetLength(0);
					FMs.Write(_bytes, 0, _bytes.Length);
					FMs.Seek(0, SeekOrigin.Begin);
					FCar_Collider_UId = FBr.ReadInt32();
					Vector3 ANormal = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
					Single AMass = FBr.ReadSingle();
					Single ASpeed  = FBr.ReadSingle();
					
					FOwner_Car.AddForce(ANormal, AMass, ASpeed);
					
					Add_Life(Mathfx.easeInQuart(-0.1f, -1, ASpeed / 200.0f));

                    Play_Explosions_AudioClip();
				}
				break;
			case TGame_Client.TGameCmd.Car_FallInToWater: 
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					APlayer_Data.Flag = 0;
					APlayer_Data.GameOver = 1;
                    // The splash appears at the payload position and lasts 1 s. The car is hidden
                    // after the same 1 s delay.
                    var ws  = Instantiate(Water_Waveboon_Pefab);
                    ws.transform.SetParent(gameObject.transform);
                    ws.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);

                    FMs.SetLength(0);
                    FMs.Write(_bytes, 0, _bytes.Length);
                    FMs.Seek(0, SeekOrigin.Begin);
                    ws.transform.position = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
                    Destroy(ws, 1.0f);

                    LeanTween.delayedCall(1.0f, () => {
						Delete_UserCar(_id);
					});
                    Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.FallInToWater);
				}
				break;
			case TGame_Client.TGameCmd.Car_OutOfGas: 
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					APlayer_Data.Flag = 0;
					APlayer_Data.GameOver = 1;
					ACar = Get_UserCar(_id);
					if(ACar != null) {
						ACar.IsGameOver        = true;
						ACar.Display_Info_Flag = TUserCar.TDisplay_Info.Display_OutOfGas;
					}
					Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.OutOfGas);
				}
				break;
			case TGame_Client.TGameCmd.Car_Winner: 
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					APlayer_Data.Flag = 0;
					APlayer_Data.GameOver = 1;
					ACar = Get_UserCar(_id);
					if(ACar != null) {
						ACar.IsGameOver        = true;
						ACar.Display_Info_Flag = TUserCar.TDisplay_Info.Display_Winner;
					}
					Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.Winner);
				}
				break;
			// The stream is filled before the lookup because the credited id is read inside the
			// branch. When it equals the owner id, the owner gains 10 score.
			case TGame_Client.TGameCmd.Car_OutOfLife: 
				FMs.SetLength(0);
				FMs.Write(_bytes, 0, _bytes.Length);
				FMs.Seek(0, SeekOrigin.Begin);
				APlayer_Data = TGame_Client.Instance.Get_Player_Data(_id);
				if(APlayer_Data != null) {
					APlayer_Data.Flag = 0;
					APlayer_Data.GameOver = 1;
					if(TUsers.Instance.Owner.Id == FBr.ReadInt32()) Add_Score(10);
					ACar = Get_UserCar(_id);
					if(ACar != null) {
						ACar.IsGameOver        = true;
						ACar.Display_Info_Flag = TUserCar.TDisplay_Info.Display_OutOfLife;
						ACar.Show_Damage_FX(APlayer_Data);
						ACar.Show_Explosion_FX();
					}
					Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.OutOfLife);
				}
				break;
			// An unknown rocket name creates the rocket at the pose at the start of the payload.
			// The payload is then queued either way.
			case TGame_Client.TGameCmd.Rock_Move:
				TRocket_Item ARocket_Item = TRocket_Item_Group.Instance.Get_Rocket_Item(_name_id);
				if(ARocket_Item == null) {
					FMs.SetLength(0);
					FMs.Write(_bytes, 0, _bytes.Length);
					FMs.Seek(0, SeekOrigin.Begin);
					Vector3 	ARock_Point		= new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
					Quaternion 	ARock_Rotation	= new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
					ARocket_Item = TRocket_Item_Group.Instance.Add(_name_id, ARock_Point, ARock_Rotation);
				}
				ARocket_Item.Data_Queue.Enqueue(_bytes);
				break;
			case TGame_Client.TGameCmd.Rock_Disappear: 
				ARocket_Item = TRocket_Item_Group.Instance.Get_Rocket_Item(_name_id);
                if(ARocket_Item != null) {
					FMs.SetLength(0);
					FMs.Write(_bytes, 0, _bytes.Length);
					FMs.Seek(0, SeekOrigin.Begin);
					// 1 shows the damage effect and 2 the rocket effect. Other values do nothing.
					Int32 AWho = FBr.ReadInt32();
					if(AWho == 1) ARocket_Item.Display_Damage_FX();
					if(AWho == 2) ARocket_Item.Display_Rocket_FX();
                }
                break;
		}
	}

    /// <summary>
    /// Keeps Walk_Tick, a smoothed clock that follows the server Time_Tick. When Time_Tick changes,
    /// FTime_Tick1 jumps to it; between changes it advances by real time. Walk_Tick closes half the
    /// gap each step while behind (9 with target 10 becomes 9.5) and otherwise moves at half real
    /// speed. Zero counts as unset for FEsc_Time and Walk_Tick.
    /// </summary>
    private void FixedUpdate() {
		if(FTime_Tick0 != TGame_Client.Instance.Time_Tick) {
			FTime_Tick0		= TGame_Client.Instance.Time_Tick;
			// Gap between the new server tick and the locally extended clock just before the jump.
			FAdject_Time	= FTime_Tick0 - FTime_Tick1;
            FTime_Tick1		= FTime_Tick0;
        }
        if(FEsc_Time == 0) FEsc_Time = Time.realtimeSinceStartup;
        if(Walk_Tick == 0) Walk_Tick = FTime_Tick1;
        Single AEsc = Time.realtimeSinceStartup - FEsc_Time;
        FTime_Tick1 += AEsc;
        FEsc_Time = Time.realtimeSinceStartup;
		if(Walk_Tick < FTime_Tick1)
			Walk_Tick = Mathf.Lerp(Walk_Tick, FTime_Tick1, 0.5f);
		else
			Walk_Tick += AEsc / 2.0f;
    }
	[HideInInspector] public Single Walk_Tick;
	private Single FEsc_Time, FAdject_Time;
	/// <summary>
	/// Time left on the 0.1 s blink that hides OilBar_Image0 after a low-energy beep.
	/// </summary>
	private Single FOilBar_Image0_Time;
	
	void Update () {
        // Escape opens the exit/retry prompt only when no other window is showing, and ends this
        // frame's update in every case.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            if(!TMessage_Window.Is_Active && !TShop_Window.Is_Active && !TRetry_Game_Window.Is_Active && !TOptions_Window.Is_Active) Retry_Button.onClick.Invoke();
			return;
		}
		// The countdown is clamped at 0 because the next check needs an exact zero.
		if(FNext_Delay > 0) {
			FNext_Delay -= Time.deltaTime;
			if(FNext_Delay < 0) FNext_Delay = 0;
		}
		// The pending state is cleared before its case runs, so each queued state runs once. A
		// case that calls Next queues the following step for a later frame.
		if(FNext_Delay == 0 && FNext_GameState != TGameState.None) {
			FGameState = FNext_GameState;
			FNext_GameState = TGameState.None;
			switch(FGameState) {
				case TGameState.Ret_Connected: 
                    TClient.Instance.Req_Login();
					break;
				// Removes the owner car, closes all windows, and offers Reconnect (queues
				// Req_Connect_Server) or Exit.
				case TGameState.Ret_Discounted: 
					if(FOwner_Car != null) Delete_UserCar(0);
					TShop_Window.Off();
					TOptions_Window.Off();
					TMessage_Window.Off();
					TRetry_Game_Window.Off();
                    TMessage_Window.Instance.Show("The connection is broken and the game is left.", "Reconnect", () => {
                        Next(TGameState.Req_Connect_Server);
                    }, "Exit", () => {
                        TFader_Image.Instance.FaderIn(0.25f, "ExitGame");
                    });
					break;
				case TGameState.Req_Connect_Server: 
                    // 0 shows the busy window and waits for the Ret_Connected event. 1 skips the
                    // login step and goes straight to room entry. -1 queues
                    // Ret_Connect_Server_Err.
                    switch(TClient.Instance.Connect_Srevr()) {
                        case 0:
                            TBusy_Window.Instance.Show();
                            break;
                        case 1:
                            Next(TGameState.Ret_Login);
                            break;
                        case -1:
                            Next(TGameState.Ret_Connect_Server_Err);
                            break;
                    }
                    break;
				case TGameState.Ret_Login: 
					Next(TGameState.Req_Enter_Room);
					break;
				case TGameState.Req_Enter_Room: 
					TGame_Client.Instance.Req_Enter_Room(Area_Id, Room_Id);
					break;
				// Builds the player list, then starts the first round.
				case TGameState.Ret_Enter_Room: 
					Update_Player_State();
					Next(TGameState.Req_Start);
					break;
				case TGameState.Ret_Enter_Room_Error1: 
					TMessage_Window.Instance.Show("Can not find room...", "Exit", () => {
						TFader_Image.Instance.FaderIn(0.5f, "Title");
					});
					break;
				case TGameState.Ret_Enter_Room_Error2: 
					TMessage_Window.Instance.Show("The connection is full...", "Exit", () => {
						TFader_Image.Instance.FaderIn(0.5f, "Title");
					});
					break;
				// Starts or restarts a round. It replaces the owner car at a random start point,
				// picks the camera distance and height by car type (1: 12/8, 2: 16/10, other:
				// 8/5), resets fuel, life, score and spare oil, and sends Car_StartGame. If there
				// is no owner player data, no car is made, but the HUD counters still refresh.
				case TGameState.Req_Start: 
                    TBusy_Window.Instance.Hide();
						TFader_Image.Instance.FaderOut(0.5f);
						if(FOwner_Car != null) {
							Delete_UserCar(FOwner_Car.Id);
							FOwner_Car = null;
						}
						TGame_Client.TPlayer_Data APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
						FFall_InTo_Water_Flag	= false;
						if(APlayer_Data != null) {
							PlaySound(Start_Engine_AudioClip);

							FOwner_Car = New_UserCar(APlayer_Data.User_Data.Id, APlayer_Data.Car_Type);
							FOwner_Car.Control_Flag = true;
							FOwner_Car.Mode = TUserCar.TMode.Owner;
							Transform AStartPos = TStart_Point_Group.Instance.Get_Rand_Transform();
							FOwner_Car.MaxSpeed = TGame_Ini.Instance.Get_Car_MaxSpeed(APlayer_Data.Car_Type);
							FOwner_Car.transform.position = AStartPos.position;
							FOwner_Car.transform.rotation = AStartPos.rotation;
                            FOwner_Car.Show();
							TSmoothFollow.Instance.target = FOwner_Car.transform;
							switch(TGame_Ini.Instance.Get_Car_Camera(APlayer_Data.Car_Type)) {
							case 1:{
								TSmoothFollow.Instance.distance = 12;
								TSmoothFollow.Instance.height = 8;
								} break;
							case 2:{
								TSmoothFollow.Instance.distance = 16;
								TSmoothFollow.Instance.height = 10;
								}break;
							default:{
								TSmoothFollow.Instance.distance = 8;
								TSmoothFollow.Instance.height = 5;
								} break;
							}
							if(MiniMap_Flag)
								TMiniMap.Instance.Show(FOwner_Car.gameObject);
							else
								MiniMap_Button.gameObject.SetActive(true);
							// Pulls the car's fuel factor toward 1 by seven eighths: 0.6 becomes
							// 0.95 and 1.8 becomes 1.1.
							FFuel_Consumption_Value		= TGame_Ini.Instance.Get_Car_Fuel(APlayer_Data.Car_Type);
							if(FFuel_Consumption_Value < 1)
								FFuel_Consumption_Value = 1.0f - (1.0f - FFuel_Consumption_Value) * 0.125f;
							else
								FFuel_Consumption_Value = 1.0f + (FFuel_Consumption_Value - 1.0f) * 0.125f;
                            // Spare tanks are the owned plus the free oil, from 0 to 5.
                            Oil = Mathf.Clamp(TClient.Instance.Oil + Free_Oil, 0, 5);
                            FFuel_Value					= 1.0f;
							OilBar_Image0.gameObject.SetActive(true);
							OilBar_Image.fillAmount		= 1.0f;
							OwnerScore_Text.text = "0";
							FOwnerScore0 = APlayer_Data.Score;
							FOwnerScore1 = APlayer_Data.Score;
							FLife_Value					= 1.0f;
							APlayer_Data.Flag           = 0;
							APlayer_Data.Life			= FLife_Value;
							Update_Player_State(null, TGame_Client.TPlayerState.StartGame);
							// Writes score then life, the layout the Car_StartGame case in
							// OnProc_GameCmd reads.
							FMs.SetLength(0);
							FBw.Write(APlayer_Data.Score);
							FBw.Write(APlayer_Data.Life);
							TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_StartGame, 0, String.Empty, FMs.ToArray());
                            // Shows the flag when the client reports a positive
                            // Disappear_Flag_Time, and hides the plane otherwise.
                            if(TGame_Client.Instance.Disappear_Flag_Time > 0) TFlag_Plane.Instance.New_Flag();
                            else TFlag_Plane.Instance.Show_Out();
							
							PlaySound(Get_Ready_AudioClip);
                            TInfo_Text.Instance.Show("Get Ready!!!");
                            Update_Owner_Flag_Image();
						}
						Update_Oil_Image();
						Update_Mines_Text();
						Update_Rocket_Text();
						Update_Splotch_Text();
                        RadarArrows.Instance.Show();
                        FCoin_Num = TClient.Instance.Coin;
                        Coin_Text.text = string.Format("x{0}", FCoin_Num);
                        Player_OnLine_Text.text = string.Format("{0} Player OnLine..", TGame_Client.Instance.Get_Player_Count());
                        Builder_Sky();
					break;
				// Sends a point 2 units above the car so other clients place their splash where
				// this one appears. The retry window follows after 1 s.
				case TGameState.Req_Car_FallIntoWater: 
                    Display_Fall_InTo_Water_FX();
                    TInfo_Text.Instance.Show("Game Over!!!");
					Instance.PlaySound(GameOver_AudioClip);
					
					FOwner_Car.Control_Flag	= false;
					Vector3 AAdd_Point = FOwner_Car.transform.position + new Vector3(0, 2, 0);
					
					FMs.SetLength(0);
					FBw.Write(AAdd_Point.x);
					FBw.Write(AAdd_Point.y);
					FBw.Write(AAdd_Point.z);
					TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_FallInToWater, 0, String.Empty, FMs.ToArray());
					
					Update_Player_State(null, TGame_Client.TPlayerState.FallInToWater);
					APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
					
					FWinner_Flag = false;
					FRetry_Game_Info = "Fall InTo Water!!!";
					Next(TGameState.Req_Retry_Game_Window, 1.0f);
					break;
				case TGameState.Req_Car_OutOfGas:
                    TInfo_Text.Instance.Show("Game Over!!!");
					Instance.PlaySound(GameOver_AudioClip);
					
					APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
					FOwner_Car.Display_Info_Flag = TUserCar.TDisplay_Info.Display_OutOfGas;
					// No payload is needed. The retry window follows after 5 s.
					TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_OutOfGas, 0, String.Empty, null);
					FWinner_Flag	 = false;
					FRetry_Game_Info = "Out Of Gas!!!";
					Next(TGameState.Req_Retry_Game_Window, 5.0f);
					break;
				case TGameState.Req_Car_OutOfLife: 
                    TInfo_Text.Instance.Show("Game Over!!!");
					Instance.PlaySound(GameOver_AudioClip);
					
					APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
					FOwner_Car.Display_Info_Flag = TUserCar.TDisplay_Info.Display_OutOfLife;
					// Sends the id of the last car that hit the owner, so that player's client
					// awards the kill score.
					FMs.SetLength(0);
					FBw.Write(FCar_Collider_UId);
					TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_OutOfLife, 0, String.Empty, FMs.ToArray());
					FOwner_Car.Show_Explosion_FX();
					PlaySound(Damage_Music_AudioClip);
					FWinner_Flag = false;
					FRetry_Game_Info = "Car is Damaged!!!";
					Next(TGameState.Req_Retry_Game_Window, 5.0f);
					break;
				// Acts only while the owner car exists. The retry window opens 5 s later in winner
				// mode.
				case TGameState.Req_Car_Winner: 
					if(FOwner_Car != null) {
                        FOwner_Car.Display_Info_Flag = TUserCar.TDisplay_Info.Display_Winner;
						TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_Winner, 0, String.Empty, null);
						FWinner_Flag = true;
						FRetry_Game_Info = "Mission Complete!!!";
                        Next(TGameState.Req_Retry_Game_Window, 5.0f);
						Debug.Log("1234");
					}
					break;
				case TGameState.Req_Retry_Game_Window: 
					// Argument 0 resolves to the owner id in Delete_UserCar.
					if(FOwner_Car != null) Delete_UserCar(0);
					// While another window is open, this requeues itself with no delay and so
					// checks again every frame until they close.
					if(TOptions_Window.Is_Active || TShop_Window.Is_Active || TMessage_Window.Is_Active) {
						Next(TGameState.Req_Retry_Game_Window);
					} else {
						TFlag_Plane.Instance.Hide();
						// Three callbacks, in order: fade to Title, open the shop and restart when
						// it closes, or restart at once.
						TRetry_Game_Window.Instance.Show(FWinner_Flag, FRetry_Game_Info, () => {
							TFader_Image.Instance.FaderIn(0.5f, "Title");
						}, () => {
							TShop_Window.Instance.Show(() => {
								Next(TGameState.Req_Start);
							});
						}, () => {
							Next(TGameState.Req_Start);
						});
					}
					break;
			}
		}
        
		// Fuel, engine volume and the HUD bars update only while an owner car exists and the
		// client is connected.
		if(FOwner_Car 
            != null 
            && TClient.Instance.IsConnected()
            ) {
			Single AFuelCons;
            // Burn rises from 0.05 to 0.3 as speed goes from 0 to 30% of max, then falls to 0.1 at
            // full speed.
            Single AVal = FOwner_Car.CurrentSpeed / FOwner_Car.MaxSpeed;
			if(AVal < 0.3f)
				AFuelCons = Mathfx.Lerp(0.05f, 0.3f, AVal / 0.3f);
			else
				AFuelCons = Mathfx.Lerp(0.3f, 0.1f, (AVal - 0.3f) / 0.7f);
			// Burn is applied per frame and not scaled by deltaTime. With burn 0.3 and factor 1,
			// each frame takes 0.00075, so a full tank lasts about 1333 frames.
			FFuel_Value -= AFuelCons * 0.0025f * FFuel_Consumption_Value;
			if(FFuel_Value <= 0) FFuel_Value = 0;
			OilBar_Image.fillAmount = Mathf.Lerp(OilBar_Image.fillAmount, FFuel_Value, Time.deltaTime * 5.0f);
			
			// Volume stays 1 until the bar is at 0.005 or below, then scales by 200: a bar of
			// 0.0025 gives volume 0.5.
			AVal = 1.0f;
			if(OilBar_Image.fillAmount <= 0.005f) {
				AVal = OilBar_Image.fillAmount * 200.0f;
				if(AVal >= 1.0f) AVal = 1.0f;
			}
			if(FOwner_Car.Volum != AVal)
				FOwner_Car.Volum = AVal;

			// Beeps only when no spare tank is left and the bar is under 0.3. The gap grows from 3
			// s to 5 s with the fill: at 0.15 the next beep comes in 4 s.
			if(Oil == 0 && OilBar_Image.fillAmount < 0.3f && FOwner_Car.Control_Flag) {
				FEnergy_Low_Time -= Time.deltaTime;
				if(FEnergy_Low_Time <= 0) {
					FEnergy_Low_Time = Mathf.Lerp(3, 5, OilBar_Image.fillAmount / 0.3f);
					PlaySound(Energy_Low_AudioClip);
					FOilBar_Image0_Time = 0.1f;
					OilBar_Image0.gameObject.SetActive(false);
				}
			}
			// Brings the hidden bar image back once its 0.1 s blink has run out.
			if(!OilBar_Image0.gameObject.activeSelf) {
				FOilBar_Image0_Time -= Time.deltaTime;
				if(FOilBar_Image0_Time <= 0) {
					FOilBar_Image0_Time = 0.0f;
					OilBar_Image0.gameObject.SetActive(true);
				}
			}
			
			// An empty bar uses a spare tank and refills. With no spare left, control stops and
			// the out-of-gas state is queued. The Control_Flag check keeps this from firing twice.
			if(OilBar_Image.fillAmount < 0.001f && FOwner_Car.Control_Flag) {
				if(Oil > 0) {
					Oil--;
					FFuel_Value = 1.0f;
					PlaySound(Add_Oil_AudioClip);
					Update_Oil_Image();
					FEnergy_Low_Time = 1;
				} else {
					FOwner_Car.Control_Flag	= false;
					PlaySound(Car_Breaking_AudioClip);
					Next(TGameState.Req_Car_OutOfGas);
				}
			}
			
			// The displayed score is rounded up while it eases, so from 5 toward 6 it shows 6
			// after the first frame.
			FOwnerScore0 = Mathf.Lerp(FOwnerScore0, FOwnerScore1, Time.deltaTime * 10.0f);
			OwnerScore_Text.text = String.Format("{0}", Mathf.CeilToInt(FOwnerScore0));
			Speed_Text.text		 = String.Format("{0} MPH", Mathf.RoundToInt(FOwner_Car.CurrentSpeed));
			
			// The round ends when the eased bar, not FLife_Value, drops below 0.001, so game over
			// trails the life reaching 0 by a few frames.
			LifeBar_Image.fillAmount = Mathf.Lerp(LifeBar_Image.fillAmount, FLife_Value, Time.deltaTime * 5.0f);
			if(LifeBar_Image.fillAmount < 0.001f && FOwner_Car.Control_Flag) {
				FOwner_Car.Control_Flag	= false;
				Next(TGameState.Req_Car_OutOfLife);
			}
		}
    }
	
	/// <summary>
	/// These handlers do nothing while no owner car exists. Retreat sets the accelerator to -1, and
	/// releasing either pedal sets 0.
	/// </summary>
	public void OnPointDown_Left_Button() {
		if(FOwner_Car != null) FOwner_Car.SteeringWheel_Left = true;
    }
    public void OnPointUp_Left_Button() {
        if(FOwner_Car != null) FOwner_Car.SteeringWheel_Left = false;
    }
    public void OnPointDown_Right_Button() {
        if(FOwner_Car != null) FOwner_Car.SteeringWheel_Right = true;
    }
	public void OnPointUp_Right_Button() {
        if(FOwner_Car != null) FOwner_Car.SteeringWheel_Right = false;
    }
	public void OnPointDown_Brake_Button() {
        if(FOwner_Car != null) FOwner_Car.Handbrake = 1.0f;
    }
    public void OnPointUp_Brake_Button() {
        if(FOwner_Car != null) FOwner_Car.Handbrake = 0.0f;
    }
	public void OnPointDown_Front_Button() {
        if(FOwner_Car != null) FOwner_Car.Accelerator =  1.0f;
    }
	public void OnPointUp_Front_Button() {
        if(FOwner_Car != null) FOwner_Car.Accelerator =  0.0f;
    }
	public void OnPointDown_Retreat_Button() {
        if(FOwner_Car != null) FOwner_Car.Accelerator = -1.0f;
    }
	public void OnPointUp_Retreat_Button() {
        if(FOwner_Car != null) FOwner_Car.Accelerator =  0.0f;
    }

    /// <summary>
    /// Places a splash 2 units above the owner car and destroys it after 1 s.
    /// </summary>
    public void Display_Fall_InTo_Water_FX() {
        var ws  = Instantiate(Water_Waveboon_Pefab);
        ws.transform.SetParent(gameObject.transform);
        ws.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
        ws.transform.position = FOwner_Car.transform.position + new Vector3(0, 2, 0);
        Destroy(ws, 1.0f);
    }

    /// <summary>
    /// Ignored during a fall already in progress and when life is exactly 0. Otherwise control
    /// stops and the fall state is queued.
    /// </summary>
    public void OnFall_InTo_Water() {
        if(FFall_InTo_Water_Flag || FLife_Value == 0) return;
        FOwner_Car.Control_Flag = false;
        FFall_InTo_Water_Flag = true;
        Next(TGameState.Req_Car_FallIntoWater);
    }
    
    public List<TUserCar> UserCar_List {
        get {
            return FUserCar_List;
        }
    }

    /// <summary>
    /// Returns the first active car with this id, and with this type too when _cartype is 0 or
    /// more. Inactive pooled cars are never returned.
    /// </summary>
    TUserCar Get_UserCar(Int32 _id, Int32 _cartype = -1) {
		TUserCar AChild_Car = null;
		for(Int32 i = 0; i < FUserCar_List.Count; i++) {
			AChild_Car = FUserCar_List[i];
			if(_cartype >= 0) {
				if(AChild_Car.Id == _id && AChild_Car.gameObject.activeSelf && AChild_Car.Car_Type == _cartype)
					return AChild_Car;
			} else {
				if(AChild_Car.Id == _id && AChild_Car.gameObject.activeSelf)
					return AChild_Car;
			}
		}
        return null;
    }

    /// <summary>
    /// Reuses an active car with the same id and type first, then any inactive car of that type,
    /// and only then makes a new one. A missing prefab Cars/Player_Car{type} falls back to type 0:
    /// type 7 with no prefab loads Player_Car0 and the car gets Car_Type 0. The car is reset to
    /// (0,1,0), made controllable and given the id, and callers then set the real pose and mode.
    /// </summary>
    TUserCar New_UserCar(Int32 _id, Int32 _cartype) {
		TUserCar AChild_Car = Get_UserCar(_id, _cartype);
		if(AChild_Car != null) return AChild_Car;
        TUserCar AUserCar = null;
        for(Int32 i = 0; i < FUserCar_List.Count; i++) {
			AChild_Car = FUserCar_List[i];
			if(!AChild_Car.gameObject.activeSelf && AChild_Car.Car_Type == _cartype) 
				break;
			else
				AChild_Car = null;
		}
		if(AChild_Car == null) {
			AUserCar = null;
			// The loop runs at most twice: once for the requested type and once for type 0.
			while(!FUserCar_Dict.TryGetValue(_cartype, out AUserCar)) {
				AUserCar = Resources.Load<TUserCar>(string.Format("Cars/Player_Car{0}", _cartype));
				if(AUserCar != null) FUserCar_Dict.Add(_cartype, AUserCar);
				if(AUserCar != null || _cartype == 0) break;
				_cartype = 0;
			}
			AChild_Car = Instantiate(AUserCar);
			AChild_Car.Car_Type = _cartype;
            AChild_Car.name = "User_Car";
			FUserCar_List.Add(AChild_Car);
		}
		AChild_Car.gameObject.SetActive(true);
		AChild_Car.transform.SetParent(gameObject.transform);
		AChild_Car.GetComponent<Rigidbody>().velocity				= Vector3.zero;
		AChild_Car.transform.position								= new Vector3(0, 1.0f, 0);
		AChild_Car.transform.rotation								= Quaternion.Euler(0, 0, 0);
		AChild_Car.Control_Flag										= true;
		AChild_Car.Id												= _id;
		AChild_Car.Reset();
		return AChild_Car;
    }

    /// <summary>
    /// Id 0 means the owner. Only the first active match is hidden, and it stays in the pool for
    /// reuse. FOwner_Car is cleared when it is the car removed.
    /// </summary>
    private void Delete_UserCar(Int32 _id) {
		if(_id == 0) _id = TUsers.Instance.Owner.Id;
		TUserCar AUserCar = null;
		for(Int32 i = 0; i < FUserCar_List.Count; i++) {
			AUserCar = FUserCar_List[i];
			if(AUserCar.Id == _id && AUserCar.gameObject.activeSelf) {
				AUserCar.Hide();
				if(FOwner_Car == AUserCar) FOwner_Car = null;
                break;
            }
        }
    }
    
	/// <summary>
	/// Below the spare-tank cap (owned plus free, at most 5) the pickup adds a tank. At the cap it
	/// refills the current tank instead.
	/// </summary>
	public void Get_Oil_Point(TOil_Point _p) {
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        Int32 AOilMax = Mathf.Clamp(Free_Oil + TClient.Instance.Oil, 0, 5);
		if(Oil < AOilMax) {
			Oil++;
            Update_Oil_Image();
            PlaySound(Trigger_Oil_AudioClip);
        } else {
			FFuel_Value = 1.0f;
            PlaySound(Add_Oil_AudioClip);
        }
	}

    /// <summary>
    /// Each pickup is hidden locally at once and then requested from the server. Ret_Get_Item
    /// refreshes the counters when the result comes back.
    /// </summary>
    public void Get_Coin_Point(TCoin_Point _p) {
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        PlaySound(Trigger_Coin_AudioClip);
    }

    public void Get_Rocket_Point(TRocket_Point _p) {
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        PlaySound(Trigger_Rocket_Point_AudioClip);
    }

    public void Get_Splotch_Point(TSplotch_Point _p) {
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        PlaySound(Trigger_Splotch_Point_AudioClip);
    }

    public void Get_Mine_Point(TMine_Point _p) {
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        PlaySound(Trigger_Mine_Point_AudioClip);
    }

    /// <summary>
    /// Life is clamped in Add_Life, so this pickup always restores full life.
    /// </summary>
    public void Get_Life_Point(TLife_Point _p) {
        _p.Hide();
		Add_Life(1.0f);
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        PlaySound(Trigger_Life_AudioClip);
    }

    /// <summary>
    /// Enemy hits give 1 score and 0.1 fuel, with fuel capped at a full tank.
    /// </summary>
    public void Get_Enemy_Point(TEnemy_Point _p) {
        Display_Blood_FX(_p.transform);
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        Add_Score(1);
        FFuel_Value += 0.1f;
        FFuel_Value = Mathf.Clamp01(FFuel_Value);
        Play_Hits_AudioClip();
        Show_Add_Score(1, _p.transform.position);
    }

    public void Get_Flag_Point(TFlag_Point _p) {
        _p.Hide();
        TGame_Client.Instance.Req_Get_Item(_p.Id);
        PlaySound(Trigger_Flag_Point_AudioClip);
    }
    
    /// <summary>
    /// _action is true when the owner drove onto the mine: the car is thrown and loses 1 life,
    /// which is all of it. Rocket hits pass false and only remove the mine.
    /// </summary>
    public void Trigger_Mine_Item(TMine_Item _item, Boolean _action) {
		_item.Hide();
		PlaySound(Trigger_Mine_AudioClip);
		if(_action) {
			FOwner_Car.Trigger_Mine(_item.transform.position);
			Add_Life(-1.0f);
		}
		TGame_Client.Instance.Req_Del_Mine(_item.name);
    }

    /// <summary>
    /// With _action true the owner car gets the splotch effect. In every case the item is removed
    /// and the deletion is sent by name.
    /// </summary>
    public void Trigger_Splotch_Item(TSplotch_Item _item, Boolean _action) {
		_item.Hide();
		PlaySound(Trigger_Splotch_AudioClip);
		if(_action) {
			FOwner_Car.Add_Splotch(_item.transform.position);
		}
		TGame_Client.Instance.Req_Del_Splotch(_item.name);
    }
    
	/// <summary>
	/// Adds to the target score and sends the new total with the amount added, then shows the
	/// change in the player list. The on-screen number eases to the new total in Update.
	/// </summary>
	public void Add_Score(Int32 _add_score) {
        TGame_Client.TPlayer_Data APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
        FOwnerScore1 += _add_score;
		FMs.SetLength(0);
		FBw.Write((Int32)FOwnerScore1);
		FBw.Write(_add_score);
		TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Update_Score, 0, String.Empty, FMs.ToArray());
		APlayer_Data.Score = Mathf.CeilToInt(FOwnerScore1);
		APlayer_Data.Add_Score = _add_score;
		Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.Update_Score);
		Debug.Log(FOwnerScore1);
	}
    
	/// <summary>
	/// The owner id goes first so the hit car records who struck it. The layout matches the
	/// Car_Collider decode.
	/// </summary>
	public void Req_Car_Collider(Int32 _who_id, Vector3 _add_force, float _mass, Single _speed) {
		FMs.SetLength(0);
		FBw.Write(TUsers.Instance.Owner.Id);
		FBw.Write(_add_force.x);
		FBw.Write(_add_force.y);
		FBw.Write(_add_force.z);
		FBw.Write(_mass);
		FBw.Write(_speed);
		TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_Collider, _who_id, String.Empty, FMs.ToArray());
	}

	/// <summary>
	/// Negative changes are dropped during a fall. Otherwise they shake the camera, flash red and
	/// jitter the HUD by up to 30 pixels for 0.4 s before recentering. Life is clamped to 0..1,
	/// sent, and shown as the change times 1000: -0.25 shows "Life -250".
	/// </summary>
	public void Add_Life(Single _add_life) {
        if(_add_life < 0.0f) {
			if(FFall_InTo_Water_Flag) return;
            TSmoothFollow.Instance.Shake_Camera(0.4f);
            TFader_Image.Instance.Shake_Red(0.2f);
			LeanTween.value(0.0f, 1.0f, 0.4f)
					 .setOnUpdate((Single _f) => {
                         Content_Group.anchoredPosition = new Vector2(UnityEngine.Random.Range(-30, 30)
                                                                    , UnityEngine.Random.Range(-30, 30));
                     })
                     .setOnComplete(() => {
                         Content_Group.anchoredPosition = Vector2.zero;
                     });
		}
		FLife_Value += _add_life;
		FLife_Value = Mathf.Clamp01(FLife_Value);
		FMs.SetLength(0);
		FBw.Write(FLife_Value);
		TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Update_Life, 0, String.Empty, FMs.ToArray());
		
		TGame_Client.TPlayer_Data APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
		APlayer_Data.Add_Life = (Int32)(_add_life * 1000.0f);
		APlayer_Data.Life = FLife_Value;
		Update_Player_State(APlayer_Data, TGame_Client.TPlayerState.Add_Life);

		FOwner_Car.Show_Damage_FX(APlayer_Data);
    }

    /// <summary>
    /// Rebuilds the player list from the room array, skipping empty seats.
    /// </summary>
    public void Update_Player_State() {
        TPlayer_State_Scroller.Instance.Data_List.Clear();

        foreach(var lPlayer_Data in TGame_Client.Instance.Room_Player_ary) if(lPlayer_Data != null) TPlayer_State_Scroller.Instance.Data_List.Add(lPlayer_Data);
        TPlayer_State_Scroller.Instance.ReloadData();
    }
    
    /// <summary>
    /// Lights one slot per flag held: with Flag 3, slots 0 to 2 are white and 3 to 4 dark grey.
    /// </summary>
    public void Update_Owner_Flag_Image() {
		TGame_Client.TPlayer_Data APlayer_Data = TGame_Client.Instance.Get_Player_Data(0);
        Debug.Log(APlayer_Data.User_Data.Id);
        if(APlayer_Data != null) {
            Debug.Log(APlayer_Data.Flag);
            for (Int32 i = 0; i < 5; i++) {
                Owner_Flag_Image_ary[i].color = i < APlayer_Data.Flag ? Color.white : new Color(0.2f, 0.2f, 0.2f);
            }
        }
	}

	/// <summary>
	/// A null _player means the owner. Room players missing from the list are added with their
	/// score as text, then _player moves to the top with a 3-second display time and a state text.
	/// The four game-over states also set life 0 and GameOver 1.
	/// </summary>
	public void Update_Player_State(TGame_Client.TPlayer_Data _player, TGame_Client.TPlayerState _state) {
        if(_player == null) _player = TGame_Client.Instance.Get_Player_Data(TUsers.Instance.Owner.Id);
        foreach(var lPlayer_Data in TGame_Client.Instance.Room_Player_ary) {
            if(lPlayer_Data == null) continue;
            if(TPlayer_State_Scroller.Instance.Data_List.IndexOf(lPlayer_Data) < 0) {
                lPlayer_Data.Display_Time = 0;
                lPlayer_Data.State = string.Format("{0}", lPlayer_Data.Score);
                TPlayer_State_Scroller.Instance.Data_List.Add(lPlayer_Data);
            }
        }
        var AIndx = TPlayer_State_Scroller.Instance.Data_List.IndexOf(_player);
        if(AIndx >= 0) TPlayer_State_Scroller.Instance.Data_List.RemoveAt(AIndx);
        TPlayer_State_Scroller.Instance.Data_List.Insert(0, _player);
		_player.Display_Time = Time.realtimeSinceStartup + 3.0f;
		switch(_state) {
		case TGame_Client.TPlayerState.Update_Score: _player.State = String.Format("Score +{0}", _player.Add_Score); break;
		case TGame_Client.TPlayerState.StartGame: _player.GameOver = 0; _player.State = String.Format("Start Game"); break;
		case TGame_Client.TPlayerState.JoinGame: _player.GameOver = 0; _player.State = String.Format("Join Game!!!"); break;
		case TGame_Client.TPlayerState.LeaveGame: _player.GameOver = 0; _player.State = String.Format("Leave Game!!!"); break;
        case TGame_Client.TPlayerState.OutOfGas: _player.Life = 0; _player.GameOver = 1; _player.State = String.Format("Out Of Gas!!!"); break;
		case TGame_Client.TPlayerState.OutOfLife: _player.Life = 0; _player.GameOver = 1; _player.State = String.Format("Car is Damaged!!!"); break;
		case TGame_Client.TPlayerState.FallInToWater: _player.Life = 0; _player.GameOver = 1; _player.State = String.Format("Fall InTo Water!!!"); break;
		case TGame_Client.TPlayerState.Winner: _player.Life = 0; _player.GameOver = 1; _player.State = String.Format("Mission Complete!!!"); break;
		case TGame_Client.TPlayerState.Add_Life: 
			if(_player.Add_Life >= 0)
				_player.State = String.Format("Life +{0}", _player.Add_Life);
			else
				_player.State = String.Format("Life {0}", _player.Add_Life);
			break;
		case TGame_Client.TPlayerState.Level_Up: _player.State = String.Format("Level Up"); break;
		}
		TPlayer_State_Scroller.Instance.ReloadData();
    }
    
    /// <summary>
    /// Picks a random clip. It does nothing when muted or when the array is empty.
    /// </summary>
    public void Play_Explosions_AudioClip() {
        if(FMute_Flag || Explosions_AudioClip_ary.Length <= 0 ) return;
        PlaySound(Explosions_AudioClip_ary[UnityEngine.Random.Range(0, Explosions_AudioClip_ary.Length)]);
    }

    public void Play_Crashed_AudioClip() {
        if(FMute_Flag || Crashed_AudioClip_ary.Length <= 0) return;
        PlaySound(Crashed_AudioClip_ary[UnityEngine.Random.Range(0, Crashed_AudioClip_ary.Length)]);
    }
    
    public void Play_Hits_AudioClip() {
        if(FMute_Flag || Hits_AudioClip_ary.Length <= 0) return;
        PlaySound(Hits_AudioClip_ary[UnityEngine.Random.Range(0, Hits_AudioClip_ary.Length)]);
    }
    
    /// <summary>
    /// The mute flag gates every PlaySound call here and is passed on to the owner car.
    /// </summary>
    public void Mute_On() {
        FMute_Flag = true;
        if(FOwner_Car != null) FOwner_Car.Mute_On();
    }
    
    public void Mute_Off() {
        FMute_Flag = false;
        if(FOwner_Car != null) FOwner_Car.Mute_Off();
    }

    /// <summary>
    /// Does nothing if the text already shows the current total. Otherwise the number counts from
    /// FCoin_Num to the new total over 1 s while the group pops from 1.5 scale back to 1.
    /// </summary>
    public void Update_User_Coin(Boolean _play_audio) {
        String AFormat = string.Format("x{0}", TClient.Instance.Coin);
        if(Coin_Text.text == AFormat) return;
        if(_play_audio) PlaySound(Update_Coin_AudioClip);
        LeanTween.value(FCoin_Num
                        , TClient.Instance.Coin
                        , 1.0f)
                 .setOnUpdate((Single _v) => {
                        Coin_Text.text = string.Format("x{0}", (Int32)_v);
                 })
                 .setOnComplete(()=> {
                        FCoin_Num = TClient.Instance.Coin;
                        Coin_Text.text = string.Format("x{0}", FCoin_Num);
                 });
		LeanTween.scale(Coin_Group.gameObject, Vector3.one * 1.5f, 0.0f);
		LeanTween.scale(Coin_Group.gameObject, Vector3.one * 1.0f, 1.0f).setEaseOutBack();
        
    }
    
    public TAdd_Score    Add_Score_Prefab;
    private List<TAdd_Score> FAdd_Score_List = new List<TAdd_Score>();
    /// <summary>
    /// Reuses the first inactive score popup, or adds a new one to the pool.
    /// </summary>
    public void Show_Add_Score(Int32 _score, Vector3 _vec, Single _t = 1.0f) {
        TAdd_Score ATAdd_Score = null;
        for(Int32 i = 0; i < FAdd_Score_List.Count; i++) {
            ATAdd_Score = FAdd_Score_List[i];
            if(!ATAdd_Score.gameObject.activeSelf) break;
            ATAdd_Score = null;
        }
        if(ATAdd_Score == null) {
            ATAdd_Score = Instantiate(Add_Score_Prefab);
            ATAdd_Score.transform.SetParent(transform);
            FAdd_Score_List.Add(ATAdd_Score);
        }
        ATAdd_Score.Show(_score, _vec, 1.0f);
    }

    /// <summary>
    /// A rocket reaching a point counts as the owner picking it up. Mines and splotches hit by
    /// rockets are removed without affecting the owner.
    /// </summary>
    public void Rocket_To_Flag(TRocket_Item _rocket, TFlag_Point _flag) {
        Get_Flag_Point(_flag);
    }

    public void Rocket_To_Oil(TRocket_Item _rocket, TOil_Point _oil) {
        Get_Oil_Point(_oil);
    }

    public void Rocket_To_Life(TRocket_Item _rocket, TLife_Point _life) {
        Get_Life_Point(_life);
    }

    public void Rocket_To_Coin(TRocket_Item _rocket, TCoin_Point _coin) {
        Get_Coin_Point(_coin);
    }
    
    public void Rocket_To_Enemy(TRocket_Item _rocket, TEnemy_Point _enemy) {
        Get_Enemy_Point(_enemy);
    }
    
    public void Rocket_To_Splotch(TRocket_Item _rocket, TSplotch_Item _splotch) {
        Trigger_Splotch_Item(_splotch, false);
    }
    
    public void Rocket_To_Mine(TRocket_Item _rocket, TMine_Item _mine) {
        Trigger_Mine_Item(_mine, false);
    }
    
    /// <summary>
    /// Shows one slot per spare tank up to 5. Full slots are yellow when inside the owned count and
    /// green when they come from free oil; used slots are black. With 2 owned, 2 free and Oil 3,
    /// the slots are yellow, yellow, green, black, and the fifth is hidden.
    /// </summary>
    public void Update_Oil_Image() {
        Int32 AOilMax = TClient.Instance.Oil + Free_Oil;
        if(AOilMax > 5) AOilMax = 5;
        for(Int32 i = 0; i < Oil_Image_ary.Length; i++) {
            if(i < AOilMax) {
                if(i < Oil) {
                    if(i < TClient.Instance.Oil)
                        Oil_Image_ary[i].color = Color.yellow;
                    else
                        Oil_Image_ary[i].color = Color.green;
                } else {
                    Oil_Image_ary[i].color = Color.black;
                }
                Oil_Image_ary[i].gameObject.SetActive(true);
            } else {
                Oil_Image_ary[i].gameObject.SetActive(false);
            }
        }
    }

    public GameObject   Water_Waveboon_Pefab;
    public GameObject   Blood_PS_Pefab;
    /// <summary>
    /// Spawns the particle effect at the target's position and destroys it after 1 s.
    /// </summary>
    public void Display_Blood_FX(Transform _p) {
        var ps  = Instantiate(Blood_PS_Pefab);
        ps.transform.SetParent(gameObject.transform);
        ps.transform.position = _p.transform.position;
        Destroy(ps, 1.0f);
    }
    
    MemoryStream                    FMs;
	BinaryWriter                    FBw;
	BinaryReader                    FBr;
	private Boolean FMute_Flag;
    
    public AudioClip    Update_Coin_AudioClip;

    /// <summary>
    /// Every sound in this class goes through here, so muting silences them all.
    /// </summary>
    public void PlaySound(AudioClip _audio) {
		if (!FMute_Flag) 
            THelper.PlaySound(_audio);
    }
}
