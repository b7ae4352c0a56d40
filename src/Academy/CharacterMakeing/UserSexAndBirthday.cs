/*
 * Runs the sex and birthday input page of character making and keeps the answers in a
 * SexAndBirthdayData record. Preparation hooks both sex buttons to PushSexButton and creates the
 * record with sex preset to woman. It also loads a background chosen by whether personal info is
 * already registered, fills three labels from the text table and routes the Android back key to
 * the cancel button. Hide positions and shows the page, routing the back key again and compacting
 * the layout for registered users, while Close unhooks the sex buttons and the back key. Outside
 * code sets the OK and cancel actions and calls CheckBirthday before accepting the input.
 */
using System.Collections.Generic;
using UnityEngine;
using Academy.UI;
using Academy.Sound;
using Academy.Common;
using Academy.Birthday;

namespace Academy.CharacterMakeing
{
	/// <summary>
	/// 性別と誕生日を設定する処理を行う.
	/// </summary>
	public class UserSexAndBirthday : CharacterMakeingObjectBase
	{
		/// <summary>
		/// -1 in any field means not yet entered; PushSexButton stores 1 for man and 2 for woman.
		/// </summary>
		public class SexAndBirthdayData
		{
			public int sex = -1;
			public int year = -1;
			public int month = -1;
			public int day = -1;
		}

		#region プロパティ

		/// <summary>
		/// 入力された年月日.
		/// </summary>
		public SexAndBirthdayData sex_and_birthday_data
		{
			// Null until Preparation runs, because the record is created there.
			get{ return sex_and_birthday_data_; }
		}

		/// <summary>
		/// OKボタン.
		/// </summary>
		public DecisionButton ok_button
		{
			get
			{
				return ok_button_;
			}
		}					

		/// <summary>
		/// 選択キャンセル.
		/// </summary>
		public DecisionButton cancel_button
		{
			get
			{
				return cancel_button_;
			}
		}									

		/// <summary>
		/// 移動ノードを持っているスクリプト.
		/// </summary>
		public MoveCurveAnimation move_animation
		{
			get{ return move_animation_; }
		}

		/// <summary>
		/// 誕生日の入力スクリプト.
		/// </summary>
		public BirthdayInput birthday_input
		{
			get{ return birthday_input_; }
		}

		/// <summary>
		/// 誕生日の警告テキスト.
		/// </summary>
		public string birthday_input_warning_text
		{
			get{ return birthday_input_warning_text_; }
		}

		#endregion

		#region インスペクタ接続プロパティ

		/// <summary>
		/// 男性がいるボタン.
		/// </summary>
		[SerializeField]
		private SelectSexButton man_button_ = null;
		/// <summary>
		/// 女性がいるボタン.
		/// </summary>
		[SerializeField]
		private SelectSexButton woman_button_ = null;
		/// <summary>
		/// 男性がいてるか.
		/// </summary>
		[SerializeField]
		private GameObject man_check_ = null;
		/// <summary>
		/// 女性がいてるか.
		/// </summary>
		[SerializeField]
		private GameObject woman_check_ = null;
		/// <summary>
		/// OKボタン.
		/// </summary>
		[SerializeField]
		private DecisionButton ok_button_ = null;					
		/// <summary>
		/// 選択キャンセル.
		/// </summary>
		[SerializeField]
		private DecisionButton cancel_button_ = null;					
		/// <summary>
		/// 移動ノードを持っているスクリプト.
		/// </summary>
		[SerializeField]
		private MoveCurveAnimation move_animation_ = null;
		/// <summary>
		/// OKボタンの画像を取る.
		/// </summary>
		[SerializeField]
		private UISprite ok_button_sprite_ = null;
		/// <summary>
		/// 誕生日の入力スクリプト.
		/// </summary>
		[SerializeField]
		private BirthdayInput birthday_input_ = null;
		/// <summary>
		/// Androidのバックキー時の処理.
		/// </summary>
		[SerializeField]
		private AndroidBackKey android_back_key_ = null;
		/// <summary>
		/// 誕生日のテキストリスト.
		/// </summary>
		[SerializeField]
		private List<UILabel> birthday_text_list_ = new List<UILabel>();		
		/// <summary>
		/// 誕生日の警告テキスト.
		/// </summary>
		[SerializeField]
		[Multiline]
		private string birthday_input_warning_text_ = string.Empty;
		/// <summary>
		/// 性別の設定オブジェクト
		/// </summary>
		[SerializeField]
		private GameObject sex_object_ = null;
		/// <summary>
		/// 誕生日オブジェクトのトランスフォーム
		/// </summary>
		[SerializeField]
		private Transform birthday_transform_ = null;
		/// <summary>
		/// 質問への回答ボタンのトランスフォーム
		/// </summary>
		[SerializeField]
		private Transform answer_button_transrofm_ = null;
		/// <summary>
		/// バインダー
		/// </summary>
		[SerializeField]
		private SetBinderTexture binder_texture_bg_ = null;
		[SerializeField]
		private AmethystBallon amethyst_ballon_prefab_ = null;

		#endregion
		/// <summary>
		/// 入力された年月日.
		/// </summary>
		private SexAndBirthdayData sex_and_birthday_data_ = null;

		#region publicメソッド

		/// <summary>
		/// 初期化.
		/// </summary>
		public override void Preparation( CharacterMakeingController in_controller )
		{
			base.Preparation( in_controller );
			
			// Both buttons share one handler, which tells them apart by the SexType it receives.
			this.man_button_.SetSexDelegate( this.PushSexButton );
			this.woman_button_.SetSexDelegate( this.PushSexButton );
			
			this.birthday_input_.Init();

			sex_and_birthday_data_ = new SexAndBirthdayData();

			// Starts as woman, matching ResetSexButton, but the check marks are not touched here.
			this.sex_and_birthday_data_.sex = 2;

			// Unregistered users get PARCHMENT_02; users with registered personal info get
			// PARCHMENT_00.
			string texture_name = TextureList.GetFileName ("PARCHMENT_02");
			if ( GameSystem.user.IsRegisteredUserPersonalInfo() ){
				texture_name = TextureList.GetFileName ("PARCHMENT_00");
			}
			// The load runs as a coroutine on GameSystem.instance, so it does not depend on this
			// object being active; the callback applies the loaded texture.
			GameSystem.instance.StartCoroutine( binder_texture_bg_.LoadTexture( texture_name, p => { p.Apply(); }, GameSystem.instance ) );

			// ラベルの設定
			for ( int i = 0; i < 3; i++ )
			{
				// For i = 0, 1 and 2 the keys are CHARACTER_MAKE_TEXT_02, _03 and _04, so the list
				// needs at least three labels.
				birthday_text_list_[i].text = GameTextBank.GameTextList.GetTable( "CharacterMake", ("CHARACTER_MAKE_TEXT_0"+(i+2).ToString()) ).text;
			}

			// バックキーを押した時の処理を加える
			this.android_back_key_.SetSendMessageObject( this.cancel_button_.gameObject, "OnClick" );
		}

		/// <summary>
		/// オブジェクトを隠す(外部から制御する場合はこちらを使ってください).
		/// </summary>
		public override void Hide( HideStates hide_status )
		{
			base.Hide( hide_status );
			switch ( hide_status )
			{
			case HideStates.Hide:
				// Hide resets the page to x = -650 before turning it off, so the next Display
				// starts from that same position.
				this.transform.localPosition = new Vector3( -650.0f, 0.0f, 0.0f );
				this.gameObject.SetActive( false );
				break;

			// Display and MoveDisplay both reset the sex button layers and reroute the back key,
			// because Close points the back key at nothing.
			case HideStates.Display:
				this.man_button_.ResetLayer();
				this.woman_button_.ResetLayer();
				this.transform.localPosition = new Vector3( -650.0f, 0.0f, 0.0f );
				this.android_back_key_.SetSendMessageObject( this.cancel_button_.gameObject, "OnClick" );
				this.gameObject.SetActive( true );
				UpdateBirthdayPosition();
				break;
			
			case HideStates.MoveDisplay:
				this.man_button_.ResetLayer();
				this.woman_button_.ResetLayer();
				// MoveDisplay keeps the current x and only zeroes y and z, unlike Display, which
				// jumps back to x = -650.
				this.transform.localPosition = new Vector3( this.transform.localPosition.x, 0.0f, 0.0f );
				this.android_back_key_.SetSendMessageObject( this.cancel_button_.gameObject, "OnClick" );
				this.gameObject.SetActive( true );
				UpdateBirthdayPosition();
				break;
			}
		}

		/// <summary>
		/// 画面を閉じさせる.
		/// </summary>
		public override void Close()
		{
			this.man_button_.SetSexDelegate( null );
			this.woman_button_.SetSexDelegate( null );
			// A null target detaches the back key from this page.
			this.android_back_key_.SetSendMessageObject( null, "OnClick" );
		}

		/// <summary>
		/// 年月日の確認.
		/// </summary>
		public bool CheckBirthday()
		{
			// All three of year, month and day must differ from -1; this class itself only ever
			// writes sex.
			if ( sex_and_birthday_data_.year != -1 &&
			    sex_and_birthday_data_.month != -1 &&
			    sex_and_birthday_data_.day != -1 )
				return true;
			
			return false;
		}

		public void ResetSexButton()
		{
			// Selecting woman sets sex to 2 and shows the woman check mark, the same default that
			// Preparation stores.
			this.PushSexButton( CharacterMakeingController.SexType.kWoman );
		}

		/// <summary>
		/// OKボタンの有効設定をする
		/// </summary>
		public void SetActiveOkButton ( bool in_active, ButtonTemplate.DelegateFlag in_method = null, bool in_gray = false )
		{
			// The delegate is set even when the button is grayed; with in_gray true the collider
			// is turned off, so no clicks reach it.
			ok_button_.SetDelegate ( in_method );
			// Closing any open birthday picker here keeps it from staying open over the changed
			// button.
			birthday_input_.AllBirthdayClose ();

			if ( in_gray )
			{
				ok_button_sprite_.spriteName = "button_ketteiGray";
				// The sprite still switches if the button has no collider; only the enable step is
				// skipped.
				if ( ok_button_.collider != null ) ok_button_.collider.enabled = false;
			}
			else
			{
				ok_button_sprite_.spriteName = "button_kettei";
				if ( ok_button_.collider != null ) ok_button_.collider.enabled = true;
			}
		}

		/// <summary>
		/// キャンセルボタンの有効設定をする
		/// </summary>
		public void SetActiveCancelButton ( ButtonTemplate.DelegateFlag in_method = null )
		{
			cancel_button_.SetDelegate ( in_method );
			birthday_input_.AllBirthdayClose ();
			cancel_button_.gameObject.SetActive ( true );
		}
		
		
		
		/// <summary>
		/// 性別のボタンのアクティブを変える
		/// </summary>
		public void ActiveSexObject ( bool in_active )
		{
			sex_object_.SetActive ( in_active );
		}

		public AmethystBallon CreateAmethystBallon()
		{
			// The new balloon is not parented or destroyed here; the caller owns it.
			AmethystBallon instance_object = Instantiate ( amethyst_ballon_prefab_ );
			return instance_object;
		}
		#endregion

		#region privateメソッド

		/// <summary>
		/// 性別を切り替えたときの処理
		/// </summary>
		public void PushSexButton( CharacterMakeingController.SexType in_type )
		{
			// Open birthday pickers are closed before the sex changes; a SexType other than kMan
			// or kWoman leaves the data and check marks as they were.
			this.birthday_input_.AllBirthdayClose();
			switch ( in_type )
			{
			case CharacterMakeingController.SexType.kMan: 
				this.sex_and_birthday_data_.sex = 1;
				
				man_check_.SetActive( true );
				woman_check_.SetActive( false );
				break;
			
			case CharacterMakeingController.SexType.kWoman: 
				this.sex_and_birthday_data_.sex = 2;
				
				man_check_.SetActive( false );
				woman_check_.SetActive( true );
				break;
			}
		}

		/// <summary>
		/// 個人情報が登録済みなら誕生日の表示位置を調整し、性別の設定を隠す
		/// </summary>
		private void UpdateBirthdayPosition()
		{
			// With personal info registered, the birthday block moves to y = 170, the answer
			// buttons to y = -50, the first and third labels to y = 290 and -130, and the sex
			// selection is hidden.
			if ( GameSystem.user.IsRegisteredUserPersonalInfo() )
			{
				birthday_transform_.localPosition = new Vector3 ( 0.0f, 170.0f, 0.0f );
				answer_button_transrofm_.localPosition = new Vector3 ( 0.0f, -50.0f, 0.0f );
				birthday_text_list_[0].transform.localPosition = new Vector3 ( 0.0f, 290.0f, 0.0f );
				birthday_text_list_[2].transform.localPosition = new Vector3 ( 0.0f, -130.0f, 0.0f );
				ActiveSexObject ( false );
			}
		}

		#endregion
		/// <summary>
		/// Clears button delegates, including the sex handlers, so destroyed buttons cannot call
		/// back into this page.
		/// </summary>
		void OnDestroy ()
		{
			if ( ok_button_ != null )
			{
				ok_button_.DelegateClear ();
				ok_button_ = null;
			}
			
			if ( cancel_button_ != null )
			{
				cancel_button_.DelegateClear ();
				cancel_button_ = null;
			}
			
			if ( man_button_ != null )
			{
				man_button_.SetSexDelegate ( null );
				man_button_.DelegateClear();
				man_button_ = null;
			}
			if ( woman_button_ != null )
			{
				woman_button_.SetSexDelegate ( null );
				woman_button_.DelegateClear();
				woman_button_ = null;
			}
		}
	}
}
