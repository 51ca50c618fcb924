/*
 * Covers the UI canvas with a full-screen image and animates its alpha to fade the screen in or
 * out, optionally loading a scene once the screen is opaque. Instance reuses a child named
 * Fader_Image under Canvas or builds one from a Resources prefab, and Awake and OnDestroy keep the
 * static reference current. Each public animation stretches the image over its parent, moves it to
 * the end of the sibling list and starts a coroutine that steps alpha every frame, while IsBusy
 * reports whether such a coroutine is running. FaderIn, FaderOut and Mask_On share FDefault_Color
 * and change only its alpha, so the prefab's RGB is kept.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class TFader_Image : MonoBehaviour {
    /// <summary>
    /// Set by Awake and cleared by OnDestroy, so a destroyed fader is rebuilt on the next Instance
    /// access.
    /// </summary>
    static private TFader_Image FInstance;
    /// <summary>
    /// True while a fade or shake coroutine runs; Mask_On leaves it untouched.
    /// </summary>
    bool FBuys_Flag = false;
    public AudioClip FaderIn_AudioClip, FaderOut_AudioClip;
    Image FSelf_Image;
    /// <summary>
    /// The image color captured in Awake; fades overwrite only its alpha, so its RGB carries
    /// through every fade.
    /// </summary>
    Color FDefault_Color;

    static public TFader_Image Instance {
        get {
            if (FInstance == null) {
                GameObject tp_parent = THelper.Get_GameObject("Canvas");
                FInstance = THelper.GetChild_Component<TFader_Image> (tp_parent, "Fader_Image", false);
                if (FInstance == null) {
                    // No child was found, so a copy of the prefab is made; when the prefab is
                    // active, Awake runs during Instantiate and sets FInstance as well.
                    TFader_Image tp_resource = Resources.Load<TFader_Image>("Window/Fader_Image");
                    FInstance = Instantiate(tp_resource);
                    FInstance.gameObject.transform.SetParent(tp_parent.transform);
                    FInstance.gameObject.transform.localScale = Vector3.one;
                    FInstance.name = "Fader_Image";
                }
            }
            return FInstance;
        }
    }

    /// <summary>
    /// Never creates the fader, so it reports false until one exists.
    /// </summary>
    static public bool Is_Active {
        get {
            if (FInstance == null) {
                return false;
            }
            return FInstance.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Like Is_Active, this never creates an instance.
    /// </summary>
    static public void Off() {
        if(FInstance == null) {
            return;
        }
        FInstance.gameObject.SetActive(false);
    }

    public bool IsBusy {
        get {
            return FBuys_Flag;
        }
    }

    void Awake() {
        FInstance = this;
        FSelf_Image = GetComponent<Image>();
        FDefault_Color = FSelf_Image.color;
    }

    void OnDestroy() {
        FInstance = null;
    }

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
    }

    /// <summary>
    /// Shows the fader fully opaque at once with no animation, the same state FaderIn ends in.
    /// </summary>
    public void Mask_On() {
        RectTransform tp_rectTransform = gameObject.GetComponent<RectTransform>();
        // Anchors at 0 and 1 with zero offsets stretch the rect over its whole parent, whatever
        // size the prefab had.
        tp_rectTransform.anchorMax = new Vector2(1f, 1f);
        tp_rectTransform.anchorMin = new Vector2(0f, 0f);
        tp_rectTransform.offsetMax = new Vector2(0f, 0f);
        tp_rectTransform.offsetMin = new Vector2(0f, 0f);
        // Being last among its siblings, it is drawn after them and covers the rest of the canvas.
        tp_rectTransform.SetAsLastSibling(); // parents のトップへ

        FDefault_Color.a = 1.0f;
        FSelf_Image.color = FDefault_Color;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Fades from transparent to opaque over _time seconds; when _scene_name is non-empty, that
    /// scene is loaded after the fade ends.
    /// </summary>
    public void FaderIn(float _time, string _scene_name = null) {
        RectTransform tp_rectTransform = gameObject.GetComponent<RectTransform>();
        tp_rectTransform.anchorMax = new Vector2(1f, 1f);
        tp_rectTransform.anchorMin = new Vector2(0f, 0f);
        tp_rectTransform.offsetMax = new Vector2(0f, 0f);
        tp_rectTransform.offsetMin = new Vector2(0f, 0f);
        tp_rectTransform.SetAsLastSibling(); // parents のトップへ

        gameObject.SetActive(true);
        StartCoroutine(OnCoroutine_FaderIn(_time, _scene_name));
    }

    public IEnumerator OnCoroutine_FaderIn (float _time, string _scene_name) {
        FBuys_Flag = true;
        // Real time since startup is used instead of scaled game time, so the fade still advances
        // when Time.timeScale is 0.
        float tp_t0 = Time.realtimeSinceStartup;
        float tp_t;
        while (true) {
            tp_t = Time.realtimeSinceStartup - tp_t0;
            // Clamping makes the last frame land exactly on _time, so alpha reaches its end value
            // and the equality test below ends the loop. With _time 2, a frame at 0.5 s gives
            // alpha 0.25, and any frame at or after 2 s gives 1.
            if(tp_t >= _time) {
                tp_t = _time;
            }
            FDefault_Color.a = tp_t / _time;
            FSelf_Image.color = FDefault_Color;
            if (tp_t == _time) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        FBuys_Flag = false;

        // The scene loads after IsBusy is cleared, with the screen left opaque.
        if(!String.IsNullOrEmpty (_scene_name)) {
            SceneManager.LoadScene(_scene_name);
        }
    }

    /// <summary>
    /// Unlike the fades, this uses white at 0.75 alpha instead of FDefault_Color, and it hides the
    /// object again when it ends.
    /// </summary>
    public void Shake_Red(float _time) {
        RectTransform tp_rectTransform = gameObject.GetComponent<RectTransform>();
        tp_rectTransform.anchorMax = new Vector2(1f, 1f);
        tp_rectTransform.anchorMin = new Vector2(0f, 0f);
        tp_rectTransform.offsetMax = new Vector2(0f, 0f);
        tp_rectTransform.offsetMin = new Vector2(0f, 0f);
        tp_rectTransform.SetAsLastSibling(); // parents のトップへ

        FSelf_Image.color = new Color(1.0f, 1.0f, 1.0f, 0.75f);
        gameObject.SetActive(true);
        StartCoroutine(OnCoroutine_Shake_Red(_time));
    }

    public IEnumerator OnCoroutine_Shake_Red(float _time) {
        FBuys_Flag = true;
        float tp_t0 = Time.realtimeSinceStartup;
        float tp_t;
        while (true) {
            tp_t = Time.realtimeSinceStartup - tp_t0;
            if(tp_t >= _time) {
                tp_t = _time;
            }

            // Alpha eases from 0.75 toward 0 as the elapsed fraction t/_time goes from 0 to 1.
            FSelf_Image.color = new Color(1.0f, 1.0f, 1.0f, Mathfx.easeInBack(0.75f,0f,tp_t / _time));
            if (tp_t == _time) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        gameObject.SetActive(false);
        FBuys_Flag = false;
    }

    /// <summary>
    /// The reverse of FaderIn: fades from opaque to transparent over _time seconds and then hides
    /// the object.
    /// </summary>
    public void FaderOut (float _time) {
        RectTransform tp_rectTransform = gameObject.GetComponent<RectTransform>();
        tp_rectTransform.anchorMax = new Vector2(1f, 1f);
        tp_rectTransform.anchorMin = new Vector2(0f, 0f);
        tp_rectTransform.offsetMax = new Vector2(0f, 0f);
        tp_rectTransform.offsetMin = new Vector2(0f, 0f);
        tp_rectTransform.SetAsLastSibling(); // parents のトップへ

        gameObject.SetActive(true);
        StartCoroutine(OnCoroutine_FaderOut(_time));
    }

    public IEnumerator OnCoroutine_FaderOut (float _time) {
        FBuys_Flag = true;
        float tp_t0 = Time.realtimeSinceStartup;
        float tp_t;
        while (true) {
            tp_t = Time.realtimeSinceStartup - tp_t0;
            if(tp_t >= _time) {
                tp_t = _time;
            }

            // With _time 2, a frame at 0.5 s gives alpha 0.75.
            FDefault_Color.a = 1.0f - tp_t / _time;
            FSelf_Image.color = FDefault_Color;
            if (tp_t == _time) {
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        // The object is hidden before IsBusy clears, so a caller waiting on IsBusy finds the fader
        // already gone.
        gameObject.SetActive(false);
        FBuys_Flag = false;
    }

}
