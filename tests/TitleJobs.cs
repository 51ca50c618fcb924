// The title screen's jobs, through the host's scenes and the server stand-in: each fails when its job breaks.
using System.IO;
using Xunit;

[Collection("Jobs")]
public class TitleJobs
{
	const string Game_Svc = "TGame_Service";

	// A player that only speaks raw frames: logged in, named, with a leaderboard row.
	static Raw Rival(Server _server, string _device, string _nick, int _star, int _score)
	{
		var r = new Raw(_server, _device);
		r.Ask("TClient_Service", "TReq_Update_ProFile", "{\"NickName\":\"" + _nick + "\"}", "TRet_Update_ProFile");
		r.Ask(Game_Svc, "TReq_Update_LeaderBoard", "{\"Star\":" + _star + ",\"Score\":" + _score + "}", "TRet_Update_LeaderBoard");
		return r;
	}

	[Fact]
	public void Login_lists_the_areas_with_their_players()
	{
		using var server = new Server();
		var rival = Rival(server, "rival", "Rival", 1, 5);
		rival.Ask(Game_Svc, "TReq_Enter_Room", "{\"Area_Id\":2}", "TRet_Enter_Room");
		using var a = new Game();
		string s = a.Title().Screen();
		// area 1 is open, 2..4 locked; the rival plays in area 2; one ranked player
		Assert.DoesNotContain("Locked_Image", Game.Part(s, "Area_Button0"));
		Assert.Contains("OnLine_Text \"1\"\n    Locked_Image", Game.Part(s, "Area_Button1"));
		Assert.Contains("OnLine_Text \"0\"\n    Locked_Image", Game.Part(s, "Area_Button3"));
		Assert.Contains("Total Rank: 1", s);
		// the rival leaves: the counts are asked for again every 15 s
		rival.Dispose();
		a.See("Area_Button1\n.*\n    OnLine_Text \"0\"");
	}

	[Fact]
	public void Account_binds_to_the_signed_in_player_and_back_to_the_guest()
	{
		using var server = new Server();
		var a = new Game(["GAME_PLAYER_ID", "g-7", "GAME_PLAYER_NAME", "Alice"]);
		try
		{
			a.Title().Do("click Account_Button");
			a.See("Login_Icon_Image1");
			// a new account (2, the guest is 1) under the signed-in player's name; kept for the next start
			a = a.Again();
			a.Title().Do("click Options_Button");
			string s = a.See("Binding_Text \"Google\"");
			Assert.Contains("ID_Text \"2\"", s);
			Assert.Contains("input=\"Alice\"", s);
			// back to the guest's account
			a.Do("click Cancel_Button\nclick Account_Button");
			a.See("Login_Icon_Image0");
			a.Do("click Options_Button");
			Assert.Contains("ID_Text \"1\"", a.See("Binding_Text \"Guest\""));
		}
		finally { a.Dispose(); }
	}

	[Fact]
	public void Locked_area_opens_by_free_try_or_by_coins_but_not_without_them()
	{
		using var server = new Server("[Start]\nCoin=1000\n");
		using var a = new Game();
		// area 3 costs 3000: its buy button is off; a free try plays it, and the title marks it tried
		a.Title().Do("click Area_Button2");
		a.See("Buy_Button interactable=false\n *Buy_Button_Text \"3000 Buy\"");
		a.Do("click FreeTry_Button");
		a.See("Free Try Aarea Success!!!");
		a.See("== Scene Game3 ==");
		a.Playing().Do("key Escape\nclick OK_Button");
		string s = a.Title().Screen();
		Assert.Contains("FreeTry_Image", Game.Part(s, "Area_Button2"));
		Assert.DoesNotContain("Locked_Image", Game.Part(s, "Area_Button2"));
		// area 2 costs 1000: bought, and played
		a.Do("click Area_Button1");
		a.See("Buy_Button_Text \"1000 Buy\"");
		a.Do("click Buy_Button");
		a.See("Buy Aarea Success!!!");
		a.See("== Scene Game2 ==");
		a.Playing();
		Assert.Contains("Coin_Text \"x0\"", a.Screen());
	}

	[Fact]
	public void Leaderboard_lists_the_ranked_players_in_order_and_the_owners_own_row()
	{
		using var server = new Server();
		Rival(server, "d1", "Bee", 1, 500).Dispose();
		Rival(server, "d2", "Ace", 2, 50).Dispose();
		// the player's own guest account (device d3) is ranked third
		Rival(server, "d3", "Cid", 1, 40).Dispose();
		string data = Directory.CreateTempSubdirectory("job-").FullName;
		File.WriteAllText(Path.Combine(data, "device_id.txt"), "d3");
		using var a = new Game(["GAME_PLAYER_ID", "g-7"], data);
		a.Title().Do("click Rank_Button");
		// by stars, then score
		string s = a.See("(?s)\"Ace\".*\"Bee\".*\"Cid\"");
		Assert.Matches("NickName_Text \"Ace\"\n *Star_Text \"x2\"\n *Score_Text \"50\"", Game.Part(s, "Cell 0"));
		Assert.Matches("NickName_Text \"Bee\"\n *Star_Text \"x1\"\n *Score_Text \"500\"", Game.Part(s, "Cell 1"));
		Assert.Contains("Id_Text \"1st\"", Game.Part(s, "Cell 0"));
		Assert.Contains("Id_Text \"3rd\"", Game.Part(s, "Owner_LeaderBoard_User"));
		// the signed-in player has no row; back to the guest, its row shows again
		a.Do("click Cancel_Button\nclick Account_Button");
		a.See("Login_Icon_Image1");
		a.Title().Do("click Rank_Button");
		Assert.DoesNotContain("Owner_LeaderBoard_User", a.See("Cell 2"));
		a.Do("click Cancel_Button\nclick Account_Button");
		a.See("Login_Icon_Image0");
		a.Title().Do("click Rank_Button");
		Assert.Contains("Id_Text \"3rd\"", Game.Part(a.See("Owner_LeaderBoard_User"), "Owner_LeaderBoard_User"));
	}

	[Fact]
	public void Options_keep_the_nickname_sound_settings_and_picture_across_a_restart()
	{
		using var server = new Server();
		// the gallery hands back a 1 x 1 PNG
		string data = Directory.CreateTempSubdirectory("job-").FullName, png = Path.Combine(data, "me.png");
		File.WriteAllBytes(png, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
		var a = new Game(["GAME_GALLERY_IMAGE", png], data);
		try
		{
			a.Title().Do("click Options_Button\nclick ProFile_Image");
			server.Until("u1 <- TReq_Update_ProFile");
			server.Until("/image/1_1.jpg");
			a.Do("type NickName_InputField Tester\nslide Music_Slider 0.5\nclick Sound_Button\nclick Cancel_Button");
			server.Until("TRet_Update_ProFile {\"User_Data\":{\"Id\":1,\"NickName\":\"Tester\"");
			a = a.Again();
			a.Title().Do("click Options_Button");
			string s = a.See("Options_Window");
			Assert.Contains("input=\"Tester\"", s);
			Assert.Contains("Music_Slider value=0.5", s);
			Assert.Contains("Sound_Disabled_Image", s);
			Assert.DoesNotContain("Music_Disabled_Image", s);
			// the picture comes back from the server
			server.Until("http GET /image/1_1.jpg 200");
		}
		finally { a.Dispose(); }
	}

	[Fact]
	public void Back_and_exit_end_the_program()
	{
		using var server = new Server();
		using var a = new Game();
		a.Title().Do("click Back_Button");
		a.See("Exit Game?");
		a.Do("click OK_Button");
		Assert.Equal(0, a.Exit_Code);
		server.Until("#1 disconnected");
	}
}
