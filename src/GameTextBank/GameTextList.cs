/*
 * Groups TextTable entries from a JSON array by scene. Lookups then go by scene and tag. Load
 * replaces everything and lets parse errors reach the caller. GetTableList and GetTable throw for
 * an unknown scene. GetTable returns a blank-text placeholder for an unknown tag. GetText catches
 * failures and leaves out_text unchanged.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace GameTextBank
{
    public static class GameTextList
    {
        private static Dictionary<string, List<TextTable>> text_bank_ = new Dictionary<string, List<TextTable>>();
        public static Dictionary<string, List<TextTable>> text_bank
        {
            get { return text_bank_; }
        }

        public static void Load(string json)
        {
            // Cleared before parsing, so a parse error leaves the bank empty.
            text_bank_.Clear();

            TextTable[] tables = JsonMapper.ToObject <TextTable[]>(json);
            for (int i = 0; i < tables.Length; ++i)
            {
                // Entries keep their JSON order within each scene, so when a tag repeats, the
                // first entry wins on lookup.
                if (!text_bank_.ContainsKey(tables[i].scene))
                {
                    text_bank_.Add(tables[i].scene, new List<TextTable>());
                }
                text_bank_[tables[i].scene].Add(tables[i]);
            }
        }

        public static List<TextTable> GetTableList(string in_scene)
        {
            // The indexer throws KeyNotFoundException for a scene that was never loaded.
            return text_bank_[in_scene];
        }

        public static TextTable GetTable(string in_scene, string in_tag)
        {
            List<TextTable> table_list = GetTableList(in_scene);
            int index = table_list.FindIndex(p => p.tag == in_tag);
            // An unknown tag gives a new table with empty text, so callers can read text without a
            // null check.
            return (index < 0 ? new TextTable(in_scene, in_tag, string.Empty) : table_list[index]);
        }

        public static void GetText(string in_scene, string in_tag, ref string out_text)
        {
            try
            {
                TextTable result_list = text_bank_[in_scene].Find(delegate(TextTable obj)
                {
                    if (obj.tag == in_tag)
                    {
                        return true;
                    }
                    return false;
                });

                // A scene that exists but lacks the tag makes Find return the default struct, so
                // out_text becomes null. Only a missing scene reaches the catch.
                out_text = result_list.text;
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static string ItemName(int item_id)
        {
            // Pads the id to three digits: 7 becomes "ITEMTYPE_007", while 1234 stays
            // "ITEMTYPE_1234".
            TextTable result_list = GetTable("ItemType", string.Format("ITEMTYPE_{0:000}", item_id));

            return result_list.text;
        }
    }

    public struct TextTable
    {
        /// <summary>
        /// Chains to this() so the auto-property backing fields are set before the private setters
        /// run.
        /// </summary>
        public TextTable(string in_scene, string in_tag, string in_text)
            : this()
        {
            scene = in_scene;
            tag = in_tag;
            text = in_text;
        }

        public string scene { get; private set; }

        public string tag { get; private set; }

        public string text { get; private set; }
    }
}
