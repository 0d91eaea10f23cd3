/*
 * Localized string lookup. SetDefaultLanguage picks the language from the saved LANGUAGE
 * preference, or else from the OS language. Each table is loaded on first use from a Resources
 * text file in the language's folder and cached as a key-to-text dictionary. Get and IsExist load
 * missing tables on demand, and their single-argument forms use the current table, which defaults
 * to the first one loaded. ChangeLanguage drops every cached table, so later lookups reload from
 * the new language's folder.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CalmeRel;

public class StringTable
{
    public enum eLanguage
    {
        Unknown,
        Korean,
        English,
    }

    public eLanguage Language
    {
        get { return _language; }
    }

    /// <summary>
    /// Kor : 현재 OS의 locale 정보를 읽어서 기본 언어를 설정해준다.
    /// </summary>
    public void SetDefaultLanguage()
    {
        // A saved choice wins over the OS setting; the stored int is cast back to the enum
        // unchecked.
        if (PlayerPrefs.HasKey("LANGUAGE"))
        {
            _language = (eLanguage)PlayerPrefs.GetInt("LANGUAGE");
            return;
        }

        SystemLanguage language = Application.systemLanguage;
        switch (language)
        {
            case SystemLanguage.Korean:
                _language = eLanguage.Korean;
                break;

            case SystemLanguage.English:
                _language = eLanguage.English;
                break;

            // Any system language other than Korean falls back to English, and the result is saved
            // so later launches skip detection.
            default:
                _language = eLanguage.English;
                break;
        }

        PlayerPrefs.SetInt("LANGUAGE", (int)_language);
        PlayerPrefs.Save();
    }

    public void ChangeLanguage(eLanguage language)
    {
        _language = language;
        PlayerPrefs.SetInt("LANGUAGE", (int)_language);
        PlayerPrefs.Save();

        foreach (var table in _stringTables.Values)
        {
            table.Clear();
        }

        // Clearing the current table name lets the next table loaded become current again.
        _stringTables.Clear();
        _usingTableName = "";
    }

    /// <summary>
    /// Kor : SetUsingTable 함수를 호출하면 해당 함수 이후의 Get함수에서 key만 파라미터로 받을 수 있다.
    /// </summary>
    /// <param name="tableName"></param>
    public void SetUsingTable(string tableName)
    {
        _usingTableName = tableName;
    }

    /// <summary>
    /// Kor : SetUsingTable 함수를 통해 지정된 테이블을 대상으로 값을 찾는다.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string Get(string key)
    {
        // With no current table set, the key itself is returned.
        if (0 == _usingTableName.Length)
        {
            Debug.LogWarning("[StringTable]set using table name at first");
            return key;
        }

        return Get(_usingTableName, key);
    }

    public bool IsExist(string key)
    {
        if (0 == _usingTableName.Length)
        {
            Debug.LogWarning("[StringTable]set using table name at first");
            return false;
        }

        return IsExist(_usingTableName, key);
    }

    /// <summary>
    /// Kor : string table 상에 존재하지 않는 key가 인자로 넘어 오면 인자로 넘겨준 key문자열을 그대로 반환한다.
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="key">찾을 값의 키</param>
    /// <returns></returns>
    public string Get(string tableName, string key)
    {
        Dictionary<string, string> table = null;
        // Tables load lazily here. A table whose file is absent gives an empty string, while a
        // missing key in a loaded table gives the key back.
        if (_stringTables.ContainsKey(tableName))
        {
            table = _stringTables[tableName];
        }
        else if (LoadStringTable(tableName))
        {
            table = _stringTables[tableName];
        }
        else {
            Debug.LogError("[StringTable]not exist table - " + tableName);
            return "";
        }

        if (table.ContainsKey(key))
        {
            return table[key];
        }

        Debug.LogError(string.Format("[StringTable]not exist key - {0} in {1}", key, tableName));

        return key;
    }

    public string GetFromTheAll(string key)
    {
        // Searches only tables already loaded, in dictionary order, and returns the first hit or
        // an empty string.
        foreach (var table in _stringTables.Values)
        {
            if (true == table.ContainsKey(key))
            {
                return table[key];
            }
        }

        return "";
    }

    public bool IsExist(string tableName, string key)
    {
        Dictionary<string, string> table = null;
        // Like Get, a lookup here loads the table as a side effect.
        if (_stringTables.ContainsKey(tableName))
        {
            table = _stringTables[tableName];
        }
        else if (LoadStringTable(tableName))
        {
            table = _stringTables[tableName];
        }
        else
        {
            return false;
        }

        if (table.ContainsKey(key))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Kor : Load string table. app폴더/등록된_언어/지정된 파일 내부가 로딩된다. 지정된 파일에 문구는 영문으로만 가능하다.
    /// </summary>
    /// <param name="tableName"></param>
    public bool LoadStringTable(string tableName)
    {
        // Returns false for an already-loaded table, which is why Get and IsExist call it only
        // after ContainsKey fails.
        if (true == _stringTables.ContainsKey(tableName))
        {
            Debug.LogWarning("[StringTable]already loaded - " + tableName);
            return false;
        }

        string folderName = StringFolderNameByLanguage(_language);
        // The path is Strings/<kr or en>/<tableName>, e.g. Strings/en/UI for a table named UI in
        // English.
        TextAsset textAsset = Resources.Load<TextAsset>("Strings/" + folderName + "/" + tableName);
        if (null == textAsset)
        {
            return false;
        }

        Dictionary<string, string> table = new Dictionary<string, string>();
        string[] parseResult = textAsset.text.Split('\n');
        foreach (var item in parseResult)
        {
            // Trimming also drops the carriage return left by CRLF files; blank lines and lines
            // starting with # are skipped.
            string trimmedText = item.Trim();
            if (0 == trimmedText.Length) continue;
            if ('#' == trimmedText[0]) continue; // skip comment lines

            // Splitting into at most two parts keeps later = signs in the text: "title = a=b"
            // gives key "title" and text "a=b". Lines with no = are logged and dropped, and for a
            // repeated key the first entry is kept.
            string[] keyAndString = trimmedText.Split(new char[] { '=' }, 2);

            if (2 != keyAndString.Length)
            {
                Debug.LogError("[StringTable]string parsing error - " + item);
            }
            else
            {
                string key = keyAndString[0].Trim();
                if (table.ContainsKey(key))
                {
                    Debug.LogError("[StringTable/LoadStringTable]already exist key - " + key);
                }
                else
                {
                    // A literal backslash-n in the file becomes the platform newline.
                    string text = keyAndString[1].Trim().Replace("\\n", Environment.NewLine);
                    table.Add(key, text);
                }
            }
        }

        _stringTables.Add(tableName, table);
        // The first table loaded becomes the current one when none is set.
        if (0 == _usingTableName.Length)
        {
            _usingTableName = tableName;
        }

        return true;
    }

    /// <summary>
    /// Kor : 등록된 문자열 테이블 삭제
    /// </summary>
    /// <param name="tableName"></param>
    public void UnloadStringTable(string tableName)
    {
        // Removing the current table keeps its name, so a later Get(key) reloads it from
        // Resources.
        if (_stringTables.ContainsKey(tableName))
        {
            _stringTables.Remove(tableName);
        }
        else
        {
            Debug.LogError("[StringTable/Remove]not exist table - " + tableName);
        }
    }

    /// <summary>
    /// Unsupported values, including Unknown, log a warning and use the English folder.
    /// </summary>
    public string StringFolderNameByLanguage(eLanguage language)
    {
        switch (language)
        {
            case eLanguage.Korean:
                return "kr";

            case eLanguage.English:
                return "en";

            default:
                Debug.LogWarning("[StringTable]Not supported language - " + language);
                return "en";
        }
    }

    private string _usingTableName = "";
    /// <summary>
    /// Stays Korean until SetDefaultLanguage or ChangeLanguage runs, so tables loaded before then
    /// come from the kr folder.
    /// </summary>
    private eLanguage _language = eLanguage.Korean;
    private Dictionary<string, Dictionary<string, string>> _stringTables = new Dictionary<string, Dictionary<string, string>>();
}
