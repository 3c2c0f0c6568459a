using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues system and game saves and carries them out one at a time, from the frame after the
/// request on, through ConsoleSaveManager. A handle is always finished at the end, and also
/// failed when the data was not written. A quick save reports back to the novel scene.
/// </summary>
public class SaveRequestManager : SingletonMonoBehaviour<SaveRequestManager>
{
    public class RequestHandle
    {
        public bool is_finished;
        public bool is_failed;
        public bool is_quicksave;
        public bool is_async_save;

        internal int request_frame;
        internal byte[] system_data;
        internal string[] paths;
        internal byte[][] files;
        internal int page_index;
    }

    Queue<RequestHandle> requests_ = new Queue<RequestHandle>();
    bool is_running_;

    /// <summary>
    /// True from a request until its data is written.
    /// </summary>
    public bool IsSaving
    {
        get { return is_running_ || requests_.Count > 0; }
    }

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    public RequestHandle RequestSystemSave(byte[] systemDataBytes)
    {
        return Enqueue(new RequestHandle { system_data = systemDataBytes });
    }

    public RequestHandle RequestGameSave(string imagePath, byte[] imageBytes, string dataPath, byte[] dataBytes, string infoPath, byte[] infoBytes, int page_index)
    {
        return Enqueue(new RequestHandle
        {
            paths = new string[] { imagePath, dataPath, infoPath },
            files = new byte[][] { imageBytes, dataBytes, infoBytes },
            page_index = page_index,
        });
    }

    RequestHandle Enqueue(RequestHandle handle)
    {
        handle.request_frame = Time.frameCount;
        requests_.Enqueue(handle);
        return handle;
    }

    void Update()
    {
        if (!is_running_ && requests_.Count > 0 && requests_.Peek().request_frame < Time.frameCount)
        {
            is_running_ = true;
            StartCoroutine(Process(requests_.Dequeue()));
        }
    }

    IEnumerator Process(RequestHandle handle)
    {
        if (handle.system_data != null)
        {
            ConsoleSaveManager.systemSaveComplete = false;
            try
            {
                ConsoleSaveManager.SaveSystemData(ref handle.system_data);
            }
            catch (System.Exception e)
            {
                Debug.LogError("system save failed: " + e.Message);
            }
            handle.is_failed = !ConsoleSaveManager.systemSaveComplete;
        }
        else
        {
            // The page file is written whole from memory, so the page is read in first to keep
            // its other slots.
            ConsoleSaveManager.LoadLiveSavePageData(handle.page_index, true);
            while (!ConsoleSaveManager.pageLoadComplete)
            {
                yield return null;
            }
            for (int i = 0; i < handle.paths.Length; i++)
            {
                ConsoleSaveManager.WriteVirtualFileData(handle.paths[i], handle.files[i]);
            }
            ConsoleSaveManager.pageSaveComplete = false;
            yield return StartCoroutine(ConsoleSaveManager.WriteVirtualSavePageAsync());
            handle.is_failed = !ConsoleSaveManager.pageSaveComplete;
        }
        handle.is_finished = true;
        is_running_ = false;

        if (handle.is_quicksave)
        {
            GameObject novel_scene_root = GameObject.Find("NovelSceneRoot");
            if (novel_scene_root)
            {
                novel_scene_root.GetComponent<MyApplication.NovelSceneMain>().QuickSaveComplete(!handle.is_failed);
            }
        }
    }
}
