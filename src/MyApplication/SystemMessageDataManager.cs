using System.Collections.Generic;
using UnityEngine;

namespace MyApplication
{
    /// <summary>
    /// The texts of the menus and dialogs in each language, read from the table
    /// Resources/data/system_message (one row a message: member name of Label.SystemMessage,
    /// Japanese, English; "\n" in a text is a line break). It lives from the splash screen on.
    /// </summary>
    public class SystemMessageDataManager : SingletonMonoBehaviour<SystemMessageDataManager>
    {
        Dictionary<Label.SystemMessage, string[]> message_table_;

        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(gameObject);
        }

        void LoadTable()
        {
            message_table_ = new Dictionary<Label.SystemMessage, string[]>();
            CsvParser csv = new CsvParser(Resources.Load<TextAsset>("data/system_message"));
            for (int i = 0; i < csv.getRowNum(); i++)
            {
                Label.SystemMessage id;
                if (System.Enum.TryParse(csv.getValue(i, 0), out id))
                {
                    message_table_[id] = new string[] { csv.getValue(i, 1).Replace("\\n", "\n"), csv.getValue(i, 2).Replace("\\n", "\n") };
                }
            }
        }

        /// <summary>
        /// The text in the user's language.
        /// </summary>
        public static string GetMessage(Label.SystemMessage id)
        {
            return Instance.GetMessage(id, UserData.Instance.LanguageIndex);
        }

        /// <summary>
        /// lang_index is UserData.LANG_INDEX_JP or LANG_INDEX_EN; a message with no text gives "".
        /// </summary>
        public string GetMessage(Label.SystemMessage id, int lang_index)
        {
            if (message_table_ == null)
            {
                LoadTable();
            }
            string[] texts;
            if (!message_table_.TryGetValue(id, out texts))
            {
                return string.Empty;
            }
            return texts[lang_index];
        }
    }
}
