// TGameData's store as the game uses it: the block-voice choices kept as text in one JSON string in PlayerPrefs under
// GameData_<owner id>, and read back from it (an unreadable value gives the default; a table never stored reads as a
// cleared one).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class GameDataTests
{
	[Fact]
	public void BlockVoice_is_kept_under_the_owner_and_an_unreadable_value_gives_the_default()
	{
		TGameData gd = TGameData.Instance;
		TUsers.Instance.Owner = TUsers.Instance.Add(501);
		gd.Clear();
		// blocking a player's voice sets and saves
		var player = new TGame_Client.TPlayer_Data { User_Data = TUsers.Instance.Add(9) };
		player.BlockVoice_Flag = true;
		var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(PlayerPrefs.GetString("GameData_501"));
		Assert.Equal(new Dictionary<string, string> { ["BlockVoice_9"] = "1" }, stored);
		gd.Clear();
		gd.Load();
		Assert.True(player.BlockVoice_Flag);

		// another owner has a store of its own, where the value can't be read: not blocked
		PlayerPrefs.SetString("GameData_502", "{\"BlockVoice_9\":\"2\"}");
		TUsers.Instance.Owner = TUsers.Instance.Add(502);
		gd.Load();
		Assert.False(player.BlockVoice_Flag);
	}

	[Fact]
	public void Tables_never_stored_read_as_cleared()
	{
		TGameData gd = TGameData.Instance;
		TUsers.Instance.Owner = TUsers.Instance.Add(503);
		gd.Clear();
		var flags = new bool[2, 2] { { true, true }, { true, true } };
		gd.GetBoolAry("Never_Bool", flags);
		Assert.All(flags.Cast<bool>(), f => Assert.False(f));
		var counts = new int[2, 3] { { 1, 2, 3 }, { 4, 5, 6 } };
		gd.GetIntAry("Never_Int", counts);
		Assert.All(counts.Cast<int>(), n => Assert.Equal(0, n));
	}
}
