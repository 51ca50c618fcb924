/*
 * Shows one shop row that sells three consumable items and a fuel-tank upgrade for in-game coins,
 * reading prices, counts and the tank level from TClient.Instance. Awake wires each button to
 * TShop_Window.OnBuy_Item with a confirmation text, the coin cost, a count and the item's icon,
 * all read at click time. Update_Data writes the same values into the labels. The tank price is
 * computed in both the click handler and Update_Data with the same switch, so the two copies must
 * change together.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;


    public class TShop_Data3
    {

    }


    public class TShop_Data_CellView3 : EnhancedScrollerCellView
    {
        private TShop_Data3 FData;

        /// <summary>
        /// Each item has a buy button, a cost label, a name-and-count label and an icon whose
        /// sprite is passed to OnBuy_Item.
        /// </summary>
        private Button Buy_Splotch_Button;
        private Text Buy_Splotch_Button_Text;
        private Text Buy_Splotch_Button_Price_Text;
        private Image Splotch_Icon_Image;

        private Button Buy_Mine_Button;
        private Text Buy_Mine_Button_Text;
        private Text Buy_Mine_Button_Price_Text;
        private Image Mine_Icon_Image;


        private Button Buy_Rocket_Button;
        private Text Buy_Rocket_Button_Text;
        private Text Buy_Rocket_Button_Price_Text;
        private Image Rocket_Icon_Image;


        private Button Buy_Oil_Button;
        private Text Buy_Oil_Button_Text;
        private Text Buy_Oil_Button_Price_Text;
        private Image Buy_Oil_Icon_Image;        
                

        private void Awake()
        {
            this.cellIdentifier = "TShop_Data_CellView3";
            
            // Each click handler passes the sprite these images hold at click time to OnBuy_Item.
            this.Splotch_Icon_Image = this.gameObject.GetChild_Component<Image>("Splotch_Icon_Image", true);
            this.Mine_Icon_Image = this.gameObject.GetChild_Component<Image>("Mine_Icon_Image", true);
            this.Rocket_Icon_Image = this.gameObject.GetChild_Component<Image>("Rocket_Icon_Image", true);
            this.Buy_Oil_Icon_Image = this.gameObject.GetChild_Component<Image>("Buy_Oil_Icon_Image", true);

            this.Buy_Splotch_Button = this.gameObject.GetChild_Component<Button>("Buy_Splotch_Button", true);
            // The prompt, cost and count are read from TClient when the button is clicked, so a
            // price change made after the last redraw goes into the purchase even while the label
            // still shows the old value. Example: a count of 5 gives the prompt "Buy Splotch x5?".
            this.Buy_Splotch_Button.onClick.AddListener(() => { TShop_Window.Instance.OnBuy_Item("Splotch", string.Format("Buy {0} x{1}?", "Splotch", TClient.Instance.Buy_Splotch_Count),  TClient.Instance.Buy_Splotch_Coin, TClient.Instance.Buy_Splotch_Count, this.Splotch_Icon_Image.sprite); });
            this.Buy_Splotch_Button_Text = this.gameObject.GetChild_Component<Text>("Buy_Splotch_Button_Text", true);
            this.Buy_Splotch_Button_Price_Text = this.gameObject.GetChild_Component<Text>("Buy_Splotch_Button_Price_Text", true);

            this.Buy_Mine_Button = this.gameObject.GetChild_Component<Button>("Buy_Mine_Button", true);
            this.Buy_Mine_Button.onClick.AddListener(() => { TShop_Window.Instance.OnBuy_Item("Mine", string.Format("Buy {0} x{1}?", "Mine", TClient.Instance.Buy_Mine_Count),  TClient.Instance.Buy_Mine_Coin, TClient.Instance.Buy_Mine_Count, this.Mine_Icon_Image.sprite); });
            this.Buy_Mine_Button_Text = this.gameObject.GetChild_Component<Text>("Buy_Mine_Button_Text", true);
            this.Buy_Mine_Button_Price_Text = this.gameObject.GetChild_Component<Text>("Buy_Mine_Button_Price_Text", true);

            this.Buy_Rocket_Button = this.gameObject.GetChild_Component<Button>("Buy_Rocket_Button", true);
            this.Buy_Rocket_Button.onClick.AddListener(() => { TShop_Window.Instance.OnBuy_Item("Rocket", string.Format("Buy {0} x{1}?", "Rocket", TClient.Instance.Buy_Rocket_Count),  TClient.Instance.Buy_Rocket_Coin, TClient.Instance.Buy_Rocket_Count, this.Rocket_Icon_Image.sprite); });
            this.Buy_Rocket_Button_Text = this.gameObject.GetChild_Component<Text>("Buy_Rocket_Button_Text", true);
            this.Buy_Rocket_Button_Price_Text = this.gameObject.GetChild_Component<Text>("Buy_Rocket_Button_Price_Text", true);

            this.Buy_Oil_Button = this.gameObject.GetChild_Component<Button>("Buy_Oil_Button", true);
            this.Buy_Oil_Button.onClick.AddListener(
                () => { 
                    // The tank price grows with the square of the next level: for Oil 0 to 4 the
                    // cost is Buy_Oil_Coin times (Oil + 1) squared, so with Buy_Oil_Coin 100 and
                    // Oil 2 the cost is 900. Any other Oil value falls to the default and costs
                    // the base price.
                    int nCoin = 0;
                    switch(TClient.Instance.Oil)
                    {
                        case 1: nCoin = TClient.Instance.Buy_Oil_Coin * 4; break;
                        case 2: nCoin = TClient.Instance.Buy_Oil_Coin * 9; break;
                        case 3: nCoin = TClient.Instance.Buy_Oil_Coin * 16; break;
                        case 4: nCoin = TClient.Instance.Buy_Oil_Coin * 25; break;
                        default: nCoin = TClient.Instance.Buy_Oil_Coin; break;
                    }

                    // The prompt names the next level, for example "Upgrade Tank x3?" at Oil 2,
                    // while the count argument passed is the current Oil value.
                    TShop_Window.Instance.OnBuy_Item("Oil", string.Format("Upgrade {0} x{1}?", "Tank", TClient.Instance.Oil + 1, TClient.Instance.Oil + 1),  nCoin, TClient.Instance.Oil,  this.Buy_Oil_Icon_Image.sprite); 
                }
            );
            this.Buy_Oil_Button_Text = this.gameObject.GetChild_Component<Text>("Buy_Oil_Button_Text", true);
            this.Buy_Oil_Button_Price_Text = this.gameObject.GetChild_Component<Text>("Buy_Oil_Button_Price_Text", true);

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
        /// Each consumable button's main text is its coin cost, and its second label is the item
        /// name from TGame_Ini with the pack size; every redraw re-enables these three buttons.
        /// </summary>
        private void Update_Data()
        {
            int nCoin = TClient.Instance.Buy_Splotch_Coin;   
            int nCount = TClient.Instance.Buy_Splotch_Count;

            this.Buy_Splotch_Button.interactable = true;
            this.Buy_Splotch_Button_Text.text = string.Format("x{0}", nCoin);
            this.Buy_Splotch_Button_Price_Text.text = string.Format("{0} x{1}", TGame_Ini.Instance.Get_Item_Name("Splotch"), nCount);

            nCoin = TClient.Instance.Buy_Mine_Coin;   
            nCount = TClient.Instance.Buy_Mine_Count;

            this.Buy_Mine_Button.interactable = true;
            this.Buy_Mine_Button_Text.text = string.Format("x{0}", nCoin);
            this.Buy_Mine_Button_Price_Text.text = string.Format("{0} x{1}", TGame_Ini.Instance.Get_Item_Name("Mine"), nCount);

            nCoin = TClient.Instance.Buy_Rocket_Coin;   
            nCount = TClient.Instance.Buy_Rocket_Count;

            this.Buy_Rocket_Button.interactable = true;
            this.Buy_Rocket_Button_Text.text = string.Format("x{0}", nCoin);
            this.Buy_Rocket_Button_Price_Text.text = string.Format("{0} x{1}", TGame_Ini.Instance.Get_Item_Name("Rocket"), nCount);

            // The upgrade button is shown only while Oil is below 5 and is hidden from level 5 on;
            // this switch must match the one in the click handler. Example: Oil 3 with a base of
            // 100 shows "x1600" and "Upgrade Tank x4".
            if(TClient.Instance.Oil < 5)
            {
                switch(TClient.Instance.Oil)
                {
                    case 1: nCoin = TClient.Instance.Buy_Oil_Coin * 4; break;
                    case 2: nCoin = TClient.Instance.Buy_Oil_Coin * 9; break;
                    case 3: nCoin = TClient.Instance.Buy_Oil_Coin * 16; break;
                    case 4: nCoin = TClient.Instance.Buy_Oil_Coin * 25; break;
                    default: nCoin = TClient.Instance.Buy_Oil_Coin; break;
                }

                nCount = TClient.Instance.Oil + 1;   

                this.Buy_Oil_Button.interactable = true;
                this.Buy_Oil_Button_Text.text = string.Format("x{0}", nCoin);
                this.Buy_Oil_Button_Price_Text.text = string.Format("{0} x{1}", "Upgrade Tank", nCount);
                this.Buy_Oil_Button.gameObject.SetActive(true);
            }
            else
            {
                this.Buy_Oil_Button.gameObject.SetActive(false);
            }
        }

        

        /// <summary>
        /// Stores the argument and redraws; the redraw reads only TClient and TGame_Ini, so
        /// RefreshCellView also works before SetData.
        /// </summary>
        public void SetData(TShop_Data3 _data)
        {
            this.FData = _data;
            this.Update_Data();
        }

        /// <summary>
        /// Redraws to pick up changed prices, counts or tank level from TClient.
        /// </summary>
        public override void RefreshCellView()
        {
            this.Update_Data();
        }
    }
