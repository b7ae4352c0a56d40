/*
 * Shows the damage result panel for a battle fought alongside a friend. Preparation creates a
 * fresh result_data and parks the rows off to the left. addMyselfDamage and addFriendDamage then
 * accumulate totals into it, SetData writes the player's total to its number display, and
 * MoveStart slides the rows in with iTween. The last tween to start calls MoveEnd, which arms the
 * shared screen button, and a tap runs PushSkipButton, which hides the panel and calls push_end.
 * Preparation must run before the add methods, and push_end must be assigned before the tap.
 */
using UnityEngine;
using System.Collections;

namespace Academy
{
	namespace ArcanaBattle
	{
		[RequireComponent(typeof(UIPanel))]
		[AddComponentMenu("ArcanaBattle/BattleFriendMajorResult")]	/// <summary>
		/// ResultData
		/// </summary>
		public class BattleFriendMajorResult
			: BattleObjectBase
		{
			/// <summary>
			/// Plain accumulator with every field at 0 or false after Preparation; the add methods
			/// keep totalAllDamage equal to totalMyDamage plus totalOtherDamage.
			/// </summary>
			public class FriendMajorResultData
			{
				/// <summary>
				/// 自分のダメージ
				/// </summary>
				public int totalMyDamage;
				/// <summary>
				/// 他者のダメージ
				/// </summary>
				public int totalOtherDamage;
				/// <summary>
				/// 合計ダメージ
				/// </summary>
				public int totalAllDamage;
				/// <summary>
				/// L討伐ボーナス
				/// </summary>
				public bool isLastAttackBonus;
			}
			/// <summary>
			/// Root of the panel content, shifted left by half the game width in Preparation.
			/// </summary>
			[SerializeField]
			private Transform content_;
			[SerializeField]
			private MoveObject my_damage_;
			/// <summary>
			/// Slid in only when result_data.isLastAttackBonus is true.
			/// </summary>
			[SerializeField]
			private UISprite lastAttackBonus_spr_;
			[SerializeField]
			private MoveObject other_damage_;
			[SerializeField]
			private MoveObject all_damage_;

			/// <summary>
			/// 終了時のコールバック
			/// </summary>
			public BattleObjectBase.PushDelegate push_end { get; set; }

			/// <summary>
			/// ダメージリザルトの合計データ
			/// </summary>
			/// <value>The result_data.</value>
			public BattleFriendMajorResult.FriendMajorResultData result_data { get; set;}
			
			/// <summary>
			/// バトルの初期化処理
			/// </summary>
			/// <param name="in_controller">In_controller.</param>
			public override void Preparation(ArcanaBattleController in_controller)
			{
				base.Preparation(in_controller);
				// Replacing the object discards totals from any earlier battle, so each battle
				// counts from zero.
				result_data = new BattleFriendMajorResult.FriendMajorResultData();
				// Start position for each row; SetTween moves local x to 0, so rows slide in from
				// x = -900.
				Vector3 l_posi = new Vector3(-900.0f, 0.0f, 0.0f);
				my_damage_.main_obj.transform.localPosition = l_posi;
				other_damage_.main_obj.transform.localPosition = l_posi;
				all_damage_.main_obj.transform.localPosition = l_posi;
				
				// Half the game width, truncated and then rounded up to an even number: a width of
				// 1335 gives 667, which is odd, so 668 and content_ sits at x = -668.
				int w = (int)(GameSystem.GetGameWidth() / 2);
				w += (w % 2 == 1) ? 1 : 0;
				content_.localPosition = new Vector3(-w, 0.0f, 0.0f);
			}
			
			/// <summary>
			/// データプッシュ
			/// </summary>
			public void SetData()
			{
				// Call after all damage has been added, since SetNum receives the value current at
				// this moment.
				my_damage_.number.SetNum(result_data.totalMyDamage);
			}
			
			/// <summary>
			/// リザルト移動開始
			/// </summary>
			public void MoveStart()
			{
				float delay_time = 0.0f;
				float to_time = 0.3f;
				// Dark backdrop turned on here and turned off again by BackOff in PushSkipButton.
				GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 10, 10, 0.7f, 0);
				
				// Delays chain by 0.3 s: with the bonus, the damage row runs 0 to 0.3 s and the
				// bonus sprite 0.3 to 0.6 s. Only the last tween started passes is_finish, so
				// MoveEnd runs once after everything has arrived.
				if(result_data.isLastAttackBonus)
				{
					SetTween(my_damage_.main_obj, to_time, delay_time);
					delay_time += to_time;
					SetTween(lastAttackBonus_spr_.gameObject, to_time, delay_time, true);
					delay_time += to_time;
				}
				else
				{
					SetTween(my_damage_.main_obj, to_time, delay_time, true);
					delay_time += to_time;
				}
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
				// Moves only local x to 0, keeping y and z; onstart calls StartPlaySe on this
				// object by name when each delayed tween begins, so the sound plays once per row.
				Hashtable hash = new Hashtable();
				hash.Add("islocal", true);
				hash.Add("x", 0);
				hash.Add("delay", delay_time);
				hash.Add("time", to_time);
				hash.Add("onstart", "StartPlaySe");
				hash.Add("onstarttarget", this.gameObject);
				hash.Add("easetype", iTween.EaseType.easeOutQuart);
				// Only the final tween gets oncomplete; MoveEnd is found by name, so renaming it
				// silently stops the button being armed.
				if (is_finish) 
				{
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
				// Old delegates are cleared before PushSkipButton is set, so a tap runs only this
				// handler; the object and its BoxCollider are enabled so taps register.
				if(battle_.screen_button != null)
				{
					battle_.screen_button.DelegateClear();
					battle_.screen_button.SetDelegate(PushSkipButton);
					battle_.screen_button.gameObject.SetActive(true);
					BoxCollider b = battle_.screen_button.gameObject.transform.GetComponent<BoxCollider>();
					if(b) b.enabled = true;
				}
			}
			
			/// <summary>
			/// リザルトスキップボタンを押した
			/// </summary>
			private void PushSkipButton(int flag)
			{
				// Undoes MoveEnd so later taps do nothing, then removes the backdrop, hides the
				// panel and hands control back through push_end.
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
			/// プレイヤーダメージを加算する
			/// </summary>
			/// <param name="damage">Damage.</param>
			public void addMyselfDamage(int damage)
			{
				// Each add updates both its own total and totalAllDamage, which keeps the sum
				// consistent; the additions are plain int arithmetic.
				result_data.totalMyDamage   += damage;
				result_data.totalAllDamage  += damage;
			}
			
			/// <summary>
			/// フレンドダメージを加算する
			/// </summary>
			/// <param name="damage">Damage.</param>
			public void addFriendDamage(int damage)
			{
				result_data.totalOtherDamage += damage;
				result_data.totalAllDamage  += damage;
			}
			
			/// <summary>
			/// 削除
			/// </summary>
			protected override void OnDestroy()
			{
				// Base cleanup runs first, then each row's references are dropped and the fields
				// are nulled.
				base.OnDestroy();
				if(my_damage_ != null)
				{
					my_damage_.destroy();
				}
				if(other_damage_ != null)
				{
					other_damage_.destroy();
				}
				if(all_damage_ != null)
				{
					all_damage_.destroy();
				}
				my_damage_ = null;
				other_damage_ = null;
				all_damage_ = null;
				content_ = null;
				lastAttackBonus_spr_ = null;
			}
			
			/// <summary>
			/// 削除用クラス
			/// </summary>
			[System.Serializable]
			class MoveObject
			{
				/// <summary>
				/// Pairs a row's GameObject with its number display; destroy only clears the two
				/// references and does not destroy the objects.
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
