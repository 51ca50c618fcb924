// Stand-in for the Unity engine (AudioClip, AudioSource, Microphone): plain, written from the game's calls.
// Nothing is heard. A playing streamed clip has its reader callback pulled for deltaTime x frequency samples each frame.
// The microphone plays the 16-bit PCM WAV named by GAME_MIC_WAV (silence without it), recorded as real time passes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public delegate void PCMReaderCallback(float[] data);
		public delegate void PCMSetPositionCallback(int position);

		internal float[] FData;		// interleaved samples, null for a streamed clip
		internal PCMReaderCallback FReader;
		internal PCMSetPositionCallback FSetPosition;
		internal Microphone.Recording FMic;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length => frequency > 0 ? (float)samples / frequency : 0f;

		internal AudioClip(string name, int samples, int channels, int frequency) {
			this.name = name; this.samples = samples; this.channels = channels; this.frequency = frequency;
		}
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback) {
			var c = new AudioClip(name, lengthSamples, channels, frequency) { FReader = pcmreadercallback, FSetPosition = pcmsetpositioncallback };
			if(!stream || pcmreadercallback == null) {
				c.FData = new float[lengthSamples * channels];
				// A non-streamed clip with a reader is filled once, at creation.
				if(pcmreadercallback != null) { pcmreadercallback(c.FData); c.FReader = null; }
			}
			return c;
		}
		// offsetSamples counts sample frames; reading wraps around the clip's end.
		public bool GetData(float[] data, int offsetSamples) {
			if(FMic != null) FMic.Fill();
			if(FData == null || FData.Length == 0) return false;
			int n = FData.Length, o = offsetSamples * channels % n;
			for(int i = 0; i < data.Length; i++) data[i] = FData[(o + i) % n];
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, spatialBlend;
		public bool loop, playOnAwake = true;
		[NonSerialized] bool FPlaying;
		[NonSerialized] double FPos;			// in sample frames
		[NonSerialized] double FPull;			// fraction of a sample frame not yet pulled
		[NonSerialized] List<float> FOneShots = new List<float>();	// seconds left of each one-shot
		internal static List<AudioSource> All = new List<AudioSource>();

		internal override void OnAdded() => All.Add(this);
		public bool isPlaying => FPlaying || FOneShots.Count > 0;

		public void Play() {
			if(clip == null || !gameObject.Live || !enabled) return;
			FPlaying = true; FPos = 0; FPull = 0;
			clip.FSetPosition?.Invoke(0);
		}
		public void Stop() { FPlaying = false; FPos = 0; FOneShots.Clear(); }
		public void Pause() { FPlaying = false; }
		public void UnPause() { if(clip != null) FPlaying = true; }
		public void PlayOneShot(AudioClip c, float volumeScale) { if(c != null && gameObject.Live) FOneShots.Add(c.length); }

		internal void LiveChanged(bool live) {
			if(live && playOnAwake && clip != null && enabled) Play();
			else if(!live) Stop();
		}

		// One frame of playback.
		internal void Advance(float dt) {
			for(int i = FOneShots.Count - 1; i >= 0; i--) if((FOneShots[i] -= dt) <= 0) FOneShots.RemoveAt(i);
			if(!FPlaying || clip == null) return;
			if(!gameObject.Live || !enabled) { FPlaying = false; return; }
			double frames = dt * clip.frequency * Math.Abs(pitch) + FPull;
			int n = (int)frames;
			FPull = frames - n;
			if(n <= 0) return;
			if(clip.FReader != null) {
				var buf = new float[n * clip.channels];
				clip.FReader(buf);
			}
			FPos += n;
			if(clip.samples > 0 && FPos >= clip.samples) {
				if(loop) { FPos %= clip.samples; clip.FSetPosition?.Invoke((int)FPos); }
				else Stop();
			}
		}
	}

	public static class Microphone
	{
		internal sealed class Recording
		{
			internal AudioClip Clip;
			internal bool Loop, Active = true;
			internal float[] Source;
			internal Stopwatch Clock = Stopwatch.StartNew();
			internal long Written;		// sample frames recorded so far
			internal long Total => (long)(Clock.Elapsed.TotalSeconds * Clip.frequency);
			// Writes the samples recorded since the last call into the clip (wrapping when looping).
			internal void Fill() {
				if(!Active) return;
				long end = Total, n = Clip.samples;
				if(!Loop && end >= n) { end = n; }
				if(end - Written > n) Written = end - n;
				for(; Written < end; Written++) Clip.FData[Written % n] = Written < Source.Length ? Source[Written] : 0f;
				if(!Loop && end >= n) Active = false;
			}
		}
		static Recording FRec;
		public static string[] devices => new[] { "Microphone" };

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency) {
			var clip = new AudioClip("Microphone", lengthSec * frequency, 1, frequency);
			clip.FData = new float[clip.samples];
			FRec = new Recording { Clip = clip, Loop = loop, Source = ReadWav(Environment.GetEnvironmentVariable("GAME_MIC_WAV"), frequency) };
			clip.FMic = FRec;
			return clip;
		}
		public static void End(string deviceName) { if(FRec != null) { FRec.Fill(); FRec.Active = false; FRec = null; } }
		// Sample frames into the clip; 0 once a recording that does not loop has filled its clip.
		public static int GetPosition(string deviceName) {
			if(FRec == null) return 0;
			FRec.Fill();
			if(!FRec.Active) return 0;
			return (int)(FRec.Written % FRec.Clip.samples);
		}

		// 16-bit PCM WAV to mono floats at the asked frequency (linear resampling); empty without a file.
		static float[] ReadWav(string path, int frequency) {
			if(string.IsNullOrEmpty(path) || !File.Exists(path)) return new float[0];
			try {
				byte[] b = File.ReadAllBytes(path);
				int ch = 1, rate = frequency, bits = 16, pos = 12;
				while(pos + 8 <= b.Length) {
					string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
					int len = BitConverter.ToInt32(b, pos + 4);
					if(id == "fmt ") { ch = BitConverter.ToInt16(b, pos + 10); rate = BitConverter.ToInt32(b, pos + 12); bits = BitConverter.ToInt16(b, pos + 22); }
					else if(id == "data") {
						if(bits != 16) { Debug.LogWarning("GAME_MIC_WAV is not 16-bit PCM"); return new float[0]; }
						len = Math.Min(len, b.Length - pos - 8);
						int frames = len / (2 * ch);
						var mono = new float[frames];
						for(int i = 0; i < frames; i++) {
							float s = 0;
							for(int c = 0; c < ch; c++) s += BitConverter.ToInt16(b, pos + 8 + (i * ch + c) * 2) / 32768f;
							mono[i] = s / ch;
						}
						if(rate == frequency) return mono;
						var o = new float[(long)frames * frequency / rate];
						for(int i = 0; i < o.Length; i++) {
							double x = (double)i * rate / frequency;
							int k = (int)x;
							float f = (float)(x - k);
							o[i] = k + 1 < frames ? mono[k] * (1 - f) + mono[k + 1] * f : mono[Math.Min(k, frames - 1)];
						}
						return o;
					}
					pos += 8 + len + (len & 1);
				}
			} catch(Exception e) { Debug.LogWarning("GAME_MIC_WAV: " + e.Message); }
			return new float[0];
		}
	}
}
