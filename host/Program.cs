// The start: does the engine's part and no more. Registers the prefabs and the scenes (built in code), starts
// the first scene (Title), runs frames in real time at 30 per second, and applies the commands typed on standard
// input between frames, one command a frame (README.md lists them). At the end of input it keeps
// running until the game quits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using EnhancedUI.EnhancedScroller;

static class Program
{
	const double Frame = 1.0 / 30.0;
	static readonly ConcurrentQueue<string> FLines = new ConcurrentQueue<string>();
	static double FWait_Until;

	static void Main() {
		Prefabs.Register();
		EngineHost.RegisterScene("Title", Title_Scene.Build);
		for(int n = 1; n <= 4; n++) EngineHost.RegisterScene("Game" + n, Game_Scene.Build);
		EngineHost.RegisterScene("ExitGame", Title_Scene.Build_ExitGame);
		// Unity starts the first scene of the build: Title.
		SceneManager.LoadScene("Title");
		EngineHost.Step(0);

		new Thread(Read) { IsBackground = true }.Start();
		var clock = Stopwatch.StartNew();
		double last = 0, next = 0;
		while(!EngineHost.QuitRequested) {
			double now = clock.Elapsed.TotalSeconds;
			if(now >= FWait_Until && FLines.TryDequeue(out string line) && !Apply(line, now)) break;
			// Real time since the last frame (the engine caps it at a third of a second, as Unity does).
			EngineHost.Step((float)(now - last));
			last = now;
			next += Frame;
			double rest = next - clock.Elapsed.TotalSeconds;
			if(rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
			else next = clock.Elapsed.TotalSeconds;
		}
		// The game's socket threads would keep the process alive; the player ends here, as Unity's does.
		Environment.Exit(0);
	}

	static void Read() {
		string line;
		while((line = Console.In.ReadLine()) != null) FLines.Enqueue(line);
		Console.WriteLine("host: end of input, running until the game quits");
	}

	// Applies one typed command; false ends the program (quit).
	static bool Apply(string line, double now) {
		// "#" starts a comment.
		int hash = line.IndexOf('#');
		line = (hash < 0 ? line : line.Substring(0, hash)).Trim();
		if(line.Length == 0) return true;
		Console.WriteLine("> " + line);
		int sp = line.IndexOf(' ');
		string cmd = sp < 0 ? line : line.Substring(0, sp);
		string arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
		// slide/scroll: the value is the last word; type: the name is the first word, the text the rest.
		int last = arg.LastIndexOf(' ');
		string head = last < 0 ? arg : arg.Substring(0, last), tail = last < 0 ? "" : arg.Substring(last + 1);
		int first = arg.IndexOf(' ');
		string word = first < 0 ? arg : arg.Substring(0, first), rest = first < 0 ? "" : arg.Substring(first + 1);
		bool ok = true;
		switch(cmd) {
			case "click": ok = EngineHost.Click(arg); break;
			case "press": ok = EngineHost.PointerDown(arg); break;
			case "release": ok = EngineHost.PointerUp(arg); break;
			case "key":
				if(Enum.TryParse(arg, out KeyCode key)) EngineHost.PressKey(key);
				else ok = false;
				break;
			case "type": ok = EngineHost.Type(word, rest); break;
			case "slide": ok = float.TryParse(tail, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) && EngineHost.Slide(head, v); break;
			case "scroll": {
				var s = EngineHost.Find<EnhancedScroller>(head);
				if(s == null || !int.TryParse(tail, out int i)) ok = false;
				// The list calls the game's delegate; as in Unity, a script's exception is logged and the player goes on.
				else try { s.JumpToDataIndex(i); } catch(Exception e) { UnityEngine.Debug.Log("Exception: " + e); }
				break;
			}
			case "wait":
				if(double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double w)) FWait_Until = now + w;
				else ok = false;
				break;
			case "screen": Console.Write(EngineHost.Dump()); break;
			case "quit": return false;
			default:
				Console.WriteLine("host: commands: click NAME, press NAME, release NAME, key KEY, type NAME TEXT, slide NAME VALUE, scroll NAME INDEX, wait SECONDS, screen, quit");
				break;
		}
		// No active object of that name (path "Parent/Child" allowed) with the component, or not interactable.
		if(!ok) Console.WriteLine("host: not done: " + line);
		return true;
	}
}
