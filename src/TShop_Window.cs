using UnityEngine;
using UnityEngine.UI;
#if (UNITY_5_3)
using UnityEngine.Analytics;
#endif
using System;
using System.Collections.Generic;
using System.IO;
// ----------------------------------------------------------------------------------------------------------
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
// ----------------------------------------------------------------------------------------------------------
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.Advertisements;

// ----------------------------------------------------------------------------------------------------------
public class TShop_Window : MonoBehaviour, IStoreListener, IEnhancedScrollerDelegate {
    // --------------------------------------------------------------------------------------------------------	
    static TShop_Window FInstance = null;
    public static TShop_Window Instance {
        get {
            if (FInstance == null) {
                GameObject mCanvas_GameObject = THelper.Get_GameObject("Canvas", true);

                FInstance = THelper.GetChild_Component<TShop_Window>(mCanvas_GameObject, "Shop_Window", false);
                if (FInstance == null) {
                    TShop_Window Prefab = Resources.Load<TShop_Window>("Window/Shop_Window");
                    FInstance = Instantiate(Prefab);
                    FInstance.gameObject.transform.SetParent(mCanvas_GameObject.transform);
                    FInstance.gameObject.transform.localScale = Vector3.one;
                    FInstance.name = "Shop_Window";
                }
            }
            return FInstance;
        }
    }
    // --------------------------------------------------------------------------------------------------------	
    public static bool Is_Active {
        get {
            if (FInstance == null) {
                return false;
            }
            return FInstance.gameObject.activeSelf;
        }
    }
    // --------------------------------------------------------------------------------------------------------	
    public static void Off() {
        if (FInstance == null) {
            return;
        }
        FInstance.gameObject.SetActive(false);
        TEventArgs.OnEventArgs -= FInstance.OnEventArgs;
    }
    // --------------------------------------------------------------------------------------------------------	
    public static int Remove_AD_Day;
    // --------------------------------------------------------------------------------------------------------	
    #region Setter/Getter
    // ** Variable **
    private Button Cancel_Button;
    private Image Boader_Image;
    private TBusy_Image Busy_Image;
    // ** Constant **
    private const int Total_Car_Count = 157;
    #endregion
    // --------------------------------------------------------------------------------------------------------	
    #region Functions
    // ** Variable **
    private Image FSelf_Image;
    private Text Title_Text;
    private Image Ans_Plane;
    private Button Free_Button;
    private Button Buy_Button;
    private Button Close_Button;
    private Image Car_Image;
    private Text Message_Text;
    private Text Your_Coin_Text;
    private Text Car_Speed_Text;
    private Text Buy_Text;
    [HideInInspector] public EnhancedScroller scroller;
    // 
    private Action FCancel_CallBack = null;
    private TShop_Data0 FShop_Data0;
    private TShop_Data1 FShop_Data1;
    private TShop_Data3 FShop_Data3;
    // ----------------------------------------------------------------------------------------------------------
    void Awake() {
        FInstance = this;

        FShop_Data0 = new TShop_Data0();
        FShop_Data1 = new TShop_Data1();
        FShop_Data3 = new TShop_Data3();

        // Base
        FSelf_Image = GetComponent<Image>();
        // Boader
        Boader_Image = THelper.GetChild_Component<Image>(gameObject, "Boader_Image", true);
        // Busy
        Busy_Image = THelper.GetChild_Component<TBusy_Image>(gameObject, "Busy_Image", true);
        // Cancel
        Cancel_Button = THelper.GetChild_Component<Button>(gameObject, "Cancel_Button", true);
        Cancel_Button.onClick.AddListener(delegate {
            if (FCancel_CallBack != null) {
                FCancel_CallBack();
            }
            Hide();
        });
        // Title
        Title_Text = THelper.GetChild_Component<Text>(gameObject, "Title_Text", true);
        // Ans_Plane
        Ans_Plane = THelper.GetChild_Component<Image>(gameObject, "Ans_Plane", true);
        Free_Button = THelper.GetChild_Component<Button>(gameObject, "Free_Button", true);
        Free_Button.onClick.AddListener(delegate {
            if (Advertisement.IsReady("rewardedVideo")) {
                var options = new ShowOptions { resultCallback = FreeItem_HandleShowResult };
                Advertisement.Show("rewardedVideo", options);
            } else {
                THelper.Show_Admob_InterstitialAd(true, true);
                FreeItem_HandleShowResult(ShowResult.Finished);
            }
            Busy_Image.gameObject.SetActive(true);
            Ans_Plane.gameObject.SetActive(false);
        });
        Buy_Button = THelper.GetChild_Component<Button>(gameObject, "Buy_Button", true);
        Buy_Button.onClick.AddListener(delegate {
            if (Buy_Type == 0) {
                TTitle_Client.Instance.Req_Buy_Item("Coin_Car", Select_Car_No, TGame_Ini.Instance.Get_Car_Coin(Select_Car_No));
                Busy_Image.gameObject.SetActive(true);
                Ans_Plane.gameObject.SetActive(false);
            }

            if (Buy_Type == 1) {
                TTitle_Client.Instance.Req_Buy_Item("Buy_" + Buy_Item_Name, 0, 0);
                Busy_Image.gameObject.SetActive(true);
                Ans_Plane.gameObject.SetActive(false);
            }
        });
        Close_Button = THelper.GetChild_Component<Button>(gameObject, "Close_Button", true);
        Close_Button.onClick.AddListener(delegate {
            Ans_Plane.gameObject.SetActive(false);
        });
        Car_Image = THelper.GetChild_Component<Image>(gameObject, "Car_Image", true);
        Message_Text = THelper.GetChild_Component<Text>(gameObject, "Message_Text", true);
        Your_Coin_Text = THelper.GetChild_Component<Text>(gameObject, "Your_Coin_Text", true);
        Car_Speed_Text = THelper.GetChild_Component<Text>(gameObject, "Car_Speed_Text", true);
        // Scroller
        scroller = THelper.GetChild_Component<EnhancedScroller>(gameObject, "Scroller", true);
        // Buy_Text
        Buy_Text = THelper.GetChild_Component<Text>(gameObject, "Buy_Text", true);
    }

    // ----------------------------------------------------------------------------------------------------------
    void Start() {
        if (Advertisement.isSupported && !Advertisement.isInitialized) {
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
        }

        scroller.Delegate = this;
    }

    // ----------------------------------------------------------------------------------------------------------
    void OnDestroy() {
        TEventArgs.OnEventArgs -= OnEventArgs;
        FInstance = null;
    }

    // ----------------------------------------------------------------------------------------------------------
    void OnEventArgs(TEventArgs e) {
        switch (e.ID) {
            case TEventArgs.IDs.Ret_Buy_Item: {
                    String T = String.Empty;
                    String _item_type = e.Get<String>("Item_Type");

                    switch (_item_type) {
                        case "Free_Car":
                            T = "Free Try Car Success!!!";
                            break;
                        case "Coin_Car":
                            T = "Buy Car Success!!!";
                            break;
                        case "Remove_AD":
                            T = "Remove Ads..";
                            break;
                        case "Free_Coin":
                            T = "Get Free Coin Success!!!";
                            break;
                        case "Remove_AD_Day":
                            T = string.Format("Remove Ads {0} Day", THelper.Remove_AD_Day); // Remove_AD_Day
                            break;
                        case "Buy_Coin1":
                            T = string.Format("Buy Coin x{0:0,0} Success!!!", 10000);
                            break;
                        case "Buy_Coin2":
                            T = string.Format("Buy Coin x{0:0,0} Success!!!", 25000);
                            break;
                        case "Buy_Coin3":
                            T = string.Format("Buy Coin x{0:0,0} Success!!!", 60000);
                            break;
                        case "Buy_Coin4":
                            T = string.Format("Buy Coin x{0:0,0} Success!!!", 100000);
                            break;
                        case "Free_Mine":
                            T = "Free Try Mine Success!!!";
                            break;
                        case "Free_Rocket":
                            T = "Free Try Rocket Success!!!";
                            break;
                        case "Free_Splotch":
                            T = "Free Try Splotch Success!!!";
                            break;
                        case "Buy_Mine":
                            T = "Buy Mine Success!!!";
                            break;
                        case "Buy_Rocket":
                            T = "Buy Rocket Success!!!";
                            break;
                        case "Buy_Splotch":
                            T = "Buy Splotch Success!!!";
                            break;
                        case "Buy_Oil":
                            T = "Upgrade Tank Success!!!";
                            break;
                        case "Free_Oil":
                            T = "Free Try Tank Success!!!";
                            break;
                    }
                    Your_Coin_Text.text = string.Format("x{0}", TClient.Instance.Coin);
                    TBusy_Window.Instance.Show();
                    TMessage_Toast.Instance.Show(T, delegate() {
                        switch (_item_type) {
                            case "Free_Car":
                                // Add Car List
                                if (TGame_Manger.Free_Car_List.IndexOf(Select_Car_No) < 0) {
                                    TGame_Manger.Free_Car_List.Add(Select_Car_No);
                                }
                                TGame_Client.Instance.Req_Update_CarType(Select_Car_No);
                                break;
                            case "Coin_Car":
                                TGame_Client.Instance.Req_Update_CarType(Select_Car_No);
                                break;
                            case "Free_Coin":
                            case "Buy_Coin1":
                            case "Buy_Coin2":
                            case "Buy_Coin3":
                            case "Buy_Coin4":
                                if (TGame_Manger.Is_Active) {
                                    TGame_Manger.Instance.Update_User_Coin(true);
                                }
                                break;
                            case "Free_Mine":
                            case "Buy_Mine":
                                if (TGame_Manger.Is_Active) {
                                    TGame_Manger.Instance.Update_Mines_Text();
                                    TGame_Manger.Instance.Update_User_Coin(false);
                                }
                                break;
                            case "Free_Rocket":
                            case "Buy_Rocket":
                                if (TGame_Manger.Is_Active) {
                                    TGame_Manger.Instance.Update_Rocket_Text();
                                    TGame_Manger.Instance.Update_User_Coin(false);
                                }
                                break;
                            case "Free_Splotch":
                            case "Buy_Splotch":
                                if (TGame_Manger.Is_Active) {
                                    TGame_Manger.Instance.Update_Splotch_Text();
                                    TGame_Manger.Instance.Update_User_Coin(false);
                                }
                                break;
                            case "Buy_Oil":
                                if (TGame_Manger.Is_Active) {
                                    TGame_Manger.Instance.Oil = Mathf.Clamp(TClient.Instance.Oil + TGame_Manger.Free_Oil, 0, 5);
                                    TGame_Manger.Instance.Update_Oil_Image();
                                    TGame_Manger.Instance.Update_User_Coin(false);
                                }
                                break;
                            case "Free_Oil":
                                TGame_Manger.Free_Oil++;
                                if (TGame_Manger.Is_Active) {
                                    TGame_Manger.Instance.Oil = Mathf.Clamp(TClient.Instance.Oil + TGame_Manger.Free_Oil, 0, 5);
                                    TGame_Manger.Instance.Update_Oil_Image();
                                }
                                break;
                        }

                        TBusy_Window.Instance.Hide();
                    });
                    scroller.RefreshActiveCellViews();
                    Busy_Image.Hide();
                    Hide();
                    break;
                }
        }
    }

    // ----------------------------------------------------------------------------------------------------------
    void Hide() {
        gameObject.SetActive(false);
        TEventArgs.OnEventArgs -= OnEventArgs;
    }

    // ----------------------------------------------------------------------------------------------------------
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape) && !Busy_Image.gameObject.activeSelf) {
            Cancel_Button.onClick.Invoke();
        }
    }

    #region - [Functions] IStoreListener -
    // ----------------------------------------------------------------------------------------------------------	
    private IStoreController m_Controller;
    private IAppleExtensions m_AppleExtensions;
    private bool m_IsGooglePlayStoreSelected;
    private bool m_IsAppleStoreSelected;

    public const string ITEM_Remove_AD = "remove_ad";
    public const string ITEM_Coin1 = "coin1";
    public const string ITEM_Coin2 = "coin2";
    public const string ITEM_Coin3 = "coin3";
    public const string ITEM_Coin4 = "coin4";

    // ----------------------------------------------------------------------------------------------------------	
    // This is called when a purchase completes.
    //
    // May be called at any time after OnInitialized().
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        switch (e.purchasedProduct.definition.id) {
            case ITEM_Remove_AD:
                TTitle_Client.Instance.Req_Buy_Item("Remove_AD");
                break;
            case ITEM_Coin1:
                TTitle_Client.Instance.Req_Buy_Item("Buy_Coin1");
                break;
            case ITEM_Coin2:
                TTitle_Client.Instance.Req_Buy_Item("Buy_Coin2");
                break;
            case ITEM_Coin3:
                TTitle_Client.Instance.Req_Buy_Item("Buy_Coin3");
                break;
            case ITEM_Coin4:
                TTitle_Client.Instance.Req_Buy_Item("Buy_Coin4");
                break;
        }

        return PurchaseProcessingResult.Complete;
    }

    // ----------------------------------------------------------------------------------------------------------	
    // This is called when a purchase fails.
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r) {
        if (r == PurchaseFailureReason.DuplicateTransaction) {
            switch (item.definition.id) {
                case ITEM_Remove_AD:
                    TTitle_Client.Instance.Req_Buy_Item("Remove_AD");
                    break;
            }
        } else {
            switch (item.definition.id) {
                case ITEM_Remove_AD:
                    TMessage_Toast.Add_Toast("Failed to purchase removal ad.", delegate () {
                        Busy_Image.Hide();
                    });
                    break;
                default:
                    TMessage_Toast.Add_Toast("Failed to purchase item.", delegate () {
                        Busy_Image.Hide();
                    });
                    break;
            }
        }
        scroller.RefreshActiveCellViews();
    }

    // ----------------------------------------------------------------------------------------------------------	
    // IStoreListener
    public void OnInitializeFailed(InitializationFailureReason error) {
        switch (error) {
            case InitializationFailureReason.AppNotKnown:
                showMessage("Billing failed to initialize!", "Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                showMessage("Billing failed to initialize!", "Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                showMessage("Billing failed to initialize!", "No products available for purchase!");
                break;
            default:
                showMessage("Billing failed to initialize!", "None");
                break;
        }
    }

    // ----------------------------------------------------------------------------------------------------------	
    private void OnTransactionsRestored(bool success) {
        if (success) {
        } else {
            TMessage_Toast.Add_Toast("Restoring removal ad failed.", delegate () {
                Busy_Image.Hide();
            });
        }
        scroller.RefreshActiveCellViews();
    }

    private void OnDeferred(Product item) {
        showMessage("Purchase deferred: ", item.definition.id);
    }

    // ----------------------------------------------------------------------------------------------------------	
    public bool Purchase_Item(string _id) {
        Product product = m_Controller.products.WithID(_id);

        if (product == null) {
            showMessage("Buy_Item:", "Can't Find Item Id(" + _id + ")");
            return false;
        }
        m_Controller.InitiatePurchase(product);
        return true;
    }

    // ----------------------------------------------------------------------------------------------------------	
    private void showMessage(string _title, string _message) {
        AndroidMessage.Create(_title, _message);
    }
    #endregion
    // --------------------------------------------------------------------------------------------------------	
    public void Show(Action _cancel_callback = null) {
        // ** Event **
        TEventArgs.OnEventArgs += OnEventArgs;

        FCancel_CallBack = _cancel_callback;
        Busy_Image.Hide();

        THelper.PlaySound(Show_AudioClip);
        //
        RectTransform Self_Transform = this.gameObject.GetComponent<RectTransform>();
        Self_Transform.anchorMax = new Vector2(1, 1);
        Self_Transform.anchorMin = new Vector2(0, 0);
        Self_Transform.offsetMax = new Vector2(0, 0);
        Self_Transform.offsetMin = new Vector2(0, 0);
        Self_Transform.SetAsLastSibling();

        Title_Text.text = "Car Shop";

        // Self.
        LeanTween.alpha(FSelf_Image.rectTransform, 0, 0);
        LeanTween.alpha(FSelf_Image.rectTransform, 1, 0.25f);
        // Booder.
        LeanTween.scale(Boader_Image.rectTransform, Vector3.zero, 0);
        LeanTween.scale(Boader_Image.rectTransform, Vector3.one, 0.25f).setEase(LeanTweenType.easeOutElastic);
        //
        this.gameObject.SetActive(true);
        Ans_Plane.gameObject.SetActive(false);

        // ** Initialize **
        Initialize();

        TShop_Data2 FS = null;
        if (FData_List.Count == 0) {
            FData_List.Add(FShop_Data0);
            FData_List.Add(FShop_Data1);
            FData_List.Add(FShop_Data3);

            // ** Cars **
            FS = null;
            int c = 0;
            // Used Ones First.
            for (int i = 0; i < Total_Car_Count; i++) {
                if (FS == null) {
                    FS = new TShop_Data2();
                    FS.Id_ary[0] = -1;
                    FS.Id_ary[1] = -1;
                    FS.Id_ary[2] = -1;
                    FS.Id_ary[3] = -1;
                    FData_List.Add(FS);
                }

                if (TClient.Instance.Is_Car_Used(i)) {
                    FS.Id_ary[c] = i;
                    c++;
                    c %= 4;
                    if (c == 0) {
                        FS = null;
                    }
                }
            }
            for (int i = 0; i < Total_Car_Count; i++) {
                if (FS == null) {
                    FS = new TShop_Data2();
                    FS.Id_ary[0] = -1;
                    FS.Id_ary[1] = -1;
                    FS.Id_ary[2] = -1;
                    FS.Id_ary[3] = -1;
                    FData_List.Add(FS);
                }

                if (!TClient.Instance.Is_Car_Used(i)) {
                    FS.Id_ary[c] = i;
                    c++;
                    c %= 4;
                    if (c == 0) {
                        FS = null;
                    }
                }
            }
        } else {
            scroller.RefreshActiveCellViews();
        }

        Your_Coin_Text.text = string.Format("x{0}", TClient.Instance.Coin);
    }

    public bool isInited { get { return _isInited; } }
    bool _isInited;
    // --------------------------------------------------------------------------------------------------------	
    public void Initialize() {
        if (_isInited) {
            return;
        }

        var pInstance = StandardPurchasingModule.Instance(AppStore.GooglePlay);
        pInstance.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

        var builder = ConfigurationBuilder.Instance(pInstance);
        // Your google play app's Base64 encoded public key
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");


        // ** Billing check **     
        m_IsGooglePlayStoreSelected = Application.platform == RuntimePlatform.Android && pInstance.appStore == AppStore.GooglePlay;
        m_IsAppleStoreSelected = Application.platform == RuntimePlatform.IPhonePlayer;

        // Products Purchase
        builder.AddProduct(ITEM_Remove_AD, ProductType.NonConsumable, new IDs {
            {
                ITEM_Remove_AD,
                GooglePlay.Name
            },
            {
                ITEM_Remove_AD,
                AppleAppStore.Name
            },
        });

        builder.AddProduct(ITEM_Coin1, ProductType.Consumable, new IDs {
            {
                ITEM_Coin1,
                GooglePlay.Name
            },
            {
                ITEM_Coin1,
                AppleAppStore.Name
            },
        });
        builder.AddProduct(ITEM_Coin2, ProductType.Consumable, new IDs {
            {
                ITEM_Coin2,
                GooglePlay.Name
            },
            {
                ITEM_Coin2,
                AppleAppStore.Name
            },
        });
        builder.AddProduct(ITEM_Coin3, ProductType.Consumable, new IDs {
            {
                ITEM_Coin3,
                GooglePlay.Name
            },
            {
                ITEM_Coin3,
                AppleAppStore.Name
            },
        });
        builder.AddProduct(ITEM_Coin4, ProductType.Consumable, new IDs {
            {
                ITEM_Coin4,
                GooglePlay.Name
            },
            {
                ITEM_Coin4,
                AppleAppStore.Name
            },
        });

        // Purchase start
        UnityPurchasing.Initialize(this, builder);
    }

    // ----------------------------------------------------------------------------------------------------------	
    private string Replace_Title(String _str) {
        int _int_index;

        _int_index = _str.IndexOf("(");
        if (_int_index < 0) {
            return _str;
        }
        _str = _str.Substring(0, _int_index - 1);

        return _str.Trim();
    }
    // ----------------------------------------------------------------------------------------------------------	
    // This is called when Unity IAP has finished initializing.
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        m_Controller = controller;

        m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();

        foreach (Product product in m_Controller.products.all) {
            switch (product.definition.id) {
                case ITEM_Remove_AD:
                    if (product.hasReceipt && !THelper.Remove_AD_Flag0) {
                    }
                    FShop_Data0.RemoveAD_LocalizedTitle = Replace_Title(product.metadata.localizedTitle);
                    FShop_Data0.RemoveAD_localizedPriceString = product.metadata.localizedPriceString;
                    break;
                case ITEM_Coin1:
                    FShop_Data1.Coin1_LocalizedTitle = Replace_Title(product.metadata.localizedTitle);
                    FShop_Data1.Coin1_localizedPriceString = product.metadata.localizedPriceString;
                    break;
                case ITEM_Coin2:
                    FShop_Data1.Coin2_LocalizedTitle = Replace_Title(product.metadata.localizedTitle);
                    FShop_Data1.Coin2_localizedPriceString = product.metadata.localizedPriceString;
                    break;
                case ITEM_Coin3:
                    FShop_Data1.Coin3_LocalizedTitle = Replace_Title(product.metadata.localizedTitle);
                    FShop_Data1.Coin3_localizedPriceString = product.metadata.localizedPriceString;
                    break;
                case ITEM_Coin4:
                    FShop_Data1.Coin4_LocalizedTitle = Replace_Title(product.metadata.localizedTitle);
                    FShop_Data1.Coin4_localizedPriceString = product.metadata.localizedPriceString;
                    break;
            }
        }

        _isInited = true;
        scroller.RefreshActiveCellViews();
    }
    // --------------------------------------------------------------------------------------------------------	
    #region - [Functions] IEnhancedScrollerDelegate -
    public int GetNumberOfCells(EnhancedScroller scroller) {
        return FData_List.Count;
    }

    // --------------------------------------------------------------------------------------------------------	
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
        return 288f;
    }

    // --------------------------------------------------------------------------------------------------------	
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
        object T = FData_List[dataIndex];
        if (T is TShop_Data0) {
            TShop_Data_CellView0 F = scroller.GetCellView(Shop_Data_CellView_Prefab0) as TShop_Data_CellView0;

            F.SetData(T as TShop_Data0);
            return F;
        } else if (T is TShop_Data1) {
            Debug.Log(Shop_Data_CellView_Prefab1);
            TShop_Data_CellView1 F = scroller.GetCellView(Shop_Data_CellView_Prefab1) as TShop_Data_CellView1;

            F.SetData(T as TShop_Data1);
            return F;
        } else if (T is TShop_Data2) {
            TShop_Data_CellView2 F = scroller.GetCellView(Shop_Data_CellView_Prefab2) as TShop_Data_CellView2;

            F.SetData(T as TShop_Data2);
            return F;
        } else if (T is TShop_Data3) {
            TShop_Data_CellView3 F = scroller.GetCellView(Shop_Data_CellView_Prefab3) as TShop_Data_CellView3;

            F.SetData(T as TShop_Data3);
            return F;
        }

        return null;
    }
    #endregion
    //
    public TShop_Data_CellView0 Shop_Data_CellView_Prefab0;
    public TShop_Data_CellView1 Shop_Data_CellView_Prefab1;
    public TShop_Data_CellView2 Shop_Data_CellView_Prefab2;
    public TShop_Data_CellView3 Shop_Data_CellView_Prefab3;

    public AudioClip Show_AudioClip;

    SmallList<object> FData_List = new SmallList<object>();

    // --------------------------------------------------------------------------------------------------------	
    #region Sub_Functions
    private int Buy_Type;
    public int Select_Car_No;

    // --------------------------------------------------------------------------------------------------------	
    public void OnSelect_Car(int _car_no) {
        if (TClient.Instance.Is_Car_Used(_car_no) ||
            TGame_Manger.Free_Car_List.IndexOf(_car_no) >= 0
        ) {
            TGame_Client.Instance.Req_Update_CarType(_car_no);
            Hide();
        } else {
            Buy_Type = 0;
            Select_Car_No = _car_no;

            Ans_Plane.gameObject.SetActive(true);
            Car_Image.sprite = Resources.Load<Sprite>(string.Format("Cars/Car{0}", _car_no));
            Message_Text.text = string.Format("Buy #{0} Car?", _car_no);
            Car_Speed_Text.text = string.Format("{0} MPH", TGame_Ini.Instance.Get_Car_MaxSpeed(_car_no));
            Buy_Text.text = string.Format("{0} Buy", TGame_Ini.Instance.Get_Car_Coin(_car_no));
            Buy_Button.interactable = TClient.Instance.Coin >= TGame_Ini.Instance.Get_Car_Coin(_car_no);
        }
    }
    // -----------------------------------------     ---------------------------------------------------------------	
    public string Buy_Item_Name = string.Empty;
    public void OnClick_Buy_Item(string _id) {
        Busy_Image.Show();
        switch (_id) {
            case "Remove_AD":
                Purchase_Item(ITEM_Remove_AD);
                break;
            case "Buy_Coin1":
                Purchase_Item(ITEM_Coin1);
                break;
            case "Buy_Coin2":
                Purchase_Item(ITEM_Coin2);
                break;
            case "Buy_Coin3":
                Purchase_Item(ITEM_Coin3);
                break;
            case "Buy_Coin4":
                Purchase_Item(ITEM_Coin4);
                break;
            case "Restore_AD":
                if (m_AppleExtensions != null) {
                    m_AppleExtensions.RestoreTransactions(OnTransactionsRestored);
                }
                break;
            case "Remove_AD_Day":
                if (Advertisement.IsReady("rewardedVideo")) {
                    var options = new ShowOptions { resultCallback = Remove_AD_Day_HandleShowResult };
                    Advertisement.Show("rewardedVideo", options);
                } else {
                    THelper.Show_Admob_InterstitialAd(true, true);
                    Remove_AD_Day_HandleShowResult(ShowResult.Finished);
                }
                Busy_Image.gameObject.SetActive(true);
                break;
            case "Free_Coin":
                if (Advertisement.IsReady("rewardedVideo")) {
                    var options = new ShowOptions { resultCallback = Free_Coin_HandleShowResult };
                    Advertisement.Show("rewardedVideo", options);
                } else {
                    THelper.Show_Admob_InterstitialAd(true, true);
                    Free_Coin_HandleShowResult(ShowResult.Finished);
                }
                Busy_Image.gameObject.SetActive(true);
                break;

        }
    }
    private void Remove_AD_Day_HandleShowResult(ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                TTitle_Client.Instance.Req_Buy_Item("Remove_AD_Day");
                break;
            case ShowResult.Skipped:
                Busy_Image.Hide();
                break;
            case ShowResult.Failed:
                Busy_Image.Hide();
                break;
        }
        scroller.RefreshActiveCellViews();
    }
    private void Free_Coin_HandleShowResult(ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                TTitle_Client.Instance.Req_Buy_Item("Free_Coin");
                break;
            case ShowResult.Skipped:
                Busy_Image.Hide();
                break;
            case ShowResult.Failed:
                Busy_Image.Hide();
                break;
        }
        scroller.RefreshActiveCellViews();
    }

    // ----------------------------------------------------------------------------------------------------------	
    private void FreeItem_HandleShowResult(ShowResult result) {

        switch (result) {
            case ShowResult.Finished:

                if (Buy_Type == 0) {
                    TTitle_Client.Instance.Req_Buy_Item("Free_Car", Select_Car_No);
                }

                if (Buy_Type == 1) {
                    if (Buy_Item_Name == "Oil") {
                        TTitle_Client.Instance.Req_Buy_Item("Free_Oil");
                    } else {
                        TTitle_Client.Instance.Req_Buy_Item("Free_" + Buy_Item_Name);
                    }
                }
                break;

            case ShowResult.Skipped:
                Busy_Image.Hide();
                break;

            case ShowResult.Failed:
                Busy_Image.Hide();
                break;
        }
        scroller.RefreshActiveCellViews();
    }
    // ----------------------------------------------------------------------------------------------------------	
    public void OnBuy_Item(string _item_name, string _item_message, int _item_coin, int _item_count, Sprite _spr) {
        Buy_Type = 1;
        Buy_Item_Name = _item_name;

        Ans_Plane.gameObject.SetActive(true);
        Car_Image.sprite = _spr;
        Message_Text.text = _item_message;
        Car_Speed_Text.text = string.Format("Coin {0}", _item_coin);
        Buy_Text.text = string.Format("{0} Buy", _item_coin);
        Buy_Button.interactable = TClient.Instance.Coin >= _item_coin;
        if (_item_name == "Oil") {
            Free_Button.interactable = TClient.Instance.Oil + TGame_Manger.Free_Oil < 5;
        } else {
            Free_Button.interactable = true;
        }
    }
    #endregion
    #endregion
}
