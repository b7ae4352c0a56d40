/*
 * Requests the my-room info endpoint and, when the reply code is 0, copies it into the shared
 * Academy.GameSystem.user state: backup flag, menu badges, statistics, weekly record, big arcana
 * status, special student, tarot battle values and items. It then stores the launcher info and
 * refreshes the launcher. The constructor sets the path and callbacks, and asks for presents only
 * in two scenes. Big arcana popup flags persist in an encrypted file: each reply loads the
 * previous MajorPopView, updates its flags from the reply's hp and writes it back.
 */
using UnityEngine;
using LitJson;
using Encryption;
using System.IO;
using Academy.UI;
using Academy;
using API;

namespace API
{
    /// <summary>
    /// ユーザー情報取得のAPIを実行する
    /// </summary>
    public class UserInfoAPI : APIBase<UserInfoAPI.PostParam, UserInfoDataList>
    {
		public class PostParam : BaseAPIRequest
		{
			public int isGetPresent;
		}
        public const string RequestPoint = "/myroom/info";

        public UserInfoAPI(MonoBehaviour in_mono)
            : base(in_mono)
        {
            this.SetAPIPath(RequestPoint);
            this.complete = OnComplete;
            this.error = OnError;

			// Only BattleSelect and MyRoom attach a PostParam with isGetPresent 1; any other scene
			// leaves the post param unset.
			switch(( (Academy.Common.SceneName) Academy.GameSystem.scene_manager.current_scene_id ) ) {
			case Academy.Common.SceneName.BattleSelect:
			case Academy.Common.SceneName.MyRoom:
				this.SetPostParam (new PostParam () { 
					isGetPresent = 1,
				});
				break;
			default:
				break;
			}
        }

		/// <summary>
		/// Calls the base AES helper with a null callback, so no extra JSON fields are added here,
		/// then returns the base form's bytes.
		/// </summary>
		protected override byte[] GetRequestData()
		{
			//  暗号化する
			AES (null);

			return form.data;
		}

        /// <summary>
        /// APIから結果が戻ってきたら行う処理
        /// </summary>
        /// <param name="in_response"></param>
        protected override void OnComplete(byte[] in_response)
        {
            bool f = true;

            base.OnComplete(in_response);

			// base.OnComplete fills data; any nonzero code returns here and leaves every user
			// field below at its previous value.
			if (data.code != 0)		return;

			// backupFlag becomes true only when the reply's flag equals true, and the backup
			// campaign status gets the negation, so a reply flag of true sets it false.
			Academy.GameSystem.user.parameter.backupFlag = data.backupFlag == f;
			Academy.Campaign.SetCampaignStatus (Academy.Campaign.CampaignType.backup, !Academy.GameSystem.user.parameter.backupFlag);

			//一旦メニューのステータス周辺はここで受け取ることにする
			Academy.GameSystem.user.user_info.battleBadge = this.data.battleBadge;
			Academy.GameSystem.user.user_info.friendBadge = this.data.friendBadge;
			Academy.GameSystem.user.user_info.storyBadge = this.data.storyBadge;
			Academy.GameSystem.user.user_info.newPredictionBadge = this.data.newPredictionBadge;
			Academy.GameSystem.user.user_info.answerWaitBadge = this.data.answerWaitBadge;
			Academy.GameSystem.user.user_info.presentBadge = this.data.presentBadge;
			Academy.GameSystem.user.user_info.classBadge = this.data.classBadge;
			Academy.GameSystem.user.user_info.bannerSec = this.data.bannerSec;
			Academy.GameSystem.user.user_info.BannerUrl = this.data.BannerUrl;
			Academy.GameSystem.user.user_info.loginCnt = this.data.loginCnt;
			Academy.GameSystem.user.user_info.totalPrediction = this.data.totalPrediction;
			Academy.GameSystem.user.user_info.hittimes = this.data.hittimes;
			Academy.GameSystem.user.user_info.hitrate = this.data.hitrate;
			Academy.GameSystem.user.user_info.successtimes = this.data.successtimes;
			Academy.GameSystem.user.user_info.totalBattle = this.data.totalBattle;
			Academy.GameSystem.user.user_info.arcanaCaptureCnt = this.data.arcanaCaptureCnt;
			Academy.GameSystem.user.user_info.subdualtimes = this.data.subdualtimes;
			Academy.GameSystem.user.user_info.mutantsubdualtimes = this.data.mutantsubdualtimes;
			Academy.GameSystem.user.user_info.friendsubdualtimes = this.data.friendsubdualtimes;
			Academy.GameSystem.user.user_info.classMaxRanking = this.data.classMaxRanking;
			Academy.GameSystem.user.user_info.maxRanking = this.data.maxRanking;
			Academy.GameSystem.user.user_info.rareGachaCnt = this.data.rareGachaCnt;
			Academy.GameSystem.user.user_info.bestHitMagnification = this.data.bestHitMagnification;
			Academy.GameSystem.user.user_info.bestRecordRanking = this.data.bestRecordRanking;
			Academy.GameSystem.user.user_info.privatePoint = this.data.privatePoint;
			Academy.GameSystem.user.user_info.privateRanking = this.data.privateRanking;
			Academy.GameSystem.user.user_info.classPoint = this.data.classPoint;
			Academy.GameSystem.user.user_info.classRanking = this.data.classRanking;
			Academy.GameSystem.user.user_info.successHitRate = this.data.successHitRate;
			Academy.GameSystem.user.user_info.currentEvents = this.data.currentEvents;
			Academy.GameSystem.user.user_info.politics = this.data.politics;
			Academy.GameSystem.user.user_info.gourmet = this.data.gourmet;
			Academy.GameSystem.user.user_info.hobby = this.data.hobby;
			Academy.GameSystem.user.user_info.non = this.data.non;
			Academy.GameSystem.user.user_info.sport = this.data.sport;
			Academy.GameSystem.user.user_info.Entertainment = this.data.Entertainment;
			Academy.GameSystem.user.user_info.anime = this.data.anime;

			// A null weekly_info keeps the stored weekly values, since fields are copied only when
			// the object is present.
			if ( data.weekly_info != null ) {
				Academy.GameSystem.user.user_info.weekly_info.endDate = this.data.weekly_info.endDate;
				Academy.GameSystem.user.user_info.weekly_info.hitrate = this.data.weekly_info.hitrate;
				Academy.GameSystem.user.user_info.weekly_info.nowRecord = this.data.weekly_info.nowRecord;
				Academy.GameSystem.user.user_info.weekly_info.startDate = this.data.weekly_info.startDate;
				Academy.GameSystem.user.user_info.weekly_info.successtimes = this.data.weekly_info.successtimes;
			}
			Academy.GameSystem.user.user_info.bigArcanaFound = this.data.bigArcanaFound;
			// Three cases: no big arcana clears the name, sets hp to -1 and id and end time to 0;
			// hp exactly 0 clears the name and end time but still copies hp and id; any other hp,
			// negative included, sets bigArcana to a non-null string and copies the end time.
			if (data.bigArcana == null) {
				Academy.GameSystem.user.user_info.bigArcana = null;
				Academy.GameSystem.user.user_info.bigArcanaHp = -1;
				Academy.GameSystem.user.user_info.bigArcanaId = 0;
				Academy.GameSystem.user.user_info.appearTimeEndUNIXTime = 0;
			} else {
				if (data.bigArcana.hp == 0) {
					Academy.GameSystem.user.user_info.bigArcana = null;
					Academy.GameSystem.user.user_info.appearTimeEndUNIXTime = 0;
				} else {
                    Academy.GameSystem.user.user_info.bigArcana = "name";
                    Academy.GameSystem.user.user_info.appearTimeEndUNIXTime = this.data.bigArcana.appearTimeEndUNIXTime;
				}

				Academy.GameSystem.user.user_info.bigArcanaHp = this.data.bigArcana.hp;
				Academy.GameSystem.user.user_info.bigArcanaId = this.data.bigArcana.id;
			}
			// Runs for every successful reply, also when bigArcana is null; in that case the popup
			// file is loaded but not rewritten.
			SaveMajorArcanaPop( data.bigArcana );
			Academy.GameSystem.user.user_info.information = this.data.information;
            Academy.GameSystem.user.user_info.spStudent = this.data.specialStudents;
            Academy.GameSystem.user.user_info.is_spStudent = false;
            // is_spStudent is reset to false first, so only flag value 1 sets it and any other
            // value clears an earlier true.
            if( data.specialStudents.flag == 1 ) {
                Academy.GameSystem.user.user_info.is_spStudent = true;
            }

			SetUserInformation( data.user_info );

			// 追加情報
			Academy.AppGameData.temporary.launcher_info_ = data.add_launcher;

			// ランチャー更新
			Academy.GameSystem.launcher.SetUpdataUserInfo( this );
			Academy.GameSystem.launcher.UpdateLauncherInformation( );
			GPGSPerformanceCheck.GPGSPerformanceClearCheck (GooglePlayServiceModule.AchievementStatus.Open);

        }
		/// <summary>
		/// Copies the tarot battle values and the held items of a reply's user_info.
		/// </summary>
		public static void SetUserInformation( UserInformation in_user_info )
		{
			// A null in_user_info leaves all tarot values and items unchanged; a null myItemList
			// leaves only the items unchanged.
			if( in_user_info != null ) {
				Academy.GameSystem.user.user_info.tarot_battle_free = in_user_info.tarot_battle_free_privilege;
				Academy.GameSystem.user.user_info.tarot_battle_use_amethyst = in_user_info.tarot_battle_use_amethyst;
				Academy.GameSystem.user.user_info.tarot_battle_max_stage_id = in_user_info.tarot_battle_max_stage_id;

				// アイテム更新
				if( in_user_info.myItemList != null ) {
					Academy.GameSystem.user.item_data.SetItem( in_user_info.myItemList );
				}
			}
		}
		/// <summary>
		/// 当たりセーブの保存
		/// </summary>
		/// <param name="data"></param>
		void SaveMajorArcanaPop( UserInfoDataList.BigArcanaData data )
		{
			// Starts from the stored view, or from a new one with every field 0 when Load yields
			// no data.
			MajorPopView major_pop_view = LoadMajorArcanaPop( );
			if (major_pop_view == null) {
				major_pop_view = new MajorPopView ();
			}

			// Null data returns before saving, so the file keeps its earlier contents.
			if( data == null )		return;

			// 出現中は出しきる
			if( data.hp > 0 ) {
				// A living arcana resets both flags to 0 and records its hp. Example: hp 500 gives
				// {0, 0, 500}; a later reply with hp 0 then sets both flags to 1 and keeps
				// arcana_hp_ at 500.
				major_pop_view.active_pop_ = 0;
				major_pop_view.jack_active_pop_ = 0;
				major_pop_view.arcana_hp_ = data.hp;
			} else if( data.hp <= 0 ) {
				// Each flag turns to 1 only when it is 0 and a positive hp was recorded;
				// arcana_hp_ is not cleared here, so further hp 0 replies leave the flags at 1
				// until a living arcana resets them.
				if( major_pop_view.active_pop_ == 0 ) {
					if( major_pop_view.arcana_hp_ > 0 ) {
						major_pop_view.active_pop_ = 1;
					}
				}
				if( major_pop_view.jack_active_pop_ == 0 ) {
					if( major_pop_view.arcana_hp_ > 0 ) {
						major_pop_view.jack_active_pop_ = 1;
					}
				}
			}

			string file_name = "MajorPop";
			string path = CRI.BindModule.installTargetPath;
			// 保存先フォルダが無ければ作る
			if (System.IO.Directory.Exists (path) == false) {
				System.IO.Directory.CreateDirectory (path);
			}

			// 暗号化するためのAESキーを取り出す
			using (Encryption.SecureFile memory_archive = new Encryption.SecureFile ()) {
				//文字列暗号
				string firstKeyStr = Academy.GameConfig.ResourceKey.Substring (0, 16);			//前半を摘出
				string secondKeyStr = Academy.GameConfig.ResourceKey.Substring (16, 16);	//後半を摘出

				// The first 16 and the next 16 characters of GameConfig.ResourceKey form the two
				// key parts, so the key needs at least 32 characters or Substring throws;
				// LoadSaveData splits it the same way.
				Encryption.AES cryptCode = new Encryption.AES ();
				cryptCode.SetAesKey (firstKeyStr, secondKeyStr);

				// 暗号化して保存する
				memory_archive.SetJson (major_pop_view);
				memory_archive.Save (path + "/" + file_name, cryptCode, false);
			}
		}
		/// <summary>
		/// 保存ファイル
		/// </summary>
		MajorPopView LoadMajorArcanaPop()
		{
			string file_name = "MajorPop";
			string file_path = CRI.BindModule.installTargetPath;

			return LoadSaveData( file_name, file_path );
		}
		/// <summary>
		/// Decrypts file_path/file_name with the same split key as SaveMajorArcanaPop; if Load
		/// leaves backup_data null it returns null, otherwise it parses the loaded JSON into a
		/// MajorPopView.
		/// </summary>
		MajorPopView LoadSaveData( string file_name, string file_path )
		{
			using (Encryption.SecureFile decompressed_file = new Encryption.SecureFile ()) {
				// 暗号化するためのAESキーを取り出す
				//文字列暗号
				string firstKeyStr = Academy.GameConfig.ResourceKey.Substring (0, 16);			//前半を摘出
				string secondKeyStr = Academy.GameConfig.ResourceKey.Substring (16, 16);	//後半を摘出

				Encryption.AES cryptCode = new Encryption.AES ();
				cryptCode.SetAesKey (firstKeyStr, secondKeyStr);

				byte[] backup_data;
				decompressed_file.Load ( file_path + "/" + file_name, cryptCode, out backup_data );
				if( backup_data == null )		return null;

				return decompressed_file.GetJson<MajorPopView>( );
			}
		}


		protected override void OnError(ErrorData in_error_data)
        {
            base.OnError(in_error_data);

        }
    }


	/// <summary>
	/// 大アルカナの当たりセーブ用
	/// </summary>
	public class MajorPopView {
		//大アルカナ登場時ダイアログPOP阻止フラグ・・・0:要用	1:ポップ済み
		public int active_pop_;

		//ジャックの誕生日特別演出POP阻止フラグ・・・0:要	1:ポップ済み
		public int jack_active_pop_;
		// そのときのHp
		public int arcana_hp_;
	}
}
