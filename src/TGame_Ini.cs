/*
 * Reads car and item settings from ini text supplied at login, with a built-in default for each
 * value.
 */
using System;
using UnityEngine;

public class TGame_Ini
{
    private static TGame_Ini FInstance;

    public static TGame_Ini Instance
    {
        get
        {
            if (FInstance == null)
                FInstance = new TGame_Ini();
            return FInstance;
        }
    }

    private IniFile FText_ini;


    public TGame_Ini()
    {
    }

    /// <summary>
    /// Each call replaces the parsed data; the getters need it to have run first, because FText_ini
    /// is only created here.
    /// </summary>
    public void Init(string _text)
    {
        FText_ini = new IniFile();
        FText_ini.Load_Text( _text, false);
    }


    /// <summary>
    /// Swaps the ASCII colon, comma, period, question mark and exclamation mark for their CJK
    /// punctuation forms.
    /// </summary>
    string Replace_Str(string _str)
    {
        _str = _str.Replace(":", "：");
        _str = _str.Replace(",", "，");
        _str = _str.Replace(".", "。");
        _str = _str.Replace("?", "？");
        _str = _str.Replace("!", "！");
        return _str;
    }



    /// <summary>
    /// Reads Coin from section Car&lt;n&gt;, defaulting to ten times the number; for example, car 3
    /// gives 30.
    /// </summary>
    public int Get_Car_Coin(int _no)
    {
        var section = $"Car{_no}";
        var key = "Coin";
        return FText_ini.GetValue_AsInt(section, key, _no*10);
    }


    public float Get_Car_MaxSpeed(int _no)
    {
        var section = $"Car{_no}";
        var key = "Speed";
        return FText_ini.GetValue_AsFloat(section, key, 100);
    }

    public int Get_Car_Camera(int _no)
    {
        var section = $"Car{_no}";
        var key = "Camera";
        return FText_ini.GetValue_AsInt(section, key, 0);
    }

    public float Get_Car_Fuel(int _no)
    {
        var section = $"Car{_no}";
        var key = "Fuel";
        return FText_ini.GetValue_AsFloat(section, key, 1);
    }

    /// <summary>
    /// The section is the name plus "_Item", and when there is no entry the name itself is
    /// returned.
    /// </summary>
    public string Get_Item_Name(string _name)
    {
        var section = $"{_name}_Item";
        var key = "Name";
        return FText_ini.GetValue_AsString(section, key, _name);
    }



}
