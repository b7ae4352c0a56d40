/*
 * Holds a list of domains that SetDomain rebuilds from a fixed built-in set, followed by any extra
 * domains given as a JSON array of strings.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Academy
{
    public class WebViewExcludeDomains
    {
        private string[] internl_domains =
        {
            "cache.publisher-a.example",
            "support.jp.studio-b.example",
            "psg.bridge-c.example",
            "cache.bridge-c.example",
            "short-c.example",
            "publisher-a.example",
            "bridge-c.example",
            "sep.jp.studio-b.example",
            "www.jp.studio-b.example",
            "account.studio-b.example",
            "app-cache.publisher-a.example",
            "secure.studio-b.example",
            "close.secure.game-d.example",
            "close.plaza.game-d.example",
            "game-d.example",
            "plaza.game-d.example",
            "studio-b.example",
            "secure.game-d.example"
        };
        public List<string> domains = new List<string>();

        public void SetDomain(string domain_data)
        {
            // The list is cleared and refilled on every call, so extras from an earlier call are
            // dropped and built-ins always come first. Null or empty input leaves only the
            // built-ins.
            domains.Clear();
            domains.AddRange(internl_domains);
            if (string.IsNullOrEmpty(domain_data))
            {
                return;
            }
            try
            {
                // Input such as ["x.example","y.example"] appends both entries. Malformed JSON is
                // logged, and a null result returns early; either way only the built-ins remain.
                string[] additional_domain_list = LitJson.JsonMapper.ToObject<string[]>(domain_data);

                if(additional_domain_list == null)
                {
                    return;
                }

                for(int i = 0; i < additional_domain_list.Length; i++)
                {
                    domains.Add(additional_domain_list[i]);
                }
            }
            catch (JsonException json_exception)
            {
                Debug.LogException(json_exception);
            }
        }

    }
}
