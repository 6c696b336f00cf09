/*
 * Implements the key store by passing every call straight to Unity's PlayerPrefs, so values live
 * on this device only.
 */
using UnityEngine;

/// <summary>
/// Key store kept in Unity's PlayerPrefs, i.e. on this device only.
/// </summary>
public class PlayerPrefsKeyStore : IPersistentKeyStore
{
    public bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// A missing key reads as 0 here, so callers use HasKey where 0 is a real value.
    /// </summary>
    public int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    public void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public float GetFloat(string key)
    {
        return PlayerPrefs.GetFloat(key);
    }

    public void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public string GetString(string key)
    {
        return PlayerPrefs.GetString(key);
    }

    public void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// Writes the pending Set calls to disk now rather than waiting for the application to quit.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.Save();
    }
}
