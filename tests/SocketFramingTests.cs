// TSocket through a real loopback link: its framing (a bad or unreadable frame skipped, a new link starting clean),
// what reaches the game's handlers (TGame_Client's voice event carries the JSON's UId and the binary tail; a splotch
// reply its own event) after TSocket.Update; and its closing.
using System.Linq;
using Xunit;

[Collection("Game")]
public class SocketFramingTests
{
	public SocketFramingTests() { _ = TGame_Client.Instance; }

	static byte[] Voice(int _uid, byte[] _bin = null, bool _zip = true, uint _crc_xor = 0, int _bin_len = -1)
	{
		return Link.Build(TGame_Client.Cmd_Id, TGame_Client.Job_Ids.TEvent_Update_Voice, "{\"UId\":" + _uid + "}",
			_bin, _zip, _crc_xor, _bin_len);
	}

	static int[] UIds(Link _link)
	{
		return _link.Events.Where(e => e.ID == TEventArgs.IDs.Event_Update_Voice).Select(e => e.Get<int>("UId")).ToArray();
	}

	[Fact]
	public void Split_and_joined_frames_arrive_whole_and_in_order()
	{
		using var link = new Link(new TSocket());
		byte[] a = Voice(1, new byte[] { 1, 2, 3 }), b = Voice(2, null, false), c = Voice(3, new byte[] { 4 });
		// a: less than a header, then past the header, then its rest joined with b (not zipped) and c
		link.Write(a[..5], a[5..20], [.. a[20..], .. b, .. c]);
		link.Pump(() => UIds(link).Length == 3);
		Assert.Equal(new[] { 1, 2, 3 }, UIds(link));
		Assert.Equal(new byte[] { 1, 2, 3 }, link.Events[0].Get<byte[]>("Bin_Data"));
		Assert.Null(link.Events[1].Get<byte[]>("Bin_Data"));
		Assert.Equal(new byte[] { 4 }, link.Events[2].Get<byte[]>("Bin_Data"));
	}

	[Fact]
	public void A_frame_with_a_bad_crc_is_dropped_and_the_next_one_read()
	{
		using var link = new Link(new TSocket());
		link.Write([.. Voice(4, null, true, 1), .. Voice(5, new byte[] { 7 })]);
		link.Pump(() => UIds(link).Length == 1);
		Assert.Equal(new[] { 5 }, UIds(link));
	}

	[Fact]
	public void A_frame_that_cannot_be_inflated_is_dropped_and_the_next_one_read()
	{
		using var link = new Link(new TSocket());
		// 10's CRC holds, but its payload is marked zipped and is not
		byte[] bad = Voice(10, null, false);
		bad[3] |= 0x80;
		link.Write([.. bad, .. Voice(11)]);
		link.Pump(() => UIds(link).Length == 1);
		Assert.Equal(new[] { 11 }, UIds(link));
	}

	[Fact]
	public void A_link_lost_mid_frame_leaves_nothing_for_the_next_link()
	{
		var client = new TSocket();
		using (var link = new Link(client))
			link.Write(Voice(12)[..20]);
		using (var link = new Link(client))
		{
			link.Write(Voice(13));
			link.Pump(() => UIds(link).Length == 1);
			Assert.Equal(new[] { 13 }, UIds(link));
		}
	}

	[Fact]
	public void A_splotch_delete_reply_reaches_the_splotch_listeners()
	{
		using var link = new Link(new TSocket());
		link.Write(Link.Build(TGame_Client.Cmd_Id, TGame_Client.Job_Ids.TRet_Del_Splotch, "{\"Splotch_Id\":\"s1\"}"));
		link.Pump(() => link.Events.Count == 1);
		Assert.Equal(TEventArgs.IDs.Ret_Del_Splotch, link.Events[0].ID);
		Assert.Equal("s1", link.Events[0].Get<string>("Splotch_Id"));
	}

	[Fact]
	public void A_bad_binary_length_drops_the_buffered_bytes()
	{
		using var link = new Link(new TSocket());
		// 6 states a binary tail longer than the frame: 6 and 7 (same write) are lost, 8 (written later) is read
		link.Write([.. Voice(6, new byte[] { 1 }, true, 0, 1000), .. Voice(7)], Voice(8));
		link.Pump(() => UIds(link).Length == 1);
		Assert.Equal(new[] { 8 }, UIds(link));
	}

	[Fact]
	public void A_frame_Send_Cmd_builds_passes_the_receive_check()
	{
		using var link = new Link(new TSocket());
		link.Client.Send_Cmd(new TGame_Client.TEvent_Update_Voice { UId = 9 }, new byte[] { 9, 8 });
		link.Write(link.Read_Raw());
		link.Pump(() => UIds(link).Length == 1);
		Assert.Equal(new[] { 9 }, UIds(link));
		Assert.Equal(new byte[] { 9, 8 }, link.Events[^1].Get<byte[]>("Bin_Data"));
	}

	// Exiting: the game closes the link (Discount), then the receive thread's error path closes it again; a command
	// sent after that goes nowhere.
	[Fact]
	public void Closing_a_link_the_game_already_closed_is_harmless()
	{
		var link = new Link(new TSocket());
		link.Client.Discount();
		link.Client.Disconnect();
		link.Client.Send_Cmd(new TGame_Client.TEvent_Update_Voice { UId = 14 });
		link.Dispose();
	}
}
