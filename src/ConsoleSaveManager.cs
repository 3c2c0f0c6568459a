/*
 * Keeps the game's save data as one system byte array plus eight in-memory pages, and moves them
 * between memory and files in the save directory. Callers address saves by virtual path. Paths
 * ending in "sys_save" go to the system bytes, and any other path is mapped by its trailing number
 * to a page and stored in that page's key/value table. Disk access happens only on explicit calls:
 * LoadSystemData and SaveSystemData handle master.sav, and LoadLiveSavePageData and
 * WriteVirtualSavePageAsync handle page<N>.sav for the live page. Progress and outcome go out
 * through public static flags that callers poll, and page reads run as coroutines on the instance
 * set in Awake.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MyApplication;

public class ConsoleSaveManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake. ReadVirtualFile starts its coroutine on this object, so a page file can only
    /// be read after an instance has woken.
    /// </summary>
    public static ConsoleSaveManager instance;
	
	private static int kSlotCount = 8;
	private static string kEmptySlotIconFileName = "SaveIconEmpty.png";
	private static string kSlotIconFileName = "PS4SaveIcon.png";
	private static string kSlotTitle = "House in Fata Morgana";
	private static string kSlotSubTitle = string.Empty;
	private static string kSlotDetail = string.Empty;
	private static string npPrefix = "Fata";
	private static string npSysFileName = "Sys";
	private static string npPageFileName = "Page";

    /// <summary>
    /// Each flag is raised by the matching load, save or erase call and polled by callers.
    /// pageLoadComplete starts true because no page read is pending until LoadLiveSavePageData
    /// clears it.
    /// </summary>
    public static bool pageLoadComplete = true;
    public static bool systemLoadComplete = false;
    public static bool pageSaveComplete = false;
    public static bool loadWasDataFound = false;
    public static bool systemSaveComplete = false;
    public static bool fileDeletionComplete = true; //always complete, there's currently no corresponding PS4 function


    public const int saveThumbnailWidth = 320;
    public const int saveThumbnailHeight = 180;

	private static bool isLoadingPage = false;
    public static bool fileWriteMode = true;
    /// <summary>
    /// Raw bytes of master.sav, or null when no file was found. Paths ending in "sys_save" read and
    /// write this array instead of a page.
    /// </summary>
    public static byte[] systemSaveData;

    public static bool saveFailed = false;
    /// <summary>
    /// Raised when a page read throws. LoadSystemData and LoadLiveSavePageData clear it before
    /// reading.
    /// </summary>
    public static bool loadCorrupt = false;

	/// <summary>
	/// Each page collects twenty save entries, so save number n lives on page n / 20.
	/// </summary>
	static VitaSavePage[] vitaVirtualPages = new VitaSavePage[8];
	static int liveSavePage = -1; //the slot of the currently loaded in amassed binary save (not the same as npSlot - this is "which virtual page will all other file calls use")
	
	/// <summary>
	/// Static fields outlive the component, so waking drops any earlier system bytes and replaces
	/// every page with an empty, initialized one.
	/// </summary>
	void Awake(){

    instance = this;

        systemSaveData = null;
        for (int i = 0; i < vitaVirtualPages.Length; i++)
        {
            vitaVirtualPages[i] = new VitaSavePage();
            vitaVirtualPages[i].Initialize(false); //init dictionary and load flags
        }
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Writes the given bytes to master.sav synchronously, creating the save directory first. With
    /// fileWriteMode off it returns without raising systemSaveComplete, and a failed write throws
    /// before the flag is set.
    /// </summary>
    public static void SaveSystemData(ref byte[] systemDataBytes)
    {
        if (!fileWriteMode)
        {
            return;
        }

        saveFailed = false;

        if (!System.IO.Directory.Exists(NovelSceneMain.GetSaveDirName()))
        {
            System.IO.Directory.CreateDirectory(NovelSceneMain.GetSaveDirName());
        }

        System.IO.File.WriteAllBytes(NovelSceneMain.GetSaveDirName() + "/master.sav", systemDataBytes);

        systemSaveComplete = true;
    }

    /// <summary>
    /// Reads master.sav synchronously, so systemLoadComplete is already true when the call returns.
    /// A missing file leaves systemSaveData null, which callers treat as having no save.
    /// </summary>
    public static void LoadSystemData()
    {
        isLoadingPage = false;
        systemLoadComplete = false;
        loadCorrupt = false;

        string fullFilePath = NovelSceneMain.GetSaveDirName() + "/master.sav";

        if (System.IO.File.Exists(fullFilePath))
        {
            systemSaveData = System.IO.File.ReadAllBytes( fullFilePath );
        }
        else
        {
            systemSaveData = null;
        }

        systemLoadComplete = true;
    }

    /// <summary>
    /// Makes savePage the live page and starts reading page&lt;savePage&gt;.sav into it. Every
    /// other page is replaced with an empty one first, so only one page holds loaded data at a
    /// time. pageLoadComplete turns true at once when the file is missing; otherwise it turns true
    /// only when the read coroutine finishes or fails, so callers must poll it together with
    /// loadCorrupt.
    /// </summary>
    public static void LoadLiveSavePageData(int savePage, bool ignore_gc = false)
	{

        pageLoadComplete = false;

        liveSavePage = savePage;
        for (int i = 0; i < vitaVirtualPages.Length; i++)
        {
            if (i != liveSavePage)
            {
                vitaVirtualPages[i] = new VitaSavePage();
                vitaVirtualPages[i].Initialize(false);
            }
        }
        // ignore_gc lets a caller skip the forced collection that follows dropping the other
        // pages' data.
        if(!ignore_gc)
            GC.Collect();

        isLoadingPage = true;

        loadCorrupt = false;

        string fullFilePath = NovelSceneMain.GetSaveDirName() + "/page" + liveSavePage.ToString() + ".sav";
	    
		if( System.IO.File.Exists( fullFilePath ) )
		{
            byte[] saveDataBytes = System.IO.File.ReadAllBytes( fullFilePath );
            loadWasDataFound = true;
            ReadVirtualFile(ref saveDataBytes);
        }
        else
        {
            loadWasDataFound = false;
            pageLoadComplete = true;
        }
		
	}

	/// <summary>
	/// Hands back the bytes from the last LoadSystemData through the out parameter. The bool is
	/// false on every path, so callers rely on the out value alone.
	/// </summary>
	public static bool GetLoadedGame(out byte[] saveGameData)
	{
        saveGameData = systemSaveData;
		return false;
	}

	/// <summary>
	/// slotIndex indexes the live page's indexedEntries. An entry counts as present only when its
	/// saveImage list is non-null and non-empty, and with no live page the answer is false.
	/// </summary>
	public static bool SlotExistsInCurrentPage(int slotIndex)
	{
		if(liveSavePage == -1) //no Live Page is defined or loaded
		{
			return false;
		}

        if (vitaVirtualPages[liveSavePage].indexedEntries[slotIndex].saveImage != null && vitaVirtualPages[liveSavePage].indexedEntries[slotIndex].saveImage.Count > 0)
            return true;

        return false;
    }

    /// <summary>
    /// Looks up an in-memory copy without touching disk. It returns false when the system bytes are
    /// null or the page lacks the key. A page path also makes that page live, which changes where
    /// the next WriteVirtualSavePageAsync writes.
    /// </summary>
    public static bool GetVirtualFileData(string path, ref byte[] virtualFileData)
    {
		
        if (path.EndsWith("sys_save"))
        {
            if (systemSaveData == null)
                return false;

            virtualFileData = systemSaveData;
            return true;
        }

        liveSavePage = GetSaveGameSlotFromSavePath(path);

        if (vitaVirtualPages[liveSavePage] == null)
            return false;

        if (vitaVirtualPages[liveSavePage].ContainsKey(path))
        {
            virtualFileData = vitaVirtualPages[liveSavePage].GetValue(path);
            return true;
        }

        return false;

    }
    
	/// <summary>
	/// Stores bytes in memory only, and a page path also makes its page live. Nothing reaches disk
	/// until WriteVirtualSavePageAsync or SaveSystemData runs.
	/// </summary>
	public static void WriteVirtualFileData(string path, byte[] virtualFileData)
	{
        

        if (path.EndsWith("sys_save"))
        {
            systemSaveData = virtualFileData;
            return;
        }
		
		liveSavePage = GetSaveGameSlotFromSavePath(path);

        Debug.Log("save slot is " + liveSavePage);

		if( vitaVirtualPages[liveSavePage] == null )
        {
            vitaVirtualPages[liveSavePage] = new VitaSavePage();
            vitaVirtualPages[liveSavePage].Initialize(false);
        }
		
		vitaVirtualPages[liveSavePage].SetValue(path, virtualFileData);
		
	}
	
	/// <summary>
	/// Routes paths the same way as GetVirtualFileData, including changing the live page, but
	/// returns the stored value directly instead of a found flag.
	/// </summary>
	public static byte[] ReadVirtualFileData(string path)
	{

        if (path.EndsWith("sys_save"))
        {
            return (systemSaveData);
        }

        liveSavePage = GetSaveGameSlotFromSavePath(path);

        if (vitaVirtualPages[liveSavePage] == null)
            vitaVirtualPages[liveSavePage] = new VitaSavePage();

        return vitaVirtualPages[liveSavePage].GetValue(path);
	}
	
	/// <summary>
	/// A null array ends the load at once with no data. Otherwise the bytes are read straight from
	/// memory, and the entries are pulled in over several frames.
	/// </summary>
	public static void ReadVirtualFile(ref byte[] saveDataBytes)
	{
        if (saveDataBytes == null)
        {
            pageLoadComplete = true;
            return;
        }

        ES2Settings settings = new ES2Settings();
        settings.saveLocation = ES2Settings.SaveLocation.MemoryBytes;

        ES2Reader reader = ES2Reader.Create(saveDataBytes, settings);

        instance.StartCoroutine(ReadVirtualFileOrMarkCorrupt(ReadVirtualFileAsync(reader), reader));
    }

    /// <summary>
    /// Steps the page read; when a damaged file makes a read throw, the page is left empty, the
    /// load ends as corrupt and the reader is released.
    /// </summary>
    private static IEnumerator ReadVirtualFileOrMarkCorrupt(IEnumerator read, ES2Reader reader)
    {
        while (true)
        {
            // MoveNext is called by hand because C# does not allow yield return inside a try block
            // that has a catch clause. Only the step is guarded, and the yield happens outside the
            // try.
            try
            {
                if (!read.MoveNext()) yield break;
            }
            catch (Exception)
            {
                // The half-read page is replaced with an empty, initialized one so no partial
                // entries survive.
                vitaVirtualPages[liveSavePage].Initialize(false);
                loadCorrupt = true;
                pageLoadComplete = true;
                reader.Dispose();
                yield break;
            }
            yield return read.Current;
        }
    }

    /// <summary>
    /// Replaces the live page with a fresh one and reads its twenty entries, saveEntry0 to
    /// saveEntry19, one per frame. Initialize(true) runs only after every entry is assigned, and
    /// pageLoadComplete is raised after it, so pollers never see a half-built page. On success the
    /// reader is disposed here; on failure the wrapper disposes it.
    /// </summary>
    private static IEnumerator ReadVirtualFileAsync(ES2Reader reader)
    {

        vitaVirtualPages[liveSavePage] = new VitaSavePage();
       

        vitaVirtualPages[liveSavePage].entry0 = reader.Read<VitaSaveEntry>("saveEntry0");
        yield return null;

        vitaVirtualPages[liveSavePage].entry1 = reader.Read<VitaSaveEntry>("saveEntry1");
        yield return null;

        vitaVirtualPages[liveSavePage].entry2 = reader.Read<VitaSaveEntry>("saveEntry2");
        yield return null;

        vitaVirtualPages[liveSavePage].entry3 = reader.Read<VitaSaveEntry>("saveEntry3");
        yield return null;

        vitaVirtualPages[liveSavePage].entry4 = reader.Read<VitaSaveEntry>("saveEntry4");
        yield return null;

        vitaVirtualPages[liveSavePage].entry5 = reader.Read<VitaSaveEntry>("saveEntry5");
        yield return null;

        vitaVirtualPages[liveSavePage].entry6 = reader.Read<VitaSaveEntry>("saveEntry6");
        yield return null;

        vitaVirtualPages[liveSavePage].entry7 = reader.Read<VitaSaveEntry>("saveEntry7");
        yield return null;

        vitaVirtualPages[liveSavePage].entry8 = reader.Read<VitaSaveEntry>("saveEntry8");
        yield return null;

        vitaVirtualPages[liveSavePage].entry9 = reader.Read<VitaSaveEntry>("saveEntry9");
        yield return null;

        vitaVirtualPages[liveSavePage].entry10 = reader.Read<VitaSaveEntry>("saveEntry10");
        yield return null;

        vitaVirtualPages[liveSavePage].entry11 = reader.Read<VitaSaveEntry>("saveEntry11");
        yield return null;

        vitaVirtualPages[liveSavePage].entry12 = reader.Read<VitaSaveEntry>("saveEntry12");
        yield return null;

        vitaVirtualPages[liveSavePage].entry13 = reader.Read<VitaSaveEntry>("saveEntry13");
        yield return null;

        vitaVirtualPages[liveSavePage].entry14 = reader.Read<VitaSaveEntry>("saveEntry14");
        yield return null;

        vitaVirtualPages[liveSavePage].entry15 = reader.Read<VitaSaveEntry>("saveEntry15");
        yield return null;

        vitaVirtualPages[liveSavePage].entry16 = reader.Read<VitaSaveEntry>("saveEntry16");
        yield return null;

        vitaVirtualPages[liveSavePage].entry17 = reader.Read<VitaSaveEntry>("saveEntry17");
        yield return null;

        vitaVirtualPages[liveSavePage].entry18 = reader.Read<VitaSaveEntry>("saveEntry18");
        yield return null;

        vitaVirtualPages[liveSavePage].entry19 = reader.Read<VitaSaveEntry>("saveEntry19");

        vitaVirtualPages[liveSavePage].Initialize(true);

        pageLoadComplete = true;

        reader.Dispose();

        yield return null;
    }

    /// <summary>
    /// Turns a virtual path into a page index. It strips the save directory and the "/saveImage",
    /// "/saveInfo" and "/save" parts, then divides the remaining number by 20. For example, dir +
    /// "/saveImage45" becomes "45", and 45 / 20 gives page 2. The longer suffixes are removed
    /// before "/save" because removing "/save" first would leave "Image45", which int.Parse
    /// rejects. Any other leftover text also makes int.Parse throw. Save numbers 0 to 159 map onto
    /// the eight pages.
    /// </summary>
    public static int GetSaveGameSlotFromSavePath(string path)
	{
        string replacePath = path.Replace(NovelSceneMain.GetSaveDirName(), string.Empty);
        replacePath = replacePath.Replace("/saveImage", string.Empty);
        replacePath = replacePath.Replace("/saveInfo", string.Empty);
        replacePath = replacePath.Replace("/save", string.Empty);

        return ( int.Parse(replacePath) / 20);
    }
    
	/// <summary>
	/// Serializes the live page's indexedEntries to page&lt;liveSavePage&gt;.sav, one entry per
	/// frame, using the same saveEntry&lt;i&gt; keys that ReadVirtualFileAsync reads back.
	/// liveSavePage must already name a page, set by LoadLiveSavePageData or a virtual-file call.
	/// pageSaveComplete is raised only after the file is written.
	/// </summary>
	public static IEnumerator WriteVirtualSavePageAsync()
	{

        if (!fileWriteMode)
        {
            yield break;
        }

        ES2Settings settings = new ES2Settings();
        settings.saveLocation = ES2Settings.SaveLocation.MemoryBytes;

        yield return null;

        ES2Writer writer = ES2Writer.Create(settings);

        // This count only feeds the log line; every entry is written whether or not it holds save
        // data.
        int usedSlotsOnPage = 0;

        for (int i = 0; i < vitaVirtualPages[liveSavePage].indexedEntries.Length; i++)
        {
            if (vitaVirtualPages[liveSavePage].indexedEntries[i].saveData.Count > 0)
                usedSlotsOnPage++;
            writer.Write(vitaVirtualPages[liveSavePage].indexedEntries[i], "saveEntry" + i.ToString());
            yield return null;
        }

        yield return null;
        // Save runs before the stream is read, so the copied bytes follow all the writes above.
        writer.Save();
        yield return null;
        byte[] saveBytes = writer.stream.ReadAllBytes();
        yield return null;

        Debug.Log("VITASAVE wrote " + saveBytes.Length + " bytes from " + usedSlotsOnPage + " dictionary entries");
        
        if (!System.IO.Directory.Exists(NovelSceneMain.GetSaveDirName()))
        {
            System.IO.Directory.CreateDirectory(NovelSceneMain.GetSaveDirName());
        }

        System.IO.File.WriteAllBytes(NovelSceneMain.GetSaveDirName() + "/page" + liveSavePage.ToString() + ".sav", saveBytes);

        pageSaveComplete = true;
        yield return null;
        // The writer is disposed only after its bytes are copied out and the file is written.
        writer.Dispose();

    }

	/// <summary>
	/// An index of 8 or more skips the in-memory reset and names no page file.
	/// </summary>
	public static void EraseSaveSlot(int slotIndex)
	{
        if (slotIndex <= 7)
        {
            vitaVirtualPages[slotIndex] = new VitaSavePage();
            vitaVirtualPages[slotIndex].Initialize(false);
        }
		
		// slotIndex is a page index here, not a save number. For example, 2 deletes page2.sav, the
		// file that holds saves 40 to 59.
		string fullFilePath = NovelSceneMain.GetSaveDirName() + "/page" + slotIndex.ToString() + ".sav";
		
		if( System.IO.File.Exists( fullFilePath ) )
		{
			System.IO.File.Delete( fullFilePath );
		}

        // File.Delete is synchronous, so the flag can be raised right away.
        fileDeletionComplete = true;
    }
	
    public static bool CanQuickLoad()
    {
        return true;
    }
	
}
