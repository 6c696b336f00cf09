using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Key store held in memory only; subclasses decide how (and whether) Save() writes the values anywhere.
/// Values are kept as strings and read back as PlayerPrefs does: a missing or unreadable value gives 0 or "".
/// </summary>
public class InMemoryKeyStore : IPersistentKeyStore
{
    protected Dictionary<string, string> values = new Dictionary<string, string>();

    public bool HasKey(string key)
    {
        return values.ContainsKey(key);
    }

    public void DeleteKey(string key)
    {
        values.Remove(key);
    }

    public void DeleteAll()
    {
        values.Clear();
    }

    public int GetInt(string key)
    {
        int result;
        string value;
        if (values.TryGetValue(key, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return 0;
    }

    public void SetInt(string key, int value)
    {
        values[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    public float GetFloat(string key)
    {
        float result;
        string value;
        if (values.TryGetValue(key, out value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
        {
            return result;
        }
        return 0.0f;
    }

    public void SetFloat(string key, float value)
    {
        values[key] = value.ToString("R", CultureInfo.InvariantCulture);
    }

    public string GetString(string key)
    {
        string value;
        if (values.TryGetValue(key, out value))
        {
            return value;
        }
        return string.Empty;
    }

    public void SetString(string key, string value)
    {
        values[key] = value ?? string.Empty;
    }

    public virtual void Save()
    {
        // nothing to write to - the values only live in memory
    }
}
