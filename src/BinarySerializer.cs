/*
 * Reads and writes a flat binary record through one Serialize overload per type, so the same call
 * sequence both saves and loads a structure. A Begin call picks the mode. BeginSave appends to an
 * in-memory byte list, which EndSave or GetBytes returns. BeginLoad(string) reads from a
 * MemoryStream built from the bytes GetVirtualFileData fills in for the name. BeginLoad(byte[]),
 * or SetBytes followed by BeginLoadFromMemory, reads from an array with a cursor. Every record
 * starts with a header made of a length-prefixed string and an int version code, and load calls
 * must repeat the exact order and types used when saving, since the data carries no field markers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class BinarySerializer
{
    public bool IsLoad { get { return is_load; } }
    public int VersionCode { get { return version_code_; } }
    public string InfoString { get { return info_string_; } set { info_string_ = value; } }
    public bool LoadFromByteArray { get { return load_from_byte_array; } set { load_from_byte_array = value; } }

	private int version_code_;

    private FileInfo fi;
    private FileStream fs;
    private MemoryStream ms;

    private string filename_;
    private string info_string_; 

    /// <summary>
    /// is_load is true in both load modes. load_from_byte_array also selects the array path, and
    /// every Serialize overload checks it first, so it takes precedence over the stream.
    /// </summary>
    private bool is_load;
    private bool load_from_byte_array;
    /// <summary>
    /// Cursor into read_bytes for the array path; each primitive read moves it by its size: int 4,
    /// float 4, bool 1, string 4 plus its byte length.
    /// </summary>
    private int read_byte_index;
    private byte[] read_bytes;

    private FsSaveData save_manager;

    /// <summary>
    /// Output buffer for save mode; BeginSave clears it, and EndSave and GetBytes return a copy of
    /// everything appended since.
    /// </summary>
    private List<byte> byte_array = new List<byte>(512);

    public BinarySerializer()
    {
    }

    /// <summary>
    /// Finalizer closes the load MemoryStream if one is still set.
    /// </summary>
    ~BinarySerializer()
    {
        CloseFS();
    }

    /// <summary>
    /// Clears is_load and closes the stream used by BeginLoad(string); load_from_byte_array is not
    /// reset here.
    /// </summary>
    private void CloseFS()
    {
        is_load = false;
        if (ms != null)
        {
            ms.Close();
        }
    }

    public bool BeginLoad(string filename)
    {
		is_load = true;
		load_from_byte_array = false;

        filename_ = filename;
		byte[] bytes = null;
		// When GetVirtualFileData reports false the method returns false before ms is created,
		// with is_load already set to true.
		bool ret = ConsoleSaveManager.GetVirtualFileData(filename, ref bytes);
		if (ret == false)
		{
			return false;
		}
		ms = new MemoryStream(bytes);

		// The header string is read only to move past it and is then dropped; the version code is
		// kept in version_code_ for VersionCode.
		string info_string = "";
		Serialize(ref info_string);
		Serialize(ref version_code_);

        return true;
    }

	public bool BeginLoad(ref byte[] loadBytes)
	{
		is_load = true;
		// The caller's array is referenced, not copied, so it must stay unchanged while loading.
		read_bytes = loadBytes;

        return BeginLoadFromMemory();
    }

    /// <summary>
    /// Starts reading read_bytes at index 0, so the array must have been supplied by SetBytes or
    /// BeginLoad(ref byte[]) first; it always returns true.
    /// </summary>
    public bool BeginLoadFromMemory()
    { 
        is_load = true;
        filename_ = "";
        load_from_byte_array = true;
        read_byte_index = 0;

        string info_string = "";
        Serialize(ref info_string);
        Serialize(ref version_code_);

        return true;
    }

    public void EndLoad()
    {
        CloseFS();
    }

    public void BeginSave(int version_code)
    {
        version_code_ = version_code;
        // The header is a 4-byte length of 7, the 7 UTF-8 bytes of "version", then the 4-byte
        // code, so a fresh save is 15 bytes before any caller data.
        string info_string = "version";

        is_load = false;
        load_from_byte_array = false;
        byte_array.Clear();

        Serialize(ref info_string);
        Serialize(ref version_code);
    }

    /// <summary>
    /// Copies the buffer out; the serializer stays in save mode, so further Serialize calls keep
    /// appending.
    /// </summary>
    public void EndSave(ref byte[] returnBytes)
    {
        returnBytes = byte_array.ToArray();
    }

    public byte[] GetBytes()
    {
        return byte_array.ToArray();
    }

    public void SetBytes(byte[] bytes)
    {
        read_bytes = bytes;
    }

    /// <summary>
    /// Stream read for the BeginLoad(string) path; size is cast to int for Stream.Read.
    /// </summary>
    private void Read(byte[] bytes, int offset, long size)
    {
        ms.Read(bytes, offset, (int)size);
    }


    /// <summary>
    /// Ints take 4 bytes in BitConverter's machine byte order both ways, so written bytes match
    /// only on machines with the same byte order.
    /// </summary>
    public void Serialize(ref int value)
    {
        if (load_from_byte_array)
        {
            value = System.BitConverter.ToInt32(read_bytes, read_byte_index);
            read_byte_index += 4;
        }
        else if (is_load)
        {
            byte[] data = new byte[4];
            Read(data, 0, 4);
            value = System.BitConverter.ToInt32(data, 0);
        }
        else
        {
            byte[] bytes = System.BitConverter.GetBytes(value);
            byte_array.AddRange(bytes);
        }
    }


    /// <summary>
    /// Layout is an int count followed by count raw 4-byte ints, so {3, 5} takes 4 + 8 = 12 bytes.
    /// On load the existing set is cleared and refilled, so value must already be a non-null set.
    /// </summary>
    public void Serialize(ref HashSet<int> value)
    {
        if (load_from_byte_array)
        {
            int count = 0;
            Serialize(ref count);

            // On the array path bytes is used only for its length, 4 * count, which BlockCopy
            // takes as a byte count.
            byte[] bytes = new byte[4 * count];
            int[] ar = new int[count];
            Debug.Log("bytes.Length = " + bytes.Length);
            System.Buffer.BlockCopy(read_bytes, read_byte_index, ar, 0, bytes.Length);
            read_byte_index += bytes.Length;

            value.Clear();
            foreach (var v in ar)
            {
                value.Add(v);
            }
        }
		else if (is_load)
		{
            int count = 0;
            Serialize(ref count);

            byte[] bytes = new byte[4 * count];
            int[] ar = new int[count];
            Read(bytes, 0, 4 * count);
            System.Buffer.BlockCopy(bytes, 0, ar, 0, bytes.Length);

            value.Clear();
            foreach (var v in ar)
            {
                value.Add(v);
            }
        }
		else
		{
            int count = value.Count;
            Serialize(ref count);

            int[] ar = new int[count];
            // Output order follows the set's enumeration order, which HashSet does not tie to
            // insertion order.
            value.CopyTo(ar);
            byte[] bytes = new byte[ar.Length * 4];
            System.Buffer.BlockCopy(ar, 0, bytes, 0, bytes.Length);

            Debug.Log("bytes.Length = " + bytes.Length);
            byte_array.AddRange(bytes);
        }
    }

    /// <summary>
    /// A bool takes one byte, so it moves the array cursor by 1, not 4.
    /// </summary>
    public void Serialize(ref bool value)
    {
        if (load_from_byte_array)
        {
            value = System.BitConverter.ToBoolean(read_bytes, read_byte_index);
            read_byte_index += 1;
        }
        else if (is_load)
        {
            byte[] data = new byte[1];
            Read(data, 0, 1);
            value = System.BitConverter.ToBoolean(data, 0);
        }
        else
        {
            byte[] bytes = System.BitConverter.GetBytes(value);
            byte_array.AddRange(bytes);
        }
    }

    /// <summary>
    /// Each vector overload sends its components through the float overload in x, y, z, w order; on
    /// load the values are read into locals and written back only when IsLoad is true, which covers
    /// both load modes.
    /// </summary>
    public void Serialize(ref Vector4 value)
    {
        float x = value.x;
        float y = value.y;
        float z = value.z;
        float w = value.w;

        Serialize(ref x);
        Serialize(ref y);
        Serialize(ref z);
        Serialize(ref w);

        if (IsLoad == true)
        {
            value.Set(x, y, z, w);
        }
    }

    public void Serialize(ref Vector2 value)
    {
        float x = value.x;
        float y = value.y;

        Serialize(ref x);
        Serialize(ref y);

        if (IsLoad == true)
        {
            value.Set(x, y);
        }
    }

    public void Serialize(ref Vector3 value)
    {
        float x = value.x;
        float y = value.y;
        float z = value.z;

        Serialize(ref x);
        Serialize(ref y);
        Serialize(ref z);

        if (IsLoad == true)
        {
            value.Set(x, y, z);
        }
    }

    public void Serialize(ref float value)
    {
        if (load_from_byte_array)
        {
            value = System.BitConverter.ToSingle(read_bytes, read_byte_index);
            read_byte_index += 4;
        }
        else if (is_load)
        {
            byte[] data = new byte[4];
            Read(data, 0, 4);
            value = System.BitConverter.ToSingle(data, 0);
        }
        else
        {
            byte[] bytes = System.BitConverter.GetBytes(value);
            byte_array.AddRange(bytes);
        }
    }

    /// <summary>
    /// Strings are a 4-byte UTF-8 byte count followed by the bytes; the count is in bytes, not
    /// characters, so "é" is written with length 2.
    /// </summary>
    public void Serialize(ref string value)
    {
        if (load_from_byte_array)
        {
            int num_length = 0;
            Serialize(ref num_length);

            value = System.Text.Encoding.UTF8.GetString(read_bytes, read_byte_index, num_length);
            read_byte_index += num_length;
        }
        else if (is_load)
        {
            int num_length = 0;
            Serialize(ref num_length);

            byte[] data = new byte[num_length];
            Read(data, 0, num_length);
            value = System.Text.Encoding.UTF8.GetString(data, 0, num_length);
        }
        else
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
            int num_length = bytes.Length;
            Serialize(ref num_length);
            byte_array.AddRange(bytes);
        }
    }
}
