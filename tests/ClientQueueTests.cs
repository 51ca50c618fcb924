// TClient.Send_Queue_Cmd / Check_Queue_Cmd: one queued command in flight; the next goes out only when the reply is
// checked; a dropped link forgets what was waiting.
using Xunit;

[Collection("Game")]
public class ClientQueueTests
{
	static TBase_Cmd Req(int _idx) { return new TTitle_Client.TReq_LeaderBoard_User_Data { Idx = _idx }; }

	static int Idx(Frame _f) { return _f.Json.GetProperty("Idx").GetInt32(); }

	[Fact]
	public void One_command_in_flight_the_next_sent_after_the_reply()
	{
		TClient c = TClient.Instance;
		using (var link = new Link(c.Socket))
		{
			c.Send_Queue_Cmd(Req(1));
			c.Send_Queue_Cmd(Req(2));
			c.Send_Queue_Cmd(Req(3));
			Assert.Equal(1, Idx(link.Read()));
			Assert.True(link.Quiet());
			c.Check_Queue_Cmd();
			Assert.Equal(2, Idx(link.Read()));
			Assert.True(link.Quiet());
			c.Check_Queue_Cmd();
			Assert.Equal(3, Idx(link.Read()));
			c.Check_Queue_Cmd();
			Assert.True(link.Quiet());
			// nothing in flight: sent at once; the next waits
			c.Send_Queue_Cmd(Req(4));
			Assert.Equal(4, Idx(link.Read()));
			c.Send_Queue_Cmd(Req(5));
		}
		// the link dropped with 4 in flight and 5 waiting: both forgotten
		using (var link = new Link(c.Socket))
		{
			c.Send_Queue_Cmd(Req(6));
			Assert.Equal(6, Idx(link.Read()));
			c.Check_Queue_Cmd();
			Assert.True(link.Quiet());
		}
	}
}
