/*
 * Shows one class-room schedule entry and drives its bell button for a local notification.
 * SetScheduleData stores the entry, wires the bell click handler and picks which time to print and
 * which status sprite or label to show. The stored schedule_data_ is shared with the click handler
 * and with Update. The click handler uses its blurTime to register or cancel the notification.
 * Update hides the bell once the notification time has passed. SetActiveSchedule separately swaps
 * the whole row for its empty placeholder.
 */
using System.Collections.Generic;
using System;
using Academy.Common;
using UnityEngine;

namespace Academy.ClassRoom {
    /// <summary>
    /// スケジュールデータを保持するモジュール
    /// </summary>
    public class ScheduleItem : MonoBehaviour {
        /// <summary>ぼかし表示される前</summary>
        private const long kPreBlurTime = 240L;

        [SerializeField]
        private GameObject root_object_ = null;

        [SerializeField]
        private GameObject none_object_ = null;

        [SerializeField]
        private GameObject about_object_ = null;

        [SerializeField]
        private List<UILabel> label_list_ = new List<UILabel> ();

        [SerializeField]
        private UILabel month_label_ = null;

        [SerializeField]
        private UILabel day_label_ = null;

        [SerializeField]
        private UILabel week_label_ = null;

        [SerializeField]
        private UILabel time_label_ = null;

        [SerializeField]
        private UILabel minute_label_ = null;

        [SerializeField]
        private UILabel status_label_ = null;

        [SerializeField]
        private UISprite status_sprite_ = null;

        [SerializeField]
        private BellButton bell_button_ = null;

        [SerializeField]
        private API.ClassRoomInformationData.SchedulesData schedule_data_ = null;

        #region call from system
        /// <summary>
        /// 個別に手動でアクティブ状態を変更する
        /// </summary>
        /// <param name="in_active">If set to <c>true</c> in_active.</param>
        public void SetActiveSchedule( bool in_active ) {
            // The two objects are toggled as a pair, so exactly one of the filled row and the
            // empty placeholder is visible.
            if ( in_active ) {
                root_object_.SetActive( true );
                none_object_.SetActive( false );
            } else {
                root_object_.SetActive( false );
                none_object_.SetActive( true );
            }
        }

        /// <summary>
        /// ベルボタンのレイヤーを直す
        /// </summary>
        public void ResetLayer() {
            bell_button_.ResetLayer();
        }

        /// <summary>
        /// ベルボタンのレイヤーを戻す
        /// </summary>
        public void OutLayer() {
            bell_button_.OutLayer();
        }

        /// <summary>
        /// データをセット、表示変更は行わない
        /// </summary>
        /// <param name="in_schedule_data">In schedule data.</param>
        public void SetScheduleData( API.ClassRoomInformationData.SchedulesData in_schedule_data ) {
            // Stored first because OffBellButton returns early while this is null, and the click
            // handler and Update read blurTime from it.
            schedule_data_ = in_schedule_data;
            bell_button_.SetOnClickDelegate( OnClickBellButton );

            // 振り分けして表示情報を決める
            if ( in_schedule_data.foundUserId == -1 ) {
                if ( in_schedule_data.endTime <= in_schedule_data.nowTime ) {
                    // Already ended: the start time is printed, the status sprite replaces the
                    // label and the bell is hidden.
                    ConvertUnixTime( in_schedule_data.startTime );

                    about_object_.SetActive( false );
                    status_sprite_.gameObject.SetActive( true );
                    status_label_.gameObject.SetActive( false );
                    status_sprite_.spriteName = "classroom_snbjugationover";

                    OffBellButton();
                } else {
                    // Still open: the printed date and time come from blurTime instead of
                    // startTime.
                    ConvertUnixTime( in_schedule_data.blurTime );

                    about_object_.SetActive( true );
                    status_sprite_.gameObject.SetActive( false );
                    status_label_.gameObject.SetActive( true );
                    bell_button_.gameObject.SetActive( true );

                    // While the notice time is still ahead, the bell state is restored from
                    // whether a notification is already registered for this blurTime. Otherwise
                    // the bell is hidden.
                    if( CheckLocalNotificationTime( in_schedule_data.blurTime ) ){
                        if( GameSystem.local_notification.isSetMajorArcana( in_schedule_data.blurTime ) ){
                            bell_button_.on_flag = true;
                        }else{
                            bell_button_.on_flag = false;
                        }
                    }else{
                        OffBellButton();
                    }
                }
            } else {
                ConvertUnixTime( in_schedule_data.startTime );

                about_object_.SetActive( false );
                status_sprite_.gameObject.SetActive( true );
                status_label_.gameObject.SetActive( false );
                // Default sprite, overwritten below. koUserId is checked before the end time, so a
                // set koUserId wins even after the end.
                status_sprite_.spriteName = "classroom_invation";

                // 挑戦に成功した場合
                if ( in_schedule_data.koUserId != -1 ) {

                    status_sprite_.spriteName = "classroom_snbjugationsuccess";
                } else if ( in_schedule_data.endTime <= in_schedule_data.nowTime ) {

                    status_sprite_.spriteName = "classroom_snbjugationover";
                }

                bell_button_.gameObject.SetActive( false );
            }

            // Resizes the sprite to the size of whichever sprite name was chosen above.
            status_sprite_.MakePixelPerfect();
        }

        public void SetLabelColor( Color in_color ) {
            foreach ( var label in label_list_ ) {
                label.color = in_color;
            }
        }
        #endregion

        #region call from inside
        /// <summary>
        /// UnixTimeを時分秒に分ける
        /// </summary>
        /// <param name="in_unix_time">In unix time.</param>
        private void ConvertUnixTime( long in_unix_time ) {

            // Times are seconds since the Unix epoch, shown in the device's local time zone.
            DateTime datetime = TimeUtility.UNIX_EPOCH.AddSeconds( in_unix_time ).ToLocalTime();

            month_label_.text = datetime.Month.ToString();
            day_label_.text = datetime.Day.ToString();
            week_label_.text = "(" + TimeUtility.GetWeekToString( datetime.DayOfWeek ) + ")";
            time_label_.text = datetime.Hour.ToString();
            // Only minutes are zero-padded: 9:05 prints hour "9" and minute "05".
            minute_label_.text = datetime.Minute.ToString( "D2" );
        }
        #endregion

        public void OnDestroy() {
            root_object_ = null;
            none_object_ = null;
            about_object_ = null;
            month_label_ = null;
            day_label_ = null;
            week_label_ = null;
            time_label_ = null;
            minute_label_ = null;
            status_label_ = null;
            status_sprite_ = null;
            // The list may be null if OnDestroy runs more than once.
            if ( label_list_ != null ) {
                label_list_.Clear();
            }
            label_list_ = null;
        }

        #region local notification
        /// <summary>
        /// Both paths key the notification by blurTime, so cancel removes what set registered. The
        /// notice fires 240 seconds before blurTime.
        /// </summary>
        private void OnClickBellButton( bool flag ) {
            if( flag ){
                string message = CreateLocalNotificationMessage( schedule_data_.blurTime );
                GameSystem.local_notification.setMajorArcana( message, GetLocalNotificationTime( schedule_data_.blurTime ), schedule_data_.blurTime );
            }else{
                GameSystem.local_notification.cancelMajorArcana( schedule_data_.blurTime );
            }
        }

        private void OffBellButton() {
            // Before SetScheduleData has run, the bell is left untouched.
            if( schedule_data_ == null ){
                return;
            }
            bell_button_.gameObject.SetActive( false );
        }

        private long GetLocalNotificationTime( long blurTime ) {
            return blurTime - kPreBlurTime;
        }

        private bool CheckLocalNotificationTime( long blurTime ) {
            // Strict comparison: at exactly blurTime minus 240 seconds this is already false.
            return TimeUtility.Now() < GetLocalNotificationTime( blurTime );
        }

        private string CreateLocalNotificationMessage( long blurTime ) {
            // A null text from the table becomes an empty message.
            string message = GameTextBank.GameTextList.GetTable( "ClassRoom", "MAJOR_LOCAL_NOTIFICATION_01" ).text;
            if( message == null ) {
                message = string.Empty;
            }
            return message;
        }

        void Update(){
            // Checked every frame while data is set and the bell is visible. Once hidden, the bell
            // stays hidden until SetScheduleData runs again.
            if( schedule_data_ == null || !bell_button_.gameObject.activeSelf ){ return; }

            // Hides the bell as soon as the notification time passes while the row is on screen.
            if( !CheckLocalNotificationTime( schedule_data_.blurTime ) ){
                OffBellButton();
            }
        }
        #endregion
    }
}
