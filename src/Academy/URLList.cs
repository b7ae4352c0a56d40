/*
 * Loads a static map of URL entries from a JSON array; GetUrl looks them up by key. Each URL holds
 * a release address and type and a review address and type. GetURL and GetViewType choose between
 * them by the connected server. GetFormat fills the address with the caller's arguments, or with
 * four default values when none are given.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Academy
{
    /// <summary>
    /// URLのリスト
    /// </summary>
    public class URLList
    {
        private static Dictionary<string, URL> list = new Dictionary<string, URL>();

        public static URL GetUrl(string key)
        {
            if (list.ContainsKey(key))
            {
                return list[key];
            }
            // A missing key still returns an object. Its fields are null, so GetURL on it falls
            // into GetFormat's catch and returns null.
            Debug.LogErrorFormat("Is not found key of \"{0}\" in URLList", key);
            return new URL();
        }

        public static void LoadURLList(string json)
        {
            // Cleared before parsing, so a failed parse leaves the list empty.
            list.Clear();

            try
            {
                URL[] url_list = JsonMapper.ToObject<URL[]>(json);
                if (url_list == null)
                {
                    return;
                }
                Debug.Log(url_list.Length);

                for (int i = 0; i < url_list.Length; ++i)
                {
                    // Keys must be unique: a duplicate makes Add throw ArgumentException, which
                    // the JsonException handler does not catch.
                    list.Add(url_list[i].key, url_list[i]);
                }
            }
            catch (JsonException e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// 一般的なデータ格納構造体
    /// </summary>
    public class URL
    {
        public enum ViewType
        {
            Webview	= 0,
            Browser = 1,
        }

        /// <summary>キー。グループ名＋文字列</summary>
        public string key;

        /// <summary>URL</summary>
        public string url;

        /// <summary>レビューのURL</summary>
        public string url_review;

        /// <summary>表示タイプ</summary>
        public URL.ViewType type;

        /// <summary>表示タイプ</summary>
        public URL.ViewType type_review;

        public string GetURL(params object[] args)
        {
            // On the release server url and type are used; on any other, url_review and type_review.
            if (GameConfig.ConnectReleaseServer == ConnectServer.Rel)
            {
                return GetFormat(url, args);
            }
            else
            {
                return GetFormat(url_review, args);
            }
        }

        /// <summary>
        /// Uses the same server test as GetURL, so an address and its view type always come from
        /// the same pair.
        /// </summary>
        public URL.ViewType GetViewType()
        {
            if (GameConfig.ConnectReleaseServer == ConnectServer.Rel)
            {
                return type;
            }
            else
            {
                return type_review;
            }
        }

        /// <summary>
        /// 編集語のフォーマットされた文字列を取得する
        /// </summary>
        /// 
        /// <remarks>
        /// index0	server_version	string	必須	サーバーバージョンに紐づく string　（ゲーム内ヘルプでは webview 上で情報を表示します）
        /// index1	framework_version	int	必須	80（設定しておいてください）　（ゲーム内ヘルプでは webview 上で情報を表示します）
        /// index2	device_id	string	必須	UUID
        /// index3	device_type	int	必須	iOSが「1」、Androidが「2」を入れ込む予定
        /// </remarks>
        private string GetFormat(string format, params object[] args)
        {
            var arg_list = new List<object>();
            // Any given arguments replace all four defaults. Passing only one leaves indexes 1 to
            // 3 unfilled.
            if(args.Length > 0)
            {
                arg_list.AddRange(args);
            }
            else
            {
                arg_list.Add(string.Empty);            // サーバーバージョンに紐づく string
                arg_list.Add(80);                    // 80（設定しておいてください）
                arg_list.Add(GameConfig.UUID);         // UUID
                arg_list.Add(2);                        // iOSが「1」、Androidが「2」を入れ込む予定
            }

            string output;

            try{
                // With the defaults, a format "p={1}&d={3}" becomes "p=80&d=2".
                output = string.Format(format, arg_list.ToArray());
            }
            catch(Exception e)
            {
                Debug.LogWarning(e.Message);
                output = format;
            }

            return output;
        }
    }
}
