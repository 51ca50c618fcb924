/*
 * Drives a slide-in banner for a flag round. New_Flag drops the banner in. While the flag is out,
 * a countdown runs with a distance readout and a direction arrow. Del_Flag, Get_Flag, Flag_Winner
 * or Show_Out end the round with a message and slide the banner back up, which deactivates the
 * object. Public calls only queue a state through Next; Update commits it once the queued delay
 * has run out, does that state's one-time entry work (which may queue the following state), then
 * runs the per-frame work for the current state. The countdown value is held in
 * TGame_Client.Instance.Disappear_Flag_Time and is decremented here.
 */
using Ionic.Zlib;
using UnityEngine;
using UnityEngine.UI;


public class TFlag_Plane : MonoBehaviour {
    /// <summary>
    /// Get_Flag has entry work but no per-frame case, so the panel holds still during its
    /// three-second wait.
    /// </summary>
    enum TGameState {
        None,
        Show_In,
        Show_Out,
        Disp_Time,
        Disp_TimeOut,
        Get_Flag,
        Flag_Winner0,
        Flag_Winner1,
        Flag_Winner2,
    }
    //==============================================
    static TFlag_Plane FInstance;

    RectTransform FSelf_RectTransform;
    Image Flag_Icon_Image, Flash_Image0, Flash_Image1, Arrow_Flag_Image;
    Text Message_Text, Distance_Text;
    TProFile_Image ProFile_Image;

    RectTransform Flag_Group;
    TFlag_Image Flag_Image;
    Image[] Flag_Image_ary = new Image[5];

    /// <summary>
    /// FNext_GameState and FNext_Delay form a one-slot queue: a later Next call replaces an earlier
    /// pending state rather than following it.
    /// </summary>
    TGameState FNext_GameState, FGameState;
    float FNext_Delay;
    /// <summary>
    /// FShow_Time0 is the slide length and FShow_Time1 the time left, both set to 0.25 s when
    /// Show_In or Show_Out is entered; FClockSound_Time counts down to the next clock tick.
    /// </summary>
    float FShow_Time0, FShow_Time1, FClockSound_Time;

    //==============================================
    public AudioClip Flag_Show_In_AudioClip, Flag_Show_Time_Out_AudioClip, Flag_Get_Flag_AudioClip, Flag_Winner_AudioClip, Flag_Clock_AudioClip, Flag_TimeOver_AudioClip, Mission_Complete_AudioClip;
    /// <summary>
    /// Id of the player whose profile, pips and gains the Get_Flag and winner states look up; set
    /// by Get_Flag and Flag_Winner.
    /// </summary>
    int FGet_Flag_UId;

    //==============================================
    public static TFlag_Plane Instance
    {
        get { return FInstance; }
    }
    //==============================================
    public static bool Is_Active
    {
        // Reports false until some instance has run Awake.
        get
        {
            if (FInstance == null)
            {
                return false;
            }
            return FInstance.gameObject.activeSelf;
        }
    }
    //==============================================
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
        // The last instance to wake becomes the one the static members act on.
        FInstance = this;
        FSelf_RectTransform = GetComponent<RectTransform>();
        this.Message_Text = THelper.GetChild_Component<Text>(this.gameObject, "Message_Text", true);
        this.Flag_Icon_Image = THelper.GetChild_Component<Image>(this.gameObject, "Flag_Icon_Image", true);
        this.ProFile_Image = THelper.GetChild_Component<TProFile_Image>(this.gameObject, "ProFile_Image", true);

        this.Flag_Image = THelper.GetChild_Component<TFlag_Image>(this.gameObject, "Flag_Image", true);
        this.Flag_Group = THelper.GetChild_Component<RectTransform>(this.gameObject, "Flag_Group", true);

        this.Flash_Image0 = THelper.GetChild_Component<Image>(this.gameObject, "Flash_Image0", true);
        this.Flash_Image1 = THelper.GetChild_Component<Image>(this.gameObject, "Flash_Image1", true);
        this.Distance_Text = THelper.GetChild_Component<Text>(this.gameObject, "Distance_Text", true);
        this.Arrow_Flag_Image = THelper.GetChild_Component<Image>(this.gameObject, "Arrow_Flag_Image", true);
        // Binds children named Flag_Image0 to Flag_Image4, one per pip.
        for (int L_index = 0; L_index < this.Flag_Image_ary.Length; L_index++)
        {
            this.Flag_Image_ary[L_index] = THelper.GetChild_Component<Image>(this.gameObject, string.Format("Flag_Image{0}",L_index), true);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// None clears the current state at once, so per-frame work stops; since Update only commits
    /// non-None states, a None with a delay just cancels whatever was pending.
    /// </summary>
    void Next(TGameState _state, float delay = 0.0f)
    {
        this.FNext_Delay = delay;
        this.FNext_GameState = _state;
        if (_state == TGameState.None)
        {
            this.FGameState = TGameState.None;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // While disconnected nothing advances, so queued delays, slides and the countdown all
        // pause.
        if (!TClient.Instance.IsConnected())
        {
            return;
        }
        // Clamped to exactly zero because the commit test below compares with zero.
        if (this.FNext_Delay > 0.0f) { this.FNext_Delay -= Time.deltaTime; if (this.FNext_Delay < 0.0f) { this.FNext_Delay = 0.0f; } }
        if (this.FNext_Delay == 0.0f && this.FNext_GameState != TGameState.None)
        {
            this.FGameState = this.FNext_GameState;
            // Cleared before the switch so that a Next call made inside an entry case survives as
            // the new pending state.
            this.FNext_GameState = TGameState.None;
            switch (this.FGameState)
            {
                case TGameState.Show_In:
                    FShow_Time0 = FShow_Time1 = 0.25f;
                    break;

                // Swaps the flag icon and message for the taker's profile, country flag and pips;
                // because the state leaves Disp_Time, the countdown and distance stop updating
                // here.
                case TGameState.Get_Flag:
                    TGame_Client.TPlayer_Data L_player = TGame_Client.Instance.Get_Player_Data(this.FGet_Flag_UId);
                    this.Flag_Icon_Image.gameObject.SetActive(false);
                    this.Message_Text.gameObject.SetActive(false);
                    if (L_player != null)
                    {
                        this.Flag_Group.gameObject.SetActive(true);
                        this.ProFile_Image.Show(L_player.User_Data);
                        this.Flag_Image.Country_Code = L_player.User_Data.Country;
                        for (int L_index = 0; L_index < this.Flag_Image_ary.Length; L_index++)
                        {
                            // Lights the first L_player.Flag icons and greys the rest. For example,
                            // Flag 2 gives two white icons and three grey ones.
                            this.Flag_Image_ary[L_index].color = (L_index < L_player.Flag) ? Color.white : new Color(0.2f, 0.2f, 0.2f);
                        }
                    }
                    // Slides out three seconds after the taker is shown.
                    this.Next(TGameState.Show_Out, 3.0f);
                    break;

                case TGameState.Show_Out:
                    this.FShow_Time0 = this.FShow_Time1 = 0.25f;
                    break;

                // First of three winner steps one second apart: profile with all five pips lit,
                // then the score gained, then the stars gained, then a slide out; the flash images
                // alternate through all three.
                case TGameState.Flag_Winner0:
                    L_player = TGame_Client.Instance.Get_Player_Data(this.FGet_Flag_UId);
                    this.Flag_Icon_Image.gameObject.SetActive(false);
                    this.Message_Text.gameObject.SetActive(false);
                    if (L_player != null)
                    {
                        this.Flag_Group.gameObject.SetActive(true);
                        this.ProFile_Image.Show(L_player.User_Data);
                        this.Flag_Image.Country_Code = L_player.User_Data.Country;
                        for (int L_index = 0; L_index < this.Flag_Image_ary.Length; L_index++)
                        {
                            this.Flag_Image_ary[L_index].color = Color.white;
                        }
                    }
                    this.Next(TGameState.Flag_Winner1, 1.0f);
                    break;

                case TGameState.Flag_Winner1:
                    L_player = TGame_Client.Instance.Get_Player_Data(this.FGet_Flag_UId);
                    this.Flag_Group.gameObject.SetActive(false);
                    this.Message_Text.gameObject.SetActive(true);
                    if (L_player != null)
                    {
                        this.Message_Text.text = string.Format("+{0}", L_player.Add_Score);
                    }
                    this.Next(TGameState.Flag_Winner2, 1.0f);
                    Debug.Log("1");
                    break;

                case TGameState.Flag_Winner2:
                    // The winner sound plays only when the local player is the winner.
                    if (this.FGet_Flag_UId == TUsers.Instance.Owner.Id)
                    {
                        TGame_Manger.Instance.PlaySound(Flag_Winner_AudioClip);
                    }
                    L_player = TGame_Client.Instance.Get_Player_Data(this.FGet_Flag_UId);
                    this.Flag_Group.gameObject.SetActive(false);
                    this.Message_Text.gameObject.SetActive(true);
                    if (L_player != null)
                    {
                        this.Message_Text.text = string.Format("+ ★x{0}", L_player.Add_Star);
                    }
                    this.Next(TGameState.Show_Out, 1.0f);
                    Debug.Log("2");
                    break;
            }
        }
        switch (FGameState)
        {
            case TGameState.Show_In:
                this.FShow_Time1 -= Time.deltaTime; if (this.FShow_Time1 < 0) { this.FShow_Time1 = 0.0f; }
                // Example: halfway through, FShow_Time1 is 0.125 and L_diff is 0.5; the eased
                // value then picks a point between y 80 (raised) and y -80 (shown).
                float L_diff = 1.0f - this.FShow_Time1 / this.FShow_Time0;
                this.FSelf_RectTransform.anchoredPosition = Vector2.Lerp(new Vector2(-212.0f, 80.0f), new Vector2(-212.0f, -80.0f), Mathfx.easeInQuint(0.0f, 1.0f, L_diff));
                if (this.FShow_Time1 == 0)
                {
                    this.Next(TGameState.Disp_Time, 0.0f);
                }
                break;

            case TGameState.Show_Out:
                this.FShow_Time1 -= Time.deltaTime; if (this.FShow_Time1 < 0) { this.FShow_Time1 = 0.0f; }
                L_diff = 1.0f - this.FShow_Time1 / this.FShow_Time0;
                this.FSelf_RectTransform.anchoredPosition = Vector2.Lerp(new Vector2(-212.0f, -80.0f), new Vector2(-212.0f, 80.0f), Mathfx.easeInQuint(0.0f, 1.0f, L_diff));
                if (this.FShow_Time1 == 0)
                {
                    // Deactivating stops Update, so FGameState stays Show_Out until New_Flag
                    // queues Show_In again.
                    this.gameObject.SetActive(false);
                }
                break;

            case TGameState.Disp_Time:
                // Once the timer is zero this block is skipped, so "Time Over!!!" and the clamped
                // zero stay as they are.
                if (TGame_Client.Instance.Disappear_Flag_Time != 0.0f)
                {
                    TGame_Client.Instance.Disappear_Flag_Time -= Time.deltaTime;
                    // Dropping below zero ends the countdown: the time-over sound plays, the timer
                    // is pinned to zero and the distance readout is hidden.
                    if (TGame_Client.Instance.Disappear_Flag_Time < 0)
                    {
                        TGame_Manger.Instance.PlaySound(Flag_TimeOver_AudioClip);
                        TGame_Client.Instance.Disappear_Flag_Time = 0.0f;
                        this.Distance_Text.gameObject.SetActive(false);
                        this.Message_Text.text = "Time Over!!!";
                    }
                    else
                    {
                        this.Message_Text.text = THelper.Print_Timer(TGame_Client.Instance.Disappear_Flag_Time);
                        // Below 30 seconds, a clock sound plays each time FClockSound_Time runs
                        // out, and the timer then rearms for one second, giving one tick per
                        // second.
                        if (TGame_Client.Instance.Disappear_Flag_Time < 30.0f)
                        {
                            FClockSound_Time -= Time.deltaTime;
                            if (FClockSound_Time <= 0.0f)
                            {
                                FClockSound_Time = 1.0f;
                                TGame_Manger.Instance.PlaySound(Flag_Clock_AudioClip);
                            }
                        }
                        if (TGame_Manger.Instance.Owner_Car != null)
                        {
                            float L_dist = Vector3.Distance(TGame_Manger.Instance.Owner_Car.transform.position, TItem_Group.Instance.Flag_Position);
                            // Colour bands: above 300 units is red, above 100 up to 300 is yellow,
                            // 100 or less is green. Above 1000 the distance is shown in
                            // kilometres, so 1500 reads "1.50KM" and 450 reads "450M".
                            if (L_dist > 300.0f)
                            {
                                if (L_dist > 1000.0f)
                                {
                                    this.Distance_Text.text = string.Format("{0:0.00}KM", L_dist / 1000.0f);
                                }
                                else
                                {
                                    this.Distance_Text.text = string.Format("{0:0}M", L_dist);
                                }
                                this.Distance_Text.color = Color.red;
                            }
                            else
                            {
                                this.Distance_Text.text = string.Format("{0:0}M", L_dist);
                                if (L_dist > 100.0f)
                                {
                                    this.Distance_Text.color = Color.yellow;
                                }
                                else
                                {
                                    this.Distance_Text.color = Color.green;
                                }
                            }
                            Vector3 L_pos = Vector3.zero;
                            // Takes the first active TFlag_Point in the item list; when none is
                            // active, L_pos stays at the world origin.
                            for (int L_index = 0; L_index < TItem_Group.Instance.Data_List.Count; L_index++)
                            {
                                if (TItem_Group.Instance.Data_List[L_index].gameObject.activeSelf && TItem_Group.Instance.Data_List[L_index] is TFlag_Point)
                                {
                                    L_pos = TItem_Group.Instance.Data_List[L_index].transform.position;
                                    break;
                                }
                            }
                            // Rotating the car-minus-flag offset by the negative of the car's yaw
                            // expresses it relative to the car's heading, so the arrow turns as
                            // the car turns.
                            L_pos = Quaternion.Euler(0, -TGame_Manger.Instance.Owner_Car.transform.rotation.eulerAngles.y, 0) * (TGame_Manger.Instance.Owner_Car.transform.position - L_pos);

                            float L_angle = THelper.AngleInDeg1(Vector3.zero, L_pos) + 180.0f;
                            // Places the arrow on an ellipse 48 wide and 24 tall; the 90-degree
                            // offset puts angle 0 at the top, e.g. L_angle 0 gives (0, 24) and 90
                            // gives (-48, 0).
                            this.Arrow_Flag_Image.rectTransform.anchoredPosition = new Vector2(48 * Mathf.Cos((L_angle + 90.0f) * Mathf.Deg2Rad), 24 * Mathf.Sin((L_angle + 90.0f) * Mathf.Deg2Rad));
                            this.Arrow_Flag_Image.transform.rotation = Quaternion.Euler(0, 0, L_angle);
                            // The arrow shares the distance colour band.
                            this.Arrow_Flag_Image.color = this.Distance_Text.color;
                            if (!this.Distance_Text.gameObject.activeSelf)
                            {
                                this.Distance_Text.gameObject.SetActive(true);
                            }
                        }
                        else if (this.Distance_Text.gameObject.activeSelf)
                        {
                            this.Distance_Text.gameObject.SetActive(false);
                        }
                    }
                }
                break;

            case TGameState.Flag_Winner0:
            case TGameState.Flag_Winner1:
            case TGameState.Flag_Winner2:
                // Time.time*200 mod 100 cycles every half second: values 0 to 50 show Flash_Image0
                // and 51 to 99 show Flash_Image1. At Time.time 0.1 the value is 20, so the first
                // image shows.
                int L_val = (int)(Time.time * 200) % 100;
                this.Flash_Image0.gameObject.SetActive(L_val <= 50);
                this.Flash_Image1.gameObject.SetActive(L_val > 50);
                break;
        }
    }
    //==============================================
    public void Del_Flag()
    {
        // Replaces whatever is shown with the flag icon and "Time Out!!!" and slides out with no
        // delay.
        TGame_Manger.Instance.PlaySound(Flag_Show_Time_Out_AudioClip);
        this.Flag_Icon_Image.gameObject.SetActive(true);
        this.ProFile_Image.gameObject.SetActive(false);
        this.Flag_Group.gameObject.SetActive(false);
        this.Message_Text.gameObject.SetActive(true);
        this.Flash_Image0.gameObject.SetActive(false);
        this.Flash_Image1.gameObject.SetActive(false);
        this.Distance_Text.gameObject.SetActive(false);

        this.Message_Text.text = "Time Out!!!";
        this.Next(TGameState.Show_Out, 0);
    }
    //==============================================
    public void New_Flag()
    {
        TGame_Manger.Instance.PlaySound(Flag_Show_In_AudioClip);
        // Resets to the raised start position, and SetAsLastSibling draws the panel above its
        // siblings. Activation comes last, after Show_In is queued, so the first Update that runs
        // commits Show_In.
        this.FSelf_RectTransform.anchoredPosition = new Vector2(-212.0f, 80.0f);
        this.FSelf_RectTransform.SetAsLastSibling();
        this.Flag_Icon_Image.gameObject.SetActive(true);
        this.ProFile_Image.gameObject.SetActive(false);
        this.Flag_Group.gameObject.SetActive(false);
        this.Message_Text.gameObject.SetActive(true);
        this.Message_Text.text = "New Flag!!!";
        this.Flash_Image0.gameObject.SetActive(false);
        this.Flash_Image1.gameObject.SetActive(false);
        this.Distance_Text.gameObject.SetActive(false);

        this.Next(TGameState.Show_In, 0);
        this.gameObject.SetActive(true);
    }
    //==============================================
    public void Get_Flag(int _uid)
    {
        TGame_Manger.Instance.PlaySound(Flag_Get_Flag_AudioClip);
        this.Distance_Text.gameObject.SetActive(false);
        // The taker's profile is looked up only when the state commits on the next connected
        // Update.
        this.FGet_Flag_UId = _uid;
        this.Next(TGameState.Get_Flag, 0);
    }
    //==============================================
    public void Flag_Winner(int _uid)
    {
        // The mission-complete sound plays only when the winner is the local user.
        if (_uid == TUsers.Instance.Owner.Id)
        {
            TGame_Manger.Instance.PlaySound(Mission_Complete_AudioClip);
        }
        this.Distance_Text.gameObject.SetActive(false);
        this.FGet_Flag_UId = _uid;
        this.Next(TGameState.Flag_Winner0, 0);
    }
    //==============================================
    public void Show_Out()
    {
        // Returns without queueing anything when the panel is already hidden.
        if (!this.gameObject.activeSelf)
        {
            return;
        }
        this.Distance_Text.gameObject.SetActive(false);
        this.Next(TGameState.Show_Out, 0);
    }
    //==============================================
    public void Hide()
    {
        // Deactivates at once, without a slide, and leaves the queued and current states
        // unchanged.
        this.gameObject.SetActive(false);
    }
}
