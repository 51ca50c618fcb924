// TGame_Client.OnTRet_Enter_Room: the Error_Flag its Ret_Enter_Room event carries, and when the room is adopted.
using UnityEngine;
using Xunit;

[Collection("Game")]
public class EnterRoomTests
{
	static TGame_Client.TRet_Enter_Room Ret(int _area, int _flag, bool _list)
	{
		return new TGame_Client.TRet_Enter_Room {
			Area_Id = _area, Room_Id = 4, Error_Flag = _flag, Time_Tick = 12,
			Player_Data_ary = _list ? new[] { null, new TGame_Client.TCmd_Player_Data {
				User_Data = new TClient.TCmd_User_Data { Id = 77 }, Car_Type = 3 } } : null,
			Start_Point_ary = new float[0], Item_Point_ary = new float[0], Item_ary = new TGame_Client.TCmd_Item[0],
			Mine_ary = new TGame_Client.TCmd_Mine[0], Splotch_ary = new TGame_Client.TCmd_Splotch[0] };
	}

	// The event's Error_Flag; a player left from before sits in slot 5.
	static int Enter(TGame_Client.TRet_Enter_Room _ret)
	{
		TGame_Client.Instance.Room_Player_ary[5] = new TGame_Client.TPlayer_Data();
		TEventArgs e = TGame_Client.Instance.OnTRet_Enter_Room(_ret);
		Assert.Equal(TEventArgs.IDs.Ret_Enter_Room, e.ID);
		return e.Get<int>("Error_Flag");
	}

	[Fact]
	public void Error_flags_and_when_the_room_is_adopted()
	{
		TGame_Client g = TGame_Client.Instance;
		// the room's groups, as the game scene has them
		var go = new GameObject("Groups");
		go.AddComponent<TStart_Point_Group>();
		go.AddComponent<TItem_Group>();
		go.AddComponent<TMine_Item_Group>();
		go.AddComponent<TSplotch_Item_Group>();
		TUsers.Instance.Owner = TUsers.Instance.Add(77);
		TGame_Manger.Area_Id = 2;
		TGame_Manger.Room_Id = 0;
		TClient.Instance.Car_Type = 0;
		// refused by the server: its flag passes, no player kept, the room not taken; the timers still are
		Assert.Equal(5, Enter(Ret(2, 5, true)));
		Assert.All(g.Room_Player_ary, p => Assert.Null(p));
		Assert.Equal((0, 12f), (TGame_Manger.Room_Id, g.Time_Tick));
		// another area than asked: 1, even with no list; no list: 2
		Assert.Equal(1, Enter(Ret(3, 0, true)));
		Assert.Equal(1, Enter(Ret(3, 0, false)));
		Assert.Equal(2, Enter(Ret(2, 0, false)));
		Assert.All(g.Room_Player_ary, p => Assert.Null(p));
		Assert.Equal((2, 0), (TGame_Manger.Area_Id, TGame_Manger.Room_Id));
		// accepted: the room, its players by slot, and the owner's car type from the server
		Assert.Equal(0, Enter(Ret(2, 0, true)));
		Assert.Equal(4, TGame_Manger.Room_Id);
		Assert.Null(g.Room_Player_ary[0]);
		Assert.Equal(77, g.Room_Player_ary[1].User_Data.Id);
		Assert.Null(g.Room_Player_ary[5]);
		Assert.Equal(3, TClient.Instance.Car_Type);
	}
}
