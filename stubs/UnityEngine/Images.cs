// Stand-in for the Unity engine (Texture2D, Sprite, Material, SpriteRenderer, Light, RenderSettings, WWW): plain, written from the game's calls.
// Nothing is drawn. Texture2D keeps its pixels (bottom row first, as Unity) and decodes/encodes PNG and JPG with
// StbImageSharp/StbImageWriteSharp. WWW is a real HTTP GET on a thread.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Keeps image data in memory without drawing. Texture2D stores Colors bottom row first and
	/// flips rows when converting to or from the top-first RGBA bytes of the Stb codecs. WWW fills
	/// its bytes on a background thread.
	/// </summary>
	public enum AmbientMode { Flat = 3 }
}

namespace UnityEngine
{
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

	public sealed class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }
		Color[] FPixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
		/// <summary>
		/// Here format and mipChain are ignored and every texture holds float Colors, while in
		/// Unity the format sets how pixels are stored.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
			this.width = width; this.height = height;
			FPixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) {
			x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1);
			return FPixels[y * width + x];
		}
		public void SetPixel(int x, int y, Color color) {
			if(x >= 0 && y >= 0 && x < width && y < height) FPixels[y * width + x] = color;
		}
		// u, v in 0..1 over the texture (clamped), pixel centres at (i + 0.5) / size.
		public Color GetPixelBilinear(float u, float v) {
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(a, b, fy);
		}
		/// <summary>
		/// Does nothing here; in Unity it uploads the pixels to the GPU.
		/// </summary>
		public void Apply() { }

		public bool LoadImage(byte[] data) {
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch(Exception) { return false; }
			width = img.Width; height = img.Height;
			FPixels = new Color[width * height];
			for(int y = 0; y < height; y++)
				for(int x = 0; x < width; x++) {
					int i = ((height - 1 - y) * width + x) * 4;
					FPixels[y * width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
				}
			return true;
		}
		byte[] Rgba() {
			var b = new byte[width * height * 4];
			for(int y = 0; y < height; y++)
				for(int x = 0; x < width; x++) {
					Color c = FPixels[y * width + x];
					int i = ((height - 1 - y) * width + x) * 4;
					b[i] = To8(c.r); b[i + 1] = To8(c.g); b[i + 2] = To8(c.b); b[i + 3] = To8(c.a);
				}
			return b;
		}
		static byte To8(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
		public byte[] EncodeToPNG() {
			using var ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(Rgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
		public byte[] EncodeToJPG(int quality = 75) {
			using var ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(Rgba(), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
			return ms.ToArray();
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite { texture = texture, name = texture != null ? texture.name : "" };
	}

	public class Material : Object { }

	public sealed class SpriteRenderer : Component
	{
		public Sprite sprite;
	}

	public sealed class Light : Behaviour
	{
		public Color color = Color.white;
	}

	public static class RenderSettings
	{
		public static Material skybox;
		public static Rendering.AmbientMode ambientMode;
		public static Color ambientSkyColor;
	}

	// A real HTTP GET, run on a thread; a coroutine that yields it resumes once it is done.
	public class WWW
	{
		static readonly HttpClient FHttp = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(3) }) { Timeout = TimeSpan.FromSeconds(15) };
		volatile bool FDone;
		byte[] FBytes = new byte[0];
		string FError;
		Texture2D FTexture;

		public WWW(string url) {
			new Thread(() => {
				try {
					using var resp = FHttp.GetAsync(url).GetAwaiter().GetResult();
					FBytes = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					if(!resp.IsSuccessStatusCode) FError = string.Format("{0} {1}", (int)resp.StatusCode, resp.ReasonPhrase);
				} catch(Exception e) {
					FError = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
				FDone = true;
			}) { IsBackground = true }.Start();
		}
		public bool isDone => FDone;
		public string error => FDone ? FError : null;
		public byte[] bytes => FDone ? FBytes : new byte[0];
		public string text => FDone ? System.Text.Encoding.UTF8.GetString(FBytes) : "";
		// A texture decoded from the bytes (an undecodable answer leaves it 2x2 blank).
		public Texture2D texture {
			get {
				if(FTexture != null) return FTexture;
				var t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return FTexture = t;
			}
		}
	}
}
