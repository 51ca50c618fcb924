// Stand-in for the Android Native plug-in's gallery picker and dialog (AndroidCamera, AndroidImagePickResult,
// AndroidMessage): plain, written from the game's calls. The gallery "picks" the image file named by
// GAME_GALLERY_IMAGE and fails without it; a dialog is written to the log.
using System;
using System.IO;
using SA.Common.Pattern;
using UnityEngine;

public class AndroidImagePickResult
{
	public bool IsSucceeded;
	public Texture2D Image;
}

public class AndroidCamera : Singleton<AndroidCamera>
{
	public event Action<AndroidImagePickResult> OnImagePicked;

	public void GetImageFromGallery()
	{
		Later(() => {
			var result = new AndroidImagePickResult();
			string path = Environment.GetEnvironmentVariable("GAME_GALLERY_IMAGE");
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				if (tex.LoadImage(File.ReadAllBytes(path)))
				{
					result.IsSucceeded = true;
					result.Image = tex;
				}
			}
			OnImagePicked?.Invoke(result);
		});
	}
}

public static class AndroidMessage
{
	public static void Create(string title, string message)
	{
		Debug.Log(string.Format("[Dialog] {0}: {1} [Ok]", title, message));
	}
}
