/*
 * Reads a text asset once on Awake and builds a table that maps each macro name to its macro body.
 * getMacroList hands that table out. A line starting with #macro opens a block: any // comment is
 * cut off, the first seven characters are dropped and spaces are removed to form the key.
 * Following lines are added to that key's body until a line starts with #endmacro. Lines outside a
 * block are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

namespace GarviRia.Event{
    public class MacroCommonManager : SingletonMonoBehaviour<MacroCommonManager>
    {
        private Dictionary<string, string> macro_list_ = new Dictionary<string, string>();
        public TextAsset macro_common_text;

        protected override void Awake()
        {
            base.Awake();

            StringReader reader = new StringReader(macro_common_text.text);
            // 一行ずつ読み込む（Peekメソッドが-1になるまで）
            string add_key = string.Empty;
            while (reader.Peek() > -1)
            {
                string line = reader.ReadLine();
                if (add_key != string.Empty)
                {
                    if (line.IndexOf("#endmacro") == 0)
                    {
                        add_key = string.Empty;
                    }
                    else
                    {
                        // Lines are joined with no separator, so a body made of the lines "a" and
                        // "b" is stored as "ab". Comments are not stripped from body lines.
                        macro_list_[add_key] += line;
                    }
                }
                else if (line.IndexOf("#macro") == 0)
                {
                    // こっから下はマクロのスクリプト
                    // コメントの可能性があるので、省く
                    var comment_pos = line.IndexOf("//");
                    if (comment_pos != -1)
                    {
                        line = line.Substring(0, comment_pos);
                    }
                    //続いて、コマンド文字列以外を消し飛ばす
                    add_key = line.Remove(0, 7);
                    //スペースなどの余分なものを排除
                    add_key = add_key.Replace(" ", string.Empty);
                    // A repeated name resets the body to empty, so the later block replaces the
                    // earlier one.
                    macro_list_[add_key] = string.Empty;
                }
                else
                {
                    //マクロリストに登録する文字列の属性が決まっていないのであればパースしない。
                }
            }

        }
        public Dictionary<string,string> getMacroList()
        {
            return macro_list_;
        }
    }
}
