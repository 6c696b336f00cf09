/*
 * Stores key/value strings in one UTF-8 blob of the form key:value;key:value. Each key and value
 * is escaped so its own ';' and ':' cannot break the format. Load rebuilds the in-memory values
 * from Data, and Save writes them back into Data.
 */
using System.Text;
using System;
using UnityEngine;

class BinaryBlobKeyStore : InMemoryKeyStore
{
	public BinaryBlobKeyStore()
	{
		Data = null;
	}

	/// <summary>
	/// Copies the input so later changes to the caller's array do not alter Data, then parses it at
	/// once.
	/// </summary>
	public BinaryBlobKeyStore(byte[] inputData)
	{
		Data = new byte[inputData.Length];
		Array.Copy(inputData, Data, inputData.Length);

		Load();
	}

	public byte[] Data {get; private set;}	

	/// <summary>
	/// Clears existing values before parsing. Any piece without exactly one ':' is logged and
	/// skipped; empty data yields one such empty piece.
	/// </summary>
	public void Load()
	{
		DeleteAll();

		var resultsString = Encoding.UTF8.GetString(Data);
		var pairs = resultsString.Split(new [] {';'});
		foreach(var keyValuePairRaw in pairs)
		{
			var keyAndValue = keyValuePairRaw.Split(new [] {':'});
			if(keyAndValue.Length == 2)
			{
				var key = UnescapeString(keyAndValue[0]);
				var value = UnescapeString(keyAndValue[1]);
				this.values.Add(key, value);
			}
			else
			{
				DebugOut.LogWarning("Bad pair found in binary data: " + keyValuePairRaw);
			}
		}
	}

	public override void Save()
	{
		var saveTooBuffer = new StringBuilder();
		foreach(var kvPair in this.values)
		{
			if(saveTooBuffer.Length > 0)
			{
				saveTooBuffer.Append(";");	
			}
			
			saveTooBuffer.AppendFormat("{0}:{1}", EscapeString(kvPair.Key), EscapeString(kvPair.Value));
		}

		Data = Encoding.UTF8.GetBytes(saveTooBuffer.ToString());
	}

	/// <summary>
	/// "%" is doubled first, so the "%" in "%A" and "%B" added afterwards is not doubled again.
	/// Example: "a;%" becomes "a%A%%".
	/// </summary>
	private static string EscapeString(string input)
	{
		string output = input;
		
		output = output.Replace("%", "%%");
		output = output.Replace(";", "%A");
		output = output.Replace(":", "%B");
		
		return output;
	}
	
	private static string UnescapeString(string input)
	{
		string output = input;
		
		// one pass, left to right, so that an escaped "%" followed by "A" or "B" is not read as ";" or ":"
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		for (int i = 0; i < output.Length; i++)
		{
			// After a "%", the next character is read as escaped: 'A' gives ';', 'B' gives ':',
			// and any other character, such as a second "%", is kept. A trailing lone "%" is
			// copied as is.
			if (output[i] == '%' && i + 1 < output.Length)
			{
				i++;
				sb.Append(output[i] == 'A' ? ';' : output[i] == 'B' ? ':' : output[i]);
			}
			else
			{
				sb.Append(output[i]);
			}
		}
		output = sb.ToString();
		
		return output;
	}
}
