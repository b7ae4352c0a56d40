using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Academy
{
    // 一旦Androidのみ！
    [Serializable]
    public class UnityLocalNotification
    {
        private const string PlayerPrefsKey = "LocalNotification";

        private class RequestCode
        {
            #region Const

            private const int kMajorArcanaRequestCodeMin = 1;

            private const int kMajorArcanaRequestCodeMax = 100;

            private const int kPPRecoveryRequestCode = 1000;

            #endregion  // Const

            #region Data

            public Dictionary<string, string> major_arcana_list_ = new Dictionary<string, string>();

            public long pp_recovery_time_ = 0;

            #endregion  // Data

            #region Method

            public int SetMajorArcanaRequestCode(long request_code_value)
            {
                int request_code = GetMajorArcanaRequestCode(request_code_value);
                if (request_code != 0)
                {
                    return request_code;
                }

                var request_code_list = major_arcana_list_.Select( a => int.Parse(a.Key)).OrderBy( a => a).ToList();

                request_code = kMajorArcanaRequestCodeMin;
                for (int i = 0; i < request_code_list.Count; ++i )
                {
                    if(request_code == request_code_list[i])
                    {
                        request_code += 1;
                    }
                    else
                    {
                        break;
                    }
                }

                if(request_code <= kMajorArcanaRequestCodeMax)
                {
                    major_arcana_list_.Add(request_code.ToString(), request_code_value.ToString());
                    return request_code;
                }
                return 0;
            }

            public int GetMajorArcanaRequestCode(long request_code_value)
            {
                string request_code_value_str = request_code_value.ToString();
                var request = major_arcana_list_.FirstOrDefault(a => a.Value == request_code_value_str);
                int output_value = 0;
                if(int.TryParse(request.Key, out output_value))
                {
                    return output_value;
                }
                return 0;
            }

            public void CancelMajorArcanaRequestCode(int request_code)
            {
                CancelMajorArcanaRequestCode(request_code.ToString());
            }

            public void CancelMajorArcanaRequestCode(string request_code)
            {
                if(major_arcana_list_.ContainsKey(request_code.ToString()))
                {
                    major_arcana_list_.Remove(request_code.ToString());
                }
            }

            public List<string> GetMajorArcanaPreTime(long time)
            {
                return major_arcana_list_.Where(a => long.Parse(a.Value) <= time).Select(a => a.Key).ToList();
            }   


            public static int GetPPRecoveryRequestCode()
            {
                return kPPRecoveryRequestCode;
            }
            #endregion // Method
        }


        [DllImport("__Internal")]
        private static extern void _set(string title, string message, long unixtime, int request_code);

        [DllImport("__Internal")]
        private static extern void _cancel(int request_code);

        private RequestCode request_code_ = new RequestCode();

        /// <summary>
        /// 初期化
        /// </summary>
        public void Init()
        {
            try
            {
                request_code_ = JsonMapper.ToObject<RequestCode>(PlayerPrefs.GetString(PlayerPrefsKey, string.Empty));
                if (request_code_ == null)
                {
                    request_code_ = new RequestCode();
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);

                request_code_ = new RequestCode();
            }

            List<string> pre_arcana_request_codes = request_code_.GetMajorArcanaPreTime(Academy.Common.TimeUtility.Now());
            if (pre_arcana_request_codes != null)
            {
                foreach (var request_code in pre_arcana_request_codes)
                {
                    request_code_.CancelMajorArcanaRequestCode(request_code);
                    cancel(request_code);
                }
                Save();
            }
            
            if(request_code_.pp_recovery_time_ != 0 && request_code_.pp_recovery_time_ <= Academy.Common.TimeUtility.Now())
            {
                cancelPPRecoveryTime();
            }
        }

        public void setMajorArcana(string message, long unixtime, long request_code_value)
        {
            int request_code = request_code_.GetMajorArcanaRequestCode(request_code_value);
            if(request_code == 0)
            {
                request_code = request_code_.SetMajorArcanaRequestCode(request_code_value);
                if(request_code == 0)
                {
                    Debug.LogError("ローカル通知の最大数を超えています.");
                    return;
                }
                Save();
            }
            set(message, unixtime, request_code);
        }

        public void cancelMajorArcana(long request_code_value)
        {
            int request_code = request_code_.GetMajorArcanaRequestCode(request_code_value);
            if (request_code != 0)
            {
                request_code_.CancelMajorArcanaRequestCode(request_code);
                cancel(request_code);
                Save();
            }
        }

        public bool isSetMajorArcana(long request_code_value)
        {
            return (0 != request_code_.GetMajorArcanaRequestCode(request_code_value));
        }

        /// <summary>
        /// 体力回復をセットします.
        /// </summary>
        public void setPPRecoveryTime(string message, long pp_recovery_time)
        {
            if (request_code_.pp_recovery_time_ != pp_recovery_time)
            {
                cancelPPRecoveryTime();

                request_code_.pp_recovery_time_ = pp_recovery_time;

                set(message, pp_recovery_time, RequestCode.GetPPRecoveryRequestCode());
                Save();
            }
        }

        public void cancelPPRecoveryTime()
        {
            if (request_code_.pp_recovery_time_ != 0)
            {
                request_code_.pp_recovery_time_ = 0;

                cancel(RequestCode.GetPPRecoveryRequestCode());
                Save();
            }
        }

        private void set(string message, long unixtime, int request_code)
        {
            string title = GameTextBank.GameTextList.GetTable("ClassRoom", "MAJOR_LOCAL_NOTIFICATION_00").text;
            set(title, message, unixtime, request_code);
        }

        private void set(string title, string message, long unixtime, int request_code)
        {
#if UNITY_ANDROID
            using (AndroidJavaObject aj  = new AndroidJavaObject("com.sytetor.localnotification.LocalNotification")) {
                aj.Call("setLocalNotification", title, message, unixtime * 1000, request_code);
            }
#endif
        }

        private void cancel(string request_code)
        {
            int request_code_value = 0;
            if(int.TryParse(request_code, out request_code_value))
            {
                cancel(request_code_value);
            }
        }

        private void cancel(int request_code)
        {
#if UNITY_ANDROID
            using (AndroidJavaObject aj  = new AndroidJavaObject("com.sytetor.localnotification.LocalNotification")) {
                aj.Call("cancelLocalNotification", request_code);
            }
#endif
        }

        private void Save()
        {
            PlayerPrefs.SetString(PlayerPrefsKey, JsonMapper.ToJson(request_code_));
            PlayerPrefs.Save();
        }
    }
}
