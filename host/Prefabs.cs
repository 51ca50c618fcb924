// The prefabs that Resources.Load names (Window/, Map/, Cars/, FX/), built in code and registered with the engine.
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using static Make;

static class Prefabs
{
	// Total_Car_Count of TShop_Window: the shop offers cars 0..156.
	const int Car_Count = 157;

	// Prefabs the game scene's inspector fields hold (no Resources path).
	public static TAdd_Score Add_Score;
	public static GameObject Water_Waveboon, Blood_PS;
	public static TPlayer_State_CellView Player_State_CellView;

	public static void Register() {
		EngineHost.BuildingPrefabs = true;

		Reg("Window/Fader_Image", Art(Ui<Image>("Fader_Image").gameObject.AddComponent<TFader_Image>()));
		Reg("Window/Busy_Window", Busy<TBusy_Window>("Busy_Window", null));
		Reg("Window/Message_Window", Message_Window());
		Reg("Window/Message_Toast", Message_Toast());
		Reg("Window/Shop_Window", Shop_Window());
		Reg("Window/Options_Window", Options_Window());
		Reg("Window/LeaderBoard_User_Window", LeaderBoard_User_Window());
		Reg("Window/Area_Window", Area_Window());
		Reg("Window/Retry_Game_Window", Retry_Game_Window());

		// Pickups: the trigger box on the root (scripts read GetComponent<Collider>() and hit.transform).
		Reg("Map/Coin_Point", Point<TCoin_Point>("Coin_Point", null));
		Reg("Map/Oil_Point", Point<TOil_Point>("Oil_Point", null));
		Reg("Map/Life_Point", Point<TLife_Point>("Life_Point", "Life_Item"));
		Reg("Map/Rocket_Point", Point<TRocket_Point>("Rocket_Point", "Icon_Item"));
		Reg("Map/Mine_Point", Point<TMine_Point>("Mine_Point", null));
		Reg("Map/Splotch_Point", Point<TSplotch_Point>("Splotch_Point", "Icon_Item"));
		Reg("Map/Enemy_Point", Point<TEnemy_Point>("Enemy_Point", null));
		Reg("Map/Flag_Point", Point<TFlag_Point>("Flag_Point", null));
		// Dropped items: trigger boxes the scripts do not make triggers themselves.
		Reg("Map/Rocket_Item", Go("Rocket_Item").AddComponent<TRocket_Item>());
		Reg("Map/Splotch_Item", Dropped<TSplotch_Item>("Splotch_Item"));
		Reg("Map/Mine_Item", Dropped<TMine_Item>("Mine_Item"));
		// TStart_Point (placed by no script) marks a start point.
		Reg("Map/Start_Point", Go("Start_Point").AddComponent<TStart_Point>());

		Reg("FX/Damage_FX", Go("Damage_FX"));
		Reg("FX/Rocket_FX", Go("Rocket_FX"));

		for(int n = 0; n < Car_Count; n++) Reg(string.Format("Cars/Player_Car{0}", n), Car(n));

		// The floating "+N" stands in the 3D world (a world-space canvas in Unity).
		var add = Go("Add_Score");
		Txt("Score_Text", add.transform);
		Add_Score = add.AddComponent<TAdd_Score>();
		Water_Waveboon = Go("Water_Waveboon");
		Blood_PS = Go("Blood_PS");
		Player_State_CellView = Player_Cell();

		EngineHost.BuildingPrefabs = false;
	}

	static void Reg(string path, Object asset) => EngineHost.RegisterPrefab(path, asset);

	// A list row prefab carries its cellIdentifier as the inspector sets it, so the scroller reuses its copies.
	static T Cell<T>(T cell, string id) where T : EnhancedScrollerCellView {
		cell.cellIdentifier = id;
		return cell;
	}

	// A window root: a full-screen Image carrying the window's component, with its Boader_Image panel.
	static T Window<T>(string name, out Transform boader) where T : Component {
		var img = Ui<Image>(name);
		boader = Img("Boader_Image", img.transform).transform;
		return img.gameObject.AddComponent<T>();
	}

	// A button with text children of the given names (its label texts).
	static Button BtnTexts(string name, Transform parent, params string[] texts) {
		var b = Btn(name, parent);
		foreach(string t in texts) Txt(t, b.transform);
		return b;
	}

	static TMessage_Window Message_Window() {
		var w = Window<TMessage_Window>("Message_Window", out Transform b);
		// The smoke effect sits behind the panel.
		var bg = Img("Background_Image", w.transform);
		bg.gameObject.AddComponent<_2dxFX_Smoke>();
		bg.transform.SetAsFirstSibling();
		Txt("Message_Text", b);
		BtnTexts("OK_Button", b, "OK_Button_Text");
		BtnTexts("Cancel_Button", b, "Cancel_Button_Text");
		return Art(w);
	}

	static TMessage_Toast Message_Toast() {
		var img = Ui<Image>("Message_Toast");
		Txt("Message_Text", img.transform);
		return Art(img.gameObject.AddComponent<TMessage_Toast>());
	}

	static TShop_Window Shop_Window() {
		var w = Window<TShop_Window>("Shop_Window", out Transform b);
		Txt("Title_Text", b);
		Btn("Cancel_Button", b, "X");
		Txt("Your_Coin_Text", b);
		// Three rows of 288 fit; scroll to see the cars.
		Size(Ui<EnhancedScroller>("Scroller", b), 680, 864);
		// The question panel over the list (buy a car or an item).
		var ans = Img("Ans_Plane", w.transform).transform;
		Img("Car_Image", ans);
		Txt("Message_Text", ans);
		Txt("Car_Speed_Text", ans);
		BtnTexts("Buy_Button", ans, "Buy_Text");
		Btn("Free_Button", ans, "Free");
		Btn("Close_Button", ans, "Close");
		Busy<TBusy_Image>("Busy_Image", w.transform);

		w.Shop_Data_CellView_Prefab0 = Cell0();
		w.Shop_Data_CellView_Prefab1 = Cell1();
		w.Shop_Data_CellView_Prefab2 = Cell2();
		w.Shop_Data_CellView_Prefab3 = Cell3();
		return Art(w);
	}

	static TShop_Data_CellView0 Cell0() {
		var c = Ui("Shop_Data_CellView0").transform;
		BtnTexts("RemoveAD_Button", c, "RemoveAD_Button_Text", "RemoveAD_Price_Button_Text");
		BtnTexts("RestoreAD_Button", c, "RestoreAD_Button_Text");
		BtnTexts("RemoveAD_Day_Button", c, "RemoveAD_Day_Button_Text", "RemoveAD_Day_Time_Button_Text");
		BtnTexts("Free_Coin_Button", c, "Free_Coin_Button_Text", "Free_Coin_Value_Button_Text");
		return Cell(c.gameObject.AddComponent<TShop_Data_CellView0>(), "TShop_Data_CellView0");
	}

	static TShop_Data_CellView1 Cell1() {
		var c = Ui("Shop_Data_CellView1").transform;
		for(int i = 0; i < 4; i++) BtnTexts("BuyCoin_Button" + i, c, "BuyCoin_Button_Text" + i, "BuyCoin_Price_Button_Text" + i);
		return Cell(c.gameObject.AddComponent<TShop_Data_CellView1>(), "TShop_Data_CellView1");
	}

	static TShop_Data_CellView2 Cell2() {
		var c = Ui("Shop_Data_CellView2").transform;
		for(int i = 0; i < 4; i++) {
			var b = Btn("Car_Button" + i, c).transform;
			Img("Icon_Image", b);
			Txt("Car_No_Text", b);
			Txt("Car_Value_Text", b);
			Txt("Speed_Text", b);
			Img("Checked_Image", b);
			Img("Locked_Image", b);
			Img("FreeTry_Image", b);
		}
		return Cell(c.gameObject.AddComponent<TShop_Data_CellView2>(), "TShop_Data_CellView2");
	}

	static TShop_Data_CellView3 Cell3() {
		var c = Ui("Shop_Data_CellView3").transform;
		foreach(string item in new[] { "Splotch", "Mine", "Rocket", "Oil" }) {
			var b = BtnTexts("Buy_" + item + "_Button", c, "Buy_" + item + "_Button_Text", "Buy_" + item + "_Button_Price_Text").transform;
			Img(item == "Oil" ? "Buy_Oil_Icon_Image" : item + "_Icon_Image", b).transform.SetAsFirstSibling();
		}
		return Cell(c.gameObject.AddComponent<TShop_Data_CellView3>(), "TShop_Data_CellView3");
	}

	static TOptions_Window Options_Window() {
		var w = Window<TOptions_Window>("Options_Window", out Transform b);
		Btn("Cancel_Button", b, "X");
		// The picture: tapping it picks a new one from the gallery.
		ImgWith<TProFile_Image>("ProFile_Image", b).gameObject.AddComponent<Button>();
		ImgWith<TFlag_Image>("Flag_Image", b);
		Txt("ID_Text", b);
		Txt("NickName_Label_Text", b, "NickName");
		Field("NickName_InputField", b);
		Txt("Binding_Text", b);
		Img("Music_Disabled_Image", Btn("Music_Button", b, "Music").transform);
		Sld("Music_Slider", b);
		Img("Sound_Disabled_Image", Btn("Sound_Button", b, "Sound").transform);
		Sld("Sound_Slider", b);
		return Art(w);
	}

	// The leaderboard row content (TLeaderBoard_User_Group).
	static TLeaderBoard_User_Group User_Group(string name, Transform parent) {
		var g = Ui(name, parent).transform;
		ImgWith<TProFile_Image>("ProFile_Image", g);
		ImgWith<TFlag_Image>("Flag_Image", g);
		Txt("NickName_Text", g);
		Txt("Star_Text", g);
		Txt("Score_Text", g);
		Txt("Update_DateTime_Text", g);
		return g.gameObject.AddComponent<TLeaderBoard_User_Group>();
	}

	static TLeaderBoard_User_Window LeaderBoard_User_Window() {
		var w = Window<TLeaderBoard_User_Window>("LeaderBoard_User_Window", out Transform b);
		Txt("Title_Text", b);
		Btn("Cancel_Button", b, "X");
		// Five rows of 148 fit.
		Size(Ui<EnhancedScroller>("Scroller", b), 680, 740);
		Txt("NoneDatat_Text", Img("NoneDatat_Image", b).transform);
		Txt("Owner_LeaderBoard_Text", b);
		var own = User_Group("Owner_LeaderBoard_User", b);
		Txt("Id_Text", own.transform).transform.SetAsFirstSibling();

		var cell = Ui("LeaderBoard_User_CellView").transform;
		Txt("Id_Text", cell);
		Busy<TBusy_Image>("Busy_Image", cell);
		User_Group("Content_Group", cell);
		w.LeaderBoard_User_CellView_Prefab = Cell(cell.gameObject.AddComponent<TLeaderBoard_User_CellView>(), "LeaderBoard_User_CellView");
		return w;
	}

	static TArea_Window Area_Window() {
		var w = Window<TArea_Window>("Area_Window", out Transform b);
		Btn("Cancel_Button", b, "X");
		Btn("FreeTry_Button", b, "Free Try");
		BtnTexts("Buy_Button", b, "Buy_Button_Text");
		// One picture for each of the four areas.
		return Art(w, 4);
	}

	static TRetry_Game_Window Retry_Game_Window() {
		var w = Window<TRetry_Game_Window>("Retry_Game_Window", out Transform b);
		Img("Icon_Image", b);
		Txt("Message_Text", b);
		Txt("Score_Text", b);
		Txt("Star_Text", b);
		Txt("Rank_Text", b);
		Btn("Cancel_Button", b, "Exit");
		Btn("GoShop_Button", b, "Shop");
		Btn("ContinuePlay_Button", b, "Continue");
		return Art(w);
	}

	// A row of the player list (TPlayer_State_CellView looks its children up by these names).
	static TPlayer_State_CellView Player_Cell() {
		var c = Ui("Player_State_CellView").transform;
		Img("Highlight_Image", c);
		Txt("NickName_Text", c);
		Txt("Level_Text", c);
		Txt("Score_Text", c);
		Txt("State_Text", c);
		Img("Life_Image", c);
		Img("BlockVoice_Image", Btn("BlockVoice_Button", c, "Mute").transform);
		return Cell(c.gameObject.AddComponent<TPlayer_State_CellView>(), "Player_State_CellView");
	}

	// A pickup: 2 x 2 x 2 trigger box standing on the ground, with its spinning icon child where the script names one.
	static T Point<T>(string name, string icon) where T : Component {
		var go = Go(name);
		Box(go, new Vector3(0, 1, 0), new Vector3(2, 2, 2), true);
		if(icon != null) Go(icon, go.transform, new Vector3(0, 1, 0));
		return go.AddComponent<T>();
	}

	// A dropped splotch or mine: a trigger box on the root (rockets flying at y = 1 hit it).
	static T Dropped<T>(string name) where T : Component {
		var go = Go(name);
		Box(go, new Vector3(0, 1, 0), new Vector3(2, 2, 2), true);
		return go.AddComponent<T>();
	}

	// A car (the names TUserCar looks up): the collider two levels down, the name tag above it.
	static TUserCar Car(int n) {
		var go = Go(string.Format("Player_Car{0}", n));
		go.AddComponent<Rigidbody>().mass = 1000f;
		go.AddComponent<AudioSource>().clip = Resources.Load<AudioClip>("Art/Engine_AudioClip");
		Box(Go("Body_Collider", Go("Body", go.transform).transform), new Vector3(0, 0.75f, 0), new Vector3(2, 1.5f, 4));
		var tag = Go("Name_Tag", go.transform, new Vector3(0, 3, 0)).transform;
		Txt("NickName_Text", tag);
		ImgWith<TProFile_Image>("ProFile_Image", tag);
		// TFlag_Sprite (placed by no script) is the name tag's country flag.
		var flag = Go("Flag_Sprite", tag);
		flag.AddComponent<SpriteRenderer>();
		flag.AddComponent<TFlag_Sprite>();
		Txt("Info_Text", tag).gameObject.SetActive(false);
		return go.AddComponent<TUserCar>();
	}
}
