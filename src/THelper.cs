using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using GoogleMobileAds.Api;

/// <summary>
/// Shared helpers: scene and child lookups, device id and time, ad removal state, sound and music
/// settings (kept in PlayerPrefs), the interstitial ad and the texts for timers, ranks and dates.
/// </summary>
public static class THelper
{
    const string Const_Admob_Interstitial_Id = "ca-app-pub-3940256099942544/1033173712";

    // 移除廣告 (TClient / TTitle_Client 由伺服器設定)
    public static bool Remove_AD_Flag0;
    public static long Remove_AD_Time;     // Unix 秒, 到這之前不顯示廣告
    public static int Remove_AD_Day;

    static AudioSource FSound_Source;
    static InterstitialAd FInterstitialAd;

    #region === 物件尋找 ===

    // 場景最上層物件
    public static GameObject Get_GameObject(string _name, bool _includeInactive = false)
    {
        foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            if (go.name == _name && (_includeInactive || go.activeInHierarchy))
                return go;
        }
        return null;
    }

    // 子物件上的元件 (依物件名稱)
    public static T GetChild_Component<T>(this GameObject _go, string _name, bool _includeInactive = false) where T : Component
    {
        foreach (T comp in _go.GetComponentsInChildren<T>(_includeInactive))
        {
            if (comp.gameObject.name == _name)
                return comp;
        }
        return null;
    }

    public static GameObject GetChild_GameObject(GameObject _go, string _name, bool _includeInactive = false)
    {
        Transform t = GetChild_Component<Transform>(_go, _name, _includeInactive);
        return (t != null) ? t.gameObject : null;
    }

    #endregion

    #region === 指令 ===

    // _cmd.Cmd_Id (服務 ID): an extension, so that inside a command class the plain name Cmd_Id
    // still means its client's constant (TTitle_Client's classes call base(Cmd_Id, ...))
    extension(TBase_Cmd _cmd)
    {
        public string Cmd_Id
        {
            get { return _cmd.FCmd_Id; }
        }
    }

    #endregion

    #region === 裝置 / 時間 ===

    public static string Get_Device_ID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    // Unix 時間 (秒)
    public static long UnixTimeNow()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static int Screen_FrameRate
    {
        get { return Application.targetFrameRate; }
        set { Application.targetFrameRate = value; }
    }

    public static void Exit()
    {
        Application.Quit();
    }

    #endregion

    #region === 音效 / 音樂 ===

    public static bool Sound_Flag
    {
        get { return PlayerPrefs.GetInt("Sound_Flag", 1) != 0; }
        set { PlayerPrefs.SetInt("Sound_Flag", value ? 1 : 0); }
    }

    public static bool Music_Flag
    {
        get { return PlayerPrefs.GetInt("Music_Flag", 1) != 0; }
        set { PlayerPrefs.SetInt("Music_Flag", value ? 1 : 0); }
    }

    // 滑桿音量 0..1
    public static float Sound_Silder_Volume
    {
        get { return PlayerPrefs.GetFloat("Sound_Silder_Volume", 1f); }
        set { PlayerPrefs.SetFloat("Sound_Silder_Volume", value); }
    }

    public static float Music_Silder_Volume
    {
        get { return PlayerPrefs.GetFloat("Music_Silder_Volume", 1f); }
        set { PlayerPrefs.SetFloat("Music_Silder_Volume", value); }
    }

    // 實際音量 (關閉時為 0)
    public static float Sound_Volume
    {
        get { return Sound_Flag ? Sound_Silder_Volume : 0f; }
    }

    public static float Music_Volume
    {
        get { return Music_Flag ? Music_Silder_Volume : 0f; }
    }

    public static void PlaySound(AudioClip _clip)
    {
        // One AudioSource kept across scenes plays every effect.
        if (FSound_Source == null)
        {
            GameObject go = new GameObject("THelper_Sound");
            UnityEngine.Object.DontDestroyOnLoad(go);
            FSound_Source = go.AddComponent<AudioSource>();
        }
        FSound_Source.PlayOneShot(_clip, Sound_Volume);
    }

    // 背景音樂: volume goes to Music_Volume over _volume_fade_time, the clip fades in over
    // _fade_in_time (MusicManager keeps a clip that is already playing)
    public static void PlayMusic(string _path, float _volume_fade_time, float _fade_in_time, bool _loop)
    {
        MusicManager.setVolume(Music_Volume, _volume_fade_time);
        MusicManager.play(Resources.Load<AudioClip>(_path), _fade_in_time, _loop);
    }

    public static void PauseMusic()
    {
        MusicManager.pause();
    }

    public static void UnpauseMusic()
    {
        MusicManager.unpause();
    }

    #endregion

    #region === 廣告 ===

    public static void Init_Admob_InterstitialAd()
    {
        FInterstitialAd = new InterstitialAd(Const_Admob_Interstitial_Id);
        FInterstitialAd.LoadAd(new AdRequest.Builder().Build());
    }

    // _load: 還沒載入好就先載入; _reload: 顯示後載入下一個
    public static void Show_Admob_InterstitialAd(bool _load = false, bool _reload = false)
    {
        // 移除廣告中 (永久或期限內) 不顯示
        if (Remove_AD_Flag0 || Remove_AD_Time > UnixTimeNow())
            return;
        if (FInterstitialAd == null)
            return;

        if (FInterstitialAd.IsLoaded())
        {
            FInterstitialAd.Show();
            if (_reload)
                FInterstitialAd.LoadAd(new AdRequest.Builder().Build());
        }
        else if (_load)
        {
            FInterstitialAd.LoadAd(new AdRequest.Builder().Build());
        }
    }

    #endregion

    #region === 顯示文字 ===

    // 倒數時間, e.g. 83.4 s -> "01:23"
    public static string Print_Timer(float _time)
    {
        int sec = (int)_time;
        return string.Format("{0:00}:{1:00}", sec / 60, sec % 60);
    }

    // 名次 (Idx 從 0 開始), e.g. 0 -> "1st", 11 -> "12th", 21 -> "22nd"
    public static string Print_Rank(int _idx)
    {
        int rank = _idx + 1;
        string suffix = "th";
        if ((rank % 100) < 11 || (rank % 100) > 13)
        {
            switch (rank % 10)
            {
                case 1: suffix = "st"; break;
                case 2: suffix = "nd"; break;
                case 3: suffix = "rd"; break;
            }
        }
        return string.Format("{0}{1}", rank, suffix);
    }

    // 伺服器日期字串 -> "yyyy/MM/dd HH:mm"; unreadable text is shown as it came
    public static string Print_DateTime(string _date_time)
    {
        DateTime dt;
        if (DateTime.TryParse(_date_time, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            return dt.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
        return _date_time;
    }

    #endregion

    #region === 其他 ===

    // Heading of _to seen from _from on the x/z plane, in degrees: 0 along +z, 90 along -x,
    // -90 along +x, 180 along -z. TFlag_Plane feeds it the car-minus-flag offset in the car's
    // frame, so after its +180 the arrow angle is 0 (above, up) for a flag ahead and -90 (right,
    // pointing right) for one on the car's right.
    public static float AngleInDeg1(Vector3 _from, Vector3 _to)
    {
        return Mathf.Atan2(_from.x - _to.x, _to.z - _from.z) * Mathf.Rad2Deg;
    }

    public static bool IsUrl(string _url)
    {
        Uri uri;
        return Uri.TryCreate(_url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    // MD5 十六進位小寫字串
    public static string MD5Hash(string _str)
    {
        using (MD5 md5 = MD5.Create())
        {
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(_str));
            StringBuilder sb = new StringBuilder();
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    #endregion
}
