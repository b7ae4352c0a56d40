/*
 * Parses a JSON array of TexBindKey into a static map from tag name to file name. Each load
 * replaces the map, and GetFileName returns an empty string for tags it does not know.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace Academy
{
    public class TextureList
    {

        private static Dictionary<string, string> list = new Dictionary<string, string>();

        public static string GetFileName(string key)
        {
            if(list.ContainsKey(key))
            {
                return list[key];
            }
            return string.Empty;
        }

        public static void LoadTexList(string json)
        {

            // Cleared before parsing, so a failed parse leaves the map empty.
            list.Clear();

            try
            {
                TexBindKey[] keys = JsonMapper.ToObject<TexBindKey[]>(json);
                if (keys == null)
                {
                    return;
                }
                Debug.Log(keys.Length);

                for (int i = 0; i < keys.Length; ++i)
                {
                    Debug.Log(keys[i].tag_name + "       " + keys[i].file_name);
                    // A duplicate tag makes Add throw ArgumentException, which the JsonException
                    // handler does not catch. The entries added before it remain.
                    list.Add(keys[i].tag_name, keys[i].file_name);
                }
            }
            catch(JsonException e)
            {
                Debug.LogException(e);
            }
        }
    }

    public class TexBindKey
    {
        public string tag_name;
        public string file_name;
    }
}
