/*
 * Builds the table that maps integer error codes to the Japanese text shown to the user. The class
 * keeps no state: each call to GetErrorText creates and fills a new Dictionary<int, string> and
 * returns it, so callers may change their copy without affecting later calls. Many entries contain
 * a {0} placeholder, so string.Format(text, code) can put the code into the message; entries
 * without one come out unchanged. Codes not added here are not keys in the result, so reading one
 * with the indexer throws KeyNotFoundException, while TryGetValue returns false.
 */
using System.Collections.Generic;

namespace API
{
	/// <summary>
	/// エラーコードに対する文言データ
	/// </summary>
	public class ErrorText
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ErrorText() {}

		/// <summary>
		/// エラーコードに対する文言データの取得
		/// </summary>
		/// <returns>エラーコードに対する文言データ</returns>
		public Dictionary<int, string> GetErrorText()
		{
			// A new dictionary is built on every call, which keeps the returned table private to
			// each caller at the cost of rebuilding all entries each time. Dictionary.Add throws
			// ArgumentException on a duplicate key, so any code added twice below would make every
			// call fail.
			Dictionary<int,string> errorTextDictionary = new Dictionary<int, string>();

			// -2はHTTPクライアントが-2で発生するエラー
			errorTextDictionary.Add(-2, "通信が繋がりづらいようです。\nリトライを行います。");

			// Codes -1 and -2 share the same lead text. Only -1 has the {0} placeholder, so
			// formatting -2 with its code leaves the text as it is.
			errorTextDictionary.Add(-1, "通信が繋がりづらいようです。\nリトライを行います。\nエラーコード : {0}");

			// 共通エラーコード
			errorTextDictionary.Add(20113, "最新版が公開されています。\nGoogle Play（Playストア）から\n更新をお願いします。");	// アプリのバージョンと合わない（さらにGoogleのほうが新しい）
			// 20112 and 20113 are added here with the shared codes rather than in the 20000 block.
			// That is why that block jumps from 20111 to 20114. Adding either code again there
			// would throw on Add.
			errorTextDictionary.Add(20112, "リソースの更新があります。\nタイトル画面に戻ります。");	// リソースバージョン違う

			// Codes below 20000 use the half-width form " : {0}" with spaces. From 20000 on, the
			// full-width "：{0}" appears with no spaces. Code that parses the formatted text must
			// allow for both. For example, string.Format on the 100 entry with 100 gives
			// "データ不整合。\nエラーコード : 100".
			errorTextDictionary.Add(100, "データ不整合。\nエラーコード : {0}");	// 保持データ非整合
			errorTextDictionary.Add(101, "Google Playへのサインインに失敗しました。"); // Googleサインイン失敗
			errorTextDictionary.Add(102, "データの復号化失敗。\nエラーコード : {0}");	// 復号化失敗

			/* -- : <基本設計書エラー>--------------------------*/
			// フレームワーク、通信系
			errorTextDictionary.Add(1000, "予期せぬエラーが発生しました。\nエラーコード : {0}");// ネットワーク不通等
			// 1000 to 1003 share identical text, and the end-of-line notes are the only place
			// their causes differ. On screen, the formatted code is the only thing that tells them
			// apart.
			errorTextDictionary.Add(1001, "予期せぬエラーが発生しました。\nエラーコード : {0}");// 通信中にエラー
			errorTextDictionary.Add(1002, "予期せぬエラーが発生しました。\nエラーコード : {0}");// 応答無しや内容の不完全
			errorTextDictionary.Add(1003, "予期せぬエラーが発生しました。\nエラーコード : {0}");// フレームワークの不具合

			// サーバアプリ、共通
			errorTextDictionary.Add(10000, "予期せぬエラーが発生しました。\nエラーコード : {0}");// ログメッセージ型が合わない
			// Each code in this group gets the same generic text with the code placeholder. Only
			// the trailing comments record what each code means.
			errorTextDictionary.Add(10001, "予期せぬエラーが発生しました。\nエラーコード : {0}");// DB処理エラー
			errorTextDictionary.Add(10002, "予期せぬエラーが発生しました。\nエラーコード : {0}");// キャッシュデータ異常
			errorTextDictionary.Add(10003, "予期せぬエラーが発生しました。\nエラーコード : {0}");// DBが見つからない
			errorTextDictionary.Add(10004, "予期せぬエラーが発生しました。\nエラーコード : {0}");//送られてきた文字列として解釈できない
			errorTextDictionary.Add(10005, "予期せぬエラーが発生しました。\nエラーコード : {0}");// エラー表示文言が存在しない

			// サーバアプリ、ランキング
			errorTextDictionary.Add(11001, "予期せぬエラーが発生しました。\nエラーコード : {0}");// ランキング重複

			// サーバアプリ、再送
			errorTextDictionary.Add(19001, "予期せぬエラーが発生しました。\nエラーコード : {0}");// 再送でキャッシュ無し

			// サーバアプリ、システム
			errorTextDictionary.Add(20000, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// This entry uses the full-width colon form. Formatting 20001 with 20001 gives
			// "予期せぬエラーが発生しました。\nエラーコード：20001".
			errorTextDictionary.Add(20001, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20002, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20003, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20004, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20005, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20006, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20007, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20008, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20009, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20010, "予期せぬエラーが発生しました。\nエラーコード：{0}");                      
			// 20011 and 20017 map to the same fixed message. Neither has a placeholder, so the
			// code never appears in the text shown for them.
			errorTextDictionary.Add(20011, "この予言テストは〆切が過ぎています。");
			errorTextDictionary.Add(20012, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20013, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20014, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// A specific message with no placeholder. Any argument passed to string.Format is
			// ignored for this entry.
			errorTextDictionary.Add(20015, "PPが満タンです！\nこれ以上回復できません");
			errorTextDictionary.Add(20016, "マスターデータ存在しないエラー\nエラーコード：{0}");
			errorTextDictionary.Add(20017, "この予言テストは〆切が過ぎています。");
			errorTextDictionary.Add(20018, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20019, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20020, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20021, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20022, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20023, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20024, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20025, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20026, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// 20028, 20029 and 20030 just below share one message. A user cannot tell them apart
			// from the text alone.
			errorTextDictionary.Add(20027, "すでにフレンド登録済みか\n承認または申請中のプレイヤーです。");
			errorTextDictionary.Add(20028, "該当プレイヤーはいませんでした。");
			errorTextDictionary.Add(20029, "該当プレイヤーはいませんでした。");
			errorTextDictionary.Add(20030, "該当プレイヤーはいませんでした。");
			errorTextDictionary.Add(20031, "フレンドIDの指定が間違っています。もう一度お確かめください。");
			errorTextDictionary.Add(20032, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20033, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20034, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20035, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20036, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20037, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20038, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20039, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20040, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// This entry only supplies text. Any return to the title screen that the message
			// announces has to be done by the code that shows it.
			errorTextDictionary.Add(20041, "日付が変わりました。\nタイトル画面に戻ります。");
			errorTextDictionary.Add(20042, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20043, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20044, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20045, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20046, "あなたのフレンド枠に空きがありません。");
			errorTextDictionary.Add(20047, "相手のフレンド数が上限に達しています。");
			errorTextDictionary.Add(20048, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20049, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20050, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20051, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20052, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20053, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20054, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20055, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20056, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20057, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20058, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20059, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20060, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20061, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20062, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20063, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20064, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20065, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20066, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20067, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20068, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20069, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20070, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20071, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20072, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20073, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20074, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20075, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20076, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20077, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20078, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20079, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// 20080 and 20081 are input-text rejections with similar wording. Both are fixed
			// messages without a code.
			errorTextDictionary.Add(20080, "不正な文字列が使用されています。");
			errorTextDictionary.Add(20081, "使用できない文字が含まれています。");
			errorTextDictionary.Add(20082, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20083, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20084, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20085, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20086, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20087, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20088, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20089, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20090, "販売リストに存在しないか、\n公開期限が切れたアイテムです。");
			errorTextDictionary.Add(20091, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20092, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20093, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20094, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20095, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20096, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20097, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20098, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20099, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20100, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20101, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20102, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// The "\n" escapes split the message over two lines.
			errorTextDictionary.Add(20103, "今月の課金額が\n年齢制限の上限に達しました。");
			errorTextDictionary.Add(20104, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20105, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20106, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20107, "フレンド申請数がいっぱいです。");
			errorTextDictionary.Add(20108, "すでに相手の\nフレンド承認待ち数がいっぱいです。");
			errorTextDictionary.Add(20109, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// 特別仕様
			errorTextDictionary.Add(20110, "");
			// The "\n\n" in this message produces a blank line between the first sentence and the
			// instructions.
			errorTextDictionary.Add(20111, "データが別の端末に引き継がれています。\n\nこの端末で引き続きプレイする場合は\nタイトル画面でデータ引き継ぎを選び\nSQEX BRIDGEにログインしてください。");
			// This block picks up at 20114 because 20112 and 20113 were added near the top of the
			// method.
			errorTextDictionary.Add(20114, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20115, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20116, "入力された生年月は無効です。");
			errorTextDictionary.Add(20117, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20118, "これ以上\nプリントの特別おかわりはできません。");
			errorTextDictionary.Add(20119, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20120, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20121, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// Unlike most specific messages, 20122 also carries the {0} placeholder. Its formatted
			// text therefore ends with the code.
			errorTextDictionary.Add(20122, "既に受け取っている報酬です。\nエラーコード：{0}");
			errorTextDictionary.Add(20124, "召喚の期間外です。\nタイトル画面に戻ります。");
			errorTextDictionary.Add(20126, "あなたは募金可能対象外です。\n募金は行えません。");
			errorTextDictionary.Add(20127, "ゴールドが不足しています。");
			errorTextDictionary.Add(20128, "あなたは課題確認可能対象外です。\n課題のチェックは行えません。");
			errorTextDictionary.Add(20129, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20130, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20131, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20132, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// From here the codes are sparse: 20139, 20147, 20150 and so on. Codes in between,
			// such as 20140, are not keys in the returned dictionary.
			errorTextDictionary.Add(20139, "バトル権利がありません");
			errorTextDictionary.Add(20147, "午前、午後どちらも一箇所以上\nチェックを入れてください。");
			errorTextDictionary.Add(20150, "アメジストが不足しています。");
			errorTextDictionary.Add(20151, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20153, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(20155, "予知点数が上限に達しているため、\nこれ以上は予知できません。");
			errorTextDictionary.Add(20168, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// ゲーム別エラー サーバエラー
			errorTextDictionary.Add(30000, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// The 30000 group follows the same full-width placeholder form as the 20000 group.
			errorTextDictionary.Add(30001, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30002, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30003, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30004, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30005, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30006, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30007, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30008, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30009, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30010, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30011, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30012, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30013, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30014, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30015, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30016, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30017, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30018, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30019, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30020, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30021, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// 30022 and the later 30034 share this fixed text, and neither shows its code.
			errorTextDictionary.Add(30022, "大アルカナは異界へと去っていった……");
			errorTextDictionary.Add(30023, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(30024, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// A fixed retry-later message with no placeholder. Codes 30027 to 30033 between this
			// group and 30034 are not added.
			errorTextDictionary.Add(30025, "サーバー混雑のため、\n利用できません。\n時間を置いてお試しください。");
			// The "\n\n" leaves a blank line before the code line. Formatting 30026 with 30026
			// ends the text with "エラーコード：30026".
			errorTextDictionary.Add(30026, "人数制限により、\nこのバトルには参加できません。\n\nエラーコード：{0}");
			errorTextDictionary.Add(30034, "大アルカナは異界へと去っていった……");
			errorTextDictionary.Add(30100, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// ゲーム別エラー 簡易エラー
			errorTextDictionary.Add(40000, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// Codes 40000 to 40005 all map to the generic message with the code placeholder.
			errorTextDictionary.Add(40001, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(40002, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(40003, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(40004, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(40005, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// ゲーム別エラー アプリバージョンエラー ユーザー向けエラー
			errorTextDictionary.Add(50000, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// Only 50000 and 50001 exist in this group. Other 5xxxx codes are absent from the
			// result.
			errorTextDictionary.Add(50001, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// ゲーム別エラー アプリバージョンエラー ユーザー向けエラー 致命的エラー
			errorTextDictionary.Add(60001, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// This group starts at 60001, so 60000 is not a key.
			errorTextDictionary.Add(60002, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// クラスの使い方などの部類、サーバ等は気にしない基本設計書要求エラー
			// リクエストはした通信は発生しているが手順が違うエラー
			errorTextDictionary.Add(70000, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// 70000 to 70007 share the generic placeholder text.
			errorTextDictionary.Add(70001, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(70002, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(70003, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(70004, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(70005, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(70006, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			errorTextDictionary.Add(70007, "予期せぬエラーが発生しました。\nエラーコード：{0}");
			// 70009 follows 70007 directly, so 70008 is not a key. This entry is the only one in
			// the group with specific text; it still includes the code.
			errorTextDictionary.Add(70009, "プレゼントデータが壊れています。\nエラーコード：{0}");

			// The caller receives the fully filled dictionary. Because it is freshly allocated,
			// adding, removing or changing entries in it does not affect what later calls return.
			return errorTextDictionary;
		}

	}
}
