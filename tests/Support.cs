// Shared test support: the "Game" collection (the game's singletons and the engine stand-in are static, so every test
// touching them runs there, one at a time) and a loopback link that plays the server's end of a TSocket.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Ionic.Zlib;
using Xunit;

[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameFixture> { }

// A fresh data folder (PlayerPrefs, device id) before any engine use.
public sealed class GameFixture : IDisposable
{
	public readonly string Data_Dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public GameFixture()
	{
		Directory.CreateDirectory(Data_Dir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Data_Dir);
		Environment.SetEnvironmentVariable("GAME_SERVER", "127.0.0.1");
	}

	public void Dispose() { try { Directory.Delete(Data_Dir, true); } catch (IOException) { } }
}

// A frame the client sent, as the server reads it.
public record Frame(string Cmd_Id, string Job_Id, JsonElement Json, byte[] Bin);

// The server's end of one connection: TSocket.Connect reaches a TcpListener on 127.0.0.1 (a free port); the test
// writes raw bytes to the client and reads the frames it sends. Dispose closes the server's end and waits until
// the client has seen the link drop (its receive thread has ended), so the socket can connect again.
public sealed class Link : IDisposable
{
	readonly TcpListener FListener = new TcpListener(IPAddress.Loopback, 0);
	readonly Socket FPeer;
	public readonly TSocket Client;
	// Game events (TEventArgs) the handlers queued while the link pumped the client.
	public readonly List<TEventArgs> Events = new List<TEventArgs>();
	bool FLost;

	public Link(TSocket _client)
	{
		Client = _client;
		TEventArgs.EventQueue.Clear();
		FListener.Start();
		Client.OnSocketEvent += OnSocketEvent;
		Assert.Equal(0, Client.Connect("127.0.0.1", ((IPEndPoint)FListener.LocalEndpoint).Port));
		var accept = FListener.AcceptSocketAsync();
		Assert.True(accept.Wait(5000), "no connection");
		FPeer = accept.Result;
		FPeer.NoDelay = true;
		FPeer.ReceiveTimeout = 5000;
		Pump(() => Client.IsConnected());
	}

	void OnSocketEvent(TSocket _sender, TSocketEventArgs _e)
	{
		if (_e.ID == TSocketEventArgs.EventID.OnConnect_Lost)
			FLost = true;
	}

	// Runs the client's main-thread part (TSocket.Update, as TUpdate_Send_Cmd does each frame) until _done holds.
	public void Pump(Func<bool> _done)
	{
		var sw = Stopwatch.StartNew();
		while (!_done())
		{
			Assert.True(sw.ElapsedMilliseconds < 5000, "timed out");
			Client.Update();
			while (TEventArgs.EventQueue.Count > 0)
				Events.Add(TEventArgs.EventQueue.Dequeue());
			Thread.Sleep(5);
		}
	}

	// Each part is written on its own, with a pause between, so the client receives them apart.
	public void Write(params byte[][] _parts)
	{
		foreach (byte[] part in _parts)
		{
			FPeer.Send(part);
			Thread.Sleep(100);
		}
	}

	// One whole frame the client sent, as raw bytes.
	public byte[] Read_Raw()
	{
		byte[] head = Take(12);
		return [.. head, .. Take((int)(BitConverter.ToUInt32(head, 0) & 0x7FFFFFFF))];
	}

	public Frame Read()
	{
		byte[] raw = Read_Raw();
		uint len = BitConverter.ToUInt32(raw, 0);
		int bin_len = BitConverter.ToInt32(raw, 8);
		byte[] body = raw[12..];
		byte[] data = body[..^bin_len];
		Assert.Equal(BitConverter.ToUInt32(raw, 4), Crc32.Compute(data));
		if ((len & 0x80000000) != 0)
			data = ZlibStream.UncompressBuffer(data);
		int json_len = BitConverter.ToInt32(data, 2);
		string cmd = Encoding.UTF8.GetString(data, 6, data[0]);
		string job = Encoding.UTF8.GetString(data, 6 + data[0], data[1]);
		string json = Encoding.UTF8.GetString(data, 6 + data[0] + data[1], json_len);
		return new Frame(cmd, job, JsonDocument.Parse(json).RootElement, body[^bin_len..]);
	}

	// True when the client sends nothing more within 300 ms.
	public bool Quiet() { return !FPeer.Poll(300_000, SelectMode.SelectRead); }

	byte[] Take(int _n)
	{
		byte[] buf = new byte[_n];
		for (int got = 0; got < _n; )
		{
			int n = FPeer.Receive(buf, got, _n - got, SocketFlags.None);
			Assert.True(n > 0, "link closed");
			got += n;
		}
		return buf;
	}

	public void Dispose()
	{
		FPeer.Close();
		FListener.Stop();
		Pump(() => FLost);
		Client.OnSocketEvent -= OnSocketEvent;
	}

	// A frame built by hand: header (length with the zlib bit, CRC-32 of the payload, binary length, little-endian),
	// payload (cmd id length, job id length, JSON length (4), the three strings), then the binary tail.
	public static byte[] Build(string _cmd_id, string _job_id, string _json, byte[] _bin = null, bool _zip = true,
		uint _crc_xor = 0, int _bin_len = -1)
	{
		byte[] cmd = Encoding.UTF8.GetBytes(_cmd_id), job = Encoding.UTF8.GetBytes(_job_id), json = Encoding.UTF8.GetBytes(_json);
		var p = new MemoryStream();
		p.WriteByte((byte)cmd.Length);
		p.WriteByte((byte)job.Length);
		p.Write(BitConverter.GetBytes(json.Length));
		p.Write(cmd);
		p.Write(job);
		p.Write(json);
		byte[] data = _zip ? ZlibStream.CompressBuffer(p.ToArray()) : p.ToArray();
		_bin = _bin ?? new byte[0];
		var f = new MemoryStream();
		f.Write(BitConverter.GetBytes((uint)(data.Length + _bin.Length) | (_zip ? 0x80000000u : 0)));
		f.Write(BitConverter.GetBytes(Crc32.Compute(data) ^ _crc_xor));
		f.Write(BitConverter.GetBytes(_bin_len < 0 ? _bin.Length : _bin_len));
		f.Write(data);
		f.Write(_bin);
		return f.ToArray();
	}
}
