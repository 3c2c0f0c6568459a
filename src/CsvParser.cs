/*
 * Loads a CSV TextAsset into a list of rows of string fields and serves them by row and column
 * index, with int and bool conversions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class CsvParser
{
	List<string[]> csv_data;

	public CsvParser(TextAsset csv_text_in)
	{
		csv_data = new List<string[]>();
		StringReader reader = new StringReader(csv_text_in.text);

		// "123,123"などで囲ってある部分でのカンマを除去する
		while (reader.Peek () > -1) {
			string line = reader.ReadLine ();
			
			// Splitting on quotes puts quoted text at odd indexes, whose commas get a placeholder
			// while the quotes are dropped. For a,"1,2",b the line becomes a,1[cmm]2,b and then
			// splits into a, 1,2 and b.
			string[] splited = line.Split ('"');
			bool rep = false;
			line = "";
			for (int i = 0; i < splited.Length; i++) {
				if (rep) {
					splited [i] = splited [i].Replace (",", "[cmm]");
				}
				rep = ! rep;
				line += splited [i];
			}
			string[] fields = line.Split (',');
			for(int i = 0; i < fields.Length; i++) {
				fields[i] = fields[i] .Replace("[cmm]", ",");
			}
			csv_data.Add (fields);
		}
	}

	public int getRowNum()
	{
		return csv_data.Count;
	}

	public int getColNum()
	{
		return csv_data[0].Length;
	}

	public string getValue(int row, int col)
	{
		return csv_data[row][col];
    }

    public int getValueAsInt(int row, int col)
    {
		if (csv_data [row][col] == string.Empty) {
			return 0;
		}
		else {
			return Int32.Parse (csv_data [row] [col]); 
		}
    }

	public bool getValueAsBool(int row, int col)
	{
		if (csv_data[row][col] == "false")
			return false;
		else
			return true;
	}
}
