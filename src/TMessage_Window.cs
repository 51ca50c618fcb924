/*
 * Runs a modal message dialog with up to two buttons, each with its own label and callback.
 * Instance reuses a Message_Window child of Canvas or creates one from a Resources prefab, and
 * Awake finds the child widgets by name and wires both buttons to hide the window before running
 * their callback. Show stretches the window over its parent, fills in the texts, plays a random
 * sound and starts the appear animation, while Update fades a smoke effect over half a second and
 * maps Escape to Cancel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TMessage_Window : MonoBehaviour {
    [HideInInspector]
    public Button OK_Button;
    Text OK_Button_Text;
    [HideInInspector]
    public Button Cancel_Button;
    Text Cancel_Button_Text;
    [HideInInspector]
    Text Message_Text;
    static TMessage_Window FInstance;
    _2dxFX_Smoke F2dxFX_Smoke;
    Image Boader_Image, FSelf_Image, Background_Image;
    string FMessage;
    string FOK_Label, FCancel_Label;
    public AudioClip[] Show_AudioClip_ary;
    Action FOK_callback, FCancel_callback;
    /// <summary>
    /// FAction_Time0 is the smoke fade length set by Show, and FAction_Time1 counts down from it to
    /// 0.
    /// </summary>
    float FAction_Time0 = 0;
    float FAction_Time1 = 0;

    static public TMessage_Window Instance {
        get {
            if (FInstance == null) {
                GameObject tp_parent = THelper.Get_GameObject("Canvas");
                FInstance = THelper.GetChild_Component<TMessage_Window>(tp_parent, "Message_Window", false);
                if (FInstance == null) {
                    TMessage_Window tp_resource = Resources.Load<TMessage_Window>("Window/Message_Window");
                    FInstance = Instantiate(tp_resource);
                    FInstance.gameObject.transform.SetParent(tp_parent.transform);
                    FInstance.gameObject.transform.localScale = Vector3.one;
                    FInstance.name = "Message_Window";
                }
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
        if(FInstance == null) {
            return;
        }
        FInstance.gameObject.SetActive(false);
    }

    void Awake() {
        FInstance = this;
        FSelf_Image = GetComponent<Image>();
        Boader_Image = THelper.GetChild_Component<Image>(gameObject, "Boader_Image");
        Background_Image = THelper.GetChild_Component<Image>(gameObject, "Background_Image");
        F2dxFX_Smoke = Background_Image.GetComponent<_2dxFX_Smoke>() as _2dxFX_Smoke;

        Message_Text = THelper.GetChild_Component<Text>(gameObject, "Message_Text");
        OK_Button = THelper.GetChild_Component<Button>(gameObject, "OK_Button");
        OK_Button_Text = THelper.GetChild_Component<Text>(gameObject, "OK_Button_Text");
        Cancel_Button = THelper.GetChild_Component<Button>(gameObject, "Cancel_Button");
        Cancel_Button_Text = THelper.GetChild_Component<Text>(gameObject, "Cancel_Button_Text");

        // Hide runs before the callback, so a callback that calls Show again keeps its dialog.
        OK_Button.onClick.AddListener(() => {
            Hide();
            if(FOK_callback != null) {
                FOK_callback();
            }
        });
        Cancel_Button.onClick.AddListener(() => {
            Hide();
            if(FCancel_callback != null) {
                FCancel_callback();
            }
        });
    }

    void OnDestroy() {
        FInstance = null;
    }

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
        // Escape invokes the cancel listeners directly, so it hides the window and runs the cancel
        // callback even when the Cancel button is hidden.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            Cancel_Button.onClick.Invoke();
            return;
        }
        // With the 0.5 s length from Show, 0.25 s in leaves FAction_Time1 at 0.25 and gives
        // _Value2 = Lerp(1, 0, 0.5) = 0.5; the value reaches 0 when the countdown ends.
        if(FAction_Time1 > 0) {
            FAction_Time1 -= Time.deltaTime;
            if(FAction_Time1 < 0) {
                FAction_Time1 = 0;
            }
            F2dxFX_Smoke._Value2 = Mathf.Lerp (1f, 0f, 1f - FAction_Time1 / FAction_Time0);
        }
    }

    /// <summary>
    /// An empty or null label hides its button, so the default cancel label leaves only OK.
    /// </summary>
    public void Show(string _message, string _ok_label, Action _ok_callback = null, string _cancel_label = "", Action _cancel_callback = null) {
        RectTransform tp_rectTransform = gameObject.GetComponent<RectTransform>();
        tp_rectTransform.anchorMax = new Vector2 (1f, 1f);
        tp_rectTransform.anchorMin = new Vector2 (0f, 0f);
        tp_rectTransform.offsetMax = new Vector2 (0f, 0f);
        tp_rectTransform.offsetMin = new Vector2 ( 0f, 0f);

        FMessage = _message;
        FOK_Label = _ok_label;
        FOK_callback = _ok_callback;
        FCancel_Label = _cancel_label;
        FCancel_callback = _cancel_callback;

        Message_Text.text = FMessage;
        OK_Button_Text.text = FOK_Label;
        Cancel_Button_Text.text = FCancel_Label;
        // Visibility is read back from the Text components after they have been assigned.
        OK_Button.gameObject.SetActive (!string.IsNullOrEmpty (OK_Button_Text.text));
        Cancel_Button.gameObject.SetActive (!string.IsNullOrEmpty (Cancel_Button_Text.text));

        FAction_Time0 = FAction_Time1 = 0.5f;
        // Random.Range with int bounds excludes the upper bound, so any clip in the array can be
        // picked.
        THelper.PlaySound(Show_AudioClip_ary[UnityEngine.Random.Range(0, Show_AudioClip_ary.Length)]);
        gameObject.SetActive(true);
        transform.SetAsLastSibling();

        // The zero-duration tweens first snap to transparent and to zero scale, so each Show
        // replays the fade and the elastic pop from the start.
        LeanTween.alpha (FSelf_Image.rectTransform, 0f, 0f);
        LeanTween.alpha (FSelf_Image.rectTransform, 1f, 0.25f);
        LeanTween.scale (Boader_Image.rectTransform, Vector3.zero, 0f);
        LeanTween.scale (Boader_Image.rectTransform, Vector3.one, 0.25f).setEaseOutElastic ();
    }

    /// <summary>
    /// Callbacks and texts are kept until the next Show replaces them.
    /// </summary>
    public void Hide() {
        gameObject.SetActive(false);
    }
}
