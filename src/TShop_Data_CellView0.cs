/*
 * Fills one shop row with four buttons for removing ads, restoring, a timed ad removal and free
 * coins, and sends each click to the shared TShop_Window as a string key. Awake finds the buttons
 * and labels by child name and wires the click handlers. SetData stores a TShop_Data0 and redraws,
 * and RefreshCellView redraws from the stored object. Each handler disables its own button on
 * click, and the next redraw sets interactable again from THelper's ad flag, so a clicked button
 * stays disabled until SetData or RefreshCellView runs.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using System;



    public class TShop_Data_CellView0 : EnhancedScrollerCellView
    {
        private Button RemoveAD_Button;
        private Text RemoveAD_Button_Text;
        private Text RemoveAD_Price_Button_Text;
        
        private Button RestoreAD_Button;
        private Text RestoreAD_Button_Text;
        
        
        private Button RemoveAD_Day_Button;
        private Text RemoveAD_Day_Button_Text;
        private Text RemoveAD_Day_Time_Button_Text;

        private Button Free_Coin_Button;
        private Text Free_Coin_Button_Text;
        private Text Free_Coin_Value_Button_Text;




        /// <summary>
        /// Source of the remove-ads title and price; it is null until SetData runs, and Update_Data
        /// reads its fields, so calling RefreshCellView before SetData throws a
        /// NullReferenceException.
        /// </summary>
        private TShop_Data0 FData;


        private void Awake()
        {
            this.cellIdentifier = "TShop_Data_CellView0";

            //RemoveAD
            this.RemoveAD_Button = this.gameObject.GetChild_Component<Button>("RemoveAD_Button", true);

            // Clicks are ignored until the shop window reports isInited; once a click is accepted,
            // the button is disabled before the purchase call, so repeated taps cannot send the
            // key again before the next redraw.
            this.RemoveAD_Button.onClick.AddListener(() => {
                if(TShop_Window.Instance.isInited)
                {
                    this.RemoveAD_Button.interactable = false;
                    TShop_Window.Instance.OnClick_Buy_Item("Remove_AD"); 
                }  
            });            
            this.RemoveAD_Button_Text = this.gameObject.GetChild_Component<Text>("RemoveAD_Button_Text", true);
            this.RemoveAD_Price_Button_Text = this.gameObject.GetChild_Component<Text>("RemoveAD_Price_Button_Text", true);
            //RestoreAD
            this.RestoreAD_Button = this.gameObject.GetChild_Component<Button>("RestoreAD_Button", true);
            this.RestoreAD_Button.onClick.AddListener(() => { 
                if(TShop_Window.Instance.isInited)
                {
                    this.RestoreAD_Button.interactable = false;
                    TShop_Window.Instance.OnClick_Buy_Item("Restore_AD"); 
                }  
            });            
            this.RestoreAD_Button_Text = this.gameObject.GetChild_Component<Text>("RestoreAD_Button_Text", true);


            //RemoveAD_Day
            this.RemoveAD_Day_Button = this.gameObject.GetChild_Component<Button>("RemoveAD_Day_Button", true);
            // Unlike the remove-ads and restore handlers, this handler and the free-coin one below
            // do not check isInited, so they disable the button and send their key on any click.
            this.RemoveAD_Day_Button.onClick.AddListener(() => { 
                this.RemoveAD_Day_Button.interactable = false;
                TShop_Window.Instance.OnClick_Buy_Item("Remove_AD_Day"); 
            });            
            this.RemoveAD_Day_Button_Text = this.gameObject.GetChild_Component<Text>("RemoveAD_Day_Button_Text", true);
            this.RemoveAD_Day_Time_Button_Text = this.gameObject.GetChild_Component<Text>("RemoveAD_Day_Time_Button_Text", true);

            //Free_Coin
            this.Free_Coin_Button = this.gameObject.GetChild_Component<Button>("Free_Coin_Button", true);
            this.Free_Coin_Button.onClick.AddListener(() => { 

                this.Free_Coin_Button.interactable = false;
                TShop_Window.Instance.OnClick_Buy_Item("Free_Coin"); 

            });
            this.Free_Coin_Button_Text = this.gameObject.GetChild_Component<Text>("Free_Coin_Button_Text", true);
            this.Free_Coin_Value_Button_Text = this.gameObject.GetChild_Component<Text>("Free_Coin_Value_Button_Text", true);
        }


        // Start is called before the first frame update
        void Start()
        {
            // The restore button is hidden once at start; Update_Data sets its text and
            // interactable state but never activates it again.
            this.RestoreAD_Button.gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            
        }


        private void Update_Data()
        {
            this.RemoveAD_Button_Text.text = this.FData.RemoveAD_LocalizedTitle;
            this.RemoveAD_Price_Button_Text.text = this.FData.RemoveAD_localizedPriceString;

            this.RestoreAD_Button_Text.text = "Restore";

            this.RemoveAD_Day_Button_Text.text = "Free RemoveAD";

            // Seconds left on the timed ad removal, taken from two Unix timestamps; a past expiry
            // gives a negative value, which is clamped to 0 and so takes the else branch.
            Int64 nLeft_Time = THelper.Remove_AD_Time - THelper.UnixTimeNow();
            if(nLeft_Time < 0)
            {
                nLeft_Time = 0;
            }

            if(nLeft_Time > 0)
            {
                //Temp Unlock
                this.RemoveAD_Day_Button_Text.text = "Remove AD";
                // Seconds are shown as days with at most one decimal: 129600 seconds left gives
                // 129600 / 86400 = 1.5 and "less 1.5 Day", while 3000 seconds gives about 0.035
                // and shows "less 0 Day".
                this.RemoveAD_Day_Time_Button_Text.text = string.Format("less {0:0.#} Day", nLeft_Time / (24f * 3600f));
            }
            else
            {
                //Unlock
                this.RemoveAD_Day_Button_Text.text = "Remove AD";
                // With no time left, the label offers the reward length THelper.Remove_AD_Day
                // instead of a countdown.
                this.RemoveAD_Day_Time_Button_Text.text = string.Format("Free {0} Day", THelper.Remove_AD_Day);
            }

            this.Free_Coin_Button_Text.text = "Free Coin";
            this.Free_Coin_Value_Button_Text.text = "x1000";

            // Both remove-ads buttons become clickable again on every redraw unless
            // Remove_AD_Flag0 is set, while restore and free coin are always re-enabled; this
            // undoes the disabling done in the click handlers.
            this.RemoveAD_Button.interactable = THelper.Remove_AD_Flag0 == false;
            this.RestoreAD_Button.interactable = true;
            
            this.RemoveAD_Day_Button.interactable = THelper.Remove_AD_Flag0 == false;

            this.Free_Coin_Button.interactable = true;
        }



        /// <summary>
        /// Stores the row data and redraws at once, so the labels match the new object without
        /// waiting for RefreshCellView.
        /// </summary>
        public void SetData(TShop_Data0 _data)
        {
            this.FData = _data;
            this.Update_Data();
        }

        /// <summary>
        /// Redraws from the object held since the last SetData; the ad timer text is recomputed
        /// from the current clock here, so the countdown only changes when a redraw runs.
        /// </summary>
        public override void RefreshCellView()
        {
            this.Update_Data();
        }
    }
