/*
 * Shows the post-battle result panel of nine numbers and a divider line. Preparation creates an
 * empty result_data and parks each number row at x = -900. The caller fills the fields and calls
 * SetData, and MoveStart then slides the rows and the line in one after another with iTween. The
 * last tween calls MoveEnd, which arms the shared screen button; a tap runs PushSkipButton, which
 * removes the backdrop, hides the panel and calls push_end. push_end must be assigned before that
 * tap.
 */
using UnityEngine;
using System.Collections;
using Academy.UI;

namespace Academy
{
	namespace ArcanaBattle
	{
		[AddComponentMenu("ArcanaBattle/BattleMajorResult")]
		[RequireComponent(typeof(UIPanel))]
		/// <summary>
		/// 戦闘後のリザルトを表示させるクラス
		/// </summary>
		public class BattleMajorResult 
			: BattleObjectBase
		{
			/// <summary>
			/// Plain container filled by the caller; every field is 0 after Preparation.
			/// </summary>
			public class MajorResultData
			{
				/// <summary>
				/// トータルダメージ
				/// </summary>
				public int total_damage;
				/// <summary>
				/// 発見された数
				/// </summary>
				public int discovery;
				/// <summary>
				/// 討伐数
				/// </summary>
				public int subjugation;
				/// <summary>
				/// 今回分の獲得ポイント
				/// </summary>
				public int personal_point;
				/// <summary>
				/// 手持ちの獲得ポイント
				/// </summary>
				public int personal_point_total;
				/// <summary>
				/// 時間ボーナス
				/// </summary>
				public int time_bonus;
				/// <summary>
				/// クラスの獲得ポイント
				/// </summary>
				public int class_point;
				/// <summary>
				/// クラスの手持ちポイント
				/// </summary>
				public int class_point_total;
				/// <summary>
				/// 行動力のボーナス
				/// </summary>
				public int activebattle_bonus;
			}

			[SerializeField]
			private MoveObject total_damage_;
			[SerializeField]
			private Transform content_;
			[SerializeField]
			private MoveObject discovery_;
			[SerializeField]
			private MoveObject subjugation_;
			[SerializeField]
			private MoveObject personal_;
			[SerializeField]
			private MoveObject personal_total_;
			[SerializeField]
			private MoveObject time_point_;
			[SerializeField]
			private MoveObject class_point_;
			[SerializeField]
			private MoveObject class_point_total_;
			[SerializeField]
			private MoveObject activebattle_;
			/// <summary>
			/// Divider slid in between the personal and time rows; Preparation does not move it, so
			/// it starts from its scene position.
			/// </summary>
			[SerializeField]
			private GameObject line_obj_;

			/// <summary>
			/// 終了時のコールバック
			/// </summary>
			public BattleObjectBase.PushDelegate push_end { get; set; }

			/// <summary>
			/// リザルトデータ
			/// </summary>
			/// <value>The result_data.</value>
			public BattleMajorResult.MajorResultData result_data		{ get; set; }
			
			/// <summary>
			/// バトルの初期化処理
			/// </summary>
			/// <param name="in_controller">In_controller.</param>
			public override void Preparation(ArcanaBattleController in_controller)
			{
				base.Preparation (in_controller);
				// Replacing the object discards values from any earlier battle.
				result_data = new BattleMajorResult.MajorResultData();
				// Off-screen start for each row; SetTween later moves local x to 0.
				Vector3 l_posi = new Vector3(-900.0f, 0.0f, 0.0f);
				total_damage_.main_obj.transform.localPosition = l_posi;
				discovery_.main_obj.transform.localPosition = l_posi;
				subjugation_.main_obj.transform.localPosition = l_posi;
				personal_.main_obj.transform.localPosition = l_posi;
				personal_total_.main_obj.transform.localPosition = l_posi;
				time_point_.main_obj.transform.localPosition = l_posi;
				class_point_.main_obj.transform.localPosition = l_posi;
				class_point_total_.main_obj.transform.localPosition = l_posi;
				activebattle_.main_obj.transform.localPosition = l_posi;
				
				// Half the game width rounded up to even: 1335 gives 667, which is odd, so 668 and
				// x = -668.
				int w = (int)(GameSystem.GetGameWidth() / 2);
				w += (w % 2 == 1) ? 1 : 0;
				content_.localPosition = new Vector3(-w, 0.0f, 0.0f);
			}
			
			/// <summary>
			/// データプッシュ
			/// </summary>
			public void SetData()
			{
				// Copies each field to its row's number display, so it must run after result_data
				// is filled; later changes are not shown.
				total_damage_.number.SetNum(result_data.total_damage);
				discovery_.number.SetNum(result_data.discovery);
				subjugation_.number.SetNum(result_data.subjugation);
				personal_.number.SetNum(result_data.personal_point);
				personal_total_.number.SetNum(result_data.personal_point_total);
				time_point_.number.SetNum(result_data.time_bonus);
				class_point_.number.SetNum(result_data.class_point);
				class_point_total_.number.SetNum(result_data.class_point_total);
				activebattle_.number.SetNum(result_data.activebattle_bonus);
			}
			
			/// <summary>
			/// リザルト移動開始
			/// </summary>
			public void MoveStart()
			{
				// Dark backdrop, turned off again in PushSkipButton.
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 10, 10, 0.7f, 0);
				float delay_time = 0.0f;
				float to_time = 0.3f;
				// Ten tweens of 0.3 s, each starting when the previous one ends: at 0, 0.3, 0.6
				// and so on up to 2.7 s, with the last ending at 3.0 s. The order on screen
				// differs from the field order: activebattle comes third and the line sits before
				// the time row.
				SetTween(total_damage_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(discovery_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(activebattle_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(subjugation_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(personal_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(personal_total_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(line_obj_, to_time, delay_time);
				delay_time += to_time;
				SetTween(time_point_.main_obj, to_time, delay_time);
				delay_time += to_time;
				SetTween(class_point_.main_obj, to_time, delay_time);
				delay_time += to_time;
				// Only this last tween passes is_finish, so MoveEnd runs once, after every row has
				// arrived.
				SetTween(class_point_total_.main_obj, to_time, delay_time , true);
				delay_time += to_time;
			}
			
			/// <summary>
			/// トゥイーン
			/// </summary>
			/// <param name="obj">Object.</param>
			/// <param name="to_time">To_time.</param>
			/// <param name="delay_time">Delay_time.</param>
			/// <param name="is_finish">If set to <c>true</c> is_finish.</param>
			private void SetTween(GameObject obj, float to_time, float delay_time, bool is_finish = false)
			{
				// Moves local x to 0 with easeOutQuart; onstart calls StartPlaySe by name as each
				// delayed tween begins, once per row.
				Hashtable hash = new Hashtable();
				hash.Add("islocal", true);
				hash.Add("x", 0);
				hash.Add("delay", delay_time);
				hash.Add("time", to_time);
				hash.Add("onstart", "StartPlaySe");
				hash.Add("onstarttarget", this.gameObject);
				hash.Add("easetype", iTween.EaseType.easeOutQuart);
				if (is_finish) 
				{
					// MoveEnd is called by name, so renaming it stops the skip button being armed.
					hash.Add("oncomplete", "MoveEnd");
					hash.Add("oncompletetarget", this.gameObject);
				}
				iTween.MoveTo(obj, hash);
			}
			
			/// <summary>
			/// 移動SE再生
			/// </summary>
			private void StartPlaySe()
			{
				CRI.AtomAudioPlayer.Play("ANSWER_ODDS_BAR", false, false);
			}

			/// <summary>
			/// 移動終了
			/// </summary>
			private void MoveEnd()
			{
				// Clears earlier delegates so a tap runs only PushSkipButton, then enables the
				// button and its BoxCollider so taps register.
				if(battle_.screen_button != null)
				{
					battle_.screen_button.DelegateClear();
					battle_.screen_button.SetDelegate(PushSkipButton);
					battle_.screen_button.gameObject.SetActive(true);
					BoxCollider b = battle_.screen_button.gameObject.transform.GetComponent<BoxCollider>() as BoxCollider;
					if(b) b.enabled = true;
				}
			}
			
			/// <summary>
			/// リザルトスキップボタンを押した
			/// </summary>
			private void PushSkipButton(int flag)
			{
				// Disables the button and its collider first so repeated taps do nothing, then
				// removes the backdrop, hides the panel and calls push_end.
				if(battle_.screen_button)
				{
					battle_.screen_button.DelegateClear();
					battle_.screen_button.gameObject.SetActive(false);
					BoxCollider b = battle_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
					if(b) b.enabled = false;
				}
				GameSystem.fade_controller.BackOff(Academy.UI.FadeController.BackType.kBlack);
				Hide(HideStates.Hide);
				push_end();
			}
			
			/// <summary>
			/// 削除
			/// </summary>
			protected override void OnDestroy()
			{
				// Each MoveObject's references are cleared before its field is nulled; line_obj_
				// is a plain GameObject and is only nulled.
				base.OnDestroy();
				if(total_damage_ != null)
				{
					total_damage_.destroy();
				}
				if(discovery_ != null)
				{
					discovery_.destroy();
				}
				if(subjugation_ != null)
				{
					subjugation_.destroy();
				}
				if(personal_ != null)
				{
					personal_.destroy();
				}
				if(personal_total_ != null)
				{
					personal_total_.destroy();
				}
				if(time_point_ != null)
				{
					time_point_.destroy();
				}
				if(class_point_ != null)
				{
					class_point_.destroy();
				}
				if(class_point_total_ != null)
				{
					class_point_total_.destroy();
				}
				if(activebattle_ != null)
				{
					activebattle_.destroy();
				}
				total_damage_ = null;
				discovery_ = null;
				subjugation_ = null;
				personal_ = null;
				personal_total_ = null;
				time_point_ = null;
				class_point_ = null;
				class_point_total_ = null;
				line_obj_ = null;
				activebattle_ = null;
			}
			
			/// <summary>
			/// 削除用クラス
			/// </summary>
			[System.Serializable]
			class MoveObject
			{
				/// <summary>
				/// Pairs a row's GameObject with its number display; destroy only drops the
				/// references.
				/// </summary>
				public GameObject main_obj;
				public Academy.Common.SpriteNumber number;
				
				public void destroy()
				{
					main_obj = null;
					number = null;
				}
			}
		}
	}
}
