/*
 * Loads key=value text lines from the assigned text assets into one dictionary and serves lookups
 * through a static instance. Start registers that instance and loads the assets, so the static Get
 * and GetStrict only reach the dictionary after Start has run. Otherwise they log a warning and
 * fall back. A missing key returns the key itself from Get and null from GetStrict.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class StringDB : MonoBehaviour {
	
	/// <summary>
	/// Set in Start, so static lookups made before any StringDB has started take the fallback path.
	/// </summary>
	public static StringDB instance = null;
	
	public static StringDB Instance {
		get {
			return instance;
		}
	}
	public TextAsset[] textFiles;
	
	private Dictionary<string, string> strings = new Dictionary<string, string>();
	
	void Start() 
	{
		// After the error is logged, the newer object still replaces the earlier one as the
		// instance.
		if (instance != null) 
		{
			DebugOut.LogError("More than one StringDB object detected");
		}
		instance = this;
		ReloadFromAssets();
	}
	
	private static void FindStaticInstanceIfNecessary()
	{
	}

	[ContextMenu ("Reload strings")]
	void ReloadFromAssets() {
		// Clearing first lets the context-menu reload drop removed keys. Keys are unique across
		// all assets, and the first asset loaded wins.
		strings.Clear();
		foreach (TextAsset asset in textFiles) 
		{
			ParseFromTextAsset(asset);
		}
	}
	
	public static string Get(string stringID) 
	{
		FindStaticInstanceIfNecessary();
		
		if (instance != null)
			return instance.GetString(stringID);
		DebugOut.LogWarning("StringDB.instance == null");
		return stringID;
	}

	public static string GetStrict(string stringID)
	{
		FindStaticInstanceIfNecessary();

		if (instance != null)
			return instance.GetStringStrict(stringID);
		DebugOut.LogWarning("StringDB.instance == null");
		return null;
	}
		
	public string GetStringStrict(string stringID) 
	{
		if (strings.ContainsKey(stringID)) 
		{
			return strings[stringID];
		}
		else
		{
			return null;
		}
	}
	
	public string GetString(string stringID) 
	{
		string res = GetStringStrict(stringID);
		if (res == null)
		{
			return stringID;
		}
		return res;
	}
	
	
	
	
	private void ParseFromTextAsset(TextAsset asset)
	{
		int iStringCount = 0;
		// Splitting on newline alone leaves a carriage return at the end of Windows-style lines.
		// The Trim calls below remove it.
		string[] lines = asset.text.Split('\n');
		char[] charsToTrim = {'"'};
		foreach(string s in lines)
		{
			// Only the first '=' splits the line, so a value may contain '='. Lines without one
			// are skipped. Example: TITLE = "Hi = there" gives key TITLE and value Hi = there.
			int pos = s.IndexOf('=');
			if(pos >= 0)
			{
				string varName = s.Substring(0,pos).Trim();
				string restOfLine = s.Substring(pos+1);
				// Whitespace is trimmed before the quotes, and every leading and trailing quote is
				// removed, so quotes inside the text survive.
				string value = restOfLine.Trim().Trim(charsToTrim);
				// A duplicate keeps the earlier value and is not counted in the log total.
				if(strings.ContainsKey(varName))
				{
					DebugOut.LogError(string.Format("Duplicate key detected: {0} is already present as {1}, entered again as {2}", 
						varName, strings[varName], value));
				}
				else
				{
					strings.Add(varName, value);
					++iStringCount;
				}
				
			}
		}
		
		DebugOut.Log(string.Format("{0} strings loaded from {1}", iStringCount, asset.name));
		
			
	}
	
	/// <summary>
	/// Returns keys, not their texts, in dictionary enumeration order.
	/// </summary>
	public List<string> GetStringsWithPrefix(string prefix)
	{
		List<string> toReturn = new List<string>();
		foreach(string s in strings.Keys)
		{
			if(s.StartsWith(prefix))
			{
				toReturn.Add(s);
			}
		}
		
		return toReturn;
	}
	
	public string RandomStringWithPrefix(string prefix)
	{
		List<string> possibilities = GetStringsWithPrefix(prefix);
		
		if(possibilities.Count > 0)
		{
			// With ints, Random.Range excludes the upper bound, so any index from 0 to Count-1 can
			// be chosen. The result is a key; pass it to GetString for its text.
			return possibilities[Random.Range(0, possibilities.Count)];
		}
		return null;
	}
	
}
