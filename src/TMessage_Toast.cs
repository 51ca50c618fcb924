/*
 * Shows short messages one at a time: a toast drops in from above the screen, stays, slides back
 * out, and then the next queued message, if any, is shown. Add_Toast and Show start a toast at
 * once, or put it on a static queue when one is already visible. Update runs a small state
 * machine: Next records a pending state and a delay, Update counts the delay down and switches
 * state, then animates position, scale and alpha for the current state. Music is paused while a
 * toast is visible, and Hide resumes it and runs that toast's finish callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class TMessage_Toast : MonoBehaviour {
    /// <summary>
    /// One queued request, holding the arguments given to Add_Toast or Show.
    /// </summary>
    public class TToast_Data {
        public string Message;
        public Action Finish_callback;
        public float Display_time = 5f;
    }

    enum TGameState {
        None,
        DisplayIn,
        Display,
        DisplayOut,
        Hide,
    }

    /// <summary>
    /// Set by Awake only when it is empty, and cleared by OnDestroy.
    /// </summary>
    static TMessage_Toast FInstance = null;
    /// <summary>
    /// Static, so queued toasts survive the instance being destroyed and rebuilt.
    /// </summary>
    static Queue<TToast_Data> FToast_Queue = new Queue<TToast_Data>();
    public AudioClip Show_audioClip;
    RectTransform FSelf_RectTransform;
    Text Message_Text;
    Image FSelf_Image;
    Color FDefault_Color;
    Text[] FText_ary;
    Color[] FText_Color_ary;
    Image[] FImage_ary;
    Color[] FImage_Color_ary;
    /// <summary>
    /// The state Update switches to once FNext_Delay reaches 0; None means nothing is pending.
    /// </summary>
    TGameState FNext_GameState;
    TGameState FGameState;
    /// <summary>
    /// Screen height divided by 1280, set in Start and used to place the toast above the visible
    /// area.
    /// </summary>
    float FScreen_Rate = 1f;
    float FNext_Delay = 0f;
    /// <summary>
    /// Seconds left in the current one-second in or out animation.
    /// </summary>
    float FDisplay_Time;
    Action FFinish_callback;

    /// <summary>
    /// This always builds a fresh copy from the prefab and leaves it inactive, so the first
    /// Add_Toast finds it hidden and shows right away.
    /// </summary>
    static public TMessage_Toast Instance {
        get {
            if (FInstance == null) {
                GameObject tp_parent = THelper.Get_GameObject("Canvas");
                TMessage_Toast tp_resource = Resources.Load<TMessage_Toast>("Window/Message_Toast");
                FInstance = Instantiate(tp_resource);
                FInstance.gameObject.transform.SetParent(tp_parent.transform);
                FInstance.gameObject.transform.localScale = Vector3.one;
                FInstance.gameObject.SetActive(false);
                FInstance.name = "Message_Toast";
            }
            return FInstance;
        }
    }

    static public bool Is_Active {
        get {
            if (FInstance == null) {
                return false;
            }
            return FInstance.gameObject.activeSelf;
        }
    }

    static public void Off() {
        if (FInstance == null) {
            return;
        }
        // The music that Show paused plays again; the finish callback is not run.
        if (FInstance.gameObject.activeSelf) THelper.UnpauseMusic();
        // The queue and state machine are left as they are, so queued toasts stay waiting.
        FInstance.gameObject.SetActive(false);
    }

    /// <summary>
    /// A toast added while nothing is shown starts at once, ahead of anything still in the queue.
    /// </summary>
    static public void Add_Toast(string _str, Action _finish_callback = null, float _display_time = 5f) {
        if(!Instance.gameObject.activeSelf) {     // 現在表示中でない場合即座に表示開始
            Instance.Show(_str, _finish_callback, _display_time);
            return;
        }

        FToast_Queue.Enqueue (new TToast_Data() { Message = _str, Finish_callback = _finish_callback, Display_time = _display_time });
    }

    // Use this for initialization
    void Awake () {
        if (FInstance == null) {
            FInstance = this;
        }
        FSelf_Image = GetComponent<Image>();
        FDefault_Color = FSelf_Image.color;
        Message_Text = THelper.GetChild_Component<Text>(gameObject, "Message_Text");
        FSelf_RectTransform = GetComponent<RectTransform>();

        // GetComponentsInChildren also returns components on this object, so FImage_ary includes
        // the root image.
        FText_ary = transform.GetComponentsInChildren<Text>();
        FText_Color_ary = new Color[FText_ary.Length];
        for(int i=0; i<FText_Color_ary.Length; i++) {
            FText_Color_ary[i] = FText_ary[i].color;
        }
        FImage_ary = transform.GetComponentsInChildren<Image>();
        FImage_Color_ary = new Color[FImage_ary.Length];
        for (int i = 0; i < FImage_Color_ary.Length; i++) {
            FImage_Color_ary[i] = FImage_ary[i].color;
        }
    }

    void Start() {
        // Screen.height is an int, and dividing by 1280f gives a float rate; a 1920-pixel-high
        // screen gives 1.5.
        FScreen_Rate = Screen.height / 1280f;
    }

    void OnDestroy() {
        FInstance = null;
    }

    /// <summary>
    /// Passing None clears the current state at once as well as the pending one.
    /// </summary>
    void Next (TGameState _state, float delay = 0) {
        FNext_Delay = delay;
        FNext_GameState = _state;
        if(_state == TGameState.None) {
            FGameState = TGameState.None;
        }
    }

    // Update is called once per frame
    void Update() {
        // Clamping to 0 lets the exact comparison below fire on the frame the delay runs out.
        if(FNext_Delay > 0) {
            FNext_Delay -= Time.deltaTime;
            if(FNext_Delay < 0) {
                FNext_Delay = 0;
            }
        }

        if (FNext_Delay == 0 && FNext_GameState != TGameState.None) {
            FGameState = FNext_GameState;
            FNext_GameState = TGameState.None;
            switch (FGameState) {
                case TGameState.DisplayIn:
                    FDisplay_Time = 1f;
                    break;
                case TGameState.Display:
                    // Display does nothing per frame; the toast stays for 3 seconds and then
                    // starts sliding out.
                    Next (TGameState.DisplayOut, 3f);
                    break;
                case TGameState.DisplayOut:
                    FDisplay_Time = 1f;
                    break;
                case TGameState.Hide:
                    // Hide runs first so the object is inactive, which lets the Show below start
                    // the next toast instead of queuing it. If the finish callback adds a toast
                    // itself, that toast is shown, and the dequeued one goes back to the end of
                    // the queue.
                    Hide ();
                    if (FToast_Queue.Count > 0) {
                        TToast_Data tp_toast_data = FToast_Queue.Dequeue ();
                        Show (tp_toast_data.Message, tp_toast_data.Finish_callback, tp_toast_data.Display_time);
                    }
                break;
            }
        }

        switch (FGameState) {
            case TGameState.DisplayIn:
                if (FDisplay_Time > 0) {
                    FDisplay_Time -= Time.deltaTime;
                    if (FDisplay_Time < 0) {
                        FDisplay_Time = 0;
                    }
                    // The toast moves from Screen.height / 2 * FScreen_Rate + 240 down to the
                    // center while shrinking from double size and fading in. Screen.height / 2 is
                    // integer division; on a 1920-pixel screen the start height is 960 * 1.5 + 240
                    // = 1680.
                    FSelf_RectTransform.anchoredPosition = Vector2.Lerp(new Vector2(0f, Screen.height / 2 * FScreen_Rate + 240f), Vector2.zero, Mathfx.easeOutBack(0f, 1f, 1f - FDisplay_Time / 1f));
                    FSelf_RectTransform.transform.localScale = Vector3.one * Mathf.Lerp(2f, 1f, 1f - FDisplay_Time / 1f);
                    FaderColor (1.0f - FDisplay_Time / 1f);
                    if(FDisplay_Time == 0) {
                        Next (TGameState.Display);
                    }
                }
                break;
            case TGameState.Display:
                break;
            case TGameState.DisplayOut:
                if (FDisplay_Time > 0) {
                    FDisplay_Time -= Time.deltaTime;
                    if (FDisplay_Time < 0) {
                        FDisplay_Time = 0;
                    }
                    // The reverse path with the opposite ease: the toast rises back off screen,
                    // grows to double size and fades out.
                    FSelf_RectTransform.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(0f, Screen.height / 2 * FScreen_Rate + 240f), Mathfx.easeInBack(0f, 1f, 1f - FDisplay_Time / 1f));
                    FSelf_RectTransform.transform.localScale = Vector3.one * Mathf.Lerp(1f, 2f, 1f - FDisplay_Time / 1f);
                    FaderColor (FDisplay_Time / 1f);
                    if(FDisplay_Time == 0) {
                        Next (TGameState.Hide);
                    }
                }
                break;
        }
    }

    public void Show(string _str, Action _finish_callback = null, float _display_time = 5f) {
        // A call made while a toast is visible is queued through Add_Toast instead.
        if(gameObject.activeSelf) {
            Add_Toast (_str, _finish_callback, _display_time);
            return;
        }
        FFinish_callback = _finish_callback;
        THelper.PauseMusic();
        // Zero keeps the DisplayIn branch idle until Update sets the one-second timer.
        FDisplay_Time = 0;
        Message_Text.text = _str;
        THelper.PlaySound(Show_audioClip);
        // Placed at the DisplayIn start position at once, so the first visible frame is off
        // screen.
        FSelf_RectTransform.anchoredPosition = new Vector3 (0f, Screen.height/2 * FScreen_Rate + 240f, 0f);
        FSelf_RectTransform.SetAsLastSibling();      // 処理の順番
        gameObject.SetActive(true);
        Next (TGameState.DisplayIn);
    }

    public void Hide() {
        THelper.UnpauseMusic();
        gameObject.SetActive(false);
        if(FFinish_callback != null) {
            FFinish_callback();
        }
    }

    /// <summary>
    /// Sets alpha _t on every child Text and Image while keeping their colors; the root image then
    /// gets FDefault_Color with that alpha, overriding its entry in FImage_ary.
    /// </summary>
    void FaderColor(float _t) {
        Color c;
        for(int i=0; i<FText_ary.Length; i++) {
            c = FText_ary [i].color;
            c.a = _t;
            FText_ary [i].color = c;
        }
        for(int i=0; i<FImage_ary.Length; i++) {
            c = FImage_ary [i].color;
            c.a = _t;
            FImage_ary [i].color = c;
        }
        c = FDefault_Color;
        c.a = _t;
        FSelf_Image.color = c;
    }
}
