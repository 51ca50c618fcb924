// The game room's jobs, through the host's scenes and the server stand-in: each fails when its job breaks.
// Every car starts at (35, 35) facing the centre (Server.Ini) unless the test's settings move the start.
using System.IO;
using Xunit;

[Collection("Jobs")]
public class RoomJobs
{
	// The start at 22.5 degrees: nothing lies on the way to the centre (items sit at the centre and 5 m or more aside).
	const string Clear_Way = "[Map]\nStart_Angle=22.5\n";

	[Fact]
	public void Entering_a_room_shows_its_players_and_the_stock()
	{
		using var server = new Server();
		using var rival = new Raw(server, "rival");
		rival.Ask("TClient_Service", "TReq_Update_ProFile", "{\"NickName\":\"Rival\"}", "TRet_Update_ProFile");
		rival.Ask("TGame_Service", "TReq_Enter_Room", "{\"Area_Id\":1}", "TRet_Enter_Room");
		using var a = new Game();
		string s = a.Enter().Screen();
		Assert.Contains("== Scene Game1 ==", s);
		Assert.Contains("\"2 Player OnLine..\"", s);
		Assert.Contains("Level_Text \"Lv.1\"", Game.Row(s, "Rival"));
		Assert.Contains("Start Game", Game.Row(s, "Guest2"));
		Assert.Contains("Coin_Text \"x500\"", s);
		Assert.Contains("Rocket_Text \"3\"", s);
		Assert.Contains("Mines_Text \"3\"", s);
		// the car, with its name tag
		Assert.Contains("\nNickName_Text \"Guest2\"", s);
	}

	[Fact]
	public void A_full_area_refuses_the_entry_and_exit_goes_back_to_the_title()
	{
		// one room of one seat, taken
		using var server = new Server("[Game]\nSeats=1\nRooms=1\n");
		using var rival = new Raw(server, "rival");
		rival.Ask("TGame_Service", "TReq_Enter_Room", "{\"Area_Id\":1}", "TRet_Enter_Room");
		using var a = new Game();
		a.Title().Do("click Area_Button0");
		a.See("The connection is full...");
		a.Do("click OK_Button");
		a.See("== Scene Title ==");
		a.Title();
	}

	[Fact]
	public void Driving_moves_the_car_and_another_player_sees_it_go()
	{
		using var server = new Server();
		using var a = new Game().Title();
		using var b = new Game();
		a.Enter();
		b.Enter().Do("click MiniMap_Button");
		// b's map: its own car (green) and a's (red), side by side
		b.See("Car_Dot\\S* color=\\(1,0,0,1\\)");
		a.Do("press Front_Button");
		a.See("Speed_Text \"[1-9]\\d* MPH\"");
		// a is more than 60 m away: off b's map
		b.Gone("color=\\(1,0,0,1\\)", 10);
		Assert.Matches("Car_Dot\\S* color=\\(0,1,0,1\\)", b.Screen());
	}

	[Fact]
	public void Pickups_add_to_the_stock()
	{
		// on the way from the start: a rocket (30, 30), a mine (0, 0), a splotch (-30, -30) and coins (-60, -60)
		using var server = new Server("[Map]\nItem=0,1,2,3,4\n");
		using var a = new Game();
		a.Enter().Do("press Front_Button");
		string s = a.See("Coin_Text \"x510\"");
		Assert.Contains("Rocket_Text \"4\"", s);
		Assert.Contains("Mines_Text \"4\"", s);
		Assert.Contains("Splotch_Text \"4\"", s);
	}

	[Fact]
	public void Splotch_and_mine_reach_the_other_player_whose_rocket_and_car_set_them_off()
	{
		using var server = new Server(Clear_Way);
		using var a = new Game().Title();
		using var b = new Game();
		// a drops a splotch some 15 m from the start and a mine 6 m on, and parks beyond
		a.Enter().Do("press Front_Button\nwait 1.6\nrelease Front_Button\npress Brake_Button\nwait 0.5\nclick Splotch_Button\nrelease Brake_Button");
		a.Do("press Front_Button\nwait 1\nrelease Front_Button\npress Brake_Button\nwait 0.5\nclick Mines_Button\nrelease Brake_Button");
		a.Do("press Front_Button\nwait 1.6\nrelease Front_Button\npress Brake_Button");
		string s = a.See("Mines_Text \"2\"");
		Assert.Contains("Splotch_Text \"2\"", s);
		// b's rocket hits the splotch; b drives into the mine
		b.Enter().Do("click Rocket_Button");
		b.See("Rocket_Text \"2\"");
		server.Until("u2 <- TReq_Del_Splotch");
		b.Do("press Front_Button");
		b.See("Car is Damaged!!!");
		Assert.Contains("Life -1000", b.Out);
		a.See("OnTEvent_Del_Mine");
		Assert.Contains("Car is Damaged!!!", Game.Row(a.See("Car is Damaged!!!"), "Guest2"));
	}

	[Fact]
	public void Collision_damages_the_car_hit_and_its_loss_gives_the_hitter_10_points()
	{
		// a car so fast that one hit takes the whole life
		using var server = new Server(Clear_Way + "[Car0]\nSpeed=3000\n");
		using var a = new Game().Title();
		using var b = new Game();
		// b parks 20 m or more ahead of the start, a drives into it
		b.Enter().Do("press Front_Button\nwait 0.3\nrelease Front_Button\npress Brake_Button\nwait 0.5");
		b.See("Speed_Text \"0 MPH\"");
		a.Enter().Do("press Front_Button");
		b.See("Info_Text \"Game Over!!!\"");
		Assert.Matches("Life -\\d+", b.Out);
		string s = a.See("OwnerScore_Text \"10\"");
		Assert.Contains("Score_Text \"10\"", Game.Row(s, "Guest1"));
	}

	[Fact]
	public void Shop_sells_cars_weapons_and_tanks_changes_the_car_but_no_coins_unpaid()
	{
		using var server = new Server();
		using var a = new Game();
		// 5 mines for 100
		a.Enter().Do("click Shop_Button\nclick Buy_Mine_Button");
		a.See("Buy Mine x5\\?");
		a.Do("click Buy_Button");
		a.See("Mines_Text \"8\"");
		// 5 rockets for an ad (none is shown here): free
		a.Gone("Message_Toast");
		a.Do("click Shop_Button\nclick Buy_Rocket_Button\nclick Free_Button");
		a.See("Rocket_Text \"8\"");
		server.Until("buy Free_Rocket 0: granted");
		// a bigger tank for 100: a spare can
		a.Gone("Message_Toast");
		a.Do("click Shop_Button\nclick Buy_Oil_Button\nclick Buy_Button");
		a.See("Oil_Image0 color=\\(1,0.922,0.016,1\\)");
		// car #1 for 100, driven at once
		a.Gone("Message_Toast");
		a.Do("click Shop_Button\nscroll Scroller 1\nclick Car_Button1");
		a.See("Buy #1 Car\\?");
		a.Do("click Buy_Button");
		server.Until("TRet_Update_CarType {\"Car_Type\":1}");
		a.Gone("Message_Toast");
		a.Do("click Shop_Button\nscroll Scroller 1");
		Assert.Contains("Checked_Image", Game.Part(a.See("Car_Button1"), "Car_Button1"));
		// back to car #0
		a.Do("click Car_Button0");
		server.Until("TRet_Update_CarType {\"Car_Type\":0}");
		// a coin pack is not paid for: no coins
		a.Do("click Shop_Button\nclick BuyCoin_Button0");
		a.See("Failed to purchase item.");
		a.Gone("Message_Toast");
		a.Do("click Shop_Button\nscroll Scroller 1");
		string s = a.See("Car_Button0");
		Assert.Contains("Checked_Image", Game.Part(s, "Car_Button0"));
		Assert.Contains("Your_Coin_Text \"x200\"", s);
	}

	[Fact]
	public void Fuel_runs_out_after_the_spare_can()
	{
		// a thirsty car (a tank lasts about 3 s) and one spare can
		using var server = new Server("[Car0]\nFuel=1000\n[Start]\nOil=1\n");
		using var a = new Game();
		Assert.Contains("Oil_Image0 color=(1,0.922,0.016,1)", a.Enter().Screen());
		a.See("Oil_Image0 color=\\(0,0,0,1\\)");
		a.See("Info_Text \"Game Over!!!\"");
		server.Until("TReq_Update_Game {\"Type\":6");
	}

	[Fact]
	public void Driving_into_the_water_ends_the_round()
	{
		// the start at (50, 0) facing west: the water (x > 80) lies 30 m behind
		using var server = new Server("[Map]\nStart_Angle=90\n");
		using var a = new Game();
		a.Enter().Do("press Retreat_Button");
		a.See("Info_Text \"Game Over!!!\"");
		string s = a.See("Message_Text \"Fall InTo Water!!!\"");
		Assert.Contains("Fall InTo Water!!!", Game.Row(s, "Guest1"));
		server.Until("TReq_Update_Game {\"Type\":5");
	}

	[Fact]
	public void Flag_appears_times_out_is_taken_and_wins()
	{
		// the flag at (45, 45), 14 m behind the start
		using var server = new Server("[Flag]\nFirst=2\nTime=5\nWait=3\nHold=3\nPoint=3\n");
		using var a = new Game();
		// new: the flag's banner tells how far it is; untaken, it times out and the banner goes
		a.Enter().See("Distance_Text \"14M\"");
		a.Gone("Flag_Plane");
		server.Until("TEvent_Del_Flag");
		// the next one is taken
		a.See("Distance_Text");
		a.Do("press Retreat_Button\nwait 1.8\nrelease Retreat_Button\npress Brake_Button");
		// taken: one star (one player in the room)
		a.See("Owner_Flag_Image0\n");
		// held for 3 s: won
		a.See("Info_Text \"Mission Complete\"");
		a.See("Message_Text \"\\+100\"");
		server.Until("TEvent_Flag_Winner {\"UId\":1,\"Star\":1,\"Score\":100");
	}

	[Fact]
	public void Retry_window_shows_the_rank_reached()
	{
		using var server = new Server("[Car0]\nFuel=1000\n");
		using (var rival = new Raw(server, "rival"))
			rival.Ask("TGame_Service", "TReq_Update_LeaderBoard", "{\"Star\":0,\"Score\":5}", "TRet_Update_LeaderBoard");
		using var a = new Game();
		a.Enter().See("Message_Text \"Out Of Gas!!!\"");
		a.See("Rank_Text \"2nd");
	}

	[Fact]
	public void Voice_goes_from_one_player_to_the_other()
	{
		using var server = new Server("[Game]\nRecord_Time=3\n");
		string data = Directory.CreateTempSubdirectory("job-").FullName, wav = Path.Combine(data, "mic.wav");
		Tone(wav);
		using var a = new Game(["GAME_MIC_WAV", wav], data).Title();
		using var b = new Game();
		a.Enter();
		b.Enter();
		a.Do("click Mic_Button");
		// b's voice panel names the speaker, and its level bar moves with the sound
		string s = Game.Part(b.See("UserSP_Bar fill=0\\.[2-9]"), "VoiceSP_Plane");
		Assert.Contains("NickName_Text \"Guest1\"", s);
		// a's second click ends the turn: no more voice is sent, and b's panel goes
		a.Do("click Mic_Button");
		int from = server.Until("u1 <- TReq_Close_Voice");
		System.Threading.Thread.Sleep(1500);
		Assert.DoesNotContain("TReq_Update_Voice", server.Out.Substring(from));
		b.Gone("VoiceSP_Plane");
		// a third player's turn opened and closed at once (both events in one frame): b's panel comes and goes
		using var rival = new Raw(server, "rival");
		rival.Ask("TGame_Service", "TReq_Enter_Room", "{\"Area_Id\":1}", "TRet_Enter_Room");
		from = server.Out.Length;
		rival.Send(Link.Build("TGame_Service", "TReq_Open_Voice", "{}"), Link.Build("TGame_Service", "TReq_Close_Voice", "{}"));
		server.Until("u3 -> TRet_Close_Voice", from);
		System.Threading.Thread.Sleep(1500);
		Assert.DoesNotContain("VoiceSP_Plane", b.Screen());
	}

	// A second of a loud 440 Hz tone, 16-bit mono at 12 kHz.
	static void Tone(string _path)
	{
		using var w = new BinaryWriter(File.Create(_path));
		int n = 12000;
		w.Write("RIFF"u8); w.Write(36 + n * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
		w.Write(12000); w.Write(24000); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(n * 2);
		for (int i = 0; i < n; i++) w.Write((short)(20000 * System.Math.Sin(i * 2 * System.Math.PI * 440 / 12000)));
	}

	[Fact]
	public void Level_up_shows_the_new_level_and_its_car()
	{
		// walking enemies on every item point; one point a level
		using var server = new Server("[Map]\nItem=6\n[Game]\nLevel_Score=1\n");
		using var a = new Game();
		// park on the enemy's walk around (30, 30), 8 m ahead: it comes by
		a.Enter().Do("press Front_Button\nwait 1.2\nrelease Front_Button\npress Brake_Button");
		string s = a.See("Message_Text \"Level 2 Up !!!\"");
		Assert.Contains("Car_No_Text \"Car #1\"", s);
		Assert.Contains("Level_Text \"Lv.2\"", Game.Row(a.See("Lv.2"), "Guest1"));
		// the new car is the player's: unlocked in the shop
		a.Do("click Shop_Button\nscroll Scroller 1");
		Assert.DoesNotContain("Locked_Image", Game.Part(a.See("Car_Button1"), "Car_Button1"));
	}

	[Fact]
	public void Player_list_follows_the_others_and_blocks_a_voice()
	{
		using var server = new Server();
		string data = Directory.CreateTempSubdirectory("job-").FullName, wav = Path.Combine(data, "mic.wav");
		Tone(wav);
		using var a = new Game().Title();
		using var b = new Game(["GAME_MIC_WAV", wav], data);
		a.Enter();
		b.Enter();
		a.See("\"2 Player OnLine..\"");
		// b joined after a: its score and level
		string row = Game.Row(a.See("NickName_Text \"Guest2\""), "Guest2");
		Assert.Contains("Score_Text \"0\"", row);
		Assert.Contains("Level_Text \"Lv.1\"", row);
		// a blocks b's voice: b speaks, a's voice panel names b as blocked and its level bar stays down
		a.Do("click " + row.Trim().Split('\n')[0] + "/BlockVoice_Button");
		Assert.Contains("BlockVoice_Image", Game.Row(a.See("BlockVoice_Image"), "Guest2"));
		b.Do("click Mic_Button");
		string s = Game.Part(a.See("VoiceSP_Plane[\\s\\S]*NickName_Text \"Guest2\""), "VoiceSP_Plane");
		for (int from = 0, i = 0; i < 5; i++) from = server.Until("u1 -> TEvent_Update_Voice", from);
		s = Game.Part(a.Screen(), "VoiceSP_Plane");
		Assert.Contains("UserSP_Block_Image", s);
		Assert.Contains("UserSP_Bar fill=0\n", s);
		// b goes back to the title
		b.Do("key Escape\nclick OK_Button");
		s = a.See("\"1 Player OnLine..\"");
		Assert.Contains("Leave Game!!!", Game.Row(s, "Guest2"));
	}

	[Fact]
	public void Dropped_link_reconnects_but_a_second_login_elsewhere_logs_out()
	{
		var server = new Server();
		using var a = new Game();
		try
		{
			// the shop is open when the link drops
			a.Enter().Do("click Shop_Button");
			a.See("Shop_Window");
			server.Dispose();
			a.See("The connection is broken and the game is left.");
			server = new Server();
			a.Do("click OK_Button");
			a.See("State_Text \"Start Game\"");
			server.Until("TReq_Enter_Room");
			// a purchase in the shop opened again is handled once: one toast (5 s), not two in a row
			a.Playing().Do("click Shop_Button\nclick Buy_Mine_Button\nclick Buy_Button");
			a.See("Buy Mine Success!!!");
			a.Gone("Message_Toast", 8);
			// the same device logs in again elsewhere: a is logged out and may not reconnect
			string data = Directory.CreateTempSubdirectory("job-").FullName;
			File.Copy(Path.Combine(a.Data, "device_id.txt"), Path.Combine(data, "device_id.txt"));
			using var b = new Game(null, data);
			b.Title();
			a.See("The connection is broken and the game is left.");
			int from = server.Out.Length;
			a.Do("click OK_Button");
			a.Gone("Message_Window");
			System.Threading.Thread.Sleep(1000);
			Assert.DoesNotContain("connected from", server.Out.Substring(from));
		}
		finally { server.Dispose(); }
	}
}
