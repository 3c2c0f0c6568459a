/*
 * At startup, shows a loading message, waits briefly, then loads the system save synchronously
 * through ConsoleSaveManager. Existing bytes are handed to UserData. When there are none, a new
 * system save is requested, and a failed save can be retried until it succeeds or the player
 * declines. In every case the message is hidden and the title menu scene is loaded.
 */
using UnityEngine;
using System.Collections;
using MyApplication;
using UnityEngine.SceneManagement;

public class SplashScreen : MonoBehaviour {

void Start () {

        CommonDialog.DispMessageDialog(SystemMessageDataManager.GetMessage(MyApplication.Label.SystemMessage.SAVELOAD_LOADING), 0);

            Debug.Log("starting splash screen... " + Time.time);


    StartCoroutine(VerifySaveDataConsole());
}



    private IEnumerator VerifySaveDataConsole()
    {
        // Real-time waiting is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(0.3f);

        ConsoleSaveManager.LoadSystemData();

        // LoadSystemData is synchronous, so this loop normally ends on its first check.
        while (!ConsoleSaveManager.systemLoadComplete && !ConsoleSaveManager.loadCorrupt)
        {
            yield return null;
        }

        byte[] systemSaveBytes = null;

        if (ConsoleSaveManager.loadCorrupt)
        {
            yield return StartCoroutine(MyApplication.CommonDialog.StartConfirmDialog(SystemMessageDataManager.GetMessage(MyApplication.Label.SystemMessage.SPLASH_SYS_ERROR), string.Empty));
            // Passes 8, so no in-memory page is reset and no page file is removed.
            ConsoleSaveManager.EraseSaveSlot(8);
            while (!ConsoleSaveManager.fileDeletionComplete)
            {
                yield return null;
            }
        }
        else
        {
            ConsoleSaveManager.GetLoadedGame(out systemSaveBytes);
        }

        // Null and zero-length bytes both count as no save and lead to creating a new one.
        if (systemSaveBytes != null && systemSaveBytes.Length > 0)
        {
            UserData.Instance.LoadSystemData(ref systemSaveBytes);
        }
        else
        {

            CommonDialog.DispMessageDialog(SystemMessageDataManager.GetMessage(MyApplication.Label.SystemMessage.SPLASH_NEW_DATA), 0);


            yield return new WaitForEndOfFrame();

            SaveRequestManager.RequestHandle info = UserData.Instance.SaveSystemData();

            // The request handle is polled until it reports either finished or failed.
            while (!info.is_finished && !info.is_failed)
            {
                yield return null;
            }

            // A GetIsLeft answer of true shows the message again and repeats the save request. The
            // loop ends when a retry succeeds or the other answer is chosen, and the title scene
            // loads either way.
            while (info.is_failed)
            {
                yield return StartCoroutine(CommonDialog.StartQuestionDialog(SystemMessageDataManager.GetMessage(MyApplication.Label.SystemMessage.SPLASH_NEW_DATA_RETRY), "Yes", "No"));
                if (MyApplication.CommonDialog.GetIsLeft())
                {
                    CommonDialog.DispMessageDialog(SystemMessageDataManager.GetMessage(MyApplication.Label.SystemMessage.SPLASH_NEW_DATA), 0);
                    yield return new WaitForEndOfFrame();
                    info = UserData.Instance.SaveSystemData();

                    while (!info.is_finished && !info.is_failed)
                    {
                        yield return null;
                    }
                }
                else
                {
                    break; //exit the while loop if we wanted to say no
                }
            }
        }

        CommonDialog.HideMessageDialog();
        
        Debug.Log("system loaded or none found! " + Time.time);
        SceneManager.LoadScene("TitleMenuScene");
        yield return null;
    }
}
