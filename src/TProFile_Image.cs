/*
 * Shows a profile picture in a UI Image, loading it from a web address through a disk cache and
 * fading it in from black. Show and Empty only record the request and raise a flag. Update
 * consumes that flag on the next frame and either starts the DownloadImage coroutine or swaps in a
 * fallback sprite. Downloads are shrunk to 100x100 and saved as PNG under the temporary cache
 * path, keyed by an MD5 of the address. Addresses that failed go into a list shared by all
 * instances, so they are not requested again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TProFile_Image : MonoBehaviour {
	UnityEngine.UI.Image Self_Image;
	Sprite FProFile_Sprite;
	/// <summary>
	/// Set by every Show variant and by Empty, and cleared by Update after one pass, so each
	/// request is handled once on the next frame.
	/// </summary>
	bool FUpdate_Flag;
	/// <summary>
	/// Seconds left in the fade. Update lerps the color from black at 0.125 to white at zero.
	/// </summary>
	float FFader_Time;
	Sprite FEmpty_Sprite;
	// The sprite made here from the last cached or downloaded picture; destroyed, with its texture, when the next one replaces it.
	Sprite FLoaded_Sprite;
	/// <summary>
	/// Starts as "Default" so that the first Show with any other address triggers a load.
	/// </summary>
	private string FImage_Url = "Default";
	// Use this for initialization
	void Awake () {
		Self_Image = GetComponent<UnityEngine.UI.Image> ();
		// The sprite assigned in the scene is kept as the fallback for failed or missing pictures.
		FProFile_Sprite = Self_Image.sprite;
	}
	
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		if(FUpdate_Flag){
			FUpdate_Flag = false;
			if(THelper.IsUrl(FImage_Url)) StartCoroutine(DownloadImage(FImage_Url));
			else {
				if(FEmpty_Sprite != null)
					Self_Image.sprite = FEmpty_Sprite;
				else 
					Self_Image.sprite = FProFile_Sprite;
				FFader_Time = 0.125f;
			}
		}
		if(FFader_Time >0f){
			FFader_Time -= Time.deltaTime;
			if(FFader_Time <0f) FFader_Time =0f;
			// Example: with 0.0625 s left the ratio is 0.5, giving mid grey. The clamp at zero
			// makes the last frame land on pure white.
			Self_Image.color = Color.Lerp(Color.white,Color.black,FFader_Time/0.125f);
		}
	}
	/// <summary>
	/// Samples the source bilinearly at normalised coordinates j/width and i/height, so any source
	/// size maps onto the target. Apply uploads the pixels before the texture is used.
	/// </summary>
	Texture2D ScaleTexture(Texture2D source,int targetWidth,int targetHeight) {
		Texture2D result = new Texture2D (targetWidth, targetHeight, TextureFormat.ARGB32, false);
		for(int i = 0; i < result.height; ++i) {
			for(int j = 0; j < result.width; ++j) {
				Color newColor = source.GetPixelBilinear((float)j/(float)result.width, (float)i/(float)result.height);
				result.SetPixel(j, i, newColor);
			}
		}
		result.Apply();
		return result;
	}


	/// <summary>
	/// Static, so an address that failed is skipped by every instance for as long as the list
	/// lives.
	/// </summary>
	static List<string> Error_Url_List = null;
	IEnumerator DownloadImage(string _url) {
		bool error = false;
		// Graph picture addresses get redirect=false, so the reply is JSON whose data.url holds
		// the real picture address. That address then replaces _url for caching and download.
		if(_url.IndexOf("https://graph.facebook.com")==0){
			_url += "&redirect=false";
			WWW www = new WWW(_url);
			yield return www;
			if(www.error == null){
				try{
					Debug.Log(www.text);
					SimpleJson.JsonObject json = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject> (www.text);
					var data = json["data"] as SimpleJson.JsonObject;
					_url = data["url"] as string;
				}catch {
					// On any parse failure the fallback sprite fades in, as for a failed download.
					error = true;
					Self_Image.sprite = FProFile_Sprite;
					FFader_Time = 0.125f;
				}
			}else{
				// error stays false here, so the cache step runs next. Finding this address in the
				// list, it shows the fallback unless a cached file exists.
				if(Error_Url_List == null) Error_Url_List = new List<string>();
				if(!Error_Url_List.Contains(_url))
					Error_Url_List.Add(_url);
				Self_Image.sprite = FProFile_Sprite;
			}
		}
		if(!error){
			// The cache key is the final picture address, so the same picture's file is reused by
			// every instance.
			string _filename = Application.temporaryCachePath+"/user/" + THelper.MD5Hash(_url);
			string _path = System.IO.Path.GetDirectoryName(_filename);
			if(!System.IO.Directory.Exists(_path)) System.IO.Directory.CreateDirectory(_path);
			Texture2D _tex = null;
			if(System.IO.File.Exists(_filename)){
				var fileData = System.IO.File.ReadAllBytes(_filename);
				_tex = new Texture2D(2,2,TextureFormat.ARGB32,false);
				_tex.LoadImage(fileData);
				// The previous loaded sprite and its texture are destroyed before replacement, so
				// each load frees the one it replaces.
				if(FLoaded_Sprite != null) { Destroy(FLoaded_Sprite.texture); Destroy(FLoaded_Sprite); }
				Self_Image.sprite = FLoaded_Sprite = Sprite.Create(_tex,
				                                  new Rect(0f,0f,_tex.width,_tex.height),new Vector2(0.5f,0.5f));
				FFader_Time = 0.125f;
			}else{
				if(Error_Url_List == null) Error_Url_List = new List<string>();
				if(Error_Url_List.Contains(_url))
					Self_Image.sprite = FProFile_Sprite;
				else {
					WWW www = new WWW(_url);
					yield return www;
					if(www.error == null){
						Texture2D _www_tex = www.texture;
						// Only the 100x100 copy is kept and written to disk; the full-size
						// downloaded texture is destroyed.
						_tex = ScaleTexture(_www_tex,100,100);
						Destroy(_www_tex);
						System.IO.File.WriteAllBytes(_filename,_tex.EncodeToPNG());
						if(FLoaded_Sprite != null) { Destroy(FLoaded_Sprite.texture); Destroy(FLoaded_Sprite); }
						Self_Image.sprite = FLoaded_Sprite = Sprite.Create(_tex,
						                                  new Rect(0f,0f,_tex.width,_tex.height),new Vector2(0.5f,0.5f));
					}else{
						if(!Error_Url_List.Contains(_url))
							Error_Url_List.Add(_url);
						Self_Image.sprite = FProFile_Sprite;
					}
				}
				FFader_Time = 0.125f;
			}
		}
	}
	public byte[] Image_Bytes {
		get{
			return Self_Image.sprite.texture.EncodeToJPG();
		}
	}
	public void Show(TUser _user){
		Show (_user.Image_Url);
	}
	public void Show(string _image_url){
		// A repeat call with the same address on a visible object does nothing, which avoids a
		// reload and a new fade.
		if(FImage_Url != _image_url || !gameObject.activeSelf){
			FImage_Url = _image_url;
			FUpdate_Flag = true;
			// The image stays black until Update sets a sprite and the fade runs.
			Self_Image.color = Color.black;
			gameObject.SetActive(true);
		}
	}
	public void Empty(){
		FUpdate_Flag = true;
		// Clearing the empty sprite makes Update fall back to the scene sprite.
		FEmpty_Sprite = null;
		FImage_Url = string.Empty;
		Self_Image.color = Color.black;
		gameObject.SetActive(true);
	}
	public void Show(Sprite _empty_sprite){
		FUpdate_Flag = true;
		FEmpty_Sprite = _empty_sprite;
		FImage_Url = string.Empty;
		Self_Image.color = Color.black;
		gameObject.SetActive(true);
	}
	public void Hide(){
		gameObject.SetActive(false);
	}
}
