/*
 * Runs the options dialog as one shared window under the scene's Canvas, which shows the owner's
 * ID, nickname, account binding, flag and profile picture, and sets music and sound. The Instance
 * getter first looks for an existing child named Options_Window and only loads and attaches the
 * prefab when none is found. Awake looks up the child controls and wires the buttons once. Show
 * fills the fields from the current owner and audio settings each time it opens. Hide runs the
 * close callback and deactivates the window. A picked gallery photo is center-cropped to 256x256,
 * shown, and sent along with the profile update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TOptions_Window : MonoBehaviour {
	/// <summary>
	/// Shared by the static members; set by the Instance getter or by Awake and cleared in
	/// OnDestroy, so a destroyed window is found or rebuilt on next access.
	/// </summary>
	static TOptions_Window FInstance;

	Button Cancel_Button;

	public AudioClip Show_AudioClip;
	public AudioClip Press_AudioClip;

	public static TOptions_Window Instance
	{
		get 
		{
			if( FInstance == null )
			{
				GameObject canvas = THelper.Get_GameObject("Canvas", true);

                FInstance = THelper.GetChild_Component<TOptions_Window>(canvas, "Options_Window", false);

                if (FInstance == null)
				{
					var prefab = Resources.Load<TOptions_Window>( "Window/Options_Window" );
					FInstance = Object.Instantiate( prefab );
					FInstance.gameObject.transform.SetParent( canvas.transform );
					// SetParent keeps the world transform, which can leave the copy scaled under
					// the Canvas, so the scale is reset to one.
					FInstance.gameObject.transform.localScale = Vector3.one;
					// Naming the copy to match the lookup lets a later search under the Canvas
					// find it instead of loading another one.
					FInstance.name = "Options_Window";
				}
			}
			return FInstance;
		}
	}

	public static bool Is_Active
	{
		get
		{
			if (FInstance == null)
				return false;

			// Uses activeSelf, so a window whose Canvas is hidden still counts as active here.
			return FInstance.gameObject.activeSelf;
		}
	}

	public static void Off()
	{
		// Unlike Instance, Off never creates the window; it only hides one that already exists.
		if (FInstance == null)
			return;

		FInstance.Hide ();
	}

    // ID, NickName, Sound, Music
    Text ID_Text;
    InputField	NickName_InputField;
    TProFile_Image ProFile_Image;
    Button ProFile_Image_Button;
    Button Sound_Button;
    Image Sound_Disabled_Image;
    Slider Sound_Slider;
    Button Music_Button;
    Image Music_Disabled_Image;
    Slider Music_Slider;
    Text NickName_Label_Text;
    Text Binding_Text;
    TFlag_Image Flag_Image;
    Image FSelf_Image;
    Image Boader_Image;

    SystemLanguage FDefault_SystemLanguage;

    System.Action FClose_callback;

    void Awake()
	{
		// A second copy keeps the existing instance rather than replacing it.
		if (FInstance == null)
			FInstance = this;

		
		Cancel_Button = THelper.GetChild_Component<Button>(this.gameObject, "Cancel_Button", true );
		// Escape in Update calls this same listener, so both paths close through Hide and run the
		// callback.
		Cancel_Button.onClick.AddListener
		( 
            delegate() 
            {
                Hide();
			}
		);

        FSelf_Image = this.GetComponent<Image>();
        Boader_Image = THelper.GetChild_Component<Image>(this.gameObject, "Boader_Image", true);

        Music_Button = THelper.GetChild_Component<Button>(this.gameObject, "Music_Button", true);
        Music_Disabled_Image = THelper.GetChild_Component<Image>(this.gameObject, "Music_Disabled_Image", true);
        Music_Slider = THelper.GetChild_Component<Slider>(this.gameObject, "Music_Slider", true);

        Sound_Button = THelper.GetChild_Component<Button>(this.gameObject, "Sound_Button", true);
        Sound_Disabled_Image = THelper.GetChild_Component<Image>(this.gameObject, "Sound_Disabled_Image", true);
        Sound_Slider = THelper.GetChild_Component<Slider>(this.gameObject, "Sound_Slider", true);

        ID_Text = THelper.GetChild_Component<Text>(this.gameObject, "ID_Text", true);
        ProFile_Image = THelper.GetChild_Component<TProFile_Image>(this.gameObject, "ProFile_Image", true);
        ProFile_Image_Button = ProFile_Image.GetComponent<Button>();
        // Each click subscribes OnImagePicked to the gallery result; the handler removes itself
        // once a result arrives.
        ProFile_Image_Button.onClick.AddListener
        ( 
            delegate() 
            {
                // 갤러리에서 사진 가져오기
                AndroidCamera. Instance.OnImagePicked      += OnImagePicked;
                AndroidCamera. Instance.GetImageFromGallery();
            }
        );

        NickName_Label_Text = THelper.GetChild_Component<Text>(this.gameObject, "NickName_Label_Text", true);
        Binding_Text = THelper.GetChild_Component<Text>(this.gameObject, "Binding_Text", true);
        NickName_InputField = THelper.GetChild_Component<InputField>(this.gameObject, "NickName_InputField", true );
		NickName_InputField.onEndEdit.AddListener
		( 
			delegate( string _value ) 
			{
                // Empty input is ignored, so the owner's nickname is only overwritten with a
                // non-empty value before the update request.
                if (string.IsNullOrEmpty(_value) == false)
                {
                    // 서버에게 닉네임 바뀜을 알려준다.
                    TUsers.Instance.Owner.NickName = _value;

                    TClient.Instance.Req_Update_ProFile(TUsers.Instance.Owner.NickName, 0, null);
                }
            }
		);
        
        Music_Button.onClick.AddListener
            (
                delegate ()
                {
                    // The toggle applies at once: the disabled overlay shows while the flag is
                    // off, and the music volume is sent again straight away; the sound toggle only
                    // changes the flag and its overlay.
                    THelper.Music_Flag = !THelper.Music_Flag;
                    Music_Disabled_Image.gameObject.SetActive(!THelper.Music_Flag);

                    // Sound 재생
                    MusicManager.setVolume(THelper.Music_Volume, 0.0f);
                }
            );

        Sound_Button.onClick.AddListener
            (
                delegate ()
                {
                    THelper.Sound_Flag = !THelper.Sound_Flag;
                    Sound_Disabled_Image.gameObject.SetActive(!THelper.Sound_Flag);
                }
            );


        Flag_Image = THelper.GetChild_Component<TFlag_Image>(this.gameObject, "Flag_Image", true);
    }

    void OnDestroy()
	{
		FInstance = null;
	}
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {

		// Escape acts like the Cancel button.
		if (Input.GetKeyDown(KeyCode.Escape))
			Cancel_Button.onClick.Invoke ();
	}

    public void Show(System.Action _close_callback = null)
    {
        // A later Show replaces any callback that has not run yet.
        this.FClose_callback = _close_callback;

        THelper.PlaySound(Show_AudioClip);

        // 최상단으로...
        RectTransform my_rect = this.gameObject.GetComponent<RectTransform>();
        // Anchors at 0..1 with zero offsets stretch the window over its parent, and
        // SetAsLastSibling draws it above its siblings.
        my_rect.anchorMax = new Vector2(1, 1);
        my_rect.anchorMin = new Vector2(0, 0);
        my_rect.offsetMax = new Vector2(0f, 0f);
        my_rect.offsetMin = new Vector2(0f, 0f);

        my_rect.SetAsLastSibling();

        this.gameObject.SetActive(true);

        // BGImage 에니메이션
        LeanTween.alpha(FSelf_Image.rectTransform, 0.0f, 0.0f);
        LeanTween.alpha(FSelf_Image.rectTransform, 1.0f, 0.25f);

        LeanTween.scale(Boader_Image.rectTransform, Vector3.zero, 0.0f);
        LeanTween.scale(Boader_Image.rectTransform, Vector3.one, 0.25f).setEaseOutElastic();


        FDefault_SystemLanguage = TGameData.Instance.systemLanguage;

        TUser User = TUsers.Instance.Owner;
        if (User != null)
        {
            ID_Text.text = string.Format("{0}", User.Id);
            NickName_InputField.text = User.NickName;
            NickName_InputField.interactable = true;

            // Any binding value other than the two named ones is shown as Guest.
            switch (TClient.Instance.Binding_Account)
            {
                case TClient.GOOGLEPLAYER:
                    Binding_Text.text = "Google";
                    break;
                case TClient.APPLEPLAYER:
                    Binding_Text.text = "Apple";
                    break;
                default:
                    Binding_Text.text = "Guest";
                    break;
            }

            ProFile_Image.Show(User.Image_Url);
            

        }
        else
        {
            // With no owner the fields are blanked and the nickname can't be edited.
            ID_Text.text = string.Empty;
            NickName_InputField.text = string.Empty;
            NickName_InputField.interactable = false;

            Binding_Text.text = string.Empty;
        }

        // Listeners are removed before the stored volumes are written into the sliders, so that
        // setting the value does not count as a user change; removing them also stops repeated
        // Show calls from adding duplicate listeners.
        Music_Slider.onValueChanged.RemoveAllListeners();
        Sound_Slider.onValueChanged.RemoveAllListeners();

        Music_Disabled_Image.gameObject.SetActive(!THelper.Music_Flag);
        Sound_Disabled_Image.gameObject.SetActive(!THelper.Sound_Flag);


        Music_Slider.value = THelper.Music_Silder_Volume;
        Sound_Slider.value = THelper.Sound_Silder_Volume;

        Music_Slider.onValueChanged.AddListener
		( 
            delegate (float a)
            {
                SliderOnValueChanged(Music_Slider);
            }
		);

        Sound_Slider.onValueChanged.AddListener
        (
            delegate (float a)
            {
                SliderOnValueChanged(Sound_Slider);
            }
        );

        // The flag is only updated when an owner exists; otherwise the last country shown stays.
        if( TUsers.Instance.Owner != null )
            Flag_Image.Country_Code = TUsers.Instance.Owner.Country;
    }

    public void Hide()
    {
        // The callback runs once, before the window is deactivated.
        if ((FClose_callback != null))
            FClose_callback();
        // Hide is also reached through Off and Escape, so clearing the callback keeps it from
        // running twice.
        FClose_callback = null;

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Dragging a muted channel's slider to a new value turns that channel back on. Example: music
    /// off, stored 0.5, slider moved to 0.7: the values differ, so Music_Flag becomes true, 0.7 is
    /// stored, the overlay hides and the volume is sent. Only music pushes a volume to
    /// MusicManager.
    /// </summary>
    void SliderOnValueChanged(Object obj)
    {
        if (obj == Music_Slider)
        {
            if (Music_Slider.value != THelper.Music_Silder_Volume)
                THelper.Music_Flag = true;

            THelper.Music_Silder_Volume = Music_Slider.value;
            
            Music_Disabled_Image.gameObject.SetActive(!THelper.Music_Flag);

            // Sound 재생
            MusicManager.setVolume(THelper.Music_Volume, 0.0f);
        }
        else if( obj == Sound_Slider )
        {
            if( Sound_Slider.value != THelper.Sound_Silder_Volume )
                THelper.Sound_Flag = true;

            THelper.Sound_Silder_Volume = Sound_Slider.value;
            

            Sound_Disabled_Image.gameObject.SetActive(!THelper.Sound_Flag);
        }
    }

    /// <summary>
    /// Center-crops with "cover" scaling. Example: a 512x256 source into 256x256 gives ratios 0.5
    /// and 1, so ratio is 1; imgW is 512, and posx is 128, so u runs from 128/512 to 383/512, which
    /// is the middle half of the width. The crop is built by bilinear sampling with normalized
    /// coordinates, and Apply uploads it.
    /// </summary>
    Texture2D ClipTexture(Texture2D source, float canv_w, float canv_h)
    {
        float src_w = source.width;
        float src_h = source.height;
        float ratio_w = canv_w / src_w;
        float ratio_h = canv_h / src_h;
        float ratio = (ratio_w > ratio_h) ? ratio_w : ratio_h;

        float imgW = src_w * ratio;
        float imgH = src_h * ratio;
        float posx = (imgW - canv_w) / 2.0f;
        float posy = (imgH - canv_h) / 2.0f;

        Texture2D tex = new Texture2D((int)canv_w, (int)canv_h, TextureFormat.ARGB32, false);

        for (int y = 0; y < tex.height; y++)
        {
            Color pixel;
            for (int x = 0; x < tex.width; x++)
            {
                pixel = source.GetPixelBilinear((posx + x) / imgW, (posy + y) / imgH);
                tex.SetPixel(x, y, pixel);
            }
        }

        tex.Apply();

        return tex;
    }

    /// <summary>
    /// The handler unsubscribes whether or not picking succeeded; on success the 256x256 crop
    /// becomes a center-pivot sprite at 100 pixels per unit.
    /// </summary>
    void OnImagePicked(AndroidImagePickResult result)
    {
        if (result.IsSucceeded)
        {
            Image image = ProFile_Image.GetComponent<Image>();

            Texture2D pickedImage = ClipTexture(result.Image, 256.0f, 256.0f);

            Vector2 image_size = new Vector2(pickedImage.width, pickedImage.height);


            image.sprite = Sprite.Create(pickedImage, new Rect(0, 0, image_size.x, image_size.y), new Vector2(0.5f, 0.5f), 100);   // 100은 픽셀수, 많이 올리면 해상도가 높아짐....

            // Reads Owner.NickName, so it expects an owner to be set.
            TClient.Instance.Req_Update_ProFile(TUsers.Instance.Owner.NickName, 0, ProFile_Image.Image_Bytes);
        } 

        AndroidCamera.Instance.OnImagePicked -= OnImagePicked;
    }

}
