/*
 * Shows a shop row of four coin packs whose titles and prices come from a TShop_Data1, and sends
 * each click to TShop_Window as a purchase key. TShop_Data1 starts with "Read..." in every field,
 * and that text shows until other code replaces the strings. SetData stores the object and
 * redraws, and RefreshCellView redraws from it again. A click is accepted only after the window's
 * isInited is set, and it disables the clicked button; the next redraw re-enables all four
 * buttons.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using UnityEngine.Purchasing;



    /// <summary>
    /// Display strings for the four coin packs; the numbering here starts at 1 while the cell's
    /// buttons start at 0, so Coin1 feeds BuyCoin_Button0, Coin2 feeds BuyCoin_Button1, and so on.
    /// </summary>
    public class TShop_Data1
    {
        public string Coin1_LocalizedTitle = "Read...";
        public string Coin1_localizedPriceString = "Read...";

        public string Coin2_LocalizedTitle = "Read...";
        public string Coin2_localizedPriceString = "Read...";


        public string Coin3_LocalizedTitle = "Read...";
        public string Coin3_localizedPriceString = "Read...";


        public string Coin4_LocalizedTitle = "Read...";
        public string Coin4_localizedPriceString = "Read...";

    }


    public class TShop_Data_CellView1 : EnhancedScrollerCellView
    {
        /// <summary>
        /// Four slots, each made of a button, a title label and a price label with suffix 0 to 3,
        /// filled in Awake from children with the same names.
        /// </summary>
        private Button BuyCoin_Button0;
        private Text  BuyCoin_Button_Text0;
        private Text  BuyCoin_Price_Button_Text0;
        private Button BuyCoin_Button1;
        private Text  BuyCoin_Button_Text1;
        private Text  BuyCoin_Price_Button_Text1;
        private Button BuyCoin_Button2;
        private Text  BuyCoin_Button_Text2;
        private Text  BuyCoin_Price_Button_Text2;
        private Button BuyCoin_Button3;
        private Text  BuyCoin_Button_Text3;
        private Text  BuyCoin_Price_Button_Text3;


        /// <summary>
        /// Held by reference because TShop_Data1 is a class, so if the caller changes these
        /// strings, RefreshCellView shows the new text without another SetData; null until SetData,
        /// which Update_Data would throw on.
        /// </summary>
        private TShop_Data1 FData;


        private void Awake()
        {
            this.cellIdentifier = "TShop_Data_CellView1";

            //BuyCoin_Button0
            this.BuyCoin_Button0 = this.gameObject.GetChild_Component<Button>("BuyCoin_Button0", true);
            // Button index and purchase key are off by one: BuyCoin_Button0 sends "Buy_Coin1", up
            // to BuyCoin_Button3 sending "Buy_Coin4". Before isInited is set, a click does nothing
            // and the button stays enabled.
            this.BuyCoin_Button0.onClick.AddListener(() => { 
                if(TShop_Window.Instance.isInited)
                {
                    // Disabling first stops repeated taps from requesting the same pack again; the
                    // button stays disabled until Update_Data runs.
                    this.BuyCoin_Button0.interactable = false;
                    TShop_Window.Instance.OnClick_Buy_Item("Buy_Coin1");
                }
            });
            this.BuyCoin_Button_Text0 = this.gameObject.GetChild_Component<Text>("BuyCoin_Button_Text0", true);
            this.BuyCoin_Price_Button_Text0 = this.gameObject.GetChild_Component<Text>("BuyCoin_Price_Button_Text0", true);
            //BuyCoin_Button1
            this.BuyCoin_Button1 = this.gameObject.GetChild_Component<Button>("BuyCoin_Button1", true);
            this.BuyCoin_Button1.onClick.AddListener(() => { 
                if(TShop_Window.Instance.isInited)
                {
                    this.BuyCoin_Button1.interactable = false;
                    TShop_Window.Instance.OnClick_Buy_Item("Buy_Coin2");
                }
            });
            this.BuyCoin_Button_Text1 = this.gameObject.GetChild_Component<Text>("BuyCoin_Button_Text1", true);
            this.BuyCoin_Price_Button_Text1 = this.gameObject.GetChild_Component<Text>("BuyCoin_Price_Button_Text1", true);
            //BuyCoin_Button2
            this.BuyCoin_Button2 = this.gameObject.GetChild_Component<Button>("BuyCoin_Button2", true);
            this.BuyCoin_Button2.onClick.AddListener(() => { 
                if(TShop_Window.Instance.isInited)
                {
                    this.BuyCoin_Button2.interactable = false;
                    TShop_Window.Instance.OnClick_Buy_Item("Buy_Coin3");
                }
            });
            this.BuyCoin_Button_Text2 = this.gameObject.GetChild_Component<Text>("BuyCoin_Button_Text2", true);
            this.BuyCoin_Price_Button_Text2 = this.gameObject.GetChild_Component<Text>("BuyCoin_Price_Button_Text2", true);
            //BuyCoin_Button3
            this.BuyCoin_Button3 = this.gameObject.GetChild_Component<Button>("BuyCoin_Button3", true);
            this.BuyCoin_Button3.onClick.AddListener(() => { 
                if(TShop_Window.Instance.isInited)
                {
                    this.BuyCoin_Button3.interactable = false;
                    TShop_Window.Instance.OnClick_Buy_Item("Buy_Coin4");
                }
            });
            this.BuyCoin_Button_Text3 = this.gameObject.GetChild_Component<Text>("BuyCoin_Button_Text3", true);
            this.BuyCoin_Price_Button_Text3 = this.gameObject.GetChild_Component<Text>("BuyCoin_Price_Button_Text3", true);
        }


        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }


        /// <summary>
        /// Copies each pack's title and price into its labels and re-enables every button, so a
        /// button disabled by a click becomes usable again on the next SetData or RefreshCellView,
        /// whether or not its purchase has finished.
        /// </summary>
        private void Update_Data()
        {
            this.BuyCoin_Button_Text0.text = this.FData.Coin1_LocalizedTitle;
            this.BuyCoin_Price_Button_Text0.text = this.FData.Coin1_localizedPriceString; 
            this.BuyCoin_Button0.interactable = true;

            this.BuyCoin_Button_Text1.text = this.FData.Coin2_LocalizedTitle;
            this.BuyCoin_Price_Button_Text1.text = this.FData.Coin2_localizedPriceString;
            this.BuyCoin_Button1.interactable = true;

            this.BuyCoin_Button_Text2.text = this.FData.Coin3_LocalizedTitle;
            this.BuyCoin_Price_Button_Text2.text = this.FData.Coin3_localizedPriceString;
            this.BuyCoin_Button2.interactable = true;

            this.BuyCoin_Button_Text3.text = this.FData.Coin4_LocalizedTitle;
            this.BuyCoin_Price_Button_Text3.text = this.FData.Coin4_localizedPriceString;
            this.BuyCoin_Button3.interactable = true;

        }



        /// <summary>
        /// Stores the data object and redraws at once, so the labels match it without waiting for
        /// RefreshCellView.
        /// </summary>
        public void SetData(TShop_Data1 _data)
        {
            this.FData = _data;
            this.Update_Data();
        }

        /// <summary>
        /// Redraws from the last object given to SetData; SetData must have run first, or the null
        /// FData throws.
        /// </summary>
        public override void RefreshCellView()
        {
            this.Update_Data();
        }
    }
