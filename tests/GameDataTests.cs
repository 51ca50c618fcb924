// TGameData's stored formats: values kept as text in one JSON string in PlayerPrefs under GameData_<owner id>, and
// read back from it (an unreadable value gives the default); the language kept as an int.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class GameDataTests
{
	[Fact]
	public void Values_are_stored_as_text_under_the_owner_and_read_back()
	{
		TGameData gd = TGameData.Instance;
		TUsers.Instance.Owner = TUsers.Instance.Add(501);
		gd.Clear();
		var bools = new bool[2, 3];
		bools[1, 0] = bools[0, 2] = true;
		gd.SetInt("I", -7);
		gd.SetFloat("F", 1.5f);
		gd.SetVector2("V2", new Vector2(1, 2));
		gd.SetVector3("V3", new Vector3(1, 2, 3));
		gd.SetString("S", "a|b");
		gd.SetBoolAry("B1", new[] { true, false, true });
		gd.SetBoolAry("B2", bools);
		gd.SetIntAry("I2", new[,] { { 1, 2 }, { 3, 4 } });
		// the game's own use: blocking a player's voice sets and saves
		var player = new TGame_Client.TPlayer_Data { User_Data = TUsers.Instance.Add(9) };
		player.BlockVoice_Flag = true;

		var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(PlayerPrefs.GetString("GameData_501"));
		Assert.Equal(new Dictionary<string, string> {
			["I"] = "-7", ["F"] = "1.5", ["V2"] = "1|2", ["V3"] = "1|2|3", ["S"] = "a|b", ["B1"] = "3|1|0|1",
			["B2"] = "2|3|0|1|0|0|1|0", ["I2"] = "2|2|1|3|2|4", ["BlockVoice_9"] = "1" }, stored);

		gd.Clear();
		gd.Load();
		var b1 = new bool[3];
		var b2 = new bool[2, 3];
		var i2 = new int[2, 2];
		gd.GetBoolAry("B1", b1);
		gd.GetBoolAry("B2", b2);
		gd.GetIntAry("I2", i2);
		Assert.True(player.BlockVoice_Flag);
		Assert.Equal((-7, 1.5f, "a|b"), (gd.GetInt("I"), gd.GetFloat("F"), gd.GetString("S")));
		Assert.Equal((new Vector3(1, 2, 0), new Vector3(1, 2, 3)), (gd.GetVector2("V2", Vector2.zero), gd.GetVector3("V3", Vector3.zero)));
		Assert.Equal(new[] { true, false, true }, b1);
		Assert.Equal(bools, b2);
		Assert.Equal(new[,] { { 1, 2 }, { 3, 4 } }, i2);
		// another size than stored reads as all false
		var b4 = new[] { true, true };
		gd.GetBoolAry("B1", b4);
		Assert.Equal(new[] { false, false }, b4);

		// unreadable values give the default; another owner has a store of its own
		PlayerPrefs.SetString("GameData_502", "{\"B\":\"2\",\"I\":\"x\",\"V3\":\"1|2\"}");
		TUsers.Instance.Owner = TUsers.Instance.Add(502);
		gd.Load();
		Assert.Equal((true, 3, Vector3.one), (gd.GetBool("B", true), gd.GetInt("I", 3), gd.GetVector3("V3", Vector3.one)));
		Assert.False(player.BlockVoice_Flag);
	}

	[Fact]
	public void The_language_is_kept_as_an_int_and_unsupported_ones_read_as_traditional_chinese()
	{
		TGameData gd = TGameData.Instance;
		gd.systemLanguage = SystemLanguage.English;
		Assert.Equal((int)SystemLanguage.English, PlayerPrefs.GetInt("SystemLanguage"));
		Assert.Equal((SystemLanguage.English, "en_US"), (gd.systemLanguage, gd.LanguageFolder));
		PlayerPrefs.SetInt("SystemLanguage", (int)SystemLanguage.ChineseSimplified);
		Assert.Equal("zh_CN", gd.LanguageFolder);
		PlayerPrefs.SetInt("SystemLanguage", (int)SystemLanguage.Japanese);
		Assert.Equal((SystemLanguage.ChineseTraditional, "zh_TW"), (gd.systemLanguage, gd.LanguageFolder));
	}
}
