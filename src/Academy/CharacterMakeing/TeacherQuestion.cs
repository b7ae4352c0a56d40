/*
 * Drives the teacher-question screen of character making, holding the question texts, a label, a
 * next button, YES/NO buttons and their move animations. Preparation points the next button at
 * PushOkButton, which forwards each press to the push_ok_button delegate set by outside code.
 * Preparation also overwrites the first text of the first question with a localized string. The
 * two counters are only stored here; outside code reads, advances and applies them through
 * SetQuestionText and the button setters. OnDestroy clears the button delegates, the OK callback
 * and the texture so no callbacks outlive the object.
 */
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy.CharacterMakeing
{
	/// <summary>
	/// 先生からの質問画面.
	/// </summary>
	public class TeacherQuestion : CharacterMakeingObjectBase
	{
		/// <summary>
		/// Serializable so Unity can show and store each question's text list in the inspector.
		/// </summary>
		[System.Serializable]
		public class QuestionData
		{
			/// <summary>
			/// Multiline gives each string a multi-line text box in the inspector.
			/// </summary>
			[Multiline]
			public List<string> question_text_list_ = new List<string>();
		}

		/// <summary>
		/// OKボタンを押した時に呼ばれるメソッド.
		/// </summary>
		public PushDelegate push_ok_button{ get; set; }

		/// <summary>
		/// キャラの会話のカウンタ.
		/// </summary>
		public int teacher_question_counter
		{
			// Nothing in this class reads or changes the counter, so the calling code owns its
			// value.
			get{ return teacher_question_counter_; }
			set { teacher_question_counter_ = value; }
		}

		/// <summary>
		/// 先生の質問のカウンター.
		/// </summary>
		public int quest_text_counter
		{
			get{ return quest_text_counter_; }
			set{ quest_text_counter_ = value; }
		}

		/// <summary>
		/// 先生の質問リスト.
		/// </summary>
		public List<QuestionData> question_list
		{
			get{ return question_list_; }
		}

		/// <summary>
		/// 移動ノードを持っているスクリプト.
		/// </summary>
		public MoveCurveAnimation move_animation
		{
			get{ return move_animation_; }
		}

		/// <summary>
		/// ボタンの移動ノードを持っているスクリプト
		/// </summary>
		public MoveCurveAnimation next_button_move_animation
		{
			get{ return next_button_move_animation_; }
		}

		public GameObject window_object
		{
			get { return window_object_; }
		}

		/// <summary>
		/// 決定ボタン.
		/// </summary>
		public DecisionButton next_button
		{
			get { return next_button_; }
		}
		
		//-------------------------------------------
		// インスペクター表示項目
		//-------------------------------------------
		/// <summary>
		/// 先生の質問の表示ラベル.
		/// </summary>
		[SerializeField]
		private UILabel question_text_ = null;
		/// <summary>
		/// 先生からの質問リスト.
		/// </summary>
		[SerializeField]
		private List<QuestionData> question_list_ = new List<QuestionData>();
		/// <summary>
		/// 決定ボタン.
		/// </summary>
		[SerializeField]
		private DecisionButton next_button_ = null;
		/// <summary>
		/// YESボタン.
		/// </summary>
		[SerializeField]
		private DecisionButton yes_button_ = null;
		/// <summary>
		/// NOボタン.
		/// </summary>
		[SerializeField]
		private DecisionButton no_button_ = null;
		/// <summary>
		/// 移動ノードを持っているスクリプト.
		/// </summary>
		[SerializeField]
		private MoveCurveAnimation move_animation_ = null;
		/// <summary>
		/// ウィンドウの親になるオブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject window_object_ = null;
		/// <summary>
		/// 先生のボタンの移動ノードを持っているスクリプト.
		/// </summary>
		[SerializeField]
		private MoveCurveAnimation next_button_move_animation_ = null;
		[SerializeField]
		private UITexture texture_;
		//-------------------------------------------

		/// <summary>
		///  キャラの会話のカウンタ.
		/// </summary>
		private int teacher_question_counter_ = 0;
		/// <summary>
		/// 先生の質問のカウンター.
		/// </summary>
		private int quest_text_counter_ = 0;

		#region publicメソッド

		/// <summary>
		/// 初期化.
		/// </summary>
		public override void Preparation( CharacterMakeingController in_controller )
		{
			base.Preparation( in_controller );
			next_button_.SetDelegate( this.PushOkButton );
			// Needs at least one question with at least one text, or the list indexer throws; the
			// inspector value for that slot is replaced by the CHARACTER_MAKE_TEXT_01 table entry.
			question_list_[ 0 ].question_text_list_[ 0 ] = GameTextBank.GameTextList.GetTable( "CharacterMake", "CHARACTER_MAKE_TEXT_01" ).text;
		}

		/// <summary>
		/// オブジェクトを隠す(外部から制御する場合はこちらを使ってください).
		/// </summary>
		public override void Hide( HideStates hide_status )
		{

		}

		/// <summary>
		/// 質問文を設定する.
		/// </summary>
		/// <param name="in_text">質問文.</param>
		public void SetQuestionText( string in_text )
		{
			// The label is reset to a fixed 393 by 128 size on every call, so any resize made
			// elsewhere is undone before the new text is laid out.
			this.question_text_.width = 393;
			this.question_text_.height = 128;
			this.question_text_.text = in_text;
		}

		/// <summary>
		/// 次のボタンアクティブ状態を設定する.
		/// </summary>
		/// <param name="in_active">本当だったらアクティブにする.</param>
		public void SetNextButtonActive( bool in_active )
		{
			this.next_button_.gameObject.SetActive( in_active );
		}

		/// <summary>
		/// YESボタンを設定する.
		/// </summary>
		/// <param name="in_active">本当だったらアクティブにする.</param>
		/// <param name="in_action">YESボタンを押された時に呼ばれる処理.</param>
		public void SetYesButton( bool in_active, ButtonTemplate.DelegateFlag in_action = null )
		{
			this.yes_button_.gameObject.SetActive( in_active );
			// in_action is passed as given, so a call with only the active flag hands the button a
			// null delegate.
			this.yes_button_.SetDelegate( in_action );
		}

		/// <summary>
		/// NOボタンを設定する.
		/// </summary>
		/// <param name="in_active">本当だったらアクティブにする.</param>
		/// <param name="in_action">Noボタンを押されたら呼ばれる処理.</param>
		public void SetNoButton( bool in_active, ButtonTemplate.DelegateFlag in_action = null )
		{
			this.no_button_.gameObject.SetActive( in_active );
			this.no_button_.SetDelegate( in_action );
		}

		#endregion

		#region privateメソッド
		/// <summary>
		/// OKボタン.
		/// </summary>
		/// <param name="in_flag">イン Flag.</param>
		private void PushOkButton( int in_flag )
		{
			// If no handler is set, an OK press does nothing.
			if ( push_ok_button != null )
				push_ok_button();
		}

		#endregion
		void OnDestroy ()
		{
			if ( texture_ != null )
			{
				// Clears the texture reference before destroying the UITexture component;
				// Object.Destroy removes the component, not its GameObject.
				texture_.mainTexture = null;
				Object.Destroy ( texture_ );
				texture_ = null;
			}

			if ( next_button_ != null )
			{
				next_button_.DelegateClear ();
				next_button_ = null;
			}
			
			if ( yes_button_ != null )
			{
				yes_button_.DelegateClear ();
				yes_button_ = null;
			}
			
			if ( no_button_ != null )
			{
				no_button_.DelegateClear ();
				no_button_ = null;
			}
			// Dropping the callback keeps a destroyed screen from holding onto the handler's
			// owner.
			push_ok_button = null;
		}
	}
}
