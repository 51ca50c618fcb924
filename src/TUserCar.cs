using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pooled car. As Owner it drives from the HUD controls through its Rigidbody velocity and sends
/// its pose (Car_Move) every Record_Time; as Player it replays the poses queued in Data_Queue.
/// Speeds are in MPH, one unit per second being one metre per second.
/// </summary>
public class TUserCar : MonoBehaviour {

	public enum TMode {
		None,
		Player,
		Owner,
	}

	public enum TDisplay_Info {
		None,
		Display_OutOfGas,
		Display_OutOfLife,
		Display_Winner,
	}

	/// <summary>
	/// Seconds between pose messages of the owner's car (the room's Update_Data_Time); replay step
	/// lengths are scaled from it.
	/// </summary>
	public static Single Record_Time = 0.2f;

	private const Single MPH_Rate = 2.23693629f;

	public Int32		Id;
	public Int32		Car_Type;
	public Boolean		Control_Flag;
	public Single		MaxSpeed = 100.0f;
	public Single		CurrentSpeed;
	public TMode		Mode;
	public Boolean		IsGameOver;
	// Engine volume, 0..1; TGame_Manger fades it when the tank runs dry.
	public Single		Volum = 1.0f;
	// HUD controls: Accelerator is 1 (Front), -1 (Retreat) or 0; Handbrake is 1 while held.
	public Boolean		SteeringWheel_Left, SteeringWheel_Right;
	public Single		Handbrake, Accelerator;

	private Queue<Byte[]>	FData_Queue = new Queue<Byte[]>();
	private TDisplay_Info	FDisplay_Info_Flag;
	private Rigidbody		FRigidbody;
	private AudioSource		FEngine_AudioSource;
	private Boolean			FMute_Flag;
	private GameObject		Name_Tag;
	private Text			NickName_Text, Info_Text;
	private TProFile_Image	ProFile_Image;
	private TFlag_Sprite	Flag_Sprite;

	// Driving: FSpeed is the signed forward speed (units per second); FPush is the velocity from
	// hits, mines and oil, fading out.
	private Single			FSpeed;
	private Vector3			FPush;
	private Single			FSlide_Time;
	private Single			FSpin;

	private MemoryStream	FMs;
	private BinaryWriter	FBw;
	private BinaryReader	FBr;
	private Single			FRecord_Time1;
	private Single			FPlay_Time0, FPlay_Time1;
	private Vector3			Body_Position0, Body_Position1;
	private Quaternion		Body_Rotation0, Body_Rotation1;

	private static GameObject	Damage_FX_prefab;
	private static GameObject	Rocket_FX_Prefab;
	private GameObject			FDamage_FX, FExplosion_FX;
	private Single				FDamage_FX_Time, FExplosion_FX_Time;

	/// <summary>
	/// Each entry is one Car_Move payload: position (3 floats) then rotation (4 floats).
	/// </summary>
	public Queue<Byte[]> Data_Queue {
		get { return FData_Queue; }
	}

	public TDisplay_Info Display_Info_Flag {
		get { return FDisplay_Info_Flag; }
		set {
			FDisplay_Info_Flag = value;
			switch(value) {
				case TDisplay_Info.Display_OutOfGas:	Info_Text.text = "Out Of Gas"; break;
				case TDisplay_Info.Display_OutOfLife:	Info_Text.text = "Car is Damaged"; break;
				case TDisplay_Info.Display_Winner:		Info_Text.text = "Mission Complete"; break;
			}
			Info_Text.gameObject.SetActive(value != TDisplay_Info.None);
		}
	}

	void Awake() {
		FRigidbody			= GetComponent<Rigidbody>();
		FEngine_AudioSource	= GetComponent<AudioSource>();
		FEngine_AudioSource.loop = true;
		Name_Tag		= THelper.GetChild_GameObject(gameObject, "Name_Tag", true);
		NickName_Text	= THelper.GetChild_Component<Text>(gameObject, "NickName_Text", true);
		Info_Text		= THelper.GetChild_Component<Text>(gameObject, "Info_Text", true);
		ProFile_Image	= THelper.GetChild_Component<TProFile_Image>(gameObject, "ProFile_Image", true);
		Flag_Sprite		= THelper.GetChild_Component<TFlag_Sprite>(gameObject, "Flag_Sprite", true);
		FMs = new MemoryStream();
		FBw = new BinaryWriter(FMs);
		FBr = new BinaryReader(FMs);
	}

	void FixedUpdate() {
		if(Mode != TMode.Owner) return;
		Single ADelta	= Time.fixedDeltaTime;
		Single AMax		= MaxSpeed / MPH_Rate;
		Single ATarget	= 0.0f;
		if(FSlide_Time > 0) {
			// Sliding on oil: the car spins and takes no input.
			FSlide_Time -= ADelta;
			transform.Rotate(new Vector3(0, FSpin * ADelta, 0), Space.World);
		} else if(Control_Flag) {
			// Reverse runs at half the top speed.
			ATarget = Accelerator * (Accelerator > 0 ? AMax : AMax * 0.5f);
			// Turns up to 90 degrees a second, less while nearly still, and the other way round
			// when reversing.
			Single ASteer = (SteeringWheel_Right ? 1.0f : 0.0f) - (SteeringWheel_Left ? 1.0f : 0.0f);
			transform.Rotate(new Vector3(0, ASteer * 90.0f * ADelta * Mathf.Clamp(FSpeed / 5.0f, -1.0f, 1.0f), 0), Space.World);
		}
		// Full speed in 3 s, rolling out in 2 s, the handbrake stops it in half a second.
		Single ARate = ATarget == 0 ? AMax / 2.0f : AMax / 3.0f;
		if(Handbrake > 0) {
			ATarget	= 0.0f;
			ARate	= AMax * 2.0f;
		}
		FSpeed = Mathf.MoveTowards(FSpeed, ATarget, ARate * ADelta);
		// A push fades within about a second; an oil slide keeps it longer.
		FPush = Vector3.Lerp(FPush, Vector3.zero, (FSlide_Time > 0 ? 1.0f : 3.0f) * ADelta);
		Vector3 AForward = transform.forward;
		AForward.y = 0;
		Vector3 AVelocity = AForward.normalized * FSpeed + FPush;
		AVelocity.y = 0;
		FRigidbody.velocity = AVelocity;
		CurrentSpeed = AVelocity.magnitude * MPH_Rate;
	}

	void Update() {
		if(Mode == TMode.Owner) {
			FRecord_Time1 -= Time.deltaTime;
			if(FRecord_Time1 <= 0) {
				FRecord_Time1 = Record_Time;
				// Car_Move payload: position (3 floats) then rotation (4 floats), as TGame_Manger
				// reads it to place a new remote car.
				FMs.SetLength(0);
				FBw.Write(transform.position.x);
				FBw.Write(transform.position.y);
				FBw.Write(transform.position.z);
				FBw.Write(transform.rotation.x);
				FBw.Write(transform.rotation.y);
				FBw.Write(transform.rotation.z);
				FBw.Write(transform.rotation.w);
				TGame_Client.Instance.Req_Update_Game(TGame_Client.TGameCmd.Car_Move, 0, String.Empty, FMs.ToArray());
			}
		}
		if(Mode == TMode.Player) Play_Data();

		if(FDamage_FX_Time > 0) {
			FDamage_FX_Time -= Time.deltaTime;
			if(FDamage_FX_Time <= 0) FDamage_FX.SetActive(false);
		}
		if(FExplosion_FX_Time > 0) {
			FExplosion_FX_Time -= Time.deltaTime;
			if(FExplosion_FX_Time <= 0) FExplosion_FX.SetActive(false);
		}
		FEngine_AudioSource.volume	= FMute_Flag ? 0.0f : Volum * THelper.Sound_Volume;
		FEngine_AudioSource.pitch	= 1.0f + CurrentSpeed / MaxSpeed;
	}

	void LateUpdate() {
		// The name tag faces the follow camera.
		Name_Tag.transform.rotation = TSmoothFollow.Instance.transform.rotation;
	}

	/// <summary>
	/// Moves from pose 0 to pose 1 over FPlay_Time0 seconds (FPlay_Time1 is the time left), as
	/// TRocket_Item replays its poses.
	/// </summary>
	private void Play_Data() {
		Single ARate;
		if(FPlay_Time1 > 0) {
			FPlay_Time1 -= Time.deltaTime;
			ARate = FPlay_Time1 <= 0 ? 1.0f : 1.0f - FPlay_Time1 / FPlay_Time0;
			transform.position = Vector3.Lerp(Body_Position0, Body_Position1, ARate);
			transform.rotation = Quaternion.Lerp(Body_Rotation0, Body_Rotation1, ARate);
		}
		// Several poses may be taken in one frame, carrying the overrun, so a long frame does not
		// leave the car behind.
		while(FPlay_Time1 <= 0 && FData_Queue.Count > 0) {
			Body_Position0 = transform.position;
			Body_Rotation0 = transform.rotation;
			Byte[] AData = FData_Queue.Dequeue();
			FMs.SetLength(0);
			FMs.Write(AData, 0, AData.Length);
			FMs.Seek(0, SeekOrigin.Begin);
			Body_Position1 = new Vector3(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
			Body_Rotation1 = new Quaternion(FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle(), FBr.ReadSingle());
			// With nothing more queued the step is stretched to 1.25 sends so the car does not
			// stall before the next pose; a backlog is played faster.
			if(FData_Queue.Count == 0)
				FPlay_Time0 = Record_Time * 1.25f;
			else
				FPlay_Time0 = Record_Time * Mathfx.easeOutCirc(0.1f, 1.0f, 1.0f / FData_Queue.Count);
			FPlay_Time1 += FPlay_Time0;
			ARate = FPlay_Time1 <= 0 ? 1.0f : 1.0f - FPlay_Time1 / FPlay_Time0;
			transform.position = Vector3.Lerp(Body_Position0, Body_Position1, ARate);
			transform.rotation = Quaternion.Lerp(Body_Rotation0, Body_Rotation1, ARate);
		}
	}

	void OnTriggerEnter(Collider other) {
		if(Mode == TMode.Owner && other.tag == "Water") TGame_Manger.Instance.OnFall_InTo_Water();
	}

	/// <summary>
	/// The owner's car reports a bump into a remote car (its collider sits two levels below it);
	/// only the car that drives into the other reports, and it bounces back.
	/// </summary>
	void OnCollisionEnter(Collision collision) {
		if(Mode != TMode.Owner) return;
		Transform ACar = collision.collider.transform.parent;
		if(ACar == null) return;
		ACar = ACar.parent;
		if(ACar == null) return;
		TUserCar AUserCar = ACar.GetComponent<TUserCar>();
		if(AUserCar == null || AUserCar.Mode != TMode.Player) return;
		Vector3 ANormal = ACar.position - transform.position;
		ANormal.y = 0;
		ANormal.Normalize();
		if(Vector3.Dot(FRigidbody.velocity, ANormal) <= 0) return;
		TGame_Manger.Instance.Req_Car_Collider(AUserCar.Id, ANormal, FRigidbody.mass, CurrentSpeed);
		TGame_Manger.Instance.Play_Crashed_AudioClip();
		FSpeed = 0.0f;
		AddForce(-ANormal, AUserCar.GetComponent<Rigidbody>().mass, CurrentSpeed);
	}

	/// <summary>
	/// Pushes the car along _normal. The push takes the hit's speed (MPH) in the share of the
	/// hitter's mass: half of it between equal masses.
	/// </summary>
	public void AddForce(Vector3 _normal, Single _mass, Single _speed) {
		_normal.y = 0;
		FPush += _normal.normalized * (_speed / MPH_Rate) * (_mass / (_mass + FRigidbody.mass));
	}

	/// <summary>
	/// Throws the car away from the mine, as a 100 MPH hit of its own mass.
	/// </summary>
	public void Trigger_Mine(Vector3 _pos) {
		FSpeed = 0.0f;
		AddForce(transform.position - _pos, FRigidbody.mass, 100.0f);
	}

	/// <summary>
	/// The car loses grip for 1.5 s: it slides on the way it was going and spins, away from the
	/// side the splotch lies on.
	/// </summary>
	public void Add_Splotch(Vector3 _pos) {
		FPush		= FRigidbody.velocity;
		FSpeed		= 0.0f;
		FSlide_Time	= 1.5f;
		FSpin		= Vector3.Cross(transform.forward, _pos - transform.position).y > 0 ? -360.0f : 360.0f;
	}

	/// <summary>
	/// Sets the name tag from the player's data and shows the car; called again when the
	/// player's profile changes.
	/// </summary>
	public void Show() {
		TGame_Client.TPlayer_Data APlayer_Data = TGame_Client.Instance.Get_Player_Data(Id);
		if(APlayer_Data != null) {
			NickName_Text.text = APlayer_Data.User_Data.NickName;
			ProFile_Image.Show(APlayer_Data.User_Data);
			Flag_Sprite.Country_Code = APlayer_Data.User_Data.Country;
		}
		gameObject.SetActive(true);
		if(!FEngine_AudioSource.isPlaying) FEngine_AudioSource.Play();
	}

	/// <summary>
	/// Returns the car to TGame_Manger's pool (an inactive car is a free slot).
	/// </summary>
	public void Hide() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears the per-life state of a new or reused car.
	/// </summary>
	public void Reset() {
		FData_Queue.Clear();
		IsGameOver			= false;
		Display_Info_Flag	= TDisplay_Info.None;
		SteeringWheel_Left	= false;
		SteeringWheel_Right	= false;
		Handbrake			= 0.0f;
		Accelerator			= 0.0f;
		CurrentSpeed		= 0.0f;
		Volum				= 1.0f;
		FSpeed				= 0.0f;
		FPush				= Vector3.zero;
		FSlide_Time			= 0.0f;
		FRecord_Time1		= 0.0f;
		FPlay_Time1			= 0.0f;
		FDamage_FX_Time		= 0.0f;
		FExplosion_FX_Time	= 0.0f;
		if(FDamage_FX != null) FDamage_FX.SetActive(false);
		if(FExplosion_FX != null) FExplosion_FX.SetActive(false);
	}

	/// <summary>
	/// A loss of life shows smoke (FX/Damage_FX) on the car for 3 seconds.
	/// </summary>
	public void Show_Damage_FX(TGame_Client.TPlayer_Data _player) {
		if(_player.Add_Life >= 0) return;
		if(Damage_FX_prefab == null) Damage_FX_prefab = Resources.Load<GameObject>("FX/Damage_FX");
		if(FDamage_FX == null) {
			FDamage_FX = Instantiate(Damage_FX_prefab);
			FDamage_FX.transform.SetParent(transform);
		}
		FDamage_FX.transform.position = transform.position + Vector3.up;
		FDamage_FX.SetActive(true);
		FDamage_FX_Time = 3.0f;
	}

	/// <summary>
	/// The wreck explodes (FX/Rocket_FX) for 3 seconds.
	/// </summary>
	public void Show_Explosion_FX() {
		if(Rocket_FX_Prefab == null) Rocket_FX_Prefab = Resources.Load<GameObject>("FX/Rocket_FX");
		if(FExplosion_FX == null) {
			FExplosion_FX = Instantiate(Rocket_FX_Prefab);
			FExplosion_FX.transform.SetParent(transform);
		}
		FExplosion_FX.transform.position = transform.position + Vector3.up;
		FExplosion_FX.SetActive(true);
		FExplosion_FX_Time = 3.0f;
	}

	public void Mute_On() {
		FMute_Flag = true;
	}

	public void Mute_Off() {
		FMute_Flag = false;
	}
}
