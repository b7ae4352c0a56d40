/*
 * Holds a process-wide map from source strings to replacement strings, loaded from a JSON array of
 * src/dst pairs. It answers lookups against that map, including an event number found through the
 * last segment of a notice URL.
 */
using System;
using System.Collections.Generic;

using LitJson;

using UnityEngine;

namespace Academy
{
    public class EventsReplaceList
    {
        private static Dictionary<string, string> list = new Dictionary<string, string>();

        /// <returns>The file name.</returns>
        /// <param name="src">Source.</param>
        public static string GetFileName(string src)
        {
            // An unknown key gives an empty string, not null.
            if (list.ContainsKey(src))
            {
                return list[src];
            }

            return String.Empty;
        }
        /// <returns>The event number.</returns>
        /// <param name="notice_url">Notice_url.</param>
        public static int GetEventNumber(string notice_url)
        {
            // Drops any query part, so "…/notice/spring?id=3" becomes "…/notice/spring". Substring
            // then keeps the last segment with its leading slash, "/spring". A URL with no "/"
            // makes Substring(-1) throw.
            var n1 = notice_url.LastIndexOf("?");
            if (n1 > -1) // "?"が含まれていたら前まで
            {
                notice_url = notice_url.Substring(0, n1);
            }

            n1 = notice_url.LastIndexOf("/");
            var src = notice_url.Substring(n1);
            Debug.Log(src);

            var keys = new List<string>(list.Keys);

            // Only keys containing "information" are considered.
            var informations = keys.FindAll(p => p.Contains("information"));

            // A bare "/information" segment carries no event id, so the number of such keys is
            // returned instead.
            if(src == "/information")
            {
                Debug.LogWarning("cannot get events number in banner url!\n" + notice_url);
                return informations.Count;
            }

            if (informations != null)
            {
                foreach (var check_key in informations)
                {
                    int n;
                    // The first key containing the segment, in dictionary order, whose value
                    // parses as an integer supplies the number; with no match the result is 0.
                    if (check_key.Contains(src) && Int32.TryParse(list[check_key], out n))
                    {
                        return n;
                    }
                }
            }
            return 0;
        }
        /// <param name="json">Json.</param>
        public static void LoadReplaceList(string json)
        {
            // The map is cleared first, so a failed parse leaves it empty. A repeated src makes
            // Add throw an ArgumentException, which the catch does not handle.
            list.Clear();

            try
            {
                var word_bind_keys = JsonMapper.ToObject<WordBindKey[]>(json);
                if (word_bind_keys == null)
                {
                    return;
                }

                for (int n = 0; n < word_bind_keys.Length; n++)
                {
                    Debug.Log(word_bind_keys[n].src + "       " + word_bind_keys[n].dst);
                    list.Add(word_bind_keys[n].src, word_bind_keys[n].dst);
                }
            }
            catch (JsonException e)
            {
                Debug.LogException(e);
            }
        }
    }
    public class WordBindKey
    {
        public string src;
        public string dst;
    }
}
