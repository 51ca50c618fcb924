/*
 * Push-to-talk microphone button that records, Opus-encodes and sends voice through the game
 * client. A click while idle disables the button, mutes the game and asks to open voice; a
 * Ret_Open_Voice for this owner re-enables it and starts a timed recording. While time remains,
 * FixedUpdate polls the microphone every 0.1 seconds (the first poll starts it), collects samples
 * in the static Wave_Data_List, sends one full frame per step, and at timeout flushes the rest and
 * closes. A click during recording does the same flush and close at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using POpusCodec;
using POpusCodec.Enums;

public class TMic_Button : MonoBehaviour {
	private static TMic_Button FInstance;
	public static TMic_Button Instance { get { return FInstance; } }

	private Button FSelf_Button;

	public AudioClip Click_AudioClip;

	public Sprite[] Icon_Sprite_ary;
	private int FRecord_Flag;
	public int Record_Flag {
		get { return FRecord_Flag; }
		set {
			FRecord_Flag = value;
		
			// Icon indices: 1 while recording, 2 when disabled, 0 otherwise.
			switch(FRecord_Flag) {
				case 1:
					Icon_Image.sprite = Icon_Sprite_ary[1];
				break;
				default:
					if(Interactable == false){
						Icon_Image.sprite = Icon_Sprite_ary[2];
					}else{
						Icon_Image.sprite = Icon_Sprite_ary[0];
					}
				break;
			}
		}
	}

	public bool Interactable{
		get { return FSelf_Button.interactable; }
		set{
			FSelf_Button.interactable = value;
			// Setting Interactable replaces the icon, so it is set before Record_Flag wherever the
			// recording icon must win.
			Icon_Image.sprite = Icon_Sprite_ary[FSelf_Button.interactable? 0 : 2];
		}
	}

	private Image Icon_Image;
	public static List<float> Wave_Data_List = new List<float>();
	private float FUpdate_Bar_Time;
	private float FRecord_Time;
	/// <summary>
	/// Replaced in Start; FPackageSize is then the encoder's samples per frame, which for mono is
	/// all of its samples.
	/// </summary>
	private OpusEncoder FEncoder = new OpusEncoder(SamplingRate.Sampling12000, Channels.Mono, 30000, OpusApplicationType.Voip, Delay.Delay60ms);
	private int FPackageSize;
	void Awake() {
		FInstance = this;

		Icon_Image = THelper.GetChild_Component<Image>(gameObject, "Icon_Image");

		FSelf_Button = GetComponent<Button>();
		FSelf_Button.onClick.AddListener(() => {
			// 녹화중이면 중지
			if(Record_Flag == 1) {
				// 나머지 보내기
				while(true) {
					// Flush in frame-sized chunks with a shorter final one; with 720-sample
					// frames, 1000 samples go as 720 then 280.
					int sSize = Wave_Data_List.Count >= FPackageSize ? FPackageSize : Wave_Data_List.Count;
					if(sSize > 0) {
						float[] sWaves = Wave_Data_List.GetRange(0, sSize).ToArray();
						Wave_Data_List.RemoveRange(0, sSize);

						Req_Update_Voice(sWaves);
					}
					if(Wave_Data_List.Count <= 0) { break; }
				}

				Record_Flag = 0;
				FRecord_Time = 0;
				TGame_Client.Instance.Req_Close_Voice();
				TGame_Manger.Instance.Mute_Off();
				
				StopMicrophone();
			} else {
				// Disabled until the server answers; Ret_Open_Voice enables it again so it can
				// stop the recording.
				Interactable = false;
				TGame_Manger.Instance.Mute_On();
				TGame_Client.Instance.Req_Open_Voice();
			}
		});
	}

	// Use this for initialization
	void Start () {
		Record_Flag = 0;
		FEncoder = new OpusEncoder(SamplingRate.Sampling12000, Channels.Mono, 30000, OpusApplicationType.Voip, Delay.Delay60ms);
		FPackageSize = FEncoder.FrameSizePerChannel;

		TEventArgs.OnEventArgs += OnEventArgs;
	}

	void OnDestroy() {
		TEventArgs.OnEventArgs -= OnEventArgs;
		FInstance = null;
	}

	void OnEventArgs(TEventArgs e) {
		switch(e.ID) {
			case TEventArgs.IDs.Ret_Open_Voice: {
				int sMic_UId = e.Get<int>("Mic_UId");
				// Only the requesting owner records; other clients get Event_Open_Voice and just
				// disable their button.
				if(sMic_UId == TUsers.Instance.Owner.Id) {
					Interactable = true;
					FUpdate_Bar_Time = 0.1f;
					Record_Flag = 1;
					// Counted down by Time.deltaTime, so it runs in seconds.
					FRecord_Time = e.Get<int>("Record_Time");
				}
			}
			break;
			case TEventArgs.IDs.Event_Open_Voice:
				Interactable = false;
			break;
			case TEventArgs.IDs.Ret_Close_Voice: {
				// Skipped when a click or timeout has already stopped recording locally.
				if(Record_Flag != 0) {
					Record_Flag = 0;
					FRecord_Time = 0;
					TGame_Manger.Instance.Mute_Off();
					
					StopMicrophone();
				}
			}
			break;
			case TEventArgs.IDs.Event_Close_Voice: {
				if(!Interactable) {
					Interactable = true;
				}
			}
			break;
		}
	}

	private void Req_Update_Voice(float[] _waves) {
		ArraySegment<byte> sBuffer;
		// Short chunks are padded with zeros to a full frame; 280 samples with 720-sample frames
		// get 440 zeros.
		if(_waves.Length < FPackageSize) {
			float[] sWave = new float[FPackageSize];
			Array.Copy(_waves, 0, sWave, 0, _waves.Length);
			for(int i=_waves.Length; i<sWave.Length; i++) {
				sWave[i]=0.0f;
			}
		   sBuffer = FEncoder.Encode(sWave);
		} else {
		   sBuffer = FEncoder.Encode(_waves);
		}

		byte[] sByteBuffer = new byte[sBuffer.Count];
		// Copies the encoded bytes into their own array before sending.
		Buffer.BlockCopy(sBuffer.Array, 0, sByteBuffer, 0, sByteBuffer.Length);

		TGame_Client.Instance.Req_Update_Voice(sByteBuffer);
		sByteBuffer = null;
	}

	void FixedUpdate() {
		if(FRecord_Time > 0) {
			FRecord_Time -= Time.deltaTime;
			if(FRecord_Time < 0) { FRecord_Time = 0; }

			FUpdate_Bar_Time -= Time.deltaTime;
			if(FUpdate_Bar_Time <= 0) {
				FUpdate_Bar_Time = 0.1f;

				// First call starts the microphone and returns 0; later calls append new samples
				// and return their peak.
				float sMaxPower = GetMicrophoneData();
				TVoiceSP_Plane.Instance.MaxPeak = sMaxPower;
			}

			// 데이타가 충분히 있으면 보내기
			if(Wave_Data_List.Count >= FPackageSize) {
				float[] sWaves = Wave_Data_List.GetRange(0, FPackageSize).ToArray();
				Wave_Data_List.RemoveRange(0, FPackageSize);

				Req_Update_Voice(sWaves);
			}

			// 시간 끝나면 종료
			if(FRecord_Time == 0) {
				// 나머지 보내기
				while(true) {
					int sSize = Wave_Data_List.Count >= FPackageSize ? FPackageSize : Wave_Data_List.Count;
					if(sSize > 0) {
						float[] sWaves = Wave_Data_List.GetRange(0, sSize).ToArray();
						Wave_Data_List.RemoveRange(0, sSize);

						Req_Update_Voice(sWaves);
					}
					if(Wave_Data_List.Count <= 0) { break; }
				}
			
				// Enabled before Record_Flag is cleared so the idle icon shows.
				Interactable = true;
				Record_Flag = 0;
				TGame_Client.Instance.Req_Close_Voice();
				TGame_Manger.Instance.Mute_Off();
				
				StopMicrophone();
			}
		}
	}

	private static AudioClip mic_clip;
	private static AudioSource audiPlayer;
	private static int lastSample;
	public static float MaxPeak = 0;

	public static float GetMicrophoneData(int device = 0) {
		// 녹음 안한 상태이면 녹음 시작
		if(mic_clip == null) {
			// Non-looping 100-second clip at 12000 Hz, the same rate as the encoder; old samples
			// are cleared so none are sent.
			mic_clip = Microphone.Start(Microphone.devices[device], false, 100, 12000);
			Wave_Data_List.Clear();

			return 0;
		}

		// 녹음중이면
		MaxPeak = 0;
		int micpos = Microphone.GetPosition(Microphone.devices[device]);
		// Samples written since the last read; nothing is read when the position has not moved
		// ahead.
		int diff = micpos - lastSample;
		if(diff > 0){
			float[] samples = new float[diff * mic_clip.channels];
			int mFrequency = mic_clip.frequency;
			int mChannels = mic_clip.channels;

			mic_clip.GetData(samples, lastSample);

			Wave_Data_List.AddRange(samples);

			float vol;
			for(int i=0; i<samples.Length; i++) {
				vol = Mathf.Abs(samples[i]);
				if(MaxPeak < vol) {
					MaxPeak = vol;
				}
			}

			samples = null;
		}

		// Updated even when nothing was read, so the next read starts from the current position.
		lastSample = micpos;
		return MaxPeak;
	}

	public static void StopMicrophone(int device = 0) {
		Microphone.End(Microphone.devices[device]);
		// The clip is destroyed and lastSample reset, so the next poll starts a new recording.
		GameObject.Destroy(mic_clip);
		mic_clip = null;
		lastSample = 0;
	}
}
