// Job test support: the server stand-in and the game (the host) run as child processes, as a player starts them;
// a game is driven by typed commands and read through its `screen` dumps. The game's port is fixed (4800), so the
// job tests run one at a time in the "Jobs" collection, each with its own server.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[CollectionDefinition("Jobs")]
public class JobsCollection { }

// A child process whose standard output is kept.
public abstract class Child : IDisposable
{
	protected readonly Process FP;
	readonly StringBuilder FOut = new StringBuilder();

	// Children left by a failed test end with the test run.
	static readonly System.Collections.Generic.List<Process> FAll = new System.Collections.Generic.List<Process>();
	static Child() { AppDomain.CurrentDomain.ProcessExit += (s, e) => { lock (FAll) foreach (Process p in FAll) try { p.Kill(true); } catch { } }; }

	protected Child(string _dll, string _args, params string[] _env)
	{
		var si = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
			Path.Combine(AppContext.BaseDirectory, _dll) + " " + _args) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		for (int i = 0; i + 1 < _env.Length; i += 2)
			si.Environment[_env[i]] = _env[i + 1];
		FP = Process.Start(si);
		lock (FAll) FAll.Add(FP);
		FP.OutputDataReceived += (s, e) => { if (e.Data != null) lock (FOut) FOut.Append(e.Data).Append('\n'); };
		FP.ErrorDataReceived += (s, e) => { };
		FP.BeginOutputReadLine();
		FP.BeginErrorReadLine();
	}

	public string Out { get { lock (FOut) return FOut.ToString(); } }

	// Waits until the output after _from holds _text; the index after it.
	public int Until(string _text, int _from = 0, int _seconds = 20)
	{
		var sw = Stopwatch.StartNew();
		for (int at; ; Thread.Sleep(50))
		{
			if ((at = Out.IndexOf(_text, Math.Min(_from, Out.Length), StringComparison.Ordinal)) >= 0) return at + _text.Length;
			Assert.True(sw.Elapsed.TotalSeconds < _seconds && !FP.HasExited, "no \"" + _text + "\" in:\n" + Tail(Out));
		}
	}

	protected static string Tail(string _s) { return _s.Length > 6000 ? _s.Substring(_s.Length - 6000) : _s; }

	public virtual void Dispose()
	{
		if (!FP.HasExited) FP.Kill(true);
		FP.WaitForExit();
	}
}

// The server stand-in on 127.0.0.1:4800, with the stand-in's Game.ini and the test's settings after it (a later
// key wins). The base here: every start point at 45 degrees (35, 35), facing the centre; coins on every item
// point; no flag for a long while.
public sealed class Server : Child
{
	public const string Ini = "[Map]\nStart_Angle=45\nStart_Step=0\nItem=0\n[Flag]\nFirst=999\n";

	readonly string FIni;

	public Server(string _ini = "") : base("GameServer.dll", "4800 " + Write_Ini(_ini))
	{
		FIni = FP.StartInfo.Arguments.Split(' ')[^1];
		Until("game server on");
	}

	public override void Dispose()
	{
		base.Dispose();
		File.Delete(FIni);
	}

	static string Write_Ini(string _ini)
	{
		var l = new TcpListener(IPAddress.Loopback, 4800);
		try { l.Start(); }
		catch (SocketException) { Assert.Fail("127.0.0.1:4800 is taken: stop the server holding it (job tests need the game's port)"); }
		finally { l.Stop(); }
		string path = Path.Combine(Path.GetTempPath(), "job-" + Guid.NewGuid().ToString("N") + ".ini");
		File.WriteAllText(path, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Game.ini")) + "\n" + Ini + _ini);
		return path;
	}
}

// One player's game (host), with its own data folder (a device of its own) unless given one; _env: more settings,
// name then value.
public sealed class Game : Child
{
	public readonly string Data;
	readonly string[] FEnv;
	bool FKeep;

	public Game(string[] _env = null, string _data = null) : base("Host.dll", "", [.. _env ?? [], "GAME_SERVER", "127.0.0.1",
		"GAME_DATA_DIR", _data ??= Directory.CreateTempSubdirectory("job-").FullName])
	{
		Data = _data;
		FEnv = _env;
	}

	// The program quit and started again on the same device.
	public Game Again()
	{
		FKeep = true;
		Dispose();
		return new Game(FEnv, Data);
	}

	// The exit code once the program has ended (within 10 s).
	public int Exit_Code { get { Assert.True(FP.WaitForExit(10000), "still running"); return FP.ExitCode; } }

	// Typed input, one command a line.
	public void Do(string _lines)
	{
		FP.StandardInput.WriteLine(_lines);
		FP.StandardInput.Flush();
	}

	// One `screen` dump: the active UI and the log since the last one.
	public string Screen()
	{
		int from = Out.Length;
		Do("screen\nwait 0");
		int at = Until("> screen\n", from), end = Until("> wait 0\n", at);
		return Out.Substring(at, end - at);
	}

	// Dumps the screen until one matches _pattern (a regex); that dump.
	public string See(string _pattern, int _seconds = 20)
	{
		var sw = Stopwatch.StartNew();
		for (string s; ; Thread.Sleep(100))
		{
			if (Regex.IsMatch(s = Screen(), _pattern)) return s;
			Assert.True(sw.Elapsed.TotalSeconds < _seconds, "no /" + _pattern + "/ on the screen:\n" + Tail(s));
		}
	}

	// The lines of the first object named _name in a dump: its own and its children's.
	public static string Part(string _dump, string _name)
	{
		Match m = Regex.Match(_dump, "(?m)^( *)" + Regex.Escape(_name) + "\\b.*\n(\\1 .*\n)*");
		Assert.True(m.Success, _name + " not on the screen:\n" + _dump);
		return m.Value;
	}

	// The player list's row of _nick.
	public static string Row(string _dump, string _nick)
	{
		foreach (Match m in Regex.Matches(_dump, "(?m)^( *)Cell \\d+\n(\\1 .*\n)*"))
			if (m.Value.Contains("NickName_Text \"" + _nick + "\"")) return m.Value;
		Assert.Fail("no row of " + _nick + ":\n" + _dump);
		return null;
	}

	// Dumps the screen until _name is off it.
	public string Gone(string _name, int _seconds = 20)
	{
		return See("(?s)^(?!.*" + _name + ")", _seconds);
	}

	// Logged in and the title's area list shown (the fade over: a tap during it is lost, as on the phone).
	public Game Title()
	{
		See("(?s)^(?!.*Fader_Image).*Total Rank: ");
		return this;
	}

	// In the area's room, the car at its start point.
	public Game Enter()
	{
		Title().Do("click Area_Button0");
		return Playing();
	}

	// In a room, the car at its start point (the fade over).
	public Game Playing()
	{
		See("(?s)^(?!.*Fader_Image).*State_Text \"Start Game\"");
		return this;
	}

	public override void Dispose()
	{
		try { Do("quit"); } catch (IOException) { }            // it may have ended already
		FP.WaitForExit(3000);
		base.Dispose();
		if (!FKeep) Directory.Delete(Data, true);
	}
}

// A player spoken for by raw frames (TSocket's framing, the game's own commands): logs a guest in on its device id.
public sealed class Raw : IDisposable
{
	readonly Server FServer;
	readonly Socket FSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

	public Raw(Server _server, string _device)
	{
		FServer = _server;
		FSocket.Connect(IPAddress.Loopback, 4800);
		Ask("TClient_Service", "TReq_Login", "{\"Device_Id\":\"" + _device + "\",\"Binding_Account\":\"GuestPlayer\"}", "TRet_Login");
	}

	// Sends one command and waits until the server has answered it (_reply in its log).
	public void Ask(string _cmd_id, string _job_id, string _json, string _reply)
	{
		int from = FServer.Out.Length;
		FSocket.Send(Link.Build(_cmd_id, _job_id, _json));
		FServer.Until(" -> " + _reply, from);
	}

	// Commands sent in one write, without waiting for the answers.
	public void Send(params byte[][] _frames) { FSocket.Send(_frames.SelectMany(f => f).ToArray()); }

	public void Dispose() { FSocket.Close(); }
}
