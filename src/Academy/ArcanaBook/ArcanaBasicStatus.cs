/*
 * Fills the arcana book's status and detail panels from an ArcanaData record. ArcanaBasicStatus
 * writes the five stat values and the action-count range into labels. ArcanaDetileStatus adds
 * skill names, the special move, property names, the illustrator name and the rank sprite. It also
 * keeps a three-page indicator in step with a centered scroll view. SetArcanaStatusData runs Init
 * first, so it works whether or not Start has run; for non-big arcana it swaps in the manager's
 * record for the arcana's suit before filling anything.
 */
using UnityEngine;
using System.Collections.Generic;
using Academy;
using Academy.Arcana;

namespace Academy.ArcanaBook
{
	public class ArcanaBasicStatus : MonoBehaviour
	{
		[SerializeField] protected UILabel status_hp_label_;
		[SerializeField] protected UILabel status_atk_label_;
		[SerializeField] protected UILabel status_def_label_;
		[SerializeField] protected UILabel status_agi_label_;
		[SerializeField] protected UILabel status_bea_label_;

		[SerializeField] protected UILabel status_atkmin_label_;
		[SerializeField] protected UILabel status_atkmax_label_;

		/// <summary>
		/// Each stat is written as plain integer text. The min label is hidden when the two action
		/// counts are equal: min 2 and max 2 shows only the max label, while 1 and 3 shows both.
		/// </summary>
		public void SetStatusData(ArcanaData arcana_data)
		{
			SetStatusData(status_hp_label_, arcana_data.hp);
			SetStatusData(status_atk_label_, arcana_data.pow);
			SetStatusData(status_def_label_, arcana_data.def);
			SetStatusData(status_agi_label_, arcana_data.agi);
			SetStatusData(status_bea_label_, arcana_data.beauty);

			this.status_atkmin_label_.text = arcana_data.min_action_count.ToString();
			this.status_atkmax_label_.text = arcana_data.max_action_count.ToString();
			this.status_atkmin_label_.gameObject.SetActive(arcana_data.min_action_count != arcana_data.max_action_count);
		}
		private void SetStatusData(UILabel label, int now)
		{
			//	ステータス値を設定
			label.text = now.ToString();
		}
	}


	public class ArcanaDetileStatus : ArcanaBasicStatus
	{
		#region public フィールド属性
		public const int NormalSkillFirstIndex = 0;		//! 通常スキル一列目 配列index(ステータス注意の為、別にindex)
		/// <summary>
		/// Index MaxNormalSkill (6) of skill_data holds the special move, so skill_data needs at
		/// least seven entries.
		/// </summary>
		public const int MaxNormalSkill = 6;			//! 通常スキル表示数
		#endregion


		#region serialize_變數
		[SerializeField] private UILabel[] skill_label_;
		[SerializeField] private UILabel[] special_label_;
		[SerializeField] private UILabel special_move_label_;
		[SerializeField] private UILabel special_description_label_;
		[SerializeField] private UISprite arcana_rank_sprite_;
		[SerializeField] private UILabel arcana_name_label_;
		[SerializeField] private UILabel Illustrator_name_label_;
		[SerializeField] private UIScrollView scroll_view_;

		[SerializeField] private Transform Illustrator_name_trans_;

		[SerializeField] private Academy.Common.PageNumList status_page_num_;
		[SerializeField] private UICenterOnChild center_child_;

		[SerializeField] private UISprite designer_degree_sprite_;

		#endregion


		#region private 動作
		private bool is_init_ = false;	//!< 初期化済みフラグ
		#endregion


		#region public Method
		/// <summary>
		/// アルカナステータス表示
		/// </summary>
		/// <param name="arcana_data"></param>
		public void SetArcanaStatusData(ArcanaData arcana_data)
		{
			this.Init();//!< 念のため初期化確認
			// 大アルカナじゃなければ、スクロールビュー初期化する
			if (false == IsBigArcana(arcana_data.type)) {
				this.scroll_view_.ResetPosition();
				// Passes the hp label's parent straight to OnCenter, so the page indicator matches
				// the reset scroll position without waiting for the centering callback.
				OnCenter(this.status_hp_label_.cachedTransform.parent.gameObject);

				//スート情報を渡してステータスを作り直す
				arcana_data = GameSystem.arcana_manager.arcana_data[arcana_data.suit];
				// arcana_data now holds the manager's record for the suit, so the rank sprite and
				// everything below come from it, including the second big-arcana check.
				ArcanaRankSet(arcana_data.rank,arcana_data.appearance_id);
			}

			// 「重複」を排除したスキルデータを生成する
			List<int> l_no_duplication_skill_ids = new List<int>();
			// Collects up to six skill ids, dropping zeros and repeats while keeping first-seen
			// order. For example [3,0,3,5,0,7] gives [3,5,7], so labels 0 to 2 get names and
			// labels 3 to 5 are blanked.
			for ( int i = 0; i < MaxNormalSkill; ++i ) {
				if ( arcana_data.skill_data[i] == 0 ) {
					Debug.LogWarningFormat("Invalid skill id : {0}.", arcana_data.skill_data[i]);
					continue;
				}
				if ( l_no_duplication_skill_ids.Contains(arcana_data.skill_data[i]) ) { continue; }
				l_no_duplication_skill_ids.Add(arcana_data.skill_data[i]);
			}

			// 生成した重複スキルを除外したスキルデータからスキルの名前を設定する
			for ( int i = 0; i < MaxNormalSkill; ++i ) {
				// Stops at the first missing label instead of indexing past the array.
				if ( this.skill_label_ == null || this.skill_label_.Length <= i ) {
					Debug.LogWarningFormat("Invalid label index : {0}", i);
					break;
				}

				if ( l_no_duplication_skill_ids.Count <= i ) {
					// 生成したスキルデータの数が足りないなら配列の範囲外にならないよう対策
					this.skill_label_[i].text = string.Empty;
				} else {
					this.skill_label_[i].text = Academy.Skill.SkillManager.GetSkillData(l_no_duplication_skill_ids[i]).name;
				}
			}

			// 絵描き
			Illustrator_name_label_.text = arcana_data.designer;

			Academy.Skill.SkillData l_special_move_data;
			// An id of 0 in the special move slot blanks both its name and its description.
			if ( arcana_data.skill_data[MaxNormalSkill] == 0 ) {
				Debug.LogWarningFormat("Invalid skill id : {0}.", arcana_data.skill_data[MaxNormalSkill]);
				this.special_move_label_.text = string.Empty;
				this.special_description_label_.text = string.Empty;
			} else {
				l_special_move_data = Academy.Skill.SkillManager.GetSkillData(arcana_data.skill_data[MaxNormalSkill]);
				this.special_move_label_.text = l_special_move_data.name;
				this.special_description_label_.text = l_special_move_data.description;
			}

			// 大アルカナじゃなければ
			if (false == IsBigArcana(arcana_data.type)) {
				// 個性
				List<Academy.GameData.NameData> l_arcana_property_data_list = AppGameData.temporary.arcana_property_data;
				for (int i = 0; i < special_label_.Length; i++)
				{
					// A property id that fails the lookup throws, the exception is swallowed, and
					// the label falls through to being blanked; continue skips the blanking only
					// on success.
					if (i < arcana_data.propertys.Count)
					{
						//存在しないIDだったら気にしない
						try
						{
							special_label_[i].text = l_arcana_property_data_list[arcana_data.propertys[i]].name;
							continue;
						}
						catch
						{
						}
					}
					special_label_[i].text = string.Empty;
				}
				SetStatusData(arcana_data);
			}


			// 絵描き
			float l_x_pos = 211 - Illustrator_name_label_.text.Length * Illustrator_name_label_.fontSize;

			// Shifts the name left by one font size per character. Five characters at fontSize 20
			// gives x = 211 - 100 = 111, and y and z are kept.
			this.Illustrator_name_trans_.localPosition = new Vector3(l_x_pos, this.Illustrator_name_trans_.localPosition.y, this.Illustrator_name_trans_.localPosition.z);

			// Only degrees 0 and 1 pick a sprite; any other value leaves the previous sprite in
			// place.
			if (0 == arcana_data.designer_degree)
			{
				designer_degree_sprite_.spriteName = "arcana_txt_01";
			}
			else if (1 == arcana_data.designer_degree)
			{
				designer_degree_sprite_.spriteName = "arcana_txt_02";
			}
		}

		public void ArcanaDegreeSet(string degree)
		{
			arcana_name_label_.text = degree;
		}

		/// <summary>
		/// With appearanceId 0 the rank is appended to the prefix, so rank 3 gives
		/// common_rank_b_03. Any other appearanceId uses one fixed sprite regardless of rank.
		/// </summary>
		public void ArcanaRankSet(int rank,int appearanceId)
		{
			if(appearanceId == 0)
			{
				arcana_rank_sprite_.spriteName = "common_rank_b_0" + rank;
			}
			else
			{
				arcana_rank_sprite_.spriteName = "common_rank_b_09";
			}
		}
		#endregion

		#region private Method
		/// <summary>
		/// 初期化処理
		/// </summary>
		private void Init()
		{
			if (false == is_init_) {
				is_init_ = true;

				// Routes the scroll view's centering to OnCenter. The indicator gets three pages,
				// one per eStatusScrollChild value, and starts on page 0 with its arrows hidden.
				center_child_.onCenter = OnCenter;
				status_page_num_.Initialize(3);
				status_page_num_.SetArrowViewActive(false);
				status_page_num_.SetPageNum(0);
			}
		}
		#endregion

		#region MonoBehaviour
		void Start()
		{
			this.Init();
		}
		#endregion

		#region delegate
		/// <summary>
		/// オブジェクトの中心に来た際のコールバック
		/// </summary>
		/// <param name="go">センターに来たオブジェクト</param>
		private void OnCenter(GameObject go)
		{
			// Maps the centered child's name to a page index; any other name leaves the indicator
			// unchanged.
			if (go.name == "StatusBackSprite") {
				status_page_num_.SetPageNum((int)eStatusScrollChild.Status);
			} else if (go.name == "SkillBackSprite") {
				status_page_num_.SetPageNum((int)eStatusScrollChild.Skill);
			} else if (go.name == "EffectBackSprite") {
				status_page_num_.SetPageNum((int)eStatusScrollChild.Property);
			}
		}
		#endregion

		/// <summary>
		/// 大アルカナかチェック
		/// </summary>
		/// <param name="in_arcana_type"></param>
		/// <returns></returns>
		private enum eStatusScrollChild
		{
			/// <summary>
			/// Declaration order gives the page indices 0, 1 and 2 that are passed to SetPageNum.
			/// </summary>
			Status,		// ステータス
			Skill,		// スキル
			Property,	// プロパティ
		}

		private bool IsBigArcana(int in_arcana_type)
		{
			return in_arcana_type == (int)ArcanaType.BigArcana;
		}
	}
}
