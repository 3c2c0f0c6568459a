/*
 * Shows the system message selected by message_id on this object's UI label. The text is written
 * at Start and again whenever Replace is called.
 */
namespace MyApplication
{
  using UnityEngine;
  using UnityEngine.UI;
  using TMPro;
  public class SystemMessageSetter : MonoBehaviour {
    [SerializeField]
    public Label.SystemMessage message_id = Label.SystemMessage.INVALID;

    void Start()
    {
      Replace();
    }

    public void Replace()
    {
      if(message_id == Label.SystemMessage.CONFIG_SKIP_MODE_READ)
      {
        Debug.Log("aaa");
      }
      // INVALID is the default, so a label that was never configured keeps the text it was
      // authored with.
      if(message_id == Label.SystemMessage.INVALID) return;

      string message = SystemMessageDataManager.GetMessage(message_id);

      Text text = GetComponent<Text>();
      if(text)
      {
        text.text = message;
      }
      // Both component kinds are checked independently, so an object with either one, or both,
      // receives the same string.
      TextMeshProUGUI tmp_text = GetComponent<TextMeshProUGUI>();
      if(tmp_text)
      {
        tmp_text.text = message;
      }
    }
  }
}
