// The scenes Game1..Game4 (one map for all four areas), built in code with the objects the scripts look up.
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using static Make;

static class Game_Scene
{
	public static void Build() {
		var canvas = Root_Canvas();
		Hud(canvas);

		var gm = Go("Game_Manger");
		Go("Directional_Light", gm.transform).AddComponent<Light>();
		var m = Art(gm.AddComponent<TGame_Manger>());
		m.Add_Score_Prefab = Prefabs.Add_Score;
		m.Water_Waveboon_Pefab = Prefabs.Water_Waveboon;
		m.Blood_PS_Pefab = Prefabs.Blood_PS;

		Go("Item_Group").AddComponent<TItem_Group>();
		Go("Rocket_Item_Group").AddComponent<TRocket_Item_Group>();
		Go("Splotch_Item_Group").AddComponent<TSplotch_Item_Group>();
		Go("Mine_Item_Group").AddComponent<TMine_Item_Group>();
		// The map's start points (TStart_Point is placed by no script: one on each point of the group);
		// the room's own list from the server replaces them.
		var starts = Go("Start_Point_Group").transform;
		for(int i = 0; i < 8; i++) {
			float a = i * 45f;
			var p = Go("Start_Point", starts, Quaternion.Euler(0, a, 0) * new Vector3(0, 0, -50));
			p.transform.rotation = Quaternion.Euler(0, a, 0);
			p.AddComponent<TStart_Point>();
		}
		starts.gameObject.AddComponent<TStart_Point_Group>();

		var cam = Go("Main Camera").AddComponent<TSmoothFollow>();
		cam.distance = 8;
		cam.height = 5;

		// The ground: 200 x 200, top at y = 0. The water: a trigger over the strip x > 80.
		Box(Go("Ground"), new Vector3(0, -5, 0), new Vector3(200, 10, 200));
		var water = Go("Water");
		water.tag = "Water";
		Box(water, new Vector3(110, 0, 0), new Vector3(60, 10, 200), true);

		// Placed by no script: the shadow car (a body with its four wheels) stands on the map, idle.
		var shadow = Go("Shadow_Car");
		foreach(string w in new[] { "FrontRight", "BackRight", "FrontLeft", "BackLeft" }) Go(w, shadow.transform);
		shadow.AddComponent<TShadow_Car>();
		// Placed by no script: the frame-rate display of the game screen (a GUI label).
		Go("FPS_Display").AddComponent<TFPSDisplay>();
	}

	static void Hud(Transform canvas) {
		// Everything in Content_Group shakes when the car is hit.
		var c = Ui("Content_Group", canvas).transform;
		Pad("Left_Button", c, "<");
		Pad("Right_Button", c, ">");
		Pad("Brake_Button", c, "Brake");
		Pad("Front_Button", c, "Front");
		Pad("Retreat_Button", c, "Back");
		Btn("Retry_Button", c, "Retry");
		Btn("MiniMap_Button", c, "MiniMap");
		Btn("Options_Button", c, "Options");
		Btn("Shop_Button", c, "Shop");
		Img("OilBar_Image", Img("OilBar_Image0", c).transform);
		for(int i = 0; i < 5; i++) Img("Oil_Image" + i, c);
		Img("LifeBar_Image", c);
		Txt("OwnerScore_Text", c);
		Txt("Speed_Text", c);
		Txt("Coin_Text", Ui("Coin_Button_Group", c).transform);
		Txt("Player_OnLine_Text", c);
		Txt("Rocket_Text", Btn<TButton>("Rocket_Button", c).transform);
		Txt("Splotch_Text", Btn<TButton>("Splotch_Button", c).transform);
		Txt("Mines_Text", Btn<TButton>("Mines_Button", c).transform);
		for(int i = 0; i < 5; i++) Img("Owner_Flag_Image" + i, c);
		var mic = Btn("Mic_Button", c);
		Img("Icon_Image", mic.transform);
		Art(mic.gameObject.AddComponent<TMic_Button>());
		var list = Ui("Player_State_Scroller", c).transform;
		// Six rows of 64 fit.
		Size(Ui<EnhancedScroller>("Scroller", list), 480, 384);
		list.gameObject.AddComponent<TPlayer_State_Scroller>().Player_State_CellView_Prefab = Prefabs.Player_State_CellView;

		var map = Ui("MiniMap", canvas);
		var root = Btn("MMUIRoot", map.transform);
		Size(Img("Car_Dot", root.transform), 12, 12);
		Size(root, 240, 240);
		map.AddComponent<TMiniMap>().MMUIRoot = root.gameObject;

		var radar = (RectTransform)Ui("RadarArrows", canvas).transform;
		radar.anchorMin = Vector2.zero;
		radar.anchorMax = Vector2.one;
		radar.sizeDelta = Vector2.zero;
		Img("Arrow_Image", radar);
		radar.gameObject.AddComponent<RadarArrows>();

		Flag_Plane(canvas);

		var voice = Ui("VoiceSP_Plane", canvas).transform;
		Img("VoiceSP_Image", voice);
		Img("Record_Time_Bar", voice);
		Img("UserSP_Bar", voice);
		Img("UserSP_Block_Image", voice);
		ImgWith<TProFile_Image>("ProFile_Image", voice);
		Txt("NickName_Text", voice);
		voice.gameObject.AddComponent<TVoiceSP_Plane>();

		var level = Ui("LevelUp_Plane", canvas).transform;
		Img("Locked_Image", Img("Car_Image", level).transform);
		Txt("Car_No_Text", level);
		Txt("Message_Text", level);
		Art(level.gameObject.AddComponent<TLevelUp_Plane>());

		Txt("Info_Text", canvas).gameObject.AddComponent<TInfo_Text>();
	}

	static void Flag_Plane(Transform canvas) {
		var f = Ui("Flag_Plane", canvas).transform;
		Img("Flag_Icon_Image", f);
		// Placed by no script: the banner's message text flashes (TFlash_Text) ...
		Txt("Message_Text", f).gameObject.AddComponent<TFlash_Text>();
		Img("Arrow_Flag_Image", Txt("Distance_Text", f).transform);
		var g = Ui("Flag_Group", f).transform;
		ImgWith<TProFile_Image>("ProFile_Image", g);
		ImgWith<TFlag_Image>("Flag_Image", g);
		for(int i = 0; i < 5; i++) Img("Flag_Image" + i, g);
		// ... and so do its two flash images (TFlash_Image).
		ImgWith<TFlash_Image>("Flash_Image0", f);
		ImgWith<TFlash_Image>("Flash_Image1", f);
		Art(f.gameObject.AddComponent<TFlag_Plane>());
	}
}
