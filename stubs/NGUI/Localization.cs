// Stand-in for the NGUI interface kit's Localization: answers keys from the CSV table in Resources ("Localization") for the current language, or the key itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    static Dictionary<string, string[]> mDictionary;
    static string[] mLanguages = new string[0];
    static string mLanguage;
    static int mLanguageIndex = -1;

    /// The current language: the saved one ("Language" in PlayerPrefs), or English. A language
    /// that the table lacks is kept, and every key then answers itself.
    public static string language
    {
        get
        {
            if (string.IsNullOrEmpty(mLanguage)) Select(PlayerPrefs.GetString("Language", "English"));
            return mLanguage;
        }
        set
        {
            if (mLanguage != value) Select(value);
        }
    }

    /// The text of the key in the current language (the first language's where that is empty), or the key itself.
    public static string Get(string key)
    {
        if (string.IsNullOrEmpty(mLanguage)) Select(PlayerPrefs.GetString("Language", "English"));
        else Load();
        if (key == null || mDictionary == null || mLanguageIndex < 0) return key;
        if (!mDictionary.TryGetValue(key, out string[] vals) || vals.Length == 0) return key;
        string s = mLanguageIndex < vals.Length ? vals[mLanguageIndex] : "";
        return string.IsNullOrEmpty(s) ? vals[0] : s;
    }

    static void Select(string value)
    {
        mLanguage = value;
        Load();
        mLanguageIndex = System.Array.IndexOf(mLanguages, value);
        if (mLanguageIndex >= 0) PlayerPrefs.SetString("Language", value);
    }

    /// Reads the table once it exists: a first row "KEY,Language1,Language2...", then a row per key.
    static void Load()
    {
        if (mDictionary != null) return;
        var asset = Resources.Load("Localization", typeof(TextAsset)) as TextAsset;
        if (asset == null) return;
        mDictionary = new Dictionary<string, string[]>();
        List<List<string>> rows = ReadCSV(asset.text);
        if (rows.Count == 0) return;
        List<string> header = rows[0];
        mLanguages = header.GetRange(1, header.Count - 1).ToArray();
        for (int r = 1; r < rows.Count; r++)
        {
            List<string> row = rows[r];
            if (row.Count < 2 || string.IsNullOrEmpty(row[0])) continue;
            mDictionary[row[0]] = row.GetRange(1, row.Count - 1).ToArray();
        }
        if (!string.IsNullOrEmpty(mLanguage)) mLanguageIndex = System.Array.IndexOf(mLanguages, mLanguage);
    }

    /// Splits CSV text into rows of fields; a quoted field may hold commas, line breaks and doubled quotes.
    static List<List<string>> ReadCSV(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var field = new StringBuilder();
        bool quoted = false, any = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                else quoted = false;
            }
            else if (c == '"') { quoted = true; any = true; }
            else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                if (any || field.Length > 0) row.Add(field.ToString());
                if (row.Count > 0) rows.Add(row);
                row = new List<string>();
                field.Clear();
                any = false;
            }
            else { field.Append(c); any = true; }
        }
        if (any || field.Length > 0) row.Add(field.ToString());
        if (row.Count > 0) rows.Add(row);
        return rows;
    }
}
