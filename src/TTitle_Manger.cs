/*
 * Drives the title screen through a delayed state machine: it connects to the server, binds a
 * guest or Google Play account, logs in, loads title data, and then shows the area buttons and
 * starts a periodic area refresh. Next only records a pending state and a delay. Update dispatches
 * that state once the delay runs out, and OnEventArgs and the Google Play callbacks feed server
 * and sign-in results back in through Next. Buttons are wired once in Awake, and every area choice
 * ends in OnLoad_GameArea, which fades into a game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SA.Common.Pattern;

public class TTitle_Manger : MonoBehaviour {
  private static TTitle_Manger FInstance;

  private Button Back_Button;
  
  private Button Account_Button;
  private Image Login_Icon_Image0;
  private Image Login_Icon_Image1;


  private Button Shop_Button;
  private Button Mivotec_Button;
  private Button Rank_Button;
  private Button Rate_Button;
  private Button Options_Button;

  private Text TotalRank_Text;


  /// <summary>
  /// Slot _cnt holds area id _cnt+1, and the online text, locked image and free-try image arrays
  /// share the same index.
  /// </summary>
  private Button[] Area_Button_ary = new Button[4];

  private Text[] OnLine_Text_ary = new Text[4];
  private Image[] Locked_Image_ary = new Image[4];
  private Image[] FreeTry_Image_ary = new Image[4];

  /// <summary>
  /// Pending state waiting for dispatch; None means nothing is queued.
  /// </summary>
  private TGameState FNext_GameState;
  private TGameState FGameState;
  /// <summary>
  /// Seconds left before the pending state is dispatched.
  /// </summary>
  private float FNext_Delay;
  /// <summary>
  /// Countdown to the next area-data request; 0 means idle, and only Req_Start and Ret_Area_Data
  /// arm it.
  /// </summary>
  private float FUpdate_Area_Data_Time;

  /// <summary>
  /// Req_ states send a request, and Ret_ states react to the replies that OnEventArgs turns into
  /// states.
  /// </summary>
  private enum TGameState {
    None = 0,
    Ret_Connected,
    Ret_Discounted,
    Req_Login,
    Ret_Login,
    Req_Connect_Server, Ret_Connect_Server_Err,
    Req_Title_Data, Ret_Title_Data,
    Req_Start,
    Req_Exit
  }

  public static TTitle_Manger Instance {
    get {
      return FInstance;
    }
  }

  private void Awake() {
    TTitle_Manger.FInstance = this;

    GameObject _go = THelper.Get_GameObject("Canvas", true);

    for (int _cnt = 0; _cnt < Area_Button_ary.Length; ++_cnt) {
      TTitle_Client.TArea_Data _area_data;
      // A fresh copy per iteration is needed because C# for-loop variables are shared by closures;
      // capturing _cnt directly would give every button the value 4 after the loop, while the copy
      // gives button 0 area 1.
      int _area_id = _cnt + 1;
      Area_Button_ary[_cnt] = THelper.GetChild_Component<Button>(_go, string.Format("Area_Button{0}", _cnt), true);
      Area_Button_ary[_cnt].onClick.AddListener(delegate () {
        _area_data = TTitle_Client.Instance.Get_Area_Data(_area_id);
        // Prompts only for an area that exists, has Used equal to 0 and is not yet in
        // Free_Area_List; every other click loads the area directly.
        if ((TGame_Manger.Free_Area_List.IndexOf(_area_id) < 0) && (_area_data != null) && (_area_data.Used == 0)) {
          // The first callback records the area in Free_Area_List once and loads it, the second
          // loads it without recording, and the third does nothing.
          TArea_Window.Instance.Show(_area_data, delegate () {
            if (TGame_Manger.Free_Area_List.IndexOf(_area_id) < 0) {
              TGame_Manger.Free_Area_List.Add(_area_id);
            }
            TGame_Manger.Area_Id = _area_id;
            TGame_Manger.Room_Id = 0;

            OnLoad_GameArea();
          }, delegate () {
            TGame_Manger.Area_Id = _area_id;
            TGame_Manger.Room_Id = 0;

            OnLoad_GameArea();
          },delegate () {
          });
        }
        else {
          TGame_Manger.Area_Id = _area_id;
          TGame_Manger.Room_Id = 0;

          OnLoad_GameArea();
        }
      });

      OnLine_Text_ary[_cnt] = THelper.GetChild_Component<Text>(Area_Button_ary[_cnt].gameObject, "OnLine_Text", true);

      Locked_Image_ary[_cnt] = THelper.GetChild_Component<Image>(Area_Button_ary[_cnt].gameObject, "Locked_Image", true);
      FreeTry_Image_ary[_cnt] = THelper.GetChild_Component<Image>(Area_Button_ary[_cnt].gameObject, "FreeTry_Image", true);
    }

    Back_Button = THelper.GetChild_Component<Button>(_go, "Back_Button", true);
    Back_Button.onClick.AddListener(delegate () {
      // Confirming fades in over 0.25 seconds with the "ExitGame" target.
      TMessage_Window.Instance.Show("Exit Game?", "Exit", delegate () {
        TFader_Image.Instance.FaderIn(0.25f, "ExitGame");
      }, "Cancel", delegate () {
      });
    });



    Account_Button = THelper.GetChild_Component<Button>(_go, "Account_Button", true);
    // A guest binding tries to switch to Google Play, and any other binding reverts to guest and
    // logs in again.
    Account_Button.onClick.AddListener(delegate () {
      if (TClient.Instance.Binding_Account == TClient.GUESTPLAYER) {
        if (Singleton<GooglePlayConnection>.Instance.IsConnected) {
          if (TClient.Instance.Binding_Account == TClient.GOOGLEPLAYER) {
            TBusy_Window.Instance.Show();
            // Removing before adding keeps each handler subscribed only once, even after repeated
            // clicks.
            GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
            GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
            GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;

            GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
            GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
            GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;

            Singleton<GooglePlayConnection>.Instance.Disconnect();
          }
          else {
            // When Google Play is already connected, its player identity is copied and login
            // starts right away.
            TClient.Instance.Binding_Account = TClient.GOOGLEPLAYER;
            TClient.Instance.Binding_UID = Singleton<GooglePlayManager>.Instance.player.playerId;
            TClient.Instance.Binding_NickName = Singleton<GooglePlayManager>.Instance.player.name;
            TClient.Instance.Binding_Image_Url = Singleton<GooglePlayManager>.Instance.player.iconImageUrl;

            Next(TGameState.Req_Login);
          }
        }
        else {
          GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
          GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
          GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;

          GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
          GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
          GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
          
          // The outcome arrives through the three handlers subscribed just above.
          Singleton<GooglePlayConnection>.Instance.Connect();
        }
      }
      else {
        // Clears every binding field so that the next login goes out as a guest.
        TClient.Instance.Binding_Account = TClient.GUESTPLAYER;
        TClient.Instance.Binding_UID = string.Empty;
        TClient.Instance.Binding_NickName = string.Empty;
        TClient.Instance.Binding_Image_Url = string.Empty;

        Next(TGameState.Req_Login);
      }
    });
    
    Shop_Button = THelper.GetChild_Component<Button>(_go, "Shop_Button", true);
    Shop_Button.onClick.AddListener(delegate () {
      TShop_Window.Instance.Show(null);
    });

    Mivotec_Button = THelper.GetChild_Component<Button>(_go, "Mivotec_Button", true);
    Mivotec_Button.onClick.AddListener(delegate () {
      Application.OpenURL("https://www.facebook.com/telrevex/");
    });
    
    Rank_Button = THelper.GetChild_Component<Button>(_go, "Rank_Button", true);
    Rank_Button.onClick.AddListener(delegate () {
      TLeaderBoard_User_Window.Instance.Show(null);
    });

    Rate_Button = THelper.GetChild_Component<Button>(_go, "Rate_Button", true);
    Rate_Button.onClick.AddListener(delegate () {
      Application.OpenURL("market://details?id=com.mivotec.playcario");
    });

    Options_Button = THelper.GetChild_Component<Button>(_go, "Options_Button", true);
    Options_Button.onClick.AddListener(delegate () {
      TOptions_Window.Instance.Show(null);
    });


    TotalRank_Text = THelper.GetChild_Component<Text>(_go, "TotalRank_Text", true);

    Login_Icon_Image0 = THelper.GetChild_Component<Image>(_go, "Login_Icon_Image0", true);
    Login_Icon_Image1 = THelper.GetChild_Component<Image>(_go, "Login_Icon_Image1", true);
  }

  /// <summary>
  /// A later call replaces any pending state and delay; None also clears FGameState at once, which
  /// cancels the queued step.
  /// </summary>
  private void Next(TGameState _state, float delay = 0f) {
    FNext_Delay = delay;
    FNext_GameState = _state;

    if (_state == TGameState.None) FGameState = TGameState.None;
  }

  private void Start() {
    THelper.Init_Admob_InterstitialAd();

    // The title screen runs with the screen kept awake and capped at 30 frames per second.
    Screen.sleepTimeout = SleepTimeout.NeverSleep;
    THelper.Screen_FrameRate = 30;

    TFader_Image.Instance.Mask_On();

    TShop_Window.Off();

    // Paired with the unsubscribe in OnDestroy, so server events stop once this object is gone.
    TEventArgs.OnEventArgs += OnEventArgs;

    Login_Icon_Image0.gameObject.SetActive(true);
    Login_Icon_Image1.gameObject.SetActive(false);

    // Starts the chain; Connect_Srevr runs on the first Update.
    Next(TGameState.Req_Connect_Server);
  }

  private void Update() {
    // Escape opens the exit prompt only when no message, shop or options window is open, and
    // either way the rest of Update, including the dispatch and the refresh timer, is skipped that
    // frame.
    if (Input.GetKeyDown(KeyCode.Escape)) {
      if (!TMessage_Window.Is_Active && !TShop_Window.Is_Active && !TOptions_Window.Is_Active) {
        Back_Button.onClick.Invoke();
      }
      return;
    }

    // Clamped to exactly zero because dispatch tests for equality; for example, 0.1 with 0.033 s
    // frames goes 0.067, 0.034, 0.001, then -0.032, which becomes 0 and dispatches on that frame.
    if (FNext_Delay > 0f) {
      FNext_Delay -= Time.deltaTime;
      if (FNext_Delay < 0f) FNext_Delay = 0f;
    }

    if ((FNext_Delay == 0f) && (FNext_GameState != TGameState.None)) {
      // The pending state is cleared before the switch so that a Next call inside a case queues a
      // new state for a later frame, which means at most one state runs per frame.
      FGameState = FNext_GameState;
      FNext_GameState = TGameState.None;

      switch (FGameState) {
        case TGameState.Ret_Connected:
          // A Google Play binding reuses a live connection or reconnects through the handlers, and
          // any other binding falls back to guest.
          if (TClient.Instance.Binding_Account == TClient.GOOGLEPLAYER) {
            if (Singleton<GooglePlayConnection>.Instance.IsConnected) {
              TClient.Instance.Binding_Account = TClient.GOOGLEPLAYER;
              TClient.Instance.Binding_UID = Singleton<GooglePlayManager>.Instance.player.playerId;
              TClient.Instance.Binding_NickName = Singleton<GooglePlayManager>.Instance.player.name;
              TClient.Instance.Binding_Image_Url = Singleton<GooglePlayManager>.Instance.player.iconImageUrl;

              Next(TGameState.Req_Login);
            }
            else {
              GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
              GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
              GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;

              GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
              GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
              GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;

              Singleton<GooglePlayConnection>.Instance.Connect();
            }
          }
          else {
            TClient.Instance.Binding_Account = TClient.GUESTPLAYER;
            TClient.Instance.Binding_UID = string.Empty;
            TClient.Instance.Binding_NickName = string.Empty;
            TClient.Instance.Binding_Image_Url = string.Empty;

            Next(TGameState.Req_Login);
          }
          break;
        case TGameState.Ret_Discounted:
          // Reconnect restarts from Req_Connect_Server, and Exit fades out to "ExitGame".
          TMessage_Window.Instance.Show("The connection is broken and the game is left.", "Reconnect", delegate () {
            Next(TGameState.Req_Connect_Server);
          }, "Exit", delegate () {
            TFader_Image.Instance.FaderIn(0.25f, "ExitGame");
          });
          break;

        case TGameState.Req_Connect_Server:
          // 0 shows the busy window and waits for the Ret_Connected event, 1 skips login and goes
          // straight to Ret_Login, and -1 moves to Ret_Connect_Server_Err; any other value queues
          // nothing.
          switch (TClient.Instance.Connect_Srevr()) {
            case 0: TBusy_Window.Instance.Show(); break;
            case 1: Next(TGameState.Ret_Login); break;
            case -1: Next(TGameState.Ret_Connect_Server_Err); break;
          }
          break;
        case TGameState.Ret_Connect_Server_Err:
        break;

        case TGameState.Req_Login:
          // The busy window stays up until Req_Start hides it.
          TBusy_Window.Instance.Show();
          TClient.Instance.Req_Login();
        break;
        case TGameState.Ret_Login:
          Next(TGameState.Req_Title_Data);
        break;

        case TGameState.Req_Title_Data:
          // The reply comes back as the Ret_Title_Data event.
          TTitle_Client.Instance.Req_Title_Data();
        break;
        case TGameState.Ret_Title_Data:
          Next(TGameState.Req_Start);
        break;

        case TGameState.Req_Start:
          // Login_Icon_Image0 marks a guest and Login_Icon_Image1 marks any bound account.
          Login_Icon_Image0.gameObject.SetActive(TClient.Instance.Binding_Account == TClient.GUESTPLAYER);
          Login_Icon_Image1.gameObject.SetActive(TClient.Instance.Binding_Account != TClient.GUESTPLAYER);

          TBusy_Window.Instance.Hide();
          TFader_Image.Instance.FaderOut(0.5f);

          {
            TTitle_Client.TArea_Data _area_data;
            for (int _cnt = 0; _cnt < Area_Button_ary.Length; ++_cnt) {
              _area_data = TTitle_Client.Instance.Get_Area_Data(_cnt + 1);
              // An area with no data has its button hidden.
              if (_area_data == null) {
                Area_Button_ary[_cnt].gameObject.SetActive(false);
                continue;
              }

              OnLine_Text_ary[_cnt].text = _area_data.Player_Count.ToString();

              // With Used equal to 0, the area shows locked until it is in Free_Area_List, after
              // which it shows free-try; any other Used value shows neither icon.
              if (_area_data.Used == 0) {
                if (TGame_Manger.Free_Area_List.IndexOf(_area_data.Id) < 0) {
                  Locked_Image_ary[_cnt].gameObject.SetActive(true);
                  FreeTry_Image_ary[_cnt].gameObject.SetActive(false);
                }
                else {
                  Locked_Image_ary[_cnt].gameObject.SetActive(false);
                  FreeTry_Image_ary[_cnt].gameObject.SetActive(true);
                }
              }
              else {
                  Locked_Image_ary[_cnt].gameObject.SetActive(false);
                  FreeTry_Image_ary[_cnt].gameObject.SetActive(false);
              }
            }
          }

          THelper.PlayMusic("Bgm/Title", 0f, 0f, false);

          TotalRank_Text.text = string.Format("Total Rank: {0}", TLeaderBoard_User_Datas.Instance.Total_CC);


          // Arms the first area refresh 15 seconds after the title screen appears.
          FUpdate_Area_Data_Time = 15f;
        break;

      }
    }
    if (FUpdate_Area_Data_Time > 0f) {
      FUpdate_Area_Data_Time -= Time.deltaTime;
      // The timer is set to 0 after one request, so the next refresh waits for the Ret_Area_Data
      // reply to re-arm it; refreshes therefore come every 15 seconds plus reply time.
      if (FUpdate_Area_Data_Time <= 0f) {
        TTitle_Client.Instance.Req_Area_Data();

        FUpdate_Area_Data_Time = 0f;
      }
    }
  }

  /// <summary>
  /// Turns server events into pending states; because Next only records, the matching work runs on
  /// a later Update.
  /// </summary>
  private void OnEventArgs(TEventArgs e) {
    switch (e.ID) {
      case TEventArgs.IDs.Ret_Connected:
        TMessage_Window.Off();
        TMessage_Toast.Off();
        Next(TGameState.Ret_Connected);
      break;
      case TEventArgs.IDs.Ret_Discounted:
        Next(TGameState.Ret_Discounted);
      break;

      case TEventArgs.IDs.Ret_Login:
        // Only a reply whose Error flag is false moves on to Ret_Login.
        if (e.Get<bool>("Error") == false) {
          Next(TGameState.Ret_Login);
        }
      break;

      case TEventArgs.IDs.Ret_Title_Data:
        Next(TGameState.Ret_Title_Data);
      break;

      case TEventArgs.IDs.Ret_Area_Data:
        TTitle_Client.TArea_Data _area_data;
        // Updates only the player counts; button visibility and the lock icons keep what Req_Start
        // set.
        for (int _cnt = 0; _cnt < Area_Button_ary.Length; ++_cnt) {
          _area_data = TTitle_Client.Instance.Get_Area_Data(_cnt + 1);
          if (_area_data == null) continue;

          OnLine_Text_ary[_cnt].text = _area_data.Player_Count.ToString();
        }

        FUpdate_Area_Data_Time = 15f;
      break;
    }
  }

  /// <summary>
  /// Clears the static instance and detaches every handler, so no callback reaches a destroyed
  /// object.
  /// </summary>
  private void OnDestroy() {
    TTitle_Manger.FInstance = null;

    TEventArgs.OnEventArgs -= OnEventArgs;
    GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
    GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
    GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
  }



  private void OnPlayerConnected() { 
    // Each of the three handlers removes all three, so one connect or disconnect attempt is
    // answered once.
    GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
    GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
    GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
           
    TClient.Instance.Binding_Account = TClient.GOOGLEPLAYER;
    TClient.Instance.Binding_UID = Singleton<GooglePlayManager>.Instance.player.playerId;
    TClient.Instance.Binding_NickName = Singleton<GooglePlayManager>.Instance.player.name;
    TClient.Instance.Binding_Image_Url = Singleton<GooglePlayManager>.Instance.player.iconImageUrl;

    Next(TGameState.Req_Login);
  } 

  private void OnPlayerDisconnected() { 
    GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
    GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
    GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
           
    // A lost Google Play session falls back to a guest login.
    TClient.Instance.Binding_Account = TClient.GUESTPLAYER;
    TClient.Instance.Binding_UID = string.Empty;
    TClient.Instance.Binding_NickName = string.Empty;
    TClient.Instance.Binding_Image_Url = string.Empty;

    Next(TGameState.Req_Login);
  }

  private void ActionConnectionResultReceived(GooglePlayConnectionResult result) { 
    GooglePlayConnection.ActionPlayerConnected -= OnPlayerConnected;
    GooglePlayConnection.ActionPlayerDisconnected -= OnPlayerDisconnected;
    GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
    
    // Success is left to OnPlayerConnected; any failure falls back to guest.
    if (result.IsSuccess) return;

    // The named codes fall into default, so every failure code leads to the same guest login.
    switch (result.code) {
      case GP_ConnectionResultCode.CANCELED:
      case GP_ConnectionResultCode.INVALID_ACCOUNT:
      default:
        TClient.Instance.Binding_Account = TClient.GUESTPLAYER;
        TClient.Instance.Binding_UID = string.Empty;
        TClient.Instance.Binding_NickName = string.Empty;
        TClient.Instance.Binding_Image_Url = string.Empty;

        Next(TGameState.Req_Login);
      break;
    }
  }


  private void OnLoad_GameArea() {
    // Maps area ids 2 to 4 to scenes Game2 to Game4; id 1 and any other id, such as 5 or 0, load
    // Game1.
    switch (TGame_Manger.Area_Id) {
      case 2: TFader_Image.Instance.FaderIn(0.5f, "Game2"); break;
      case 3: TFader_Image.Instance.FaderIn(0.5f, "Game3"); break;
      case 4: TFader_Image.Instance.FaderIn(0.5f, "Game4"); break;
      case 1:
      default: TFader_Image.Instance.FaderIn(0.5f, "Game1"); break;
    }
  }
}
