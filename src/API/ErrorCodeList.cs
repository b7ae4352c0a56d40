/*
 * Maps server error codes to client behaviour through named integer constants, a static table of
 * codes to skip and how, and a list of codes that count as returning to the title.
 * ErrorCodeMessage loads message templates from ErrorText once and formats them with the code.
 * ErrorCodePopup builds on it to show either an immediate popup or, for the generic and boot
 * errors, one delayed by a coroutine. A few codes first clear every popup and route the close
 * button to ErrorTitleBack or ErrorStoreBack, while maintenance skips the popup and goes straight
 * to the title. All state is static and shared across callers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy;

namespace API { 
/// <summary>
/// Every member shown is static, so callers reach them through the type name and never need a
/// component instance.
/// </summary>
public class ErrorCodeList : MonoBehaviour {
		public  const int codeMaintenance = -3;		//メンテナンス
		public  const int codeErrorBoot = -2;		//ブート関連のエラー
		public  const int codeError = -1;			//予期せぬエラー
		/// <summary>
		/// Each constant's value equals the number in its name; ErrorCodePopup switches on some of
		/// them and IsTitleBackError matches against others.
		/// </summary>
		public  const int code0 = 0;
		public  const int code100 = 100;
		public  const int code101 = 101;
		public  const int code102 = 102;
		public  const int code1000 = 1000;
		public  const int code1001 = 1001;
		public  const int code1002 = 1002;
		public  const int code1003 = 1003;
		public  const int code10000 = 10000;
		public  const int code10001 = 10001;
		public  const int code10002 = 10002;
		public  const int code10003 = 10003;
		public  const int code10004 = 10004;
		public  const int code10005 = 10005;
		public  const int code10006 = 10006;
		public  const int code11001 = 11001;
		public  const int code19001 = 19001;
		public  const int code20000 = 20000;
		public  const int code20001 = 20001;
		public  const int code20002 = 20002;
		public  const int code20003 = 20003;
		public  const int code20004 = 20004;
		public  const int code20005 = 20005;
		public  const int code20006 = 20006;
		public  const int code20007 = 20007;
		public  const int code20008 = 20008;
		public  const int code20009 = 20009;
		public  const int code20010 = 20010;
		public  const int code20011 = 20011;
		public  const int code20012 = 20012;
		public  const int code20013 = 20013;
		public  const int code20014 = 20014;
		public  const int code20015 = 20015;
		public  const int code20016 = 20016;
		public  const int code20017 = 20017;
		public  const int code20018 = 20018;
		public  const int code20019 = 20019;
		public  const int code20020 = 20020;
		public  const int code20021 = 20021;
		public  const int code20022 = 20022;
		public  const int code20023 = 20023;
		public  const int code20024 = 20024;
		public  const int code20025 = 20025;
		public  const int code20026 = 20026;
		public  const int code20027 = 20027;
		public  const int code20028 = 20028;
		public  const int code20029 = 20029;
		public  const int code20030 = 20030;
		public  const int code20031 = 20031;
		public  const int code20032 = 20032;
		public  const int code20033 = 20033;
		public  const int code20034 = 20034;
		public  const int code20035 = 20035;
		public  const int code20036 = 20036;
		public  const int code20037 = 20037;
		public  const int code20038 = 20038;
		public  const int code20039 = 20039;
		public  const int code20040 = 20040;
		public  const int code20041 = 20041;
		public  const int code20042 = 20042;
		public  const int code20043 = 20043;
		public  const int code20044 = 20044;
		public  const int code20045 = 20045;
		public  const int code20046 = 20046;
		public  const int code20047 = 20047;
		public  const int code20048 = 20048;
		public  const int code20049 = 20049;
		public  const int code20050 = 20050;
		public  const int code20051 = 20051;
		public  const int code20052 = 20052;
		public  const int code20053 = 20053;
		public  const int code20054 = 20054;
		public  const int code20055 = 20055;
		public  const int code20056 = 20056;
		public  const int code20057 = 20057;
		public  const int code20058 = 20058;
		public  const int code20059 = 20059;
		public  const int code20060 = 20060;
		public  const int code20061 = 20061;
		public  const int code20062 = 20062;
		public  const int code20063 = 20063;
		public  const int code20064 = 20064;
		public  const int code20065 = 20065;
		public  const int code20066 = 20066;
		public  const int code20067 = 20067;
		public  const int code20068 = 20068;
		public  const int code20069 = 20069;
		public  const int code20070 = 20070;
		public  const int code20071 = 20071;
		public  const int code20072 = 20072;
		public  const int code20073 = 20073;
		public  const int code20074 = 20074;
		public  const int code20075 = 20075;
		public  const int code20076 = 20076;
		public  const int code20077 = 20077;
		public  const int code20078 = 20078;
		public  const int code20079 = 20079;
		public  const int code20080 = 20080;
		public  const int code20081 = 20081;
		public  const int code20082 = 20082;
		public  const int code20083 = 20083;
		public  const int code20084 = 20084;
		public  const int code20085 = 20085;
		public  const int code20086 = 20086;
		public  const int code20087 = 20087;
		public  const int code20088 = 20088;
		public  const int code20089 = 20089;
		public  const int code20090 = 20090;
		public  const int code20091 = 20091;
		public  const int code20092 = 20092;
		public  const int code20093 = 20093;
		public  const int code20094 = 20094;
		public  const int code20095 = 20095;
		public  const int code20096 = 20096;
		public  const int code20097 = 20097;
		public  const int code20098 = 20098;
		public  const int code20099 = 20099;
		public  const int code20100 = 20100;
		public  const int code20101 = 20101;
		public  const int code20102 = 20102;
		public  const int code20103 = 20103;
		public  const int code20104 = 20104;
		public  const int code20105 = 20105;
		public  const int code20106 = 20106;
		public  const int code20107 = 20107;
		public  const int code20108 = 20108;
		public  const int code20109 = 20109;
		public  const int code20110 = 20110;
		public  const int code20111 = 20111;
		public  const int code20112 = 20112;
		public  const int code20113 = 20113;
		public  const int code20114 = 20114;
		public  const int code20115 = 20115;
		public  const int code20116 = 20116;
		public  const int code20117 = 20117;
		public  const int code20118 = 20118;
		public  const int code20119 = 20119;
		public  const int code20120 = 20120;
		public  const int code20121 = 20121;
		public  const int code20122 = 20122;

		public  const int code20124 = 20124;
		public  const int code20125 = 20125;
		public  const int code20126 = 20126;
		public  const int code20127 = 20127;
		public  const int code20128 = 20128;
		public  const int code20129 = 20129;
		public  const int code20130 = 20130;
		public  const int code20131 = 20131;
		public  const int code20132 = 20132;
		public  const int code20133 = 20133;
		public  const int code20134 = 20134;
		public  const int code20139 = 20139;
		public  const int code20140 = 20140;
		public  const int code20141 = 20141;
		public  const int code20142 = 20142;
		public  const int code20145 = 20145;
		public  const int code20146 = 20146;
		public  const int code20147 = 20147;
		public  const int code20148 = 20148;
		public  const int code20149 = 20149;
		public  const int code20150 = 20150;
		public  const int code20151 = 20151;
		public  const int code20153 = 20153;
		public  const int code20155 = 20155;
		public  const int code20156 = 20156;
		public  const int code20160 = 20160;
		public  const int code20161 = 20161;
		public  const int code20162 = 20162;
		public  const int code20168 = 20168;
		public  const int code25001 = 25001;
		public  const int code25004 = 25004;
		public  const int code25005 = 25005;
		public  const int code30000 = 30000;
		public  const int code30001 = 30001;
		public  const int code30002 = 30002;
		public  const int code30003 = 30003;
		public  const int code30004 = 30004;
		public  const int code30005 = 30005;
		public  const int code30006 = 30006;
		public  const int code30007 = 30007;
		public  const int code30008 = 30008;
		public  const int code30009 = 30009;
		public  const int code30010 = 30010;
		public  const int code30011 = 30011;
		public  const int code30012 = 30012;
		public  const int code30013 = 30013;
		public  const int code30014 = 30014;
		public  const int code30015 = 30015;
		public  const int code30016 = 30016;
		public  const int code30017 = 30017;
		public  const int code30018 = 30018;
		public  const int code30019 = 30019;
		public  const int code30020 = 30020;
		public  const int code30021 = 30021;
		public  const int code30022 = 30022;
		public  const int code30023 = 30023;
		public  const int code30024 = 30024;
		public  const int code30025 = 30025;
		public  const int code30026 = 30026;
		public  const int code30030 = 30030;
		public  const int code30031 = 30031;
		public  const int code30032 = 30032;
		public  const int code30033 = 30033;
		public  const int code30034 = 30034;
		public  const int code30035 = 30035;
		public  const int code30036 = 30036;
		public  const int code30037 = 30037;
		public  const int code30038 = 30038;
		public  const int code30039 = 30039;
		public  const int code30100 = 30100;
		public  const int code40000 = 40000;
		public  const int code40001 = 40001;
		public  const int code40002 = 40002;
		public  const int code40003 = 40003;
		public  const int code40004 = 40004;
		public  const int code40005 = 40005;
		public  const int code50000 = 50000;
		public  const int code50001 = 50001;
		public  const int code60001 = 60001;
		public  const int code60002 = 60002;
		public  const int code70000 = 70000;
		public  const int code70001 = 70001;
		public  const int code70002 = 70002;
		public  const int code70003 = 70003;
		public  const int code70004 = 70004;
		public  const int code70005 = 70005;
		public  const int code70006 = 70006;
		public  const int code70007 = 70007;
		public  const int code70008 = 70008;
		public  const int code70009 = 70009;
		public  const int code70010 = 70010;
		public  const int code70011 = 70011;
		public  const int code70100 = 70100;
		public  const int code70101 = 70101;
		public  const int code70102 = 70102;
		public  const int code70103 = 70103;

		/// <summary>
		/// Replies of the present box calls. The four receive refusals are the 70100 group and a
		/// broken present list is 70009 (プレゼントデータが壊れています).
		/// </summary>
		public enum Code {
			success					= code0,
			NoReceivableNewPresent	= code70008,	// 受け取ることができるPresent無し
			DataAcquisitionFailure	= code70009,	// データ取得に失敗しました
			AlreadyAllReceived		= code70100,	// すべてのアイテムを受け取り済み
			AlreadyReceviView		= code70101,	// 受け取る前に誰かが受け取った
			NotExistOrOldPresent	= code70102,	// 存在しないか期限切れ
			ExpirePresent			= code70103,	// 期間切れ
		}


		/// <summary>
		/// GetIgnoreErrorType returns eNone for any unregistered code, so eNone also stands for a
		/// code that is not ignored.
		/// </summary>
		public enum IgnoreErrorType {
			eNone,			//無視しない
			eAutoReTry,
			eForcedRepatriation,
		}

		/// <summary>
		/// Stays null until the first ErrorCodeMessage call fills it from ErrorText, and it is
		/// never reloaded after that.
		/// </summary>
		static Dictionary<int, string> error_msg_list = null;
		/// <summary>
		/// Starts with 60001 as eAutoReTry; RegisterIgnoreErrorCode adds to it and nothing shown
		/// removes entries, so registrations last as long as the static field.
		/// </summary>
		static Dictionary<int, IgnoreErrorType> ignore_error_code_map_ = new Dictionary<int, IgnoreErrorType>() {
			{60001, IgnoreErrorType.eAutoReTry},
		};

		/// <summary>
		/// Holds the codes that IsTitleBackError reports as returning to the title; it is kept
		/// apart from the switch in ErrorCodePopup, which decides the actual routing.
		/// </summary>
		static List<int> title_back_error_list_ = new List<int>() { 
			code50001, code20112, codeMaintenance, code20041, code20113
		};

		//無視するエラーコードかどうか
		public static bool IsIgnoreErrorCode(int in_error_code) {
			// Membership alone decides the answer, whatever type is stored, so a code registered
			// as eNone still counts as ignored.
			if (ignore_error_code_map_.ContainsKey(in_error_code)) {
				return true;
			}
			return false;
		}
		//無視するエラーコードを登録
		public static void RegisterIgnoreErrorCode(int in_error_code, IgnoreErrorType in_ignore_type) {
			// A code that is already present keeps its first type: registering 60001 as
			// eForcedRepatriation returns here, and GetIgnoreErrorType still gives eAutoReTry. The
			// check also keeps Dictionary.Add from throwing on a duplicate key.
			if (IsIgnoreErrorCode(in_error_code)) {
				return;
			}
			ignore_error_code_map_.Add(in_error_code, in_ignore_type);
		}

		//無視するエラーコードの処理タイプを取得
		public static IgnoreErrorType GetIgnoreErrorType(int in_error_code) {
			if (!IsIgnoreErrorCode(in_error_code)) {
				return IgnoreErrorType.eNone;
			}
			// The membership check above means this indexer cannot throw KeyNotFoundException.
			return ignore_error_code_map_[in_error_code];
		}

		//エラーメッセージの取得
		public static string ErrorCodeMessage(int code) {
			// Logs a warning on every call, including cache hits and codes with no text.
			Debug.LogWarning("Error" + code);
			if (null == error_msg_list) {
				ErrorText et = new ErrorText();
				error_msg_list = et.GetErrorText();
			}

			// Returns null for a code with no entry and leaves the fallback to the caller, as
			// ErrorCodePopup does with its generic text.
			if (error_msg_list.ContainsKey(code) == false) {
				return null;
			} else {
				// The code is the only format argument, so a template containing {0} shows the
				// number; braces that are not a valid placeholder make string.Format throw
				// FormatException.
				return string.Format(error_msg_list[code], code);
			}
		}

		/// <summary>
		/// Shows the error popup for a code, and routing depends on the code: some clear all popups
		/// and redirect the close button, maintenance leaves without a popup, and -1 and -2 are
		/// deferred.
		/// </summary>
		public static void ErrorCodePopup(int code, int pop_depth = 550, Academy.UI.ButtonTemplate.DelegateFlag button_delegate = null, Academy.UI.ButtonTemplate.DelegateFlag close_delegate = null, int sort_order = 100, string in_error_message = null, Color in_font_color = new Color()) {
			
			string message = ErrorCodeMessage(code);
			if (null == message) {
				// Codes absent from the table get a generic text with the code filled in.
				message = string.Format("予期せぬエラーが発生しました。\nエラーコード：{0}", code);
			}
			// These overwrite the parameters, so whatever depth and sort order the caller passes,
			// the popup uses 550 and 2000.
			pop_depth = 550;
			sort_order = 2000;
			// The lambda captures the locals, so setting button_delegate to null here removes the
			// caller's button handler from the popup shown below and leaves only the close
			// delegate.
			System.Action popup_clear_proc = () => {
				// ポップアップを全て削除
				GameSystem.popup_manager.DespawnAllPopup();

				// チュートリアルポップアップも削除
				GameSystem.tutorial_contrller.CloseTutorialPopup();
				button_delegate = null;
				pop_depth = 550;
			};
			// Worked case: 20112 clears every popup, drops the button handler and makes closing go
			// to the title; 20113 does the same but also opens the store; -3 goes to the title at
			// once and returns with no popup.
			switch (code) {
				case code20111:
				case code20112:
				case code20041:
					popup_clear_proc();
					close_delegate = new Academy.UI.ButtonTemplate.DelegateFlag(ErrorTitleBack);
					break;
				case code20113:
					popup_clear_proc();
					close_delegate = ErrorStoreBack;
					break;
				case codeMaintenance:
					ErrorTitleBack(0);
					return;
				case codeError:
				default:
					break;
			}
			// -1 and -2 are shown through a coroutine on the scene manager, because StartCoroutine
			// needs a MonoBehaviour and this method is static; the method returns at once and the
			// popup appears about a second later.
			if (code == codeError || code == codeErrorBoot) {
				GameSystem.scene_manager.StartCoroutine(WaitErrorPop(code, pop_depth, button_delegate, close_delegate, sort_order));
				return;
			} else {
				// A caller-supplied message wins over both the table text and the generic
				// fallback.
				if (in_error_message != null) {
					message = in_error_message;
				}
				// The code is handed to the popup manager before the popup is created, and the
				// depth is applied again with the sort order on the returned transform's Popup
				// component.
				GameSystem.popup_manager.SetCode(code);
				Transform pop_tra = GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 350f), true, false, message, button_delegate, null, null, true, pop_depth, close_delegate, in_font_color);
				pop_tra.GetComponent<Academy.Popup.Popup>().SetDepth(pop_depth, sort_order);
			}
		}

		/// <summary>
		/// Called from ErrorCodePopup with depth 550 and sort order 2000; it looks up the message
		/// itself from the code rather than taking one.
		/// </summary>
		static IEnumerator WaitErrorPop(int code, int pop_depth = 100, Academy.UI.ButtonTemplate.DelegateFlag button_delegate = null, Academy.UI.ButtonTemplate.DelegateFlag close_delegate = null, int sort_order = 50) {
			// NextLayer and BackLayer bracket the one-second wait, so the button layer returns to
			// its earlier state before the popup is built.
			GameSystem.button_controller.NextLayer();
			yield return new WaitForSeconds(1.0f);
			GameSystem.button_controller.BackLayer();

			string message = ErrorCodeMessage(code);
			GameSystem.popup_manager.SetCode(code);
			Transform pop_tra = GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 350f), true, false, message, button_delegate, null, null, true, pop_depth, close_delegate);
			pop_tra.GetComponent<Academy.Popup.Popup>().SetDepth(pop_depth, sort_order);
		}

		/// <summary>
		/// Two-choice variant: the select and cancel delegates feed the popup's buttons, the depth
		/// is used as given, and an explicit message replaces the table text.
		/// </summary>
		public static void ErrorCodeSelectPopup(int code, int pop_depth = 100, Academy.UI.ButtonTemplate.DelegateFlag select_delegate = null, Academy.UI.ButtonTemplate.DelegateFlag cancel_delegate = null, Academy.UI.ButtonTemplate.DelegateFlag close_delegate = null, string in_error_message=null) {
			string message = ErrorCodeMessage(code);
			if (in_error_message != null) {
				message = in_error_message;
			}
			GameSystem.popup_manager.SetCode(code);
			GameSystem.popup_manager.SetPopup(0, new Vector2(600f, 350f), true, true, message, select_delegate, cancel_delegate, null, false, pop_depth, close_delegate);
		}
		//タイトルバックするエラーかどうか
		public static bool IsTitleBackError(int in_code) {
			// Example: 20113 and -3 are in the list and return true, while 20111 is not and
			// returns false.
			return title_back_error_list_.Contains(in_code);
		}

		// エラーポップアップのタイトルバック処理
		static void ErrorTitleBack(int flag) {
			//音も止める
			CRI.AtomAudioPlayer.StopSe();

			// フェードの強制黒フェードアウト
			GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);

			//ノーウェイト画面表示フラグを切っておく
			AppGameData.temporary.is_none_resume_event_battle = false;

			//強制黒フェードアウトだった場合はシーン遷移のアニメーションをしない
			//遷移途中のロードシーンが黒フェードアウト状態になり,絵が変われない
			var float_fade_alpha = GameSystem.fade_controller.FadeAlpha();
			// The comparison is exact: after BackOff, an alpha of exactly 1.0 gives is_animation
			// false, while any lower value such as 0.8 keeps the transition animation.
			bool is_animation = !(float_fade_alpha == 1f);

			// ポップアップを全て削除
			GameSystem.popup_manager.DespawnAllPopup();

			// タイトル画面へ
			GameSystem.scene_manager.NextScene((int)Academy.Common.SceneName.Title, is_animation);
		}

		/// <summary>
		/// Close delegate for 20113, and the flag is not read; the title transition is requested
		/// first and the store is opened after it.
		/// </summary>
		static void ErrorStoreBack(int flag) {

			// タイトル画面へ
			ErrorTitleBack(0);

			GameStore.Open();
		}

	}

}
