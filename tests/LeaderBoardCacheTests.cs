// TLeaderBoard_User_Datas: each row is asked of the server once and kept; setting Total_CC drops the cache.
using System.Linq;
using Xunit;

[Collection("Game")]
public class LeaderBoardCacheTests
{
	[Fact]
	public void Rows_are_asked_once_and_kept_until_Total_CC_is_set()
	{
		TLeaderBoard_User_Datas d = TLeaderBoard_User_Datas.Instance;
		using var link = new Link(TClient.Instance.Socket);
		d.Total_CC = 3;
		Assert.Null(d.Get_By_Idx(3));
		Assert.Null(d.Get_By_Idx(-1));
		var row = d.Get_By_Idx(1);
		Assert.Equal(-1, row.Flag);
		Assert.Same(row, d.Get_By_Idx(1));
		// a reply fills its row without asking for it
		var got = d.Decode_Data(new TTitle_Client.TCmd_LeaderBoard_User_Data { Idx = 2, Star = 5, Score = 70,
			User_Data = new TClient.TCmd_User_Data { Id = 31, NickName = "Ann" } });
		Assert.Equal((1, 5, 70, "Ann"), (got.Flag, got.Star, got.Score, got.User_Data.NickName));
		Assert.Same(got, d.Get_By_Idx(2));
		Assert.Null(d.Decode_Data(new TTitle_Client.TCmd_LeaderBoard_User_Data { Idx = 3 }));
		d.Total_CC = 3;
		Assert.NotSame(row, d.Get_By_Idx(1));
		// the requests sent: row 1, and row 1 again after the reset
		Assert.Equal(new[] { 1, 1 }, new[] { link.Read(), link.Read() }.Select(f => f.Json.GetProperty("Idx").GetInt32()));
		Assert.True(link.Quiet());
	}
}
