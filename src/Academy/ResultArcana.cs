/*
 * Fills an arcana result panel with before-and-after stats, EXP and EVP bars, level-up popups and
 * a garment list popup. SetParameter comes first: it snapshots the old stats, fills the UI and
 * re-enables the component. AddExp then queues EXP, which Update feeds in through IncreaseExp at
 * about a fifth of the level's max EXP per second, levelling up through arcana_manager when the
 * gauge fills. SkipLevelUp spends the queue at once. When its EXP is spent each panel counts
 * itself in the static end_arcana. Once that equals max_arcana, the panel flips between two pages
 * every change_time_ seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.Common;
using Academy.UI;
using Academy.Arcana;

namespace Academy
{
    namespace Arcana
    {

		//---------------------------------------------------------
		//UIのデータ管理
		//---------------------------------------------------------
		public class ResultArcana : MonoBehaviour
		{
			//---

			const float change_time_ = 3.0f;

			/// <summary>
			/// These prefixes go in front of label text and are closed with "[-]", NGUI's inline
			/// color syntax.
			/// </summary>
			const string default_text_color_ = "[000000]";
			const string up_text_color_ = "[00FFFF]";
			const string down_text_color_ = "[FF0000]";

			//ランク
			const string rank_sprite_top_ = "arcana_bk_hd_";	//スプライト名

			//---
			[System.Serializable]
			class ParameterOpj
			{
				[SerializeField]public ArcanaIcon arcana_icon;
				[SerializeField]public UITexture arcana_img_;           //アルカナ画像
				[SerializeField]public UILabel name_label;              //アルカナ名

				[SerializeField]public UISprite rank_label;             //ランクラベル
				[SerializeField]public UILabel level_label;				//レベル(表示)
				[SerializeField]public Academy.Common.SpriteNumber level_sprite;				//レベル(表示)
				[SerializeField]public List<UILabel> up_level_label;

				[SerializeField]public List<UILabel> up_pow_label;		        //パラメーター(攻撃) … 0：合成前の値、1：変動の値
				[SerializeField]public List<UILabel> up_def_label;		        //パラメーター(防御)
				[SerializeField]public List<UILabel> up_hp_label;               //パラメーター(スタミナ)
				[SerializeField]public List<UILabel> up_agi_label;		        //パラメーター(技)
				[SerializeField]public List<UILabel> up_beauty_label;           //パラメーター(魅力)
				[SerializeField]public UILabel evp_label;				        //パラメーターのEVP
				[SerializeField]public UILabel exp_label;				        //パラメーターのEXP
				[SerializeField]public UISlider evp_bar;				        //パラメーターバーのEVP
				[SerializeField]public UISlider exp_bar;				        //パラメーターバーのEXP
				[SerializeField]public IncreasedValueParams increased_exp_ = new IncreasedValueParams();		//増減数値パラメーター (EXP等)
			}

			[System.Serializable]
			class IncreasedValueParams
			{
				[SerializeField]IncreaseValue prefab_;
				[SerializeField]Transform parent_;

				IncreaseValue obj_;

				[SerializeField]Vector2 position_ = Vector2.zero;	//座標
				[SerializeField]int fontsize_ = 26;					//フォントサイズ
				[SerializeField]float move_value_ = 20.4f;			//移動量

				public IncreaseValue obj
				{
					get
					{
						return obj_;
					}
				}

				public IncreaseValue Create()
				{
					// The object is created on the first call only. Without a prefab, Create
					// returns null and callers check obj before using it.
					if(obj_ == null && prefab_ != null)
					{
						obj_ = Object.Instantiate(prefab_) as IncreaseValue;
						obj_.transform.parent = parent_;
						obj_.transform.localPosition = position_;
						obj_.transform.localRotation = Quaternion.identity;
						obj_.transform.localScale = Vector3.one;
						obj_.SetFontSize(fontsize_);
						obj_.InitTweenPosition(move_value_);
					}
					return obj_;
				}
			}


			//---
			//パラメーターオブジェクト
			[SerializeField]
			ParameterOpj param_obj_ = new ParameterOpj();

			//変動後用
			[SerializeField]Transform levelup_pop_;
			[SerializeField]Transform levelup_pop_anchor_;

			//変動前のアルカナデータを保存
			ArcanaData before_arcana_data = new ArcanaData();


			//ベース
			[SerializeField]
			UISprite base_sprite_;
			[SerializeField]
			UISprite level_sprite_;


			//追加アルカナの情報
			[SerializeField]
			ArcanaCard arcana_card_;

			[SerializeField]
			GameObject garment_obj_;
			[SerializeField]
			DecisionButton garment_btn_;
			[SerializeField]
			UILabel garment_label_;

			[SerializeField]
			ArcanaBook.ArcanaItemPopupList prefab_select_popup_;
			BattleArcanaData arcana_data_ = null;
			GameObject param_0_ = null;
			GameObject param_1_ = null;
			bool is_levelup_end_ = false; // パラメーターアップ演出飛ばし
			float time_count_ = 0; // 切り替え時間計測用
			int add_exp_ = 0;
			/// <summary>
			/// EXP added per second, set to max_exp / 5 with integer division. For example, a
			/// max_exp of 1000 gives 200 per second, so one full level takes about five seconds.
			/// </summary>
			int add_exp_speed_ = 0;
			bool is_level_up_ = false;
			bool is_add_exp_ = false;
			bool is_skip_ = false;
			ArcanaBook.ArcanaItemPopupList select_popup_ = null;

			bool view_backon_ = false;
			//---
			public delegate void PushDelegate();
			public PushDelegate push_play_gauge_se{get;set;}	//ゲージ増減のSEを鳴らしたい
			public PushDelegate push_stop_gauge_se{get;set;}	//ゲージ増減のSEを止めたい

			public bool is_animeend = false;
			public int add_hp = 0;
			/// <summary>
			/// Shared by every panel. Each panel adds one to end_arcana when its EXP animation
			/// ends, and Update waits until this sum equals max_arcana.
			/// </summary>
			public static int max_arcana = 0;
			public static int end_arcana = 0;
			//---

			//--- 処理飛ばし制御中
			public bool is_levelup_end { get { return is_levelup_end_; } }

			//---
			public void SetParameter(BattleArcanaData data,bool view_garment, bool view_backon = false)
			{
				arcana_data_ = data;

				// The values are copied into a separate object because IncreaseExp changes
				// arcana_data_ and may replace it. The snapshot feeds the left column and the
				// change checks.
				before_arcana_data.pow = arcana_data_.pow;
				before_arcana_data.def = arcana_data_.def;
				before_arcana_data.agi = arcana_data_.agi;
				before_arcana_data.level = arcana_data_.level;
				before_arcana_data.hp = arcana_data_.hp;
				before_arcana_data.beauty = arcana_data_.beauty;

				//リセット・セッティング
				SetUIData();
				// Turning each object off and on makes Unity run its disable and enable callbacks
				// again.
				base_sprite_.gameObject.SetActive(false);
				base_sprite_.gameObject.SetActive(true);
				level_sprite_.gameObject.SetActive(false);
				level_sprite_.gameObject.SetActive(true);

				if(garment_btn_ != null)
				{
					setGarment(data.garments);

					// The popup is made once and then reused by later SetParameter calls.
					if(select_popup_ == null)
					{
						select_popup_ = Object.Instantiate(prefab_select_popup_) as ArcanaBook.ArcanaItemPopupList;
						select_popup_.transform.parent = this.transform;
						select_popup_.transform.localPosition = Vector3.zero;
						select_popup_.transform.localScale = Vector3.one;

						select_popup_.SetSortOrder(11,12);
					}

					select_popup_.Hide();

					// This comes after setGarment, so it hides the garment area even when garments
					// exist.
					if(! view_garment) garment_obj_.SetActive(false);
				}

				param_obj_.increased_exp_.Create();

				// Turns Update back on and resets the end and skip flags for the new run.
				enabled = true;
				is_animeend = false;
				is_skip_ = false;
				is_levelup_end_ = false;

				view_backon_ = view_backon;
			}

			void setGarment(List<int> garmentList)
			{
				garment_btn_.DelegateClear();
				// The delegate is already cleared, so with no garments the hidden button also has
				// no action.
				if(garmentList == null || garmentList.Count == 0)
				{
					garment_obj_.SetActive(false);
					return;
				}

				garment_obj_.SetActive(true);
				int garment_num = 0;
				{
					garment_num = garmentList.Count;
				}

				string text;
				{
					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("Battle","BATTLE_GARMENT_TEXT");
					text = table.text;
					if(garment_num == 22)	text = GameTextBank.GameTextList.GetTable("Battle","BATTLE_GARMENTMAX_TEXT").text;
				}

				// The text's {0} receives the garment count.
				garment_label_.text = string.Format(text, garment_num);

				garment_btn_.SetDelegate(view_garmentDetail);
			}

			void view_garmentDetail(int flag)
			{
				select_popup_.Setup(arcana_data_.garments,ArcanaBook.ArcanaItemUIBase.ItemType.kItemTypeGarment);
				

				//説明文は表示しない
				for(int i = 0 ; i < arcana_data_.garments.Count ; i++)
				{
					select_popup_.SetVisibleAbilityDesc(i, true, false);
				}


				string text;
				{
					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("ArcanaBook","ARCANABOOK_EQUIP_GARMENT_EFFECT_LIST");
					text = table.text;
				}
				select_popup_.SetDescriptionText(text);
				select_popup_.SetTitleText(string.Empty);

				string empty_text;
				{
					GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable("ArcanaBook","ARCANABOOK_EMPTY_LIST_EQUIP_GARMENT");
					empty_text = table.text;
				}
				select_popup_.SetEmptyInfoText(empty_text);

				select_popup_.SetActiveButtons(false);

				select_popup_.SetCancelDelegate(end_garmentDetail);
			}

			void end_garmentDetail(int flag)
			{
				select_popup_.Close();

				// view_backon_ comes from SetParameter and restores the dark background after the
				// popup closes.
				if(view_backon_)
				{
					GameSystem.fade_controller.BackOn(Academy.UI.FadeController.BackType.kBlack, 0,18, 0.7f, 0);
				}


			}

			public void SetFriendArcana(ArcanaData data)
			{
				param_obj_.arcana_icon.SetDataFriend(data);
				// The icon updates now. The large image loads over later frames.
				StartCoroutine(loadTexture_full(data));
			}

			public void ActiveWeekEffect(bool in_active,ArcanaData in_arcana_data)
			{
				if(arcana_card_ == null)
				{
					return;
				}

				if(in_active)
				{
					arcana_card_.SetActiveWeekEffect(in_active , in_arcana_data);
				}
				else
				{
					arcana_card_.WeekEffctActive(in_active);
				}
			}

		
			//---
			IEnumerator loadTexture_full(ArcanaData data)
			{
				UITexture p = param_obj_.arcana_img_;
				Texture2D tex = null;

				if(p != null)
				{
					// A positive dispArcanaId takes the place of id for the image.
					int use_arcana_id = data.id;
					if(0 < data.dispArcanaId)
					{
						use_arcana_id = data.dispArcanaId;
					}

					string name = GameSystem.arcana_manager.GetArcanaUpSpriteName(use_arcana_id, true);
					if(tex == null || tex.name != name)
					{
						//一旦非表示に
						p.gameObject.SetActive(false);

						//古いテクスチャは解放
						Destroy(tex);

						//テクスチャーをロード
						yield return GameSystem.scene_controller.StartCoroutine
							(GameSystem.binder.LoadFile(GameSystem.scene_controller, name));
						// This coroutine waits for the binder load run on scene_controller. A
						// missing key afterwards means the load failed, so it logs and stops with
						// the image still hidden.
						if( ! GameSystem.binder.load_files.ContainsKey( name) ){
							Debug.LogError(string.Format("Failed to load file({0})", name));
							yield break;
						}

						//テクスチャーを参照
						tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
						tex.name = name;
						tex.LoadImage( GameSystem.binder.load_files[name]);
						// Apply(true, true) updates the mipmaps and frees the CPU-side pixel copy.
						tex.Apply(true, true);
						p.mainTexture = tex;
        
						p.MakePixelPerfect();

						// The raw bytes are released once they have been decoded into the texture.
						GameSystem.binder.RemoveFile(name);

						param_obj_.arcana_img_ = p;
					}
				}
			}

			public void AddExp(int add_exp)
			{
				// is_add_exp_ is set only for a positive amount. It decides whether the finished
				// data is written back to arcana_manager.
				is_add_exp_ = add_exp > 0;
				add_exp_ = add_exp;
				add_exp_speed_ = arcana_data_.max_exp / 5;
				if(param_obj_.increased_exp_.obj != null)
				{
					param_obj_.increased_exp_.obj.StartMove((uint)add_exp);
				}
			}

			public void SkipLevelUp()
			{
				// With skip set, each call adds all remaining EXP. For example, with 150 queued,
				// the first call adds 150 and returns true. The second finds 0 left, writes the
				// data back, counts the panel as ended and returns false.
				do
				{
				}
				while(IncreaseExp(true));
				
				// A level-up reached while skipping only sets is_level_up_. The UI refresh and
				// single popup happen here, after the loop.
				if(is_level_up_)
				{
					is_level_up_ = false;
					SetUIData();
					SetParameterBar();
					CreateLevelUpPopUp();
				}
			}

			/// <summary>
			/// A negative page swaps the two pages, 0 or 1 shows that page, and any other value
			/// changes nothing. param_0_ and param_1_ must already be set by OnEnable.
			/// </summary>
			public void ChangeDisplay(int set_page = -1)
			{
				if(set_page < 0)
				{
					param_0_.SetActive(! param_0_.activeSelf);
					param_1_.SetActive(! param_1_.activeSelf);
				}
				else
				{
					if(set_page == 0)
					{
						param_0_.SetActive(true);
						param_1_.SetActive(false);
					}
					else if(set_page == 1)
					{
						param_0_.SetActive(false);
						param_1_.SetActive(true);
					}
					
				}
			}
			public void ResetDisplayTime(float _time)
			{
				// For example, 5.0 becomes 3.0 and -1.0 becomes 0.0.
				time_count_ = Mathf.Clamp(_time, 0.0f, change_time_);
			}

			//--- false を返すまでコールしてください
			bool IncreaseExp(bool is_skip = false)
			{
				// Stored so that Update keeps skipping on later frames.
				is_skip_ = is_skip;

				// 増減なし
				if(add_exp_ <= 0)
				{
					// 更新
					if(is_add_exp_ && arcana_data_ != null)
					{
						is_add_exp_ = false;
						GameSystem.arcana_manager.arcana_data[arcana_data_.suit] = arcana_data_;
					}

					if(! is_animeend)
					{
						add_hp = Mathf.Abs(arcana_data_.hp - before_arcana_data.hp);
						is_animeend = true;

						end_arcana += 1;
					}
					return false;
				}

				// For example, 200 per second over a 0.016 s frame gives 3.2, truncated to 3. The
				// amount is at least 1 and never more than what remains.
				int add_exp = (int)(add_exp_speed_ * Time.deltaTime);
				if (is_skip_) {
					add_exp = add_exp_;
				}

				if(add_exp <= 0)
				{
					add_exp = 1;
				}
				if(add_exp_ < add_exp)
				{
					add_exp = add_exp_;
				}
				arcana_data_.exp += add_exp;
				add_exp_ -= add_exp;

				// 増減あり
				{
					// 表示情報を取得
					int exp = GameSystem.arcana_manager.GetCurrentExp(
						arcana_data_.rank, arcana_data_.level, arcana_data_.exp);
					int max_exp = arcana_data_.max_exp;
					bool is_max_lv = GameSystem.arcana_manager.IsMaxLevel(
						arcana_data_.rank, arcana_data_.level);

					// se
					if(!is_skip && push_play_gauge_se != null)
					{
						push_play_gauge_se.Invoke();
						push_play_gauge_se = null;
					}
					// レベルアップ判定
					if(exp >= max_exp && ! is_max_lv)
					{
						arcana_data_ = GameSystem.arcana_manager.SetArcanaData((ArcanaData)arcana_data_);
						// 更新
						arcana_data_ = GameSystem.arcana_manager.DayCorrect(arcana_data_);

						// @@SE
					    CRI.AtomAudioPlayer.Play("BATTLE_LEVEL_UP");
						
						// スキップ
						if(is_skip == false) {
							// The speed is recomputed because the new level has its own max_exp.
							add_exp_speed_ = arcana_data_.max_exp / 5;
							SetUIData();
							CreateLevelUpPopUp();
						}
						else {
							is_level_up_ = true;
						}
					}

					// スキップは
					if(is_skip_ && param_obj_.increased_exp_.obj != null)
					{
						param_obj_.increased_exp_.obj.Skip();
					}

					// ゲージの表示
					SetParameterBar();
				}
				return true;
			}

			void CreateLevelUpPopUp()
			{
				// @@レベルアップポップの生成
				Transform pop = GameSystem.scene_controller.PoolObjectCreate(levelup_pop_);
				pop.parent = this.transform;
				pop.localScale = Vector3.one;
				// The popup is placed at the anchor, and PopStart's finish callback destroys it.
				pop.position = levelup_pop_anchor_.position;
				//
				LevelUpPop pop_instance = pop.GetComponent<LevelUpPop>();
				pop_instance.PopStart(10, delegate {
					// アニメーションの終了で削除する
					if(pop != null) {
						Destroy(pop.gameObject);
					}
				});
			}
			//-----------------------------------------------------------------------------
			//UIのデータを適用
			void SetUIData()
			{
				param_obj_.arcana_icon.SetDataFriend(arcana_data_);
				param_obj_.arcana_icon.card.is_show_garment = true;
				param_obj_.arcana_icon.card.UpdateMyArcanaGarmentNum(arcana_data_.suit);

				//スートを追加
				string suit = GameSystem.arcana_manager.GetSuitData(arcana_data_.suit).name;

				//名前
				param_obj_.name_label.text = suit + " - " + arcana_data_.name;
				//ランク
				param_obj_.rank_label.spriteName = rank_sprite_top_ + string.Format("{0:D2}", arcana_data_.rank + 1);
				//Level
				if(param_obj_.level_label != null) {
					param_obj_.level_label.text = arcana_data_.level + "[-]";
				}
				if(param_obj_.level_sprite != null)
				{
					param_obj_.level_sprite.SetNum(arcana_data_.level);
				}

				// 変動前の表示
				param_obj_.up_pow_label[0].text = default_text_color_ + before_arcana_data.pow + "[-]";
				param_obj_.up_def_label[0].text = default_text_color_ + before_arcana_data.def + "[-]";
				param_obj_.up_agi_label[0].text = default_text_color_ + before_arcana_data.agi + "[-]";
				param_obj_.up_level_label[0].text = default_text_color_ + before_arcana_data.level + "[-]";
				param_obj_.up_beauty_label[0].text = default_text_color_ + before_arcana_data.beauty + "[-]";
				param_obj_.up_hp_label[0].text = default_text_color_ + before_arcana_data.hp + "[-]";

				// プラス表示
				if(before_arcana_data.pow != arcana_data_.pow) {
					param_obj_.up_pow_label[1].gameObject.SetActive(true);
					param_obj_.up_pow_label[1].text = up_text_color_ + arcana_data_.pow + "[-]";
					SetColor(param_obj_.up_pow_label[1]);
				} else {
					param_obj_.up_pow_label[1].gameObject.SetActive(false);
				}
				if(before_arcana_data.def != arcana_data_.def) {
					param_obj_.up_def_label[1].gameObject.SetActive(true);
					param_obj_.up_def_label[1].text = up_text_color_ + arcana_data_.def + "[-]";
					SetColor(param_obj_.up_def_label[1]);
				} else {
					param_obj_.up_def_label[1].gameObject.SetActive(false);
				}
				if(before_arcana_data.agi != arcana_data_.agi) {
					param_obj_.up_agi_label[1].gameObject.SetActive(true);
					param_obj_.up_agi_label[1].text = up_text_color_ + arcana_data_.agi + "[-]";
					SetColor(param_obj_.up_agi_label[1]);
				} else {
					param_obj_.up_agi_label[1].gameObject.SetActive(false);
				}
				if(before_arcana_data.hp != arcana_data_.hp) {
					param_obj_.up_hp_label[1].gameObject.SetActive(true);
					param_obj_.up_hp_label[1].text = up_text_color_ + arcana_data_.hp + "[-]";
					SetColor(param_obj_.up_hp_label[1]);
				} else {
					param_obj_.up_hp_label[1].gameObject.SetActive(false);
				}
				if(before_arcana_data.beauty != arcana_data_.beauty) {
					param_obj_.up_beauty_label[1].gameObject.SetActive(true);
					param_obj_.up_beauty_label[1].text = up_text_color_ + arcana_data_.beauty + "[-]";
					SetColor(param_obj_.up_beauty_label[1]);
				} else {
					param_obj_.up_beauty_label[1].gameObject.SetActive(false);
				}
				if(before_arcana_data.level != arcana_data_.level) {
					param_obj_.up_level_label[1].gameObject.SetActive(true);
					param_obj_.up_level_label[1].text = up_text_color_ + arcana_data_.level + "[-]";
					SetColor(param_obj_.up_level_label[1]);
				} else {
					param_obj_.up_level_label[1].gameObject.SetActive(false);
				}

				SetParameterBar();
			}

			void SetColor(UILabel label)
			{
				label.effectStyle = UILabel.Effect.Outline8;
				label.effectColor = new Color(0.25f, 0.25f, 0.25f, 1.0f);
				label.effectDistance = new Vector2(2.0f, 2.0f);
			}

			void SetParameterBar()
			{
				// 表示情報を取得
				int exp = GameSystem.arcana_manager.GetCurrentExp(
					arcana_data_.rank, arcana_data_.level, arcana_data_.exp);
				int max_exp = arcana_data_.max_exp;
				int need_evp = GameSystem.arcana_manager.GetArcanaNeedEvp(arcana_data_.rank);

				// 表示
				param_obj_.exp_label.text = string.Empty + exp + "/" + arcana_data_.max_exp;
				// EVP counts from the rank's required EVP. For example, evp 150, need 100 and
				// max_evp 300 show "50/200" with the bar at 0.25.
				param_obj_.evp_label.text = string.Empty + (arcana_data_.evp - need_evp) + "/" + (arcana_data_.max_evp - need_evp);
				param_obj_.exp_bar.value = (float)exp / (float)max_exp;
				param_obj_.evp_bar.value = (float)(arcana_data_.evp - need_evp) / (float)(arcana_data_.max_evp - need_evp);
			}
			//-----------------------------------------------------------------------------
			void Update()
            {
				//---
				if(arcana_data_ == null){ return; }	// arcana_data_がnullでない時

				// Update does nothing else while EXP is still being added.
				if(IncreaseExp(is_skip_)) {
					return;
				}

				if(push_stop_gauge_se != null)
				{
					push_stop_gauge_se();
					push_stop_gauge_se = null;
				}

				
				is_levelup_end_ = true;

				// Every panel stays on its page with its timer at zero until all panels finish, so
				// they then switch together.
				if(max_arcana != end_arcana)
				{
					time_count_ = 0.0f;
					return;
				}
				time_count_ += Time.deltaTime;
				if(time_count_ < change_time_)
				{
					return;
				}
				time_count_ = 0.0f;
				
				//---
				ChangeDisplay();
            }

			void OnEnable()
			{
				// Page 0 is the rank label's parent and page 1 is the first pow label's
				// grandparent. Page 0 shows on each enable.
				param_0_ = param_obj_.rank_label.transform.parent.gameObject;
				param_1_ = param_obj_.up_pow_label[0].transform.parent.parent.gameObject;
				param_0_.SetActive(true);
				param_1_.SetActive(false);
				time_count_ = 0.0f;
			}
		}
	}
}
