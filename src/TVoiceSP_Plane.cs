/*
 * Plays another player's incoming voice on a panel that slides in and out. PlayMicrophoneData
 * decodes each Opus packet to 12 kHz mono floats and appends them to FWave_Data_List. A looping
 * streaming AudioClip drains that list through OnAudioRead on the audio thread, and both sides
 * take the list's lock. Show_In and Show_Out queue commands that Update takes one at a time, each
 * running a 0.25 second slide between y = 128 and y = -128. Update also drives a level bar from
 * the peak OnAudioRead records, and a bar that counts down the given record time.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class TVoiceSP_Plane : UnityEngine.MonoBehaviour
{
    UnityEngine.AudioSource FAudioPlayer;
    
    /// <summary>
    /// Decodes at 12000 Hz mono, the same rate and channel count as the clip created in
    /// PlayMicrophoneData.
    /// </summary>
    POpusCodec.OpusDecoder FDecoder = new POpusCodec.OpusDecoder(POpusCodec.Enums.SamplingRate.Sampling12000, POpusCodec.Enums.Channels.Mono);
    /// <summary>
    /// Decoded samples waiting to play, oldest first; OnAudioRead removes from the front, so the
    /// list works as a FIFO.
    /// </summary>
    System.Collections.Generic.List<float> FWave_Data_List = new System.Collections.Generic.List<float>();

    static TVoiceSP_Plane FInstance = null;

	UnityEngine.UI.Image UserSP_Bar;
	UnityEngine.UI.Image Record_Time_Bar;
	UnityEngine.UI.Image VoiceSP_Image;
    UnityEngine.UI.Image UserSP_Block_Image;
    UnityEngine.RectTransform FSelf_RectTransform;
    TProFile_Image ProFile_Image;
    UnityEngine.UI.Text NickName_Text;
	
    /// <summary>
    /// The full record time and the time left; their ratio is the fill of Record_Time_Bar.
    /// </summary>
    float FRecord_Time0 = 0f;
    float FRecord_Time1 = 0f;
   
    bool FPlayMicrophon_Mute = false;

    public static int Mic_UId;
    /// <summary>
    /// Set per speaker when a slide-in is taken; while true, incoming packets are discarded and the
    /// block image is shown.
    /// </summary>
    bool FBlockVoice_Flag = false;
    public static TVoiceSP_Plane Instance { get { return FInstance; } }
    public static bool Is_Active
    {
        get
        {
            if (FInstance == null)
            {
                return false;
            }
            return FInstance.gameObject.activeSelf;
        }
    }
    public static void Off()
    {
        if (FInstance == null)
        {
            return;
        }
        FInstance.gameObject.SetActive(false);
    }

    void Awake()
	{
        // The most recently awakened panel becomes the one the static members reach; OnDestroy
        // clears it.
        FInstance = this;

		// A spatialBlend of 0 makes playback 2D, so the volume doesn't depend on where the
		// listener is.
		FAudioPlayer = gameObject.AddComponent<UnityEngine.AudioSource>();
        FAudioPlayer.spatialBlend = 0f;
        FAudioPlayer.volume = THelper.Sound_Volume;
        FAudioPlayer.pitch = 1f;

		VoiceSP_Image = THelper.GetChild_Component<UnityEngine.UI.Image>(gameObject, "VoiceSP_Image");
        Record_Time_Bar = THelper.GetChild_Component<UnityEngine.UI.Image>(gameObject, "Record_Time_Bar");
        UserSP_Bar = THelper.GetChild_Component<UnityEngine.UI.Image>(gameObject, "UserSP_Bar");
        UserSP_Block_Image = THelper.GetChild_Component<UnityEngine.UI.Image>(gameObject, "UserSP_Block_Image");

        FSelf_RectTransform = GetComponent<UnityEngine.RectTransform>();
        ProFile_Image = THelper.GetChild_Component<TProFile_Image>(gameObject, "ProFile_Image");
        NickName_Text = THelper.GetChild_Component<UnityEngine.UI.Text>(gameObject, "NickName_Text");
        
    }
    public bool PlayMicrophon_Mute
    {
        get { return FPlayMicrophon_Mute; }
        set
        {
            FPlayMicrophon_Mute = value;
            if (FAudioPlayer != null)
            {
                // Muting sets the volume to 0 instead of stopping playback, so the clip keeps
                // pulling samples and the buffer keeps draining.
                FAudioPlayer.volume = FPlayMicrophon_Mute ? 0f : THelper.Sound_Volume;
            }
        }
    }
	void Start()
	{
        UserSP_Block_Image.gameObject.SetActive(false);
    }
    
    void OnDestroy()
    {
        FInstance = null;
    }
    /// <summary>
    /// -1 while sliding out, +1 after a slide-in starts, and 0 once a slide-out has finished.
    /// </summary>
    int FShow_State = 0;
    float FShow_Time0 = 0f;
    float FShow_Time1 = 0f;

    /// <summary>
    /// Pending slide commands: 0 means slide out, and any other value is read as a speaker uid for
    /// a slide-in.
    /// </summary>
    System.Collections.Generic.Queue<int> FCmd_Queue = new System.Collections.Generic.Queue<int>();
    // The last slide queued was a slide-in: Update may not have taken it yet.
    bool FShow_In_Flag = false;
    void Update()
	{
        // A new command starts only when no slide is running, so a Show_Out queued during a
        // slide-in waits for that slide to end.
        if (FShow_Time1 == 0f && FCmd_Queue.Count > 0)
        {
            int aArg = FCmd_Queue.Dequeue();
            if (aArg == 0)
            {
                FShow_State = -1;
                FSelf_RectTransform.anchoredPosition = new UnityEngine.Vector2(0f, -128f);
            }
            else
            {
                FShow_State = +1;
                FSelf_RectTransform.anchoredPosition = new UnityEngine.Vector2(0f, 128f);

                // An unknown uid still slides in, but it leaves the previous picture and name in
                // place and clears the block flag.
                TGame_Client.TPlayer_Data aPlayer_Data = TGame_Client.Instance.Get_Player_Data(aArg);
                if (aPlayer_Data != null)
                {
                    ProFile_Image.Show(aPlayer_Data.User_Data.Image_Url);
                    NickName_Text.text = aPlayer_Data.User_Data.NickName;
                }
                FBlockVoice_Flag = (aPlayer_Data != null) && aPlayer_Data.BlockVoice_Flag;
                UserSP_Block_Image.gameObject.SetActive(FBlockVoice_Flag);

                // Each speaker's level bar starts empty.
                UserSP_Bar.fillAmount = 0f;
            }
            FShow_Time1 = FShow_Time0 = 0.25f;
        }


        if (FShow_Time1 > 0f) 
        { 
            FShow_Time1 -= UnityEngine.Time.deltaTime;
            if (FShow_Time1 < 0f)
            {
                FShow_Time1 = 0f;
            }
            // a is the slide's progress from 0 to 1: 0.1 s into the 0.25 s slide, FShow_Time1 is
            // 0.15 and a is 0.4.
            float a = 1 - (FShow_Time1 / FShow_Time0);
            if (FShow_State == -1)
            {
            	FSelf_RectTransform.anchoredPosition = UnityEngine.Vector2.Lerp(new UnityEngine.Vector2(0f, -128f), new UnityEngine.Vector2(0f, 128f), Mathfx.easeInQuint(0, 1, a));
            }
            else
            {
            	FSelf_RectTransform.anchoredPosition = UnityEngine.Vector2.Lerp(new UnityEngine.Vector2(0f, 128f), new UnityEngine.Vector2(0f, -128f), Mathfx.easeOutQuint(0, 1, a));
            }

            // Deactivating stops Update, so the queue is next read only after Show_In reactivates
            // the panel.
            if (FShow_Time1 == 0 && FShow_State == -1)
            {
                FShow_State = 0;
                gameObject.SetActive(false);
            }
        }

        // A louder peak from the audio thread makes the bar jump up and is then consumed. After
        // that the bar eases toward zero: at 60 fps the factor is 0.05, so the bar keeps 95% of
        // its fill each frame.
        if (FMaxPeak > UserSP_Bar.fillAmount)
        {
            UserSP_Bar.fillAmount = FMaxPeak;
            FMaxPeak = 0.0f;
        }
        UserSP_Bar.fillAmount = UnityEngine.Mathf.Lerp(UserSP_Bar.fillAmount, 0f, UnityEngine.Time.deltaTime * 3f);

        FRecord_Time1 -= UnityEngine.Time.deltaTime;
        if (FRecord_Time1 < 0f)
        {
            FRecord_Time1 = 0f;
        }
        // Counts down from 1 to 0 over the record time given to Show_In.
        Record_Time_Bar.fillAmount = FRecord_Time1 / FRecord_Time0;
	}

    public void PlayMicrophoneData(byte[] data)
    {
        if (data.Length <= 0)
        {
            return;
        }
        if(FBlockVoice_Flag)
        {
            return;
        }
        if(FAudioPlayer.clip == null)
        {
            // One second of 12000 Hz mono, streamed: Unity pulls samples through OnAudioRead
            // instead of storing them, and looping keeps it pulling between packets.
            FAudioPlayer.clip = UnityEngine.AudioClip.Create("Microphone AudioClip", 12000, 1, 12000, true, OnAudioRead, OnAudioSetPosition);
            FAudioPlayer.loop = true;
            FAudioPlayer.Play();
        }
        else
        {
            // Restarts a clip that has stopped, so a new packet is heard.
            if(!FAudioPlayer.isPlaying)
            {
                FAudioPlayer.Play();
            }
        }

        try
        {
            // A packet the decoder throws on is dropped, and nothing is queued for it.
            float[] aBuff = FDecoder.DecodePacketFloat(data);
            // OnAudioRead takes the samples on the audio thread.
            lock (FWave_Data_List)
            {
                FWave_Data_List.AddRange(aBuff);
            }
        }
        catch
        {
        }
    }

    float FMaxPeak = 0.0f;
    public float MaxPeak
    {
        get
        {
            return FMaxPeak;
        }
        set
        {
            FMaxPeak = value;
        }
    }

    void OnAudioRead(float[] data)
    {
        int aDataSize;
        lock (FWave_Data_List)
        {
            // Hands over at most what Unity asked for: if it asks for 4096 samples and 1000 are
            // buffered, those 1000 are copied and removed.
            aDataSize = Math.Min(data.Length, FWave_Data_List.Count);

            float[] aBuff = FWave_Data_List.GetRange(0, aDataSize).ToArray();

            aBuff.CopyTo(data, 0);
            if(aDataSize > 0)
            {
                FWave_Data_List.RemoveRange(0, aDataSize);
            }
        }
        
        // The peak is found outside the lock, from the samples just copied; Update reads it and
        // resets it.
        for (int i = 0; i < aDataSize; i++)
        {
            if (FMaxPeak < UnityEngine.Mathf.Abs(data[i]))
            {
                FMaxPeak = UnityEngine.Mathf.Abs(data[i]);
            }
        }
        // The rest of the request is filled with silence, so an underrun plays nothing instead of
        // stale samples.
        for (int i = aDataSize; i < data.Length; i++)
        {
            data[i] = 0;
        }
    }

    /// <summary>
    /// Samples always come from the front of the queue, so a position change needs no action.
    /// </summary>
    void OnAudioSetPosition(int newPosition)
    {

    }
    /// <summary>
    /// The record countdown resets at once, but the slide itself waits in the queue behind any
    /// slide still running.
    /// </summary>
    public void Show_In(int _uid, float _record_time)
    {
        FRecord_Time0 = FRecord_Time1 = _record_time;
        FSelf_RectTransform.anchoredPosition = new UnityEngine.Vector2(0f, 128f);
        FCmd_Queue.Enqueue(_uid);
        FShow_In_Flag = true;
        gameObject.SetActive(true);
    }
    public void Show_Out()
    {
        UnityEngine.Debug.Log("Show_Out");
        // Only a panel that slides in takes a slide-out, so repeated calls queue at most one.
        if(!FShow_In_Flag)
        {
            return;
        }
        FShow_In_Flag = false;
        FCmd_Queue.Enqueue(0);
    }
}
