using System;
using System.Globalization;
using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// Input key board.
	/// </summary>
	public class InputKeyBoard : MonoBehaviour {
		/// <summary>
		/// Input key board data.
		/// </summary>
		public class InputKeyBoardData
		{
			// キーボードの種類
			public TouchScreenKeyboardType keyboard_type_;

			// メッセージテキスト
			public string messge_text_ = string.Empty;

			// マルチラインかどうか
			public bool multiline_ = false;

			// セキュアテキストかどうか
			public bool secure_ = false;

			// アラートスタイルかどうか
			public bool alert_ = false;

			// オートコレクションを許可するかどうか
			public bool autocorrection_ = true;

			// プレイスホルダーテキスト
			public string text_placeholder_ = string.Empty;
		}

		/// <summary>
		/// Delegate user message.
		/// </summary>
		public delegate void DelegateResult(string in_result);

		/// <summary>
		/// ユーザーがキャンセルしたかどうか
		/// </summary>
		public bool is_cancel
		{
			// Throws if InputStart has not run yet, because keyboard_ is still null.
			get
			{
				return keyboard_.wasCanceled;
			}
		}

		// キーボード
		private TouchScreenKeyboard keyboard_ = null;

		// キーボードデータ
		private InputKeyBoardData keyboard_data_ = null;

		// 入力完了デリゲート
		private DelegateResult delegate_result_ = null;
		
		private DelegateResult pictogram_;

		/// <summary>
		/// 入力開始
		/// </summary>
		/// <param name="in_kyeboard_data"> Keyboard data. </param>
		/// <param name="in_result_method"> User message result. </param>
		/// <param name="in_pictogram"></param>
		public void InputStart(InputKeyBoardData in_kyeboard_data, 
			DelegateResult in_result_method, DelegateResult in_pictogram = null)
		{
			keyboard_data_ = in_kyeboard_data;
			delegate_result_ = in_result_method;
			pictogram_ = in_pictogram;
			keyboard_ = TouchScreenKeyboard.Open(keyboard_data_.messge_text_,
				keyboard_data_.keyboard_type_,
				keyboard_data_.autocorrection_,keyboard_data_.multiline_,
				keyboard_data_.secure_,keyboard_data_.alert_,
				keyboard_data_.text_placeholder_);
			
			// Sends taps that hit no widget to this object, so OnClick can close the keyboard.
			UICamera.fallThrough = gameObject;

			enabled = true;
		}

		//	キーボードを表示してからのみ実行
		private void KeyboardUpdate()
		{
			// A keyboard that closes without finishing also counts as done, so the text is
			// delivered either way.
			if (keyboard_.done || !TouchScreenKeyboard.visible )
			{
				// Rejected text never reaches the result delegate when a pictogram handler is set;
				// otherwise the result delegate receives an empty string.
				if ( IsCheckPictogram(keyboard_.text) ) {
					if ( delegate_result_ != null ) {
						delegate_result_(keyboard_.text);
					}
				} else {
					if ( pictogram_ != null ) {
						pictogram_(string.Empty);
					} else {
						if ( delegate_result_ != null ) {
							delegate_result_(string.Empty);
						}
					}
				}

				// Only one result is sent per InputStart; disabling also triggers OnDisable, which
				// clears the rest.
				delegate_result_ = null;

				enabled = false;
			}
		}

		/// <summary>
		/// 絵文字が含まれているかどうか
		/// </summary>
		private bool IsCheckPictogram(string in_text)
		{
			//	文字数をカウント
			StringInfo stringInfo = new StringInfo(in_text);
			
			//	文字数と長さが違う場合には絵文字扱い
			if( stringInfo.LengthInTextElements != in_text.Length)
			{
				// A mismatch means some element spans several chars, such as a surrogate pair or a
				// combining mark.
				return false;
			}
			
			//	1文字ずつチェック
			foreach (char chr in in_text)
			{
				// A lone surrogate passes the length check above, so each char is checked one by
				// one.
				if ( char.IsSurrogate(chr) )
				{
					//	上位サロゲートか下位サロゲートの場合は絵文字扱い
					return false;
				}
			}
			//	入力１文字を絵文字として計測する問題
			Debug.Log("***** LengthInTextElements : "+ stringInfo.LengthInTextElements + " *****");
			return true;
		}


		void Awake()
		{
			enabled = false;
		}
		
		// Update is called once per frame
		void Update()
		{
			KeyboardUpdate();
		}

		/// <summary>
		/// オブジェクトが無効状態になった時
		/// </summary>
		void OnDisable()
		{
			delegate_result_ = null;
			
			pictogram_ = null;
			
			keyboard_data_ = null;
			
			UICamera.fallThrough = null;
		}

		/// <summary>
		/// クリック通知
		/// </summary>
		void OnClick() 
		{
			keyboard_.active = false;
		}
	}
}
