/*
 * A full-screen leaderboard window, reached through a lazily found or created singleton, that
 * feeds an EnhancedScroller from the shared TLeaderBoard_User_Datas store. Instance looks for an
 * existing window under the Canvas first and only loads the prefab from Resources when none is
 * found. Awake records the instance and caches child components by name. Show lays out and
 * animates the window, reloads the scroller and fills the player's own rank row, after which the
 * scroller calls back into the three delegate methods to build rows. Hide and Off only deactivate
 * the object, so the same instance is reused until destroyed.
 */
using com.ootii.Messages;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

public class TLeaderBoard_User_Window
        : MonoBehaviour
        , IEnhancedScrollerDelegate
{

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance rebuilds the window after it has been
    /// destroyed.
    /// </summary>
    static TLeaderBoard_User_Window FInstance;
    Image FSelf_Image;
    Image Boader_Image;

    Button Cancel_Button;
    Image NoneData_Image;
    Text NoneData_Text;
    TBusy_Image Busy_Image;
    Text Owner_LeaderBoard_Text;
    TLeaderBoard_User_Group Owner_LeaderBoard_User;
    Text Id_Text;
    Text Title_Text;

    [HideInInspector]
    public EnhancedScroller scroller;

    System.Action FCancel_callback;


    public TLeaderBoard_User_CellView LeaderBoard_User_CellView_Prefab;


    
    public static TLeaderBoard_User_Window Instance
    {
        get
        {
            if (FInstance == null)
            {
                GameObject ParentCanvas = THelper.Get_GameObject("Canvas", true);
                // Searching the Canvas first reuses a window already in the scene instead of
                // spawning a second one.
                FInstance = THelper.GetChild_Component<TLeaderBoard_User_Window>(ParentCanvas, "LeaderBoard_User_Window", false);
                if (FInstance == null)
                {
                    var prefab = Resources.Load<TLeaderBoard_User_Window>("Window/LeaderBoard_User_Window");
                    FInstance = Instantiate(prefab);
                    // Parenting under the Canvas and resetting scale to one keeps the window at
                    // its authored size in canvas space.
                    FInstance.gameObject.transform.SetParent(ParentCanvas.transform);
                    FInstance.gameObject.transform.localScale = Vector3.one;
                    FInstance.name = "LeaderBoard_User_Window";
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
            // activeSelf reads only this object's own flag, so it can be true while a parent is
            // inactive.
            return FInstance.gameObject.activeSelf;
        }
    }

    public static void Off()
    {
        if (FInstance == null)
            return;
        FInstance.gameObject.SetActive(false);
    }


    void Awake()
    {
        FInstance = this;
        FSelf_Image = this.GetComponent<Image>();
        Boader_Image = THelper.GetChild_Component<Image>(gameObject, "Boader_Image", true);
        Cancel_Button = THelper.GetChild_Component<Button>(gameObject, "Cancel_Button", true);
        // Cancel only hides the window; the instance and its cached references stay alive for the
        // next Show.
        Cancel_Button.onClick.AddListener(() => {Hide(); });
        NoneData_Image = THelper.GetChild_Component<Image>(gameObject, "NoneDatat_Image", true);
        NoneData_Text = THelper.GetChild_Component<Text>(gameObject, "NoneDatat_Text", true);
        scroller = THelper.GetChild_Component<EnhancedScroller>(gameObject, "Scroller", true);
        Owner_LeaderBoard_Text = THelper.GetChild_Component<Text>(gameObject, "Owner_LeaderBoard_Text", true);
        Owner_LeaderBoard_User = THelper.GetChild_Component<TLeaderBoard_User_Group>(gameObject, "Owner_LeaderBoard_User", true);
        // Id_Text is searched inside the owner row, so that row must be found on the line above
        // first.
        Id_Text = THelper.GetChild_Component<Text>(Owner_LeaderBoard_User.gameObject, "Id_Text", true);
        Title_Text = THelper.GetChild_Component<Text>(gameObject, "Title_Text", true);
    }


    void Start()
    {
        // From here on the scroller asks this object for cell counts, sizes and views.
        scroller.Delegate = this;
    }


    void OnDestroy()
    {
        FInstance = null;
    }


    void Update()
    {
    }

	
	/// <summary>
	/// Show.
	/// </summary>
    public void Show(System.Action _cancel_callback = null)
    {

        // Window.
        RectTransform _rect = this.gameObject.GetComponent<RectTransform>();
        // Anchors spanning 0 to 1 with zero offsets stretch the window over its whole parent rect.
        _rect.anchorMax = new Vector2(1, 1);
        _rect.anchorMin = new Vector2(0, 0);
        _rect.offsetMax = new Vector2(0, 0);
        _rect.offsetMin = new Vector2(0, 0);


        // Callback.
        FCancel_callback = _cancel_callback;


        // Tween.
        // Fade to Fade IN.
        LeanTween.alpha(FSelf_Image.rectTransform, 0f, 0f);
        // The zero-duration call above snaps alpha to 0, so this always fades from transparent to
        // opaque over 0.25 seconds.
        LeanTween.alpha(FSelf_Image.rectTransform, 1f, 0.25f);

        // Zoom to Zoom OUT.
        LeanTween.scale(Boader_Image.rectTransform, Vector3.zero, 0f);
        // Same pattern as the fade: snap to zero scale, then grow to full size with an elastic
        // overshoot.
        LeanTween.scale(Boader_Image.rectTransform, Vector3.one, 0.25f).setEaseOutElastic();


        // User.
        scroller.ReloadData(0f);
        Owner_LeaderBoard_Text.text = "Your Rank:";


        // Set Data.
        NoneData_Image.gameObject.SetActive(TLeaderBoard_User_Datas.Instance.Total_CC == 0);
        NoneData_Text.text = "No Rank Data!!";
        Title_Text.text = "-Best Of Bumper Car-";
        

        if (TLeaderBoard_User_Datas.Instance.Owner_LeaderBoard_User_Data != null)
        {
            Id_Text.text = THelper.Print_Rank(TLeaderBoard_User_Datas.Instance.Owner_LeaderBoard_User_Data.Idx);
            Owner_LeaderBoard_User.Set_Data(TLeaderBoard_User_Datas.Instance.Owner_LeaderBoard_User_Data);
            Owner_LeaderBoard_User.gameObject.SetActive(true);
        }
        else
        {
            Id_Text.text = "...";
            Owner_LeaderBoard_User.gameObject.SetActive(false);
        }


        // Active.
        gameObject.SetActive(true);
        // As the last sibling, the window draws on top of the other Canvas children.
        transform.SetAsLastSibling();
    }

    
    public void Hide()
    {
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Get cell cound.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return TLeaderBoard_User_Datas.Instance.Total_CC;
    }

	
	/// <summary>
	/// Get cell view size.
	/// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        // Every row is 148 units tall, so 10 rows give 1480 units of content before any spacing.
        return 148f;
    }

    
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The scroller hands back a recycled cell when one is free, so every field must be reset
        // through SetData.
        TLeaderBoard_User_CellView cellView = scroller.GetCellView(LeaderBoard_User_CellView_Prefab) as TLeaderBoard_User_CellView;
        cellView.name = "Cell " + dataIndex.ToString();

        // Data.
        TLeaderBoard_User_Datas.TLeaderBoard_User_Data data = null;

        // For an index at or past Total_CC, data stays null and the cell receives null.
        if (dataIndex < TLeaderBoard_User_Datas.Instance.Total_CC)
        {
            data = TLeaderBoard_User_Datas.Instance.Get_By_Idx(dataIndex, true);

        }

        cellView.SetData(data);

        return cellView;
    }
}
