// The scenes Title and ExitGame, built in code with the objects the scripts look up.
using UnityEngine;
using static Make;

static class Title_Scene
{
	public static void Build() {
		var canvas = Root_Canvas();
		// Area_Button0..3 are areas 1..4 (scenes Game1..Game4).
		for(int i = 0; i < 4; i++) {
			var b = Btn("Area_Button" + i, canvas, "Area " + (i + 1)).transform;
			Txt("OnLine_Text", b);
			Img("Locked_Image", b);
			Img("FreeTry_Image", b);
		}
		Btn("Back_Button", canvas, "Back");
		// The login icons show on the account button: guest (0) or signed in (1).
		var account = Btn("Account_Button", canvas, "Account").transform;
		Img("Login_Icon_Image0", account);
		Img("Login_Icon_Image1", account);
		Btn("Shop_Button", canvas, "Shop");
		Btn("Mivotec_Button", canvas, "Mivotec");
		Btn("Rank_Button", canvas, "Rank");
		Btn("Rate_Button", canvas, "Rate");
		Btn("Options_Button", canvas, "Options");
		Txt("TotalRank_Text", canvas);

		Go("Title_Manger").AddComponent<TTitle_Manger>();
	}

	public static void Build_ExitGame() {
		Go("ExitGame_Manger").AddComponent<TExitGame_Manger>();
	}
}
