/// <summary>
/// Somewhere to keep key/value pairs between runs, with the interface of Unity's PlayerPrefs.
/// The game's states load from and save to one of these (normally Game.DefaultKeyStore).
/// </summary>
public interface IPersistentKeyStore
{
    bool HasKey(string key);
    void DeleteKey(string key);

    int GetInt(string key);
    void SetInt(string key, int value);

    float GetFloat(string key);
    void SetFloat(string key, float value);

    string GetString(string key);
    void SetString(string key, string value);

    /// <summary>
    /// Write any changes through to the backing storage
    /// </summary>
    void Save();
}
