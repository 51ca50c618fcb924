/*
 * Holds per-player settings as a string-to-string dictionary and saves it as JSON in PlayerPrefs
 * under a key built from the logged-in owner's Id. Typed getters parse the stored text; when the
 * key is missing or the text does not parse, most of them write the default back and return it.
 * Setters simply overwrite the text. Arrays and vectors are flattened into '|'-separated strings.
 * Save and Load both read TUsers.Instance.Owner, so an owner must be set first, while the language
 * setting is kept separately in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TGameData
{
    private static TGameData FInstance;

    /// <summary>
    /// Every value is stored as text, with bools stored as "0" or "1".
    /// </summary>
    private Dictionary<string, string> FGameData_Dict;

    public static TGameData Instance
    {
        get
        {
            if (FInstance == null)
                FInstance = new TGameData();
            return FInstance;
        }
    }
    
    private SystemLanguage FSystemLanguage = SystemLanguage.ChineseTraditional;
    /// <summary>
    /// A stored choice wins; otherwise the device language is used and then stored. Only English
    /// and ChineseSimplified are kept as they are, and every other value, stored ones included,
    /// reads as ChineseTraditional.
    /// </summary>
    public SystemLanguage systemLanguage
    {
        get
        {
            if (PlayerPrefs.HasKey("SystemLanguage") == true)
            {
                FSystemLanguage = (SystemLanguage)PlayerPrefs.GetInt("SystemLanguage");
            }
            else
            {
                switch( Application.systemLanguage)
                {
                    case SystemLanguage.ChineseSimplified:
                    case SystemLanguage.ChineseTraditional:
                    case SystemLanguage.English:
                        FSystemLanguage = Application.systemLanguage;
                        break;
                    default:
                        FSystemLanguage = SystemLanguage.ChineseTraditional;
                        break;
                }

                switch( FSystemLanguage)
                {
                    case SystemLanguage.English:
                    case SystemLanguage.ChineseSimplified:
                        break;
                    default:
                        FSystemLanguage = SystemLanguage.ChineseTraditional;
                        break;
                }

                PlayerPrefs.SetInt("SystemLanguage", (int)FSystemLanguage);
            }

            switch (FSystemLanguage)
            {
                case SystemLanguage.English:
                case SystemLanguage.ChineseSimplified:
                    break;
                default:
                    FSystemLanguage = SystemLanguage.ChineseTraditional;
                    break;
            }
            return FSystemLanguage;
        }
        // Stores any value, but the getter still maps unsupported languages to ChineseTraditional.
        set
        {
            FSystemLanguage = value;
            PlayerPrefs.SetInt("SystemLanguage",(int)value);
        }
    }

    /// <summary>
    /// Gives the folder name for the current language; anything other than English or
    /// ChineseSimplified uses zh_TW.
    /// </summary>
    public string LanguageFolder
    {
        get
        {
            string _str;
            switch(systemLanguage)
            {
                case SystemLanguage.English:
                    _str = "en_US";
                    break;

                case SystemLanguage.ChineseSimplified:
                    _str = "zh_CN";
                    break;

                default:
                    _str = "zh_TW";
                    break;
            }
            return _str;
        }
    }






    public TGameData()
    {
        FGameData_Dict = new Dictionary<string, string>();
    }

    public void Clear()
    {
        FGameData_Dict.Clear();
    }

    /// <summary>
    /// A missing key, or text other than "0" or "1", writes the default back, so the next read
    /// finds it.
    /// </summary>
    public bool GetBool(string _key, bool _default_value = false)
    {
        string _value;
        if (FGameData_Dict.TryGetValue(_key, out _value) == false)
        {
            FGameData_Dict[_key] = _default_value ? "1" : "0";
            return _default_value;
        }

        if (_value == "0" || _value == "1")
        {
            return (_value == "1");
        }
        else
        {
            FGameData_Dict[_key] = _default_value ? "1" : "0";
            return _default_value;
        }
    }

    public void SetBool(string _key, bool _value)
    {
        FGameData_Dict[_key] = _value ? "1" : "0";
    }



    /// <summary>
    /// Unlike GetBool, a missing key is not written and returns false, while bad text is replaced
    /// by "0".
    /// </summary>
    public bool Get_Dict(string _key)
    {
        string _value;
        if (FGameData_Dict.TryGetValue(_key, out _value) == false)
        {
            return false;
        }

        if (_value == "0" || _value == "1")
        {
            return (_value == "1");
        }
        else
        {
            FGameData_Dict[_key] = "0";
            return false;
        }
    }

    public void Set_Dict(string _key, bool _value)
    {
        FGameData_Dict[_key] = _value ? "1" : "0";
    }


    /// <summary>
    /// Parses the argument itself rather than a stored entry; text that is not an int gives 0.
    /// </summary>
    public int ToInt(string _key)
    {
        int _value;
        if (Int32.TryParse(_key, out _value) == true)
            return _value;
        else
            return 0;
    }

    /// <summary>
    /// Missing or unparsable text is replaced by _default; for example, stored "abc" with default 5
    /// becomes "5" and 5 is returned.
    /// </summary>
    public int GetInt(string _key, int _default = 0)
    {
        string _str;
        if (FGameData_Dict.TryGetValue(_key, out _str) == false)
        {
            FGameData_Dict[_key] = _default.ToString();
            return _default;
        }

        var _value = 0;
        if (Int32.TryParse(_str, out _value) == true)
        {
            return _value;
        }
        else
        {
            FGameData_Dict[_key] = _default.ToString();
            return _default;
        }
    }

    public void SetInt(string _key, int _value)
    {
        FGameData_Dict[_key] = _value.ToString();
    }


    /// <summary>
    /// Like SetFloat, it parses and writes using the current culture's number format.
    /// </summary>
    public float GetFloat(string _key, float _default = 0)
    {
        string _str;
        if (FGameData_Dict.TryGetValue(_key, out _str) == false)
        {
            FGameData_Dict[_key] = _default.ToString();
            return _default;
        }

        var _value = 0.0f;
        if (float.TryParse(_str, out _value) == true)
        {
            return _value;
        }
        else
        {
            FGameData_Dict[_key] = _default.ToString();
            return _default;
        }
    }

    public void SetFloat(string _key, float _value)
    {
        FGameData_Dict[_key] = _value.ToString();
    }


    /// <summary>
    /// The value is stored as "x|y"; text that does not split into two parsable parts is replaced
    /// by the default in that form.
    /// </summary>
    public Vector3 GetVector2(string _key, Vector2 _default)
    {
        string _str;
        if (FGameData_Dict.TryGetValue(_key, out _str) == false)
        {
            FGameData_Dict[_key] = _default.ToString();
            return _default;
        }

        float _x, _y;

        var aryStr = _str.Split('|');
        if (aryStr.Length != 2)
        {
            FGameData_Dict[_key] = $"{_default.x}|{_default.y}";
            return _default;
        }


        var resultX = float.TryParse(aryStr[0], out _x);
        var resultY = float.TryParse(aryStr[1], out _y);

        if (resultX == false || resultY == false)
        {
            FGameData_Dict[_key] = $"{_default.x}|{_default.y}";
            return _default;
        }

        return new Vector2(_x, _y);
    }


    public void SetVector2(string _key, Vector2 _vec)
    {
        FGameData_Dict[_key] = $"{_vec.x}|{_vec.y}";
    }

    /// <summary>
    /// Works the same way as GetVector2, but with "x|y|z" and three parts.
    /// </summary>
    public Vector3 GetVector3(string _key, Vector3 _default)
    {
        string _str;
        if (FGameData_Dict.TryGetValue(_key, out _str) == false)
        {
            FGameData_Dict[_key] = _default.ToString();
            return _default;
        }

        float _x, _y, _z;

        var aryStr = _str.Split('|');
        if (aryStr.Length != 3)
        {
            FGameData_Dict[_key] = $"{_default.x}|{_default.y}|{_default.z}";
            return _default;
        }


        var resultX = float.TryParse(aryStr[0], out _x);
        var resultY = float.TryParse(aryStr[1], out _y);
        var resultZ = float.TryParse(aryStr[2], out _z);

        if (resultX == false || resultY == false || resultZ == false)
        {
            FGameData_Dict[_key] = $"{_default.x}|{_default.y}|{_default.z}";
            return _default;
        }

        return new Vector3(_x, _y, _z);
    }


    public void SetVector3(string _key, Vector3 _vec)
    {
        FGameData_Dict[_key] = $"{_vec.x}|{_vec.y}|{_vec.z}";
    }


    /// <summary>
    /// A missing key stores and returns _default, while any stored text, even empty, is returned as
    /// it is.
    /// </summary>
    public string GetString(string _key, string _default = "")
    {
        string _str;
        if (FGameData_Dict.TryGetValue(_key, out _str) == false)
        {
            FGameData_Dict[_key] = _default;
            return _default;
        }
        return _str;
    }

    public void SetString(string _key, string _value)
    {
        FGameData_Dict[_key] = _value;
    }


    /// <summary>
    /// Writes the length first, then one 0 or 1 per entry; for example, [true, false] becomes
    /// "2|1|0".
    /// </summary>
    public void SetBoolAry(string _key, bool[] _tbl)
    {
        var _str = string.Empty;

        var size = _tbl.Length;

        _str = $"{size}";
        for (var i = 0; i < size; i++)
        {
            _str += "|";
            if (_tbl[i] == true)
                _str += "1";
            else
                _str += "0";
        }

        FGameData_Dict[_key] = _str;
    }

    /// <summary>
    /// Fills _tbl only when the stored length equals _tbl.Length; otherwise, including when the key
    /// was never stored, every entry becomes false.
    /// </summary>
    public void GetBoolAry(string _key, bool[] _tbl)
    {
        var _str = GetString(_key);

        var aryStr = _str.Split('|');

        var p = 0;
        var size = ToInt(aryStr[p++]);
        if (_tbl.Length == size)
        {
            for (var i = 0; i < size; i++)
            {
                _tbl[i] = (ToInt(aryStr[p++]) != 0);
            }
        }
        else
        {
            size = _tbl.Length;

            for (var i = 0; i < size; i++)
            {
                _tbl[i] = false;
            }
        }
    }


    /// <summary>
    /// Writes both sizes first, then the entries column by column (j outer, i inner); a 2x2 table
    /// gives "2|2|t[0,0]|t[1,0]|t[0,1]|t[1,1]".
    /// </summary>
    public void SetBoolAry(string _key, bool[,] _tbl)
    {
        var _str = string.Empty;

        var size1 = _tbl.GetLength(0);
        var size2 = _tbl.GetLength(1);

        _str = $"{size1}|{size2}";
        for (var j = 0; j < size2; j++)
        {
            for (var i = 0; i < size1; i++)
            {
                _str += "|";
                if (_tbl[i, j] == true)
                    _str += "1";
                else
                    _str += "0";
            }
        }

        FGameData_Dict[_key] = _str;
    }

    /// <summary>
    /// Reads the layout written by the 2D SetBoolAry; if either size differs from _tbl, or the key
    /// was never stored, the whole table is set to false.
    /// </summary>
    public void GetBoolAry(string _key, bool[,] _tbl)
    {
        var _str = GetString(_key, "0|0");

        var aryStr = _str.Split('|');

        var p = 0;
        var size1 = ToInt(aryStr[p++]);
        var size2 = ToInt(aryStr[p++]);
        if (_tbl.GetLength(0) == size1 && _tbl.GetLength(1) == size2)
        {
            for (var j = 0; j < size2; j++)
            {
                for (var i = 0; i < size1; i++)
                {
                    _tbl[i, j] = (ToInt(aryStr[p++]) != 0);
                }
            }
        }
        else
        {
            size1 = _tbl.GetLength(0);
            size2 = _tbl.GetLength(1);

            for (var j = 0; j < size2; j++)
            {
                for (var i = 0; i < size1; i++)
                {
                    _tbl[i, j] = false;
                }
            }
        }


    }


    /// <summary>
    /// Uses the same layout as the 2D SetBoolAry, with the numbers written as text.
    /// </summary>
    public void SetIntAry(string _key, int[,] _tbl)
    {
        var _str = string.Empty;

        var size1 = _tbl.GetLength(0);
        var size2 = _tbl.GetLength(1);

        _str = $"{size1}|{size2}";
        for (var j = 0; j < size2; j++)
        {
            for (var i = 0; i < size1; i++)
            {
                _str += "|";
                _str += $"{_tbl[i, j]}";
            }
        }

        FGameData_Dict[_key] = _str;
    }

    /// <summary>
    /// Same layout as SetIntAry; a dimension mismatch, or a key never stored, fills the table with 0.
    /// </summary>
    public void GetIntAry(string _key, int[,] _tbl)
    {
        var _str = GetString(_key, "0|0");

        var aryStr = _str.Split('|');

        var p = 0;
        var size1 = ToInt(aryStr[p++]);
        var size2 = ToInt(aryStr[p++]);
        if (_tbl.GetLength(0) == size1 && _tbl.GetLength(1) == size2)
        {
            for (var j = 0; j < size2; j++)
            {
                for (var i = 0; i < size1; i++)
                {
                    _tbl[i, j] = ToInt(aryStr[p++]);
                }
            }
        }
        else
        {
            size1 = _tbl.GetLength(0);
            size2 = _tbl.GetLength(1);

            for (var j = 0; j < size2; j++)
            {
                for (var i = 0; i < size1; i++)
                {
                    _tbl[i, j] = 0;
                }
            }
        }


    }

    /// <summary>
    /// Writes the whole dictionary as JSON under GameData_&lt;owner Id&gt;; nothing is saved until
    /// this is called.
    /// </summary>
    public void Save()
    {
        var _str = SimpleJson.SimpleJson.SerializeObject(FGameData_Dict);

        var _key = $"GameData_{TUsers.Instance.Owner.Id}";
        PlayerPrefs.SetString(_key, _str);
    }

    /// <summary>
    /// Replaces the dictionary with the owner's saved data, or with an empty one when nothing is
    /// stored under that key.
    /// </summary>
    public void Load()
    {
        var _key = $"GameData_{TUsers.Instance.Owner.Id}";
        var _str = PlayerPrefs.GetString(_key);
        if (string.IsNullOrEmpty(_str) == true)
        {
            FGameData_Dict = new Dictionary<string, string>();
        }
        else
        {
            FGameData_Dict = SimpleJson.SimpleJson.DeserializeObject<Dictionary<string, string>>(_str);
        }


    }






}
