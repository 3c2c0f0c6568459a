// Stand-in for the Easy Save 2 plug-in's core: settings, a writer and a reader that keep tagged
// values in memory (each record: tag, payload length, payload encoded by the registered ES2Type).
using System;
using System.Collections.Generic;
using System.IO;
using ES2Internal;
using UnityEngine;

public static class ES2
{
	public static bool initialised;
}

public class ES2Settings
{
	public enum SaveLocation { MemoryBytes }
	public SaveLocation saveLocation = SaveLocation.MemoryBytes;
}

public class ES2Stream
{
	internal MemoryStream ms = new MemoryStream();
	public byte[] ReadAllBytes() { return ms.ToArray(); }
	public void Dispose() { ms.Dispose(); }
}

public abstract class ES2Type
{
	public readonly Type type;
	public ES2Type(Type type) { this.type = type; }
	public abstract void Write(object data, ES2Writer writer);
	public abstract object Read(ES2Reader reader);
}

public class ES2AutoSaveManager : MonoBehaviour { }

public class ES2Writer
{
	public ES2Stream stream = new ES2Stream();
	List<KeyValuePair<string, byte[]>> records = new List<KeyValuePair<string, byte[]>>();
	BinaryWriter bw;

	/// <summary>
	/// The settings argument is ignored and every writer starts empty in memory, while Easy Save's
	/// Create uses the settings to choose where the data goes.
	/// </summary>
	public static ES2Writer Create(ES2Settings settings) { return new ES2Writer(); }

	/// <summary>Encodes the value now; Save puts every record into the stream.</summary>
	public void Write<T>(T value, string tag)
	{
		var outer = bw;
		var ms = new MemoryStream();
		bw = new BinaryWriter(ms);
		try { WriteValue(value, typeof(T)); }
		finally { bw = outer; }
		records.RemoveAll(r => r.Key == tag);
		records.Add(new KeyValuePair<string, byte[]>(tag, ms.ToArray()));
	}

	public void Save()
	{
		var w = new BinaryWriter(stream.ms = new MemoryStream());
		foreach (var r in records) { w.Write(r.Key); w.Write(r.Value.Length); w.Write(r.Value); }
		w.Flush();
	}

	public void Write<T>(T value) { WriteValue(value, typeof(T)); }
	public void Write<T>(List<T> list)
	{
		bw.Write(list == null ? 0 : list.Count);
		if (list != null) foreach (var v in list) WriteValue(v, typeof(T));
	}
	public void Write(byte value) { bw.Write(value); }

	void WriteValue(object value, Type t)
	{
		if (!t.IsValueType) { bw.Write(value != null); if (value == null) return; }
		ES2TypeManager.GetES2Type(t).Write(value, this);
	}

	public void Dispose() { stream.Dispose(); }
}

public class ES2Reader
{
	Dictionary<string, byte[]> records = new Dictionary<string, byte[]>();
	BinaryReader br;

	public static ES2Reader Create(byte[] bytes, ES2Settings settings)
	{
		var reader = new ES2Reader();
		var r = new BinaryReader(new MemoryStream(bytes));
		while (r.BaseStream.Position < r.BaseStream.Length)
		{
			string tag = r.ReadString();
			reader.records[tag] = r.ReadBytes(r.ReadInt32());
		}
		return reader;
	}

	public T Read<T>(string tag)
	{
		byte[] payload;
		if (!records.TryGetValue(tag, out payload)) throw new Exception("ES2: no data with tag \"" + tag + "\"");
		var outer = br;
		br = new BinaryReader(new MemoryStream(payload));
		try { return Read<T>(); }
		finally { br = outer; }
	}

	public T Read<T>()
	{
		if (!typeof(T).IsValueType && !br.ReadBoolean()) return default(T);
		return (T)ES2TypeManager.GetES2Type(typeof(T)).Read(this);
	}
	public List<T> ReadList<T>()
	{
		int n = br.ReadInt32();
		var list = new List<T>(n);
		for (int i = 0; i < n; i++) list.Add(Read<T>());
		return list;
	}
	public byte ReadByte() { return br.ReadByte(); }

	public void Dispose() { records.Clear(); }
}

namespace ES2Internal
{
	public static class ES2TypeManager
	{
		public static Dictionary<Type, ES2Type> types;

		/// <summary>The handler registered for the type (ES2Init.Init fills the table).</summary>
		public static ES2Type GetES2Type(Type t)
		{
			ES2Type es2type;
			if (types != null && types.TryGetValue(t, out es2type)) return es2type;
			throw new NotSupportedException("ES2: no type registered for " + t + (ES2.initialised ? "" : " (ES2Init.Init() has not run)"));
		}
	}
}
