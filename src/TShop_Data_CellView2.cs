/*
 * Shows up to four car slots in one shop row, each with the car's icon, number, coin value, top
 * speed, a selected mark and a locked or free-try overlay. TShop_Data2 supplies the four car ids,
 * and a negative id hides its slot. Awake caches each slot's child components under the button
 * named Car_Button{n}. SetData stores the ids and redraws, and a click passes the slot's current
 * id to TShop_Window.OnSelect_Car.
 */
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using System;



    public class TShop_Data2
    {
        /// <summary>
        /// Car ids for the four slots; new entries default to 0, so an unset slot shows car 0
        /// instead of being hidden, and only a negative id hides a slot.
        /// </summary>
        public int[] Id_ary = new int[4];
    }


    public class TShop_Data_CellView2 : EnhancedScrollerCellView
    {
        private TShop_Data2 FData;

        /// <summary>
        /// All eight arrays are indexed by slot and sized 4; Update_Data loops up to
        /// Car_Button_ary.Length and uses the same index on Id_ary, so an Id_ary shorter than 4
        /// throws.
        /// </summary>
        private Button[] Car_Button_ary = new Button[4];
        private Image[] Icon_Image_ary = new Image[4];
        private Text[] Car_No_Text_ary = new Text[4];
        private Text[] Car_Value_Text_ary = new Text[4];
        private Image[] Checked_Image_ary = new Image[4];
        private Image[] Locked_Image_ary = new Image[4];
        private Image[] FreeTry_Image_ary = new Image[4];
        private Text[] Speed_Text_ary = new Text[4];


        private void Awake()
        {
            this.cellIdentifier = "TShop_Data_CellView2";

            for(int nIdx = 0; nIdx < this.Car_Button_ary.Length; nIdx++)
            {
                // A per-iteration copy of the index is captured because a for loop's variable is
                // shared across iterations; capturing nIdx would make every handler read index 4
                // and throw.
                int _idx = nIdx;
                this.Car_Button_ary[nIdx] = this.gameObject.GetChild_Component<Button>(string.Format("Car_Button{0}", nIdx), true);
                // The id is read from FData when the button is clicked, not when the handler is
                // wired, so the handler follows the latest SetData.
                this.Car_Button_ary[nIdx].onClick.AddListener(() => {TShop_Window.Instance.OnSelect_Car(this.FData.Id_ary[_idx]); });
                this.Icon_Image_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Image>("Icon_Image", true);
                this.Car_No_Text_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Text>("Car_No_Text", true);
                this.Car_Value_Text_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Text>("Car_Value_Text", true);
                this.Checked_Image_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Image>("Checked_Image", true);
                this.Locked_Image_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Image>("Locked_Image", true);
                this.Speed_Text_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Text>("Speed_Text", true);
                this.FreeTry_Image_ary[nIdx] = this.Car_Button_ary[nIdx].gameObject.GetChild_Component<Image>("FreeTry_Image", true);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }


        private void Update_Data()
        {
            for(int nIdx = 0; nIdx < this.Car_Button_ary.Length; nIdx++)
            {
                int Car_Idx = this.FData.Id_ary[nIdx];
                // Example: Id_ary {3, 7, -1, -1} shows cars 3 and 7 in the first two slots, loads
                // their icons from Resources at "Cars/Car3" and "Cars/Car7", and hides the last
                // two buttons.
                if(Car_Idx >= 0)
                {
                    this.Car_Button_ary[nIdx].gameObject.SetActive(true);


                    // If no sprite exists at that path, Resources.Load returns null and the icon
                    // is left without a sprite.
                    this.Icon_Image_ary[nIdx].sprite = Resources.Load<Sprite>(string.Format("Cars/Car{0}", Car_Idx));
                    this.Car_No_Text_ary[nIdx].text = string.Format("#{0}", Car_Idx);            
                    
                    this.Car_Value_Text_ary[nIdx].text = string.Format("x{0}", TGame_Ini.Instance.Get_Car_Coin(Car_Idx));
                    // The check mark appears only on the slot whose id equals the client's current
                    // Car_Type.
                    this.Checked_Image_ary[nIdx].gameObject.SetActive(Car_Idx == TClient.Instance.Car_Type);
                    this.Speed_Text_ary[nIdx].text = string.Format("{0} MPH", TGame_Ini.Instance.Get_Car_MaxSpeed(Car_Idx));
                    
                    // Overlay priority: an owned car shows neither overlay, an unowned car in
                    // Free_Car_List shows only the free-try mark, and any other car shows only the
                    // lock. Each branch sets both overlays, so a redraw leaves nothing over from
                    // the car shown before.
                    if(TClient.Instance.Is_Car_Used(Car_Idx))//Unlocked
                    {
                        this.Locked_Image_ary[nIdx].gameObject.SetActive(false);
                        this.FreeTry_Image_ary[nIdx].gameObject.SetActive(false);
                    }
                    else if(TGame_Manger.Free_Car_List.IndexOf(Car_Idx) >= 0)
                    {
                        this.Locked_Image_ary[nIdx].gameObject.SetActive(false);
                        this.FreeTry_Image_ary[nIdx].gameObject.SetActive(true);
                    }
                    else//Locked
                    {
                        this.Locked_Image_ary[nIdx].gameObject.SetActive(true);
                        this.FreeTry_Image_ary[nIdx].gameObject.SetActive(false);                   
                    }

                }
                else
                {
                    this.Car_Button_ary[nIdx].gameObject.SetActive(false);
                }
            }           
        }

        

        /// <summary>
        /// Stores the ids and redraws immediately; the array stays shared with the caller, so
        /// changing it later and calling RefreshCellView shows the new cars.
        /// </summary>
        public void SetData(TShop_Data2 _data)
        {
            this.FData = _data;
            this.Update_Data();
        }

        public override void RefreshCellView()
        {
            this.Update_Data();
        }
    }
