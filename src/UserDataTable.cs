/*
 * Key-value store for one user's saved data, with two backends chosen at construction. In the
 * encryption-free mode every call goes straight to Unity PlayerPrefs, and the file load and byte
 * methods do nothing or return null. Otherwise values live in an in-memory dictionary. Save writes
 * it as JSON, DES-encrypted with a key derived from the user ID, to a UTF-16 file under
 * persistentDataPath named by that ID. Load, LoadFromBytes and LoadFromString replace the
 * dictionary, so one of them must run before reads can see saved data.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class UserDataTable
{
    /// <summary>
    /// Example: user ID "abc" gives UserData_abc.txt.
    /// </summary>
    public string UserDataFileName { get { return string.Format("UserData_{0}.txt", _userID); } }
    public string SaveFilePath { get { return Application.persistentDataPath + "/" + UserDataFileName; } }
    public bool HasFile { get { return File.Exists(SaveFilePath); } }

    private bool _encryptionFree = true;
    private string _userID = string.Empty;
    /// <summary>
    /// Backing store for the encrypted mode only; in the free mode it stays empty.
    /// </summary>
    private Dictionary<string, object> _table = new Dictionary<string, object>();

    //--------------------------------------------------------
    // Construdtor 
    //--------------------------------------------------------
    public UserDataTable(string userID, bool encryptionFree)
    {
        _userID = userID;
        _encryptionFree = encryptionFree;
    }

    //--------------------------------------------------------
    // 파일 저장/불러오기
    //--------------------------------------------------------
    public void Save()
    {
        // 파일 저장
        if (_encryptionFree)
            PlayerPrefs.Save();
        else
        {
            // Only the table mode writes a file; setters before this change memory alone.
            string tableString = Json.Serialize(_table);

            // The key depends only on the user ID, so loading must use the same ID to decrypt.
            string desKey = EncryptHelper.GenerateDesKeyByString(_userID);
            string encrypTableString = EncryptHelper.DesEncrypt(tableString, desKey);

            // Passing false overwrites any previous file; using disposes the writer even if Write
            // throws.
            using (StreamWriter writer = new StreamWriter(SaveFilePath, false, Encoding.Unicode))
            {
                writer.Write(encrypTableString);
            }
        }
    }

    public void Load()
    {
        // PlayerPrefs needs no loading, so the free mode returns at once.
        if (_encryptionFree)
            return;

        // 저장 파일이 있으면
        if (File.Exists(SaveFilePath))
        {
            // 불러오기
            StreamReader reader = new StreamReader(SaveFilePath, Encoding.Unicode);
            string tableString = reader.ReadToEnd();
            reader.Close();

            // 파싱
            LoadFromString(tableString);
        }
    }

    public byte[] GetSaveFileBytes()
    {
        if (_encryptionFree)
            return null;

        if (File.Exists(SaveFilePath) == false)
            return null;

        StreamReader reader = new StreamReader(SaveFilePath, Encoding.Unicode);
        string tableString = reader.ReadToEnd();
        // Encoding.Unicode.GetBytes adds no byte-order mark, giving the UTF-16 form that
        // LoadFromBytes decodes.
        byte[] writeData = Encoding.Unicode.GetBytes(tableString);
        reader.Close();
        return writeData;
    }

    public void LoadFromBytes(byte[] bytes)
    {
        if (_encryptionFree)
            return;

        // bytes must be UTF-16 little-endian, the encoding GetSaveFileBytes produces.
        string tableString = Encoding.Unicode.GetString(bytes);
        LoadFromString(tableString);
    }

    public void LoadFromString(string tableString)
    {
        // If decryption or parsing throws, the error is logged and the previous table is kept.
        try
        {
            var desKey = EncryptHelper.GenerateDesKeyByString(_userID);
            var decrypTableString = EncryptHelper.DesDecrypt(tableString, desKey);

            _table = Json.Deserialize(decrypTableString) as Dictionary<string, object>;
        }
        catch (Exception e)
        {
            Debug.LogError("[UserDataTable::LoadFromString]Execption - " + e);
        }
    }

    //--------------------------------------------------------
    // Get / Set
    //--------------------------------------------------------
    public bool HasKey(string key)
    {
        if (_encryptionFree)
            return PlayerPrefs.HasKey(key);
        else
            return _table.ContainsKey(key);
    }

    public void SetInt(string key, int value)
    {
        if (_encryptionFree)
            PlayerPrefs.SetInt(key, value);
        else
            _table[key] = value.ToString();
    }

    public int GetInt(string key)
    {
        if (_encryptionFree)
            return PlayerPrefs.GetInt(key);
        else
            return _table.ContainsKey(key) ? int.Parse(_table[key] as string) : 0;
    }

    public void SetString(string key, string value)
    {
        if (_encryptionFree)
            PlayerPrefs.SetString(key, value);
        else
            _table[key] = value;
    }

    public string GetString(string key)
    {
        if (_encryptionFree)
            return PlayerPrefs.GetString(key);
        else
            return _table.ContainsKey(key) ? _table[key] as string : "";
    }

    public void DeleteKey(string key)
    {
        if (_encryptionFree)
            PlayerPrefs.DeleteKey(key);
        else
            _table.Remove(key);
    }

    public void DeleteAll()
    {
        // Table mode only clears memory; the file keeps the old data until the next Save.
        if (_encryptionFree)
            PlayerPrefs.DeleteAll();
        else
            _table.Clear();
    }
}
