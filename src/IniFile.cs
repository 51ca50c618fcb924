/*
 * Parses INI text into sections of key-value strings and answers lookups with typed conversions.
 * Load_Text throws away whatever was loaded before and sets one name comparer for both sections
 * and keys. The typed getters all read through GetValue_AsString, so a missing section or key, or
 * text that does not parse, gives the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Plain INI text: [Section] lines, Key=Value lines, ';' or '#' comments. A missing section or key
/// gives the caller's default.
/// </summary>
public class IniFile
{
    private Dictionary<string, Dictionary<string, string>> FSection_Dict;

    public IniFile()
    {
        FSection_Dict = new Dictionary<string, Dictionary<string, string>>();
    }

    // _case_sensitive false: section and key names match in any case
    public void Load_Text(string _text, bool _case_sensitive)
    {
        StringComparer comparer = _case_sensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        FSection_Dict = new Dictionary<string, Dictionary<string, string>>(comparer);

        Dictionary<string, string> section = new Dictionary<string, string>(comparer);
        FSection_Dict[string.Empty] = section;

        // Splitting only on '\n' leaves the '\r' of CRLF lines, and the Trim below removes it.
        foreach (string _line in _text.Split('\n'))
        {
            string line = _line.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                continue;

            // After trimming, the brackets must open and close the line, so "[A] ;note" is not a
            // header; it has no '=' either, so it is skipped.
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                string name = line.Substring(1, line.Length - 2).Trim();
                // A repeated header reopens the existing section, so its keys merge and a later
                // duplicate key overwrites the earlier one.
                if (FSection_Dict.TryGetValue(name, out section) == false)
                {
                    section = new Dictionary<string, string>(comparer);
                    FSection_Dict[name] = section;
                }
                continue;
            }

            int idx = line.IndexOf('=');
            // Only the first '=' splits the line, so "a=b=c" stores key a with value "b=c"; a line
            // that starts with '=' is dropped.
            if (idx > 0)
                section[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
        }
    }

    public string GetValue_AsString(string _section, string _key, string _default)
    {
        Dictionary<string, string> section;
        string value;
        if (FSection_Dict.TryGetValue(_section, out section) && section.TryGetValue(_key, out value))
            return value;
        return _default;
    }

    public int GetValue_AsInt(string _section, string _key, int _default)
    {
        int value;
        // A missing key passes null, which TryParse rejects; a number out of range, such as
        // 3000000000, also falls back to the default.
        if (int.TryParse(GetValue_AsString(_section, _key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            return value;
        return _default;
    }

    public float GetValue_AsFloat(string _section, string _key, float _default)
    {
        float value;
        if (float.TryParse(GetValue_AsString(_section, _key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            return value;
        return _default;
    }
}
