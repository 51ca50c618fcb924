/*
 * Shows a pop-up offering one game area for a free try or a coin purchase. Show stores the area
 * data and up to three callbacks, subscribes to TEventArgs and plays an open animation. Cancel
 * runs the cancel callback and hides the window. Free Try plays a rewarded Unity Ads video, or an
 * AdMob interstitial when none is ready, and FreeTry_HandleShowResult picks the callback. Buy
 * sends a request through TTitle_Client, and OnEventArgs handles the Ret_Buy_Item reply. Hide
 * deactivates the window and unsubscribes, so only an open window reacts to buy replies.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

// 顯示關卡訊息
public class TArea_Window : MonoBehaviour
{
  /// <summary>
  /// Cached window; OnDestroy clears it so the next Instance call looks it up or builds it again.
  /// </summary>
  private static TArea_Window FInstance;

  // 控制項目
  private Image Boader_Image;
  private Image FSelf_Image;
  private Button Cancel_Button;
  private Button FreeTry_Button;
  private Button Buy_Button;
  private Text Buy_Button_Text;

  public Sprite[] Area_Sprite_ary;

  // CallBack
  private Action FFreeTry_callback;
  private Action FBuy_callback;
  private Action FCancel_callback;

  // 顯示的關卡
  private TTitle_Client.TArea_Data FArea_Data;

  public TArea_Window()
  {
  }

  // 取得執行實體 TArea_Window
  public static TArea_Window Instance
  {
    get
    {
      // Lookup order is an existing "Area_Window" child under "Canvas" first, and only then a new
      // copy of the Resources prefab.
      if (FInstance == null)
      {
        GameObject Canvas = THelper.Get_GameObject("Canvas");
        FInstance = THelper.GetChild_Component<TArea_Window>(Canvas, "Area_Window");

        if (FInstance == null)
        {
          TArea_Window Res = Resources.Load<TArea_Window>("Window/Area_Window");
          FInstance = Instantiate(Res);
          FInstance.gameObject.transform.SetParent(Canvas.transform);
          // Reparenting keeps world scale by default, so local scale is set back to one under the
          // canvas.
          FInstance.gameObject.transform.localScale = Vector3.one;
          FInstance.name = "Area_Window";
        }
      }

      return FInstance;
    }
  }

  // 檢查是否有啟動
  public static bool Is_Active
  {
    get
    {
      if (FInstance == null)
      {
        // Unlike Instance, this never creates the window; a window that was never built counts as
        // inactive.
        return false;
      }

      return FInstance.gameObject.activeSelf;
    }
  }

  void Awake()
  {      
    FSelf_Image = GetComponent<Image>();
    Boader_Image = THelper.GetChild_Component<Image>(gameObject, "Boader_Image");

    Cancel_Button = THelper.GetChild_Component<Button>(gameObject, "Cancel_Button");
    // The cancel callback runs before Hide, while FArea_Data and the callbacks are still set.
    Cancel_Button.onClick.AddListener(() =>
    {
      if (FCancel_callback != null) FCancel_callback();
      Hide();
    });

    FreeTry_Button = THelper.GetChild_Component<Button>(gameObject, "FreeTry_Button");
    FreeTry_Button.onClick.AddListener(() =>
    {
      // The busy window stays up until a result handler or the purchase toast hides it.
      TBusy_Window.Instance.Show();

      if (Advertisement.IsReady("rewardedVideo"))
      {
        ShowOptions options = new ShowOptions();
        options.resultCallback = FreeTry_HandleShowResult;
        Advertisement.Show("rewardedVideo", options);
      }
      else
      {
        // Free Try免費試玩看廣告影片
        THelper.Show_Admob_InterstitialAd(true, true);
        // The fallback counts as a finished video right away, so the free try is granted after the
        // interstitial is requested.
        FreeTry_HandleShowResult(ShowResult.Finished);
      }
    });

    Buy_Button = THelper.GetChild_Component<Button>(gameObject, "Buy_Button");
    Buy_Button.onClick.AddListener(() =>
    {
      TBusy_Window.Instance.Show();
      // The reply comes back as a Ret_Buy_Item event handled by OnEventArgs, which is subscribed
      // only while the window is shown.
      TTitle_Client.Instance.Req_Buy_Item("Buy_Area", FArea_Data.Id, 0);
    });

    Buy_Button_Text = THelper.GetChild_Component<Text>(gameObject, "Buy_Button_Text");
  }

  // 強制關閉視窗
  public static void Off()
  {
    // Does nothing if the window was never created; no callback runs.
    if (FInstance == null) return;
    FInstance.gameObject.SetActive(false);
  }

  void Start ()
  {
    if (Advertisement.isSupported && !Advertisement.isInitialized)
    {
      Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
    }
  }

  void OnDestroy()
  {
    // Unsubscribes here as well, since a destroyed window may still be registered when it is
    // destroyed without Hide.
    TEventArgs.OnEventArgs -= new TEventArgs.OnEventArgsHandler(OnEventArgs);
    FInstance = null;
  }

  void OnEventArgs(TEventArgs e)
  {
    string Message = string.Empty;
    switch (e.ID)
    {
      // 收到購買指令
      case TEventArgs.IDs.Ret_Buy_Item:
        // 檢查類型
        switch (e.Get<string>("Item_Type"))
        {
          // 購買關卡
          case "Buy_Area":
            // Success is read from FArea_Data.Used when the reply arrives, not from a field of the
            // event; any nonzero value counts as bought.
            if (FArea_Data.Used != 0)
            {
              Message = "Buy Aarea Success!!!";
            }
            else
            {
              Message = "Buy Aarea Fault!!!";
            }
            break;
        }

        // The busy window is hidden and the buy or cancel callback runs only from the toast's
        // completion callback.
        TMessage_Toast.Instance.Show(Message, () => {

          TBusy_Window.Instance.Hide();

          if (FArea_Data.Used != 0)
          {
            if (FBuy_callback != null) FBuy_callback();
          }
          else
          {
            if (FCancel_callback != null) FCancel_callback();
          }
        }, 5.0f);

        // Hides at once, so only the first Ret_Buy_Item reply after Show reaches this window.
        Hide();
        break;
    }
  }

	void Update ()
  {
	}

  // 顯示視窗
  public void Show(TTitle_Client.TArea_Data _area_data, Action _freetry_callback = null, Action _buy_callback = null, Action _cancel_callback = null)
  {
    // Hide removes this handler; each Show should be followed by one Hide so the handler is added
    // only once.
    TEventArgs.OnEventArgs += new TEventArgs.OnEventArgsHandler(OnEventArgs);

    // 更換大小
    RectTransform Root = gameObject.GetComponent<RectTransform>();
    // Zero offsets with anchors at 0 and 1 stretch the window to fill its parent.
    Root.anchorMax = new Vector2(1, 1);
    Root.anchorMin = new Vector2(0, 0);
    Root.offsetMax = new Vector2(0, 0);
    Root.offsetMin = new Vector2(0, 0);

    // 紀錄變數
    FArea_Data = _area_data;
    FFreeTry_callback = _freetry_callback;
    FBuy_callback = _buy_callback;
    FCancel_callback = _cancel_callback;

    // 顯示效果
    gameObject.SetActive(true);
    // Moving to the last sibling draws the window above the other children of the canvas.
    transform.SetAsLastSibling();

    // The zero-time tweens reset alpha and scale first, so each opening fades in and scales up
    // from the same start.
    LeanTween.alpha(FSelf_Image.rectTransform, 0, 0);
    LeanTween.alpha(FSelf_Image.rectTransform, 1, 0.25f);

    LeanTween.scale(Boader_Image.rectTransform, Vector3.zero, 0);
    LeanTween.scale(Boader_Image.rectTransform, Vector3.one, 0.25f).setEaseOutElastic();

    Buy_Button_Text.text = string.Format("{0} Buy", FArea_Data.Coin);
    // The button is enabled only when the client's coins cover the cost; with 250 coins and a cost
    // of 300 it stays disabled.
    Buy_Button.interactable = TClient.Instance.Coin >= FArea_Data.Coin;
  }

  // 隱藏視窗
  public void Hide()
  {
    gameObject.SetActive(false);
    TEventArgs.OnEventArgs -= new TEventArgs.OnEventArgsHandler(OnEventArgs);
  }

  //廣告播放状态
  private void FreeTry_HandleShowResult(ShowResult result)
  {
    // Finished runs the free-try callback after the toast. Skipped and Failed both hide the busy
    // window and run the cancel callback.
    switch (result)
    {
      //广告播放完成
      case ShowResult.Finished:
        // 處理使用者購買
        TMessage_Toast.Instance.Show("Free Try Aarea Success!!!", () => {

          TBusy_Window.Instance.Hide();

          if (FFreeTry_callback != null) FFreeTry_callback();
        }, 5.0f);
        break;

      //玩家在播放广告期间关闭广告界面
      case ShowResult.Skipped:
        TBusy_Window.Instance.Hide();
        if (FCancel_callback != null) FCancel_callback();
        break;

      //广告播放失败
      case ShowResult.Failed:
        TBusy_Window.Instance.Hide();
        if (FCancel_callback != null) FCancel_callback();
        break;
    }
    // Runs for every result, also before the Finished toast calls back.
    Hide();
  }
}
