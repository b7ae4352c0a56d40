/*
 * Keeps per-event progress for special events and saves it through the ResumeBase file named
 * "event_data". For each event number it stores a print date string, a story-read flag and a
 * reward-taken flag. Callers reach the single instance through Instance, which constructs and
 * loads it on first use, and then call SetupCurrentEventData to find or create the entry for an
 * event. The Check, Set and Is methods look an entry up by event number and do nothing, or return
 * false, when there is none. Day logic compares the stored date string with DateTime.Today, and
 * the Set methods only change memory until Save is next called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Academy.Arcana;
using Academy.Battle;
using Academy.Common.ExternalData;

namespace Academy.SpecialEvent
{
    [Serializable]
    public class Data : ParamBase
    {
        /// <summary>
        /// Entries are matched by eventNumber with List.Find, so when numbers are duplicated only
        /// the first matching entry is read or changed.
        /// </summary>
        public List<SpecialEventPrintData> eventData = new List<SpecialEventPrintData>();
    }

    [Serializable]
    public class SpecialEventPrintData
    {
        public int eventNumber;
        /// <summary>
        /// The value is stored as "yyyy-MM-dd" and parsed with that exact format, so a string in
        /// any other form makes the date checks throw FormatException.
        /// </summary>
        public string againSpecialPrintDate = "2016-02-15";
        public bool readEventStory;
        public bool gotTodayEventReward;
    }

    /// <summary>
    /// スペシャルイベント用ファイル.
    /// </summary>
    [Serializable]
    public class SpecialEventExternalData : ResumeBase<Data>
    {
        ///////////////////////////////////////////////////////////////

        const string date_format_ = "yyyy-MM-dd";

        [UnityEngine.SerializeField]
        Data data_;
        [UnityEngine.SerializeField]
        SpecialEventPrintData current_event_data_;

        /// <summary>
        /// 現在のイベント用データ.
        /// </summary>
        public SpecialEventPrintData current_event_data { get { return current_event_data_; } }

        public void SetupCurrentEventData(int event_number)
        {
            // A new entry is written to disk at once, so an event that has been seen keeps its
            // entry across restarts even if nothing else is set.
            var tmp = data_.eventData.Find(p => p.eventNumber == event_number);
            if (tmp == null)
            {
                tmp = new SpecialEventPrintData();
                tmp.eventNumber = event_number;
                data_.eventData.Add(tmp);

                Save();
            }
            current_event_data_ = tmp;
        }

        ///////////////////////////////////////////////////////////////

        static SpecialEventExternalData instance_;

        //////////////////////////////////////////////////////////////

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        SpecialEventExternalData() : base("event_data")
        {
            data_ = new Data();
            current_event_data_ = null;

            return;
        }

        /// <summary>
        /// セーブ.
        /// </summary>
        /// <returns>成功した場合trueが返却される.</returns>
        public bool Save()
        {
            return this.Save(data_);
        }

        /// <summary>
        /// ロード.
        /// </summary>
        /// <returns>成功した場合trueが返却される.</returns>
        public bool Load()
        {
            // This is the old file location under the install path. When it differs from the
            // save-data path, any file left there is deleted before loading from the new place.
            var save = Path.Combine(CRI.BindModule.installTargetPath, this.filename);
            // 新しい保存先パスを取得
            var saveDataPath = Path.Combine(CRI.BindModule.saveDataTargetPath, this.filename);
            if (saveDataPath != save)
            {
                if (File.Exists(save))
                {
                    File.Delete(save);
                }
            }

            var ret = this.Load(ref data_);
            // A failed or empty load leaves data_ null. Replacing it with empty Data and saving
            // keeps every later Find call from dereferencing null.
            if (data_ == null)
            {
                data_ = new Data();
                this.Save();
            }
            return ret;
        }

        /// @copydoc Save::IsLoadable()
        protected override bool IsLoadable(Data out_data)
        {
            // Loaded data is accepted only if the base class's user ID check passes.
            return IsLoadableUserID(out_data);
        }

        public void CheckSpecialPrintParam(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);
            // Example: a stored day before today makes IsChangeDate true, so the reward flag is
            // cleared and saved; a stored day equal to today leaves the flag as it is. The reset
            // follows the print date, not the time the reward was taken.
            if (find_event != null && IsChangeDate(find_event.againSpecialPrintDate))
            {
                find_event.gotTodayEventReward = false;
                Save();
            }
        }

        public void SetFlagSpecialPrint(int event_number)
        {
            // Records today as the print date. The entry must already exist, so
            // SetupCurrentEventData has to run first for this event.
            var today = DateTime.Today.ToString(date_format_);
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                find_event.againSpecialPrintDate = today;
            }
        }

        public void SetFlagTodayEventReward(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                find_event.gotTodayEventReward = true;
            }
        }

        public void SetReadEventStory(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                find_event.readEventStory = true;
            }
        }

        public bool IsGotTodaySpecialPrint(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                return IsEqualDate(find_event.againSpecialPrintDate);
            }

            return false;
        }

        public bool IsGotTodayEventReward(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                return find_event.gotTodayEventReward;
            }

            return false;
        }

        public bool HasTodaySpecialPrint(int event_number)
        {
            // Returns true only when the print date is today and the reward flag is still false,
            // meaning a print was given today but its reward has not been taken.
            if (!IsGotTodaySpecialPrint(event_number)) return false;
            if (IsGotTodayEventReward(event_number)) return false;
            return true;
        }

        public bool IsReadEventStory(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                return find_event.readEventStory;
            }

            return false;
        }

        public bool IsEqualDate(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                return IsEqualDate(find_event.againSpecialPrintDate);
            }

            return false;
        }

        bool IsEqualDate(string date_string)
        {
            var tmp_nowDt = DateTime.Today;
            // Both sides are compared by calendar day only, with the time part dropped.
            var tmp_cmpDt = DateTime.ParseExact(date_string, date_format_, System.Globalization.CultureInfo.InvariantCulture);

            return tmp_nowDt.Date == tmp_cmpDt.Date;
        }

        public bool IsChangeDate(int event_number)
        {
            var find_event = data_.eventData.Find(p => p.eventNumber == event_number);

            if (find_event != null)
            {
                return IsChangeDate(find_event.againSpecialPrintDate);
            }

            return false;
        }

        bool IsChangeDate(string date_string)
        {
            var tmp_nowDt = DateTime.Today;
            var tmp_cmpDt = DateTime.ParseExact(date_string, date_format_, System.Globalization.CultureInfo.InvariantCulture);

            // The comparison is strict: a today equal to the stored day returns false, and any
            // later day returns true.
            return tmp_nowDt.Date > tmp_cmpDt.Date;
        }

        /// <summary>
        /// イベント用データインスタンス.
        /// </summary>
        public static SpecialEventExternalData Instance
        {
            get
            {
                // The instance is created lazily without locking, and the first access pays for
                // the load.
                if (instance_ == null)
                {
                    instance_ = new SpecialEventExternalData();
                    instance_.Load();
                }
                return instance_;
            }
        }
    }
}
