using UnityEngine;
using System.Collections.Generic;


namespace MyApplication
{
    public static class VOICELabel
    {
        private readonly static Dictionary<Label.VOICE, string> filenameArray = new Dictionary<Label.VOICE, string>() { { Label.VOICE.A001_0001, "A001_0001" } };
        private static void CollisionCheck()
        {
        }
        /// <summary>
        /// Throws KeyNotFoundException for a label with no entry.
        /// </summary>
        public static string GetFileName(Label.VOICE filelabel) { return filenameArray[filelabel]; }
        /// <summary>
        /// Reverse lookup scans every entry, so cost grows with table size; if several labels share
        /// a clip name, whichever entry enumerates first wins.
        /// </summary>
        public static Label.VOICE GetLabel(string str)
        {
            foreach (var kvp in filenameArray)
            {
                if (kvp.Value == str) {
                    return kvp.Key;
                }
            }
            return Label.VOICE.INVALID;
        }
    }
}
