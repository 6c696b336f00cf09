/*
 * Loads the game's tuning, race, purchase, upgrade and related configuration strings, either by
 * fetching each piece from a web server or by restoring them from a file cache on the device, and
 * keeps them in one persistent singleton. Fetched pieces arrive shifted by a character scheme
 * keyed on the device identifier; decryptData reverses it into the public m_* strings, sets the
 * decrypted flag, and writes a re-encoded '@'-joined cache. When the server is unreachable,
 * OnNoDataRevieved reads that cache or an older '/'-separated one, filling fields missing from
 * older cache versions with the built-in defaults. m_bReceivedData reports when every decoded
 * string is present and decoding has finished.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// Kept alive across scene loads; other code reaches it through Instance() rather than by searching
/// the scene.
/// </summary>
public class ServerListener : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so Instance() returns null until the component has awoken, and the most recent
    /// Awake replaces any earlier one.
    /// </summary>
    static ServerListener S_instance = null;
    /// <summary>
    /// The device identifier used as the key for both decoding server data and encoding the local
    /// cache; the same key must be used to read a cache back.
    /// </summary>
    public string m_deviceKey { get; private set; }

    /// <summary>
    /// Set true once data is usable, whether decoded, restored from cache, defaulted, or after a
    /// read failure; m_bReceivedData requires it.
    /// </summary>
    private bool decrypted = false;
    /// <summary>
    /// True while data is being restored from the local cache, which stops decryptData from
    /// rewriting the cache it just read; every server callback sets it back to false.
    /// </summary>
    private bool useProfileData = false;

    /// <summary>
    /// Decoded configuration strings; each starts empty, and m_bReceivedData stays false while any
    /// of them is empty.
    /// </summary>
    public string m_tuningData = string.Empty;
    public string m_raceData = string.Empty;
    public string m_upgradeData = string.Empty;
    public string m_levelData = string.Empty;
    public string m_purchaseData = string.Empty;
    public string m_skins = string.Empty;
    public string m_teirs = string.Empty;
    public string m_raceRewards = string.Empty;
    public string m_energyCosts = string.Empty;
    public string m_creditsData = string.Empty;
    public string m_simulationParameters = string.Empty;
    public string m_trainingMechanics = string.Empty;
    public string m_boostPacks = string.Empty;
    public string m_comboPacks = string.Empty;
    /// <summary>
    /// Base address for every web request; MakeWebRequest appends the task, key, app and build
    /// query parameters.
    /// </summary>
    public string m_serverUrl = "https://push.gameserver.example/nrl/nrl.php";

    /// <summary>
    /// Built-in fallbacks used when no cache file exists or when a cache was written by a version
    /// too old to hold a field; the upgrade sections are separated by '|', the same separator
    /// decryptData uses when joining upgrade pieces.
    /// </summary>
    const string defaultUpgrades = "Brakes/8,20,0.15,0.68,0.1,0.2,0,0.1,54000,108000,206000,360000,593000,4,8,15,27,44,15,30,60,90,180/2,20,0.1,0.42,0.05,0.1,0.05,0.2,41000,81000,154000,270000,445000,3,6,11,20,33,15,30,60,90,180/4,20,0.1,0.55,0.05,0.15,0,0.15,27000,54000,103000,180000,297000,2,4,8,13,22,15,30,60,90,180/1,10,0.05,0.15,0,0.05,0,0.03,0,41000,77000,135000,223000,0,3,6,10,16,0,15,25,45,90|TrainingRefuel/1,0,0.1,0.5,0.1,0.5,0,0,0,81000,154000,270000,445000,0,6,11,20,33,0,30,60,90,180,0.1,0.075,0.05,0.025,0.01,0.15,0.3,0.5,0.7,0.9|TrainingRepair/1,0,0.1,0.5,0.1,0.5,0,0,0,81000,154000,270000,445000,0,6,11,20,33,0,30,60,90,180,0.1,0.075,0.05,0.025,0.01,0.15,0.3,0.5,0.7,0.9|TrainingTires/1,0,0.1,0.5,0.1,0.5,0,0,0,81000,154000,270000,445000,0,6,11,20,33,0,30,60,90,180,0.1,0.075,0.05,0.025,0.01,0.15,0.3,0.5,0.7,0.9|Transmission/8,20,0.05,0.25,0.05,0.2,0.05,0.1,41000,81000,154000,270000,445000,3,6,11,20,33,15,30,60,90,180/2,20,0.1,0.35,0.05,0.1,0,0.05,54000,108000,206000,360000,593000,4,8,15,27,44,15,30,60,90,180/4,20,0.1,0.3,0.05,0.15,0.02,0.05,27000,54000,103000,180000,297000,2,4,8,13,22,15,30,60,90,180/1,10,0,0.1,0,0.05,0,0.05,0,41000,77000,135000,223000,0,3,6,10,16,0,15,25,45,90|Aero/8,20,0.05,0.1,0.08,0.17,0,0.1,54000,108000,206000,360000,593000,4,8,15,27,44,15,30,60,90,180/4,20,0.1,0.2,0.05,0.12,0,0.15,27000,54000,103000,180000,297000,2,4,8,13,22,15,30,60,90,180/2,20,0.1,0.25,0.03,0.08,0.05,0.2,41000,81000,154000,270000,445000,3,6,11,20,33,15,30,60,90,180/1,10,0,0.05,0,0.03,0,0.05,0,41000,77000,135000,223000,0,3,6,10,16,0,15,25,45,90|Suspension/8,20,0.1,0.35,0.05,0.25,0,0.15,41000,81000,154000,270000,445000,3,6,11,20,33,15,30,60,90,180/2,20,0.15,0.55,0,0.15,0,0.1,54000,108000,206000,360000,593000,4,8,15,27,44,15,30,60,90,180/4,20,0.1,0.45,0.05,0.2,0,0.1,27000,54000,103000,180000,297000,2,4,8,13,22,15,30,60,90,180/1,10,0.05,0.15,0,0.05,0,0.02,0,41000,77000,135000,223000,0,3,6,10,16,0,15,25,45,90|Chassis/8,20,0.15,0.35,0,0.15,0.05,0.1,41000,81000,154000,270000,445000,3,6,11,20,33,15,30,60,90,180/2,20,0.1,0.25,0.05,0.25,0.02,0.05,54000,108000,206000,360000,593000,4,8,15,27,44,15,30,60,90,180/4,20,0.1,0.3,0.05,0.2,0.03,0.08,27000,54000,103000,180000,297000,2,4,8,13,22,15,30,60,90,180/1,10,0.05,0.1,0,0.05,0,0.02,0,41000,77000,135000,223000,0,3,6,10,16,0,15,25,45,90|Engine/8,20,0.1,0.3,0.15,0.45,0.05,0.2,41000,81000,154000,270000,445000,3,6,11,20,33,15,30,60,90,180/2,20,0.15,0.4,0.1,0.25,0,0.1,54000,108000,206000,360000,593000,4,8,15,27,44,15,30,60,90,180/4,20,0.1,0.35,0.1,0.35,0,0.15,27000,54000,103000,180000,297000,0,4,8,13,22,15,30,60,90,180/1,10,0.05,0.15,0.05,0.1,0,0.05,0,41000,77000,135000,223000,0,3,6,10,16,0,15,25,45,90";
    const string defaultTeirs = "0,0,98,95,35,33,51,21,87,6,777/1,1,55,10,34,14,7,93,83,47,30/2,2,27,17,43,31,42,9,11,13,38/3,3,22,78,39,05,99,02,01,56/4,4,48,20,29,18,88,24,16,15";
    const string defaultLevels = "3,5,10,20,35/-1,5,5,1,0/5,-1,2,1,0";
    const string defaultRewards = "2000, 1000";
    const string defaultEnergyCosts = "100.0,5.0,1.0,1.0,1,1200,0,0.0004167,0.000833,3,1/1,3/2,5/3";
    const string defaultCreditsData = "15000,15000/15000,1/83250,5/200000,10/562000,25/1312500,50/3000000,100";
    const string defaultSimulationParameters = "0.001;0.25;0.001;0.25;0.010;0.25";
    const string defaultTrainingMechanics = "0.05/0.5/7.5,7,6.5,6,5,/5,4.5,4,3.5,2.5,/7.5,7,6.5,6,5,/5,4.5,4,3.5,2.5,/7.5,7,6.5,6,5,/5,4.5,4,3.5,2.5";
    const string defaultBoostData = "3:10;10:20;25:30";
    const string defaultComboData = "combo_pack_x3/20=0:3,1:3,2:3;combo_pack_x10/40=0:10,1:10,2:10;combo_pack_x25/60=0:25,1:25,2:25;pack_championship/25=0:3,1:3,2:3,3:5,4:5,5:83250;pack_chase/50=0:10,1:10,2:10,3:10,4:10,5:200000;pack_starter/75=0:25,1:25,2:25,3:25,4:25,5:562000";

    /// <summary>
    /// True only when all fourteen decoded strings are non-empty and decoding has finished;
    /// comparing decrypted with b, which is always true, is the same as testing decrypted.
    /// </summary>
    public bool m_bReceivedData {
        get {
            bool b = true;

            return  m_tuningData != string.Empty &&
                    m_raceData != string.Empty &&
                    m_upgradeData != string.Empty &&
                    m_levelData != string.Empty &&
                    m_purchaseData != string.Empty &&
                    m_skins != string.Empty &&
                    m_teirs != string.Empty &&
                    m_raceRewards != string.Empty &&
                    m_energyCosts != string.Empty &&
                    m_creditsData != string.Empty &&
                    m_simulationParameters != string.Empty &&
                    m_trainingMechanics != string.Empty &&
                    m_boostPacks != string.Empty &&
                    m_comboPacks != string.Empty &&
                    decrypted == b;
        }
    }

    /// <summary>
    /// May return null if called before any instance has run Awake.
    /// </summary>
    public static ServerListener Instance()
    {
        return S_instance;
    }


    public void Awake()
    {
        // Make sure we don't get destroyed, ever!
        S_instance = this;
        // Keeps the object through scene changes so loaded data does not have to be fetched again.
        DontDestroyOnLoad(S_instance);
    }

    /// <summary>
    /// Raw pieces as received from the server or read from the legacy cache, kept until decryptData
    /// turns them into the public fields.
    /// </summary>
    private string m_encryptedTuningData = string.Empty;
    private string m_encryptedRaceData = string.Empty;
    private string m_encryptedlevelData = string.Empty;
    private string m_encryptedPurchaseData = string.Empty;
    private string m_encryptedSkins = string.Empty;
    /// <summary>
    /// Starts at -1 so that allDataDownloaded stays false until the upgrade count is known, since a
    /// list count can never equal -1.
    /// </summary>
    private int m_numUpgrades = -1;
    private string m_encryptedTeirs = string.Empty;
    private string m_encryptedRewards = string.Empty;
    private string m_encryptedEnergyCosts = string.Empty;
    private string m_encryptedCreditsData = string.Empty;
    private string m_encryptedSimulationParameters = string.Empty;
    private string m_encryptedTrainingMechanics = string.Empty;
    private string m_encryptedboostPacks = string.Empty;
    private string m_encryptedcomboPacks = string.Empty;

    //v2 of cache file has version applied.. if this changes, increment it!
    int kSaveVersion = 8;

    //make sure we have gotten all of the data from the server
    Boolean allDataDownloaded()
    {
        // Checks that the key and the pieces the callbacks deliver have all arrived; race rewards
        // and simulation parameters are not required here, so decryptData decodes them only when
        // present.
        if (m_encryptedRaceData == null || m_encryptedRaceData == string.Empty)
            return false;

        if (m_encryptedTuningData == null || m_encryptedTuningData == string.Empty)
            return false;

        // Requires exactly as many upgrade pieces as announced: with m_numUpgrades = 3, the check
        // passes only after the third OnReceiveUpgradeData call.
        if (m_encryptedUpgradeData.Count != m_numUpgrades)
            return false;

        if (m_encryptedPurchaseData == null || m_encryptedPurchaseData == string.Empty)
            return false;

        if (m_encryptedSkins == null || m_encryptedSkins == string.Empty)
            return false;

        // Without a key nothing can be decoded, so decoding waits for OnReceiveDeviceID as well as
        // the data.
        if (m_deviceKey == null || m_deviceKey == string.Empty) {
            return false;
        }

        if (m_encryptedTeirs == null || m_encryptedTeirs == string.Empty)
            return false;

        if (m_encryptedlevelData == null || m_encryptedlevelData == string.Empty)
            return false;

        if (m_encryptedCreditsData == null || m_encryptedCreditsData == string.Empty)
            return false;

        if (m_encryptedEnergyCosts == null || m_encryptedEnergyCosts == string.Empty)
            return false;

        if (m_encryptedTrainingMechanics == null || m_encryptedTrainingMechanics == string.Empty)
            return false;

        if (m_encryptedboostPacks == null || m_encryptedboostPacks == string.Empty)
            return false;

        if (m_encryptedcomboPacks == null || m_encryptedcomboPacks == string.Empty)
            return false;

        return true;
    }

    // Given a key (device id) we can render key many characters of the data string.
    // by treating every character in the key as a number and then summing them all.
    // we can then treat them as a single number. if we then take to current character in the data,
    // and by using the current character in the key modulo (number of characters) we get another number
    // with which to increment the data by in order to get a modified 'encrypted' character. We use this
    // technique to obscure the data returned from a simple get request.
    string decodeData(string data, string key)
    {
        // The key's character codes are summed so every character contributes one shared offset;
        // for key "AB" the sum is 65 + 66 = 131.
        int sum = 0;
        for (int i = 0; i < key.Length; ++i)
            sum += System.Convert.ToInt32(key[i]);

        // Only the last digit of the sum is used, so the shared offset is 0 to 9; for "AB" it is
        // 1.
        int mod = sum % 10;

        int keyIndex = 0;

        string decodedData = string.Empty;
        for (int i = 0; i < data.Length; ++i) {
            int char1 = System.Convert.ToInt32(data[i]);
            // Each data character is shifted by the last digit of the current key character plus
            // the shared offset, giving shifts of 0 to 18; for "AB" the shifts alternate 5+1 = 6
            // and 6+1 = 7.
            int char2 = System.Convert.ToInt32(key[keyIndex]) % 10 + mod;

            // Undoes the wrap applied by encodeData: an encoded code of 3 with shift 6 becomes 131
            // - 6 = 125, the character that was encoded.
            if (char1 < char2)
                char1 += 128;

            int final = char1 - char2;
            char c = System.Convert.ToChar(final);

            decodedData += c;

            // Cycles through the key, so data longer than the key reuses it from the start,
            // matching the order encodeData used.
            keyIndex = (keyIndex + 1) % key.Length;
        }

        return decodedData;
    }


    /// <summary>
    /// Mirror of decodeData: adds the same per-position shift that decodeData subtracts, so
    /// decodeData(encodeData(s, k), k) restores s; for key "AB", "a" (97) becomes "g" (103), and
    /// decoding subtracts 6 to give 97 again.
    /// </summary>
    string encodeData(string data, string key)
    {
        int sum = 0;
        for (int i = 0; i < key.Length; ++i)
            sum += System.Convert.ToInt32(key[i]);

        int mod = sum % 10;

        int keyIndex = 0;

        string decodedData = string.Empty;

        // With an empty key nothing is encoded and an empty string is returned.
        if (key.Length > 0) {
            for (int i = 0; i < data.Length; ++i) {
                int char1 = System.Convert.ToInt32(data[i]);
                int char2 = System.Convert.ToInt32(key[keyIndex]) % 10 + mod;

                int final = char1 + char2;

                // Wraps codes above 128 back into the low range, for example 125 + 6 = 131 becomes
                // 3, which decodeData reverses by adding 128 again.
                if (final > 128)
                    final -= 128;

                char c = System.Convert.ToChar(final);
                decodedData += c;

                keyIndex = (keyIndex + 1) % key.Length;
            }
        }

        return decodedData;
    }

    /// <summary>
    /// Decodes every stored piece with the device key into the public fields, joins the upgrade
    /// pieces, marks the data as ready and, for server data, saves an encoded cache for later
    /// offline starts.
    /// </summary>
    void decryptData()
    {
        // No tuning data means nothing was loaded from server or legacy cache, so the flag is set
        // and the current field values are kept as they are.
        if (m_encryptedTuningData == string.Empty) {
            decrypted = true;
            return;
        }
        m_tuningData = decodeData(m_encryptedTuningData, m_deviceKey);
        m_raceData = decodeData(m_encryptedRaceData, m_deviceKey);
        m_purchaseData = decodeData(m_encryptedPurchaseData, m_deviceKey);
        m_skins = decodeData(m_encryptedSkins, m_deviceKey);
        // Optional pieces are decoded only when present, so defaults placed in the decoded fields
        // by OnNoDataRevieved for old cache versions are not overwritten with empty strings.
        if (m_encryptedTeirs != string.Empty) m_teirs = decodeData(m_encryptedTeirs, m_deviceKey);
        if (m_encryptedlevelData != string.Empty) m_levelData = decodeData(m_encryptedlevelData, m_deviceKey);
        if (m_encryptedRewards != string.Empty) m_raceRewards = decodeData(m_encryptedRewards, m_deviceKey);
        if (m_encryptedEnergyCosts != string.Empty) m_energyCosts = decodeData(m_encryptedEnergyCosts, m_deviceKey);
        if (m_encryptedCreditsData != string.Empty) m_creditsData = decodeData(m_encryptedCreditsData, m_deviceKey);
        if (m_encryptedSimulationParameters != string.Empty) m_simulationParameters = decodeData(m_encryptedSimulationParameters, m_deviceKey);
        if (m_encryptedTrainingMechanics != string.Empty) m_trainingMechanics = decodeData(m_encryptedTrainingMechanics, m_deviceKey);
        if (m_encryptedboostPacks != string.Empty) m_boostPacks = decodeData(m_encryptedboostPacks, m_deviceKey);
        if (m_encryptedcomboPacks != string.Empty) m_comboPacks = decodeData(m_encryptedcomboPacks, m_deviceKey);

        // Rebuilt from scratch and joined with '|': pieces "x" and "y" become "x|y", with no
        // leading separator.
        m_upgradeData = string.Empty;
        for (int i = 0; i < m_encryptedUpgradeData.Count; ++i) {
            if (m_upgradeData != string.Empty)
                m_upgradeData += "|";
            m_upgradeData += decodeData(m_encryptedUpgradeData[i], m_deviceKey);
        }

        // Set before the cache write so the data counts as ready even if writing the file fails.
        decrypted = true;

        //if this was loaded from server, encypt it and write local copy
        if (useProfileData == false) {
            // Fourteen fixed slots (version tag plus thirteen decoded fields) followed by one slot
            // per upgrade piece; OnNoDataRevieved reads them back in exactly this order.
            string[] cacheData = new string[m_encryptedUpgradeData.Count + 12 + 2];
            cacheData[0] = "Version:" + kSaveVersion;
            cacheData[1] = m_tuningData;
            cacheData[2] = m_raceData;
            cacheData[3] = m_purchaseData;
            cacheData[4] = m_skins;
            cacheData[5] = m_teirs;
            cacheData[6] = m_levelData;
            cacheData[7] = m_raceRewards;
            cacheData[8] = m_energyCosts;
            cacheData[9] = m_creditsData;
            cacheData[10] = m_simulationParameters;
            cacheData[11] = m_trainingMechanics;
            cacheData[12] = m_boostPacks;
            cacheData[13] = m_comboPacks;

            for (int i = 0; i < m_encryptedUpgradeData.Count; ++i) {
                // Upgrade pieces are cached individually in decoded form so the loader can rejoin
                // them from slot 14 onward.
                cacheData[i + 14] = decodeData(m_encryptedUpgradeData[i], m_deviceKey);
            }

            // The whole cache is joined with '@' and then encoded once with the device key, so the
            // file can only be read back with the same key.
            string saveData = string.Join("@", cacheData);
            saveData = encodeData(saveData, m_deviceKey);
            try {
                // A write failure is only logged; the decoded data in memory stays usable.
                File.WriteAllText(Application.persistentDataPath + "/newCachedData.txt", saveData);
            } catch (System.Exception e) {
                DebugOut.LogWarning("Hit exception " + e + " when writing to " + Application.persistentDataPath + "/newCachedData.txt");
            }
        }
    }

    /// <summary>
    /// Each OnReceive handler stores one raw piece, marks the data as coming from the server, and
    /// triggers decoding as soon as the last required piece has arrived, so the pieces may arrive
    /// in any order.
    /// </summary>
    public void OnReceiveRaceData(string data) {
        m_encryptedRaceData = data;
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    public void OnReceiveTuningData(string data) {
        m_encryptedTuningData = data;
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    public void OnReceiveNumUpgrades(string data) {
        // int.Parse throws if the server sends anything that is not a plain integer.
        m_numUpgrades = int.Parse(data);
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    public void OnReceiveUpgradeData(string data) {
        // Pieces are appended in arrival order, and that order becomes the order of sections in
        // m_upgradeData.
        m_encryptedUpgradeData.Add(data);
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    public void OnReceivePurchaseData(string data) {
        m_encryptedPurchaseData = data;
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    /// <summary>
    /// The key can arrive after the data; decoding then starts here.
    /// </summary>
    public void OnReceiveDeviceID(string deviceId) {
        m_deviceKey = deviceId;
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    public void onReceiveSkinData(string data) {
        m_encryptedSkins = data;
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }
    public void onReceiveLevelData(string data) {
        m_encryptedlevelData = data;
        useProfileData = false;
        if (allDataDownloaded())
            decryptData();
    }

    /// <summary>
    /// Raw upgrade pieces, one entry per section; their count is compared with m_numUpgrades to
    /// decide when download is complete.
    /// </summary>
    List<string> m_encryptedUpgradeData = new List<string>();

    /// <summary>
    /// Offline fallback: restores data from newCachedData.txt (decoded here and already plain),
    /// else from the legacy cachedData.txt (still encoded, passed through decryptData), else from
    /// the built-in defaults.
    /// </summary>
    public void OnNoDataRevieved(string deviceId) {
        m_deviceKey = deviceId;
        // Marks the data as coming from the profile cache so decryptData does not write the cache
        // back.
        useProfileData = true;

        Boolean newData = true;
        string[] cachedData;
        try {
            // The newer cache takes precedence; once it is read, the legacy file is deleted so it
            // is not used again.
            if (File.Exists(Application.persistentDataPath + "/newCachedData.txt")) {
                string temp = File.ReadAllText(Application.persistentDataPath + "/newCachedData.txt");
                // Reverses the encodeData applied by decryptData; a different device key would
                // produce unreadable fields.
                temp = decodeData(temp, m_deviceKey);
                cachedData = temp.Split('@');
                
                //delete the old data
                if (File.Exists(Application.persistentDataPath +  "/cachedData.txt")){
                    File.Delete(Application.persistentDataPath + "/cachedData.txt");
                }
            } else if(File.Exists(Application.persistentDataPath + "/cachedData.txt")) {
                // Legacy entries are still encoded and are separated by '/', not '@'.
                newData = false;
                string temp = File.ReadAllText(Application.persistentDataPath + "/cachedData.txt");
                cachedData = temp.Split('/');
            } else {
                // With no cache at all, every field except tuning, race, purchase and skins gets
                // its built-in default; those four keep whatever they already hold.
                m_energyCosts = defaultEnergyCosts;
                m_teirs = defaultTeirs;
                m_raceRewards = defaultRewards;
                m_creditsData = defaultCreditsData;
                m_levelData = defaultLevels;
                m_upgradeData = defaultUpgrades;
                m_simulationParameters = defaultSimulationParameters;
                m_trainingMechanics = defaultTrainingMechanics;
                m_boostPacks = defaultBoostData;
                m_comboPacks = defaultComboData;
                // Marked as ready even though the defaults were never encoded, so nothing waits
                // for server data.
                decrypted = true;
                return;
            }
        } catch (Exception e) {
            DebugOut.LogWarning("Hit exception " + e + " when reading from " + Application.persistentDataPath + "/cachedData.txt");
            // Setting the flag here lets anything waiting on m_bReceivedData stop waiting even
            // though nothing was loaded.
            decrypted = true; //prevents loop
            return; //no data to load, no need to process.. the error is already shown
        }
        

        if (cachedData.Length <= 0) {
            DebugOut.Log("read no data!");
            decrypted = true; //prevents loop
            return;
        }

        int cachedIndex = 0;

        // The first entry is the version tag "Version:N" when present; without it saveVersion
        // stays 0 and reading starts at index 0 with the tuning data.
        string ltData = cachedData[cachedIndex];
        int saveVersion = 0;
        if (ltData.Contains("Version:")) {
            cachedIndex++;
            // A tag whose number does not parse leaves saveVersion at 0, so only the first four
            // fields are read and everything after them is treated as upgrade data.
            int.TryParse(ltData.Split(':')[1], out saveVersion);
        }

        //if we are using the already decoded cache data
        if (newData){
            // The first four fields exist in every cache version and are read unconditionally.
            m_tuningData = cachedData[cachedIndex]; cachedIndex++;
            m_raceData = cachedData[cachedIndex]; cachedIndex++;
            m_purchaseData = cachedData[cachedIndex]; cachedIndex++;
            m_skins = cachedData[cachedIndex]; cachedIndex++;
            //the data was saved in a later version (so either we didn't correctly get the server request, or something bad has happend. 
            //If this is the case, we will fall back to these defaults, otherwise they'll just be replaced with the data we read

            if (saveVersion > 0) {
                // Each higher version adds fields in a fixed order; for saveVersion 4 the loader
                // reads tiers, levels, rewards, energy costs and credits, then uses defaults for
                // simulation parameters, training mechanics, boost packs and combo packs.
                m_teirs = cachedData[cachedIndex]; cachedIndex++;
                if (saveVersion > 1) {
                    m_levelData = cachedData[cachedIndex]; cachedIndex++;
                    if (saveVersion > 2) {
                        m_raceRewards = cachedData[cachedIndex]; cachedIndex++;
                        if (saveVersion > 3) {
                            m_energyCosts = cachedData[cachedIndex]; cachedIndex++;
                            m_creditsData = cachedData[cachedIndex]; cachedIndex++;
                            if (saveVersion > 4) {
                                m_simulationParameters = cachedData[cachedIndex]; cachedIndex++;
                                if (saveVersion > 5) {
                                    m_trainingMechanics = cachedData[cachedIndex]; cachedIndex++;
                                    if (saveVersion > 6) {
                                        m_boostPacks = cachedData[cachedIndex]; cachedIndex++;
                                        m_comboPacks = cachedData[cachedIndex]; cachedIndex++;
                                    } else {
                                        m_boostPacks = defaultBoostData;
                                        m_comboPacks = defaultComboData;
                                    }
                                } else {
                                    m_trainingMechanics = defaultTrainingMechanics;
                                    m_boostPacks = defaultBoostData;
                                    m_comboPacks = defaultComboData;
                                }
                            } else {
                                m_simulationParameters = defaultSimulationParameters;
                                m_trainingMechanics = defaultTrainingMechanics;   
                                m_boostPacks = defaultBoostData;
                                m_comboPacks = defaultComboData;
                            }
                        } else { //version 3
                            m_energyCosts = defaultEnergyCosts;
                            m_creditsData = defaultCreditsData;
                            m_simulationParameters = defaultSimulationParameters;
                            m_trainingMechanics = defaultTrainingMechanics;
                            m_boostPacks = defaultBoostData;
                            m_comboPacks = defaultComboData;
                        }
                    } else { //version 2
                        m_raceRewards = defaultRewards;
                        m_energyCosts = defaultEnergyCosts;
                        m_creditsData = defaultCreditsData;
                        m_simulationParameters = defaultSimulationParameters;
                        m_trainingMechanics = defaultTrainingMechanics;
                        m_boostPacks = defaultBoostData;
                        m_comboPacks = defaultComboData;
                    }
                } else { //version 1
                    m_levelData = defaultLevels;
                    m_raceRewards = defaultRewards;
                    m_energyCosts = defaultEnergyCosts;
                    m_creditsData = defaultCreditsData;
                    m_simulationParameters = defaultSimulationParameters;
                    m_trainingMechanics = defaultTrainingMechanics;
                    m_boostPacks = defaultBoostData;
                    m_comboPacks = defaultComboData;
                }
            } else { //version 0
                m_teirs = defaultTeirs;
                m_levelData = defaultLevels;
                m_raceRewards = defaultRewards;
                m_energyCosts = defaultEnergyCosts;
                m_creditsData = defaultCreditsData;
                m_simulationParameters = defaultSimulationParameters;
                m_trainingMechanics = defaultTrainingMechanics;
                m_boostPacks = defaultBoostData;
                m_comboPacks = defaultComboData;
            }

            // Whatever follows the known fields is upgrade data; with version 8 that starts at
            // index 14, matching the layout decryptData writes.
            for (int i = cachedIndex; i < cachedData.Length; ++i) {
                if (m_upgradeData != string.Empty)
                    m_upgradeData += "|";

                m_upgradeData += cachedData[i];
            }
            
            // Cache data is already decoded, so no decryptData call is needed.
            decrypted = true;
        } else { //encypted data, just read it
            // Legacy pieces are placed in the encrypted fields and decoded by decryptData at the
            // end of this branch.
            m_encryptedTuningData = cachedData[cachedIndex]; cachedIndex++;
            m_encryptedRaceData = cachedData[cachedIndex]; cachedIndex++;
            m_encryptedPurchaseData = cachedData[cachedIndex]; cachedIndex++;
            m_encryptedSkins = cachedData[cachedIndex]; cachedIndex++;
            
            //the data was saved in a later version (so either we didn't correctly get the server request, or something bad has happend. 
            //If this is the case, we will fall back to these defaults, otherwise they'll just be replaced with the data we read
            
            if (saveVersion > 0) {
                // Same version ladder as above, but present fields go into the encrypted slots
                // while missing ones get defaults in the decoded fields, which decryptData leaves
                // untouched because their encrypted slots are empty.
                m_encryptedTeirs = cachedData[cachedIndex]; cachedIndex++;
                if (saveVersion > 1) {
                    m_encryptedlevelData = cachedData[cachedIndex]; cachedIndex++;
                    if (saveVersion > 2) {
                        m_encryptedRewards = cachedData[cachedIndex]; cachedIndex++;
                        if (saveVersion > 3) {
                            m_encryptedEnergyCosts = cachedData[cachedIndex]; cachedIndex++;
                            m_encryptedCreditsData = cachedData[cachedIndex]; cachedIndex++;
                            if (saveVersion > 4) {
                                m_encryptedSimulationParameters = cachedData[cachedIndex]; cachedIndex++;
                                if (saveVersion > 5) {
                                    m_encryptedTrainingMechanics = cachedData[cachedIndex]; cachedIndex++;
                                    if (saveVersion > 6) {
                                        m_encryptedboostPacks = cachedData[cachedIndex]; cachedIndex++;
                                        m_encryptedcomboPacks = cachedData[cachedIndex]; cachedIndex++;
                                    } else {
                                        m_boostPacks = defaultBoostData;
                                        m_comboPacks = defaultComboData;
                                    }
                                } else {
                                    m_trainingMechanics = defaultTrainingMechanics;
                                    m_boostPacks = defaultBoostData;
                                    m_comboPacks = defaultComboData;
                                }
                            } else {
                                m_simulationParameters = defaultSimulationParameters;
                                m_trainingMechanics = defaultTrainingMechanics;   
                                m_boostPacks = defaultBoostData;
                                m_comboPacks = defaultComboData;
                            }
                        } else { //version 3
                            m_energyCosts = defaultEnergyCosts;
                            m_creditsData = defaultCreditsData;
                            m_simulationParameters = defaultSimulationParameters;
                            m_trainingMechanics = defaultTrainingMechanics;
                            m_boostPacks = defaultBoostData;
                            m_comboPacks = defaultComboData;
                        }
                    } else { //version 2
                        m_raceRewards = defaultRewards;
                        m_energyCosts = defaultEnergyCosts;
                        m_creditsData = defaultCreditsData;
                        m_simulationParameters = defaultSimulationParameters;
                        m_trainingMechanics = defaultTrainingMechanics;
                        m_boostPacks = defaultBoostData;
                        m_comboPacks = defaultComboData;
                    }
                } else { //version 1
                    m_levelData = defaultLevels;
                    m_raceRewards = defaultRewards;
                    m_energyCosts = defaultEnergyCosts;
                    m_creditsData = defaultCreditsData;
                    m_simulationParameters = defaultSimulationParameters;
                    m_trainingMechanics = defaultTrainingMechanics;
                    m_boostPacks = defaultBoostData;
                    m_comboPacks = defaultComboData;
                }
            } else { //version 0
                m_teirs = defaultTeirs;
                m_levelData = defaultLevels;
                m_raceRewards = defaultRewards;
                m_energyCosts = defaultEnergyCosts;
                m_creditsData = defaultCreditsData;
                m_simulationParameters = defaultSimulationParameters;
                m_trainingMechanics = defaultTrainingMechanics;
                m_boostPacks = defaultBoostData;
                m_comboPacks = defaultComboData;
            }
            
            // Cleared first so pieces from an earlier attempt do not mix with the cached ones.
            m_encryptedUpgradeData.Clear();
            for (int i = cachedIndex; i < cachedData.Length; ++i) {
                m_encryptedUpgradeData.Add(cachedData[i]);
            }
            
            // Because useProfileData is true, decryptData decodes these fields but does not write
            // a new cache from them.
            decryptData();
        }
    }

    /// <summary>
    /// Fetches every piece one after another with blocking requests, decodes them, and on any
    /// exception falls back to the local cache.
    /// </summary>
    public void GetServerData() {

        // The device's unique identifier is both sent to the server and used as the decoding key.
        m_deviceKey = SystemInfo.deviceUniqueIdentifier;
        DebugOut.Log(m_deviceKey);
        
        try{
            m_encryptedRaceData = MakeWebRequest("Race", m_deviceKey);
            m_encryptedTuningData = MakeWebRequest("Tuning", m_deviceKey);
            m_encryptedPurchaseData = MakeWebRequest("IAPValues", m_deviceKey);
            m_encryptedSkins = MakeWebRequest("Skins", m_deviceKey);
            m_encryptedTeirs = MakeWebRequest("Teirs", m_deviceKey);
            m_encryptedlevelData = MakeWebRequest("Levels", m_deviceKey);
            m_encryptedRewards = MakeWebRequest("RaceRewards", m_deviceKey);
            m_encryptedEnergyCosts = MakeWebRequest("EnergyCosts", m_deviceKey);
            m_encryptedCreditsData = MakeWebRequest("CreditsData", m_deviceKey);
            m_encryptedSimulationParameters = MakeWebRequest("SimulationParamaters", m_deviceKey);
            m_encryptedTrainingMechanics = MakeWebRequest("TrainingMechanics", m_deviceKey);
            m_encryptedboostPacks = MakeWebRequest("BoostPacks", m_deviceKey);
            m_encryptedcomboPacks = MakeWebRequest("ComboPacks", m_deviceKey);
            // If the count does not parse, TryParse leaves m_numUpgrades at 0 and no upgrade
            // pieces are fetched.
            if(int.TryParse(MakeWebRequest("NumUpgrades", m_deviceKey), out m_numUpgrades)) {
                for (int i = 0; i < m_numUpgrades; ++i) {
                    // Upgrade sections are requested one by one with n counting from 1, so a count
                    // of 3 asks for n=1, 2 and 3.
                    m_encryptedUpgradeData.Add(MakeWebRequest("Upgrades&n=" + (i + 1), m_deviceKey));
                }
            }
            // Decoding also writes the cache when useProfileData is false.
            decryptData();
        } catch (Exception e) {
            DebugOut.Log("Server data failed: " + e.GetType() + ": " + e.Message);
            // Any failure, including one partway through the list, switches to the cached or
            // default data.
            OnNoDataRevieved(m_deviceKey);
        }
    }

    /// <summary>
    /// Fetches and decodes the purchase data now, returning the decoded string.
    /// </summary>
    public string GetPurchaseData(){
        return MakePurchaseRequest("IAPValues");
    }

    public string GetPurchaseDataAndPrice() {
        return MakePurchaseRequest("IAPValuesPrices");
    }

    /// <summary>
    /// Refreshes only the purchase data, independent of the full download.
    /// </summary>
    string MakePurchaseRequest(string request) {
        m_deviceKey = SystemInfo.deviceUniqueIdentifier;
        try{
            m_encryptedPurchaseData = MakeWebRequest(request, m_deviceKey);
            // Decoded straight away with the same device key as the full download.
            m_purchaseData = decodeData(m_encryptedPurchaseData, m_deviceKey);
        } catch (Exception) {
            DebugOut.Log("GetPurchaseDataFailed!");
            // On failure the whole cache is reloaded, so m_purchaseData holds the cached value, or
            // its previous value if no cache supplies one.
            OnNoDataRevieved(m_deviceKey);
        }

        // Returns the decoded field rather than the raw response, so callers get either the fresh
        // value or the fallback.
        return m_purchaseData;
    }

    /// <summary>
    /// Performs one synchronous GET and returns the whole response body as text; network errors
    /// surface as exceptions for the callers to handle.
    /// </summary>
    string MakeWebRequest(string task, string key) {
        // The task string is appended unescaped, which lets callers pass extra parameters such as
        // "Upgrades&n=1".
        WebRequest temp = WebRequest.Create(m_serverUrl + "?task=" + task + "&b=" + key + "&app=MANAGER&version=" + MainMenuScreen.BUILD_REVISION);
        // Blocks the calling thread until the server answers or the request fails.
        WebResponse wrResponse = temp.GetResponse();
        Stream tempStream = wrResponse.GetResponseStream();
        string retString = string.Empty;
        // Reads the full body; disposing the reader also closes the response stream.
        using (StreamReader sr = new StreamReader(tempStream)) {
            retString = sr.ReadToEnd();
        }
        return retString;
    }
}
