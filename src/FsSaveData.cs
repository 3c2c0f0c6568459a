/*
 * Singleton with file-style open, read, write and close methods whose bodies are all empty;
 * IsExist always returns false.
 */
using UnityEngine;

public class FsSaveData : SingletonMonoBehaviour<FsSaveData>
{
	void Start()
	{
	}

	void Update () {
	}

	private void OnDestroy()
	{
    }

	public bool IsExist(string filename)
	{
		return false;
	}

	public void OpenRead(string filename)
    {
    }

    public void Read(byte[] bytes, long size)
    {
    }

    public void OpenWrite(string filename)
    {
    }

    public void Write(byte[] data, long size)
    {
    }

    public void Close()
    {
    }
}
