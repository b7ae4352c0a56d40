/*
 * A reusable modal popup that shows ranking rewards from a UserRankingLogData, either as a
 * class-change summary or as class and private rank results. Initialize hides it and points the OK
 * button at CloseStart. OpenStart refuses to run while the popup is active; otherwise it routes
 * the Android back key to the OK button, darkens the background, pushes a button layer, fills the
 * chosen layout, activates the popup and starts LoadBaseTexture. LoadBaseTexture loads every
 * binder texture in turn and then scales the panel up from zero. Closing shrinks it over 0.3 s,
 * then Close pops two button layers and deactivates it; the black background stays until
 * RewardAllEnd.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Academy.Common;
using Academy.UI;
using API;
using GameTextBank;

namespace Academy.MyRoom
{
	public class RewardPopup : MonoBehaviour
	{
		/// <summary>
		/// Scene key for every GameTextList lookup in this popup.
		/// </summary>
		private const string SceneNamePopup = "Popup";
		
		[SerializeField]
		private ButtonTemplate ok_button_;
		[SerializeField]
		private GameObject scaling_obj_;
		[SerializeField]
		private UITexture base_texture_;
		[SerializeField]
		private UITexture frame_texture_;

		[SerializeField]
		private RewardUIClassChange reward_ui_class_change_;
		[SerializeField]
		private RewardUIRank reward_ui_rank_;

		/// <summary>
		/// Each entry pairs a TextureList tag with the binder that loads the matching file in
		/// LoadBaseTexture.
		/// </summary>
		[SerializeField]
		private BinderFile[] binders_;
		[SerializeField]
		private AndroidBackKey android_back_key_;

		[SerializeField]
		private RewardUIItem reward_ui_item_prefab_;

		[Serializable]
		private class RewardUIClassChange
		{
			public GameObject present_obj_;

			public UILabel term_rank_title_;
			public UILabel term_rank_;
			public UISprite term_rank_underline_;

			public UILabel term_present_title_;
			public UILabel term_present_;

			public UILabel class_title_;
			public UILabel class_name_;
			public UISprite class_icon_;
			public UISprite class_underline_;
			public Transform class_offset_; // プレゼントの位置合わせ用
			
			public UILabel class_rank_id_present_title_;
			public UILabel class_rank_id_present_;
			public UILabel term_no_prezent_;
			
			[HideInInspector]
			public List<RewardUIItem> term_ui_item_list_ = new List<RewardUIItem>();
		}
		[Serializable]
		private class RewardUIRank
		{
			public GameObject present_obj_;

			public UILabel class_rank_title_;
			public UILabel class_rank_;
			public UISprite class_rank_underline_;
			public UILabel class_no_prezent_;
			
			public UILabel private_rank_title_;
			public UILabel private_rank_;
			public UISprite private_rank_underline_;		
			public UILabel private_no_prezent_;
			
			[HideInInspector]
			public List<RewardUIItem> class_reward_ui_item_list_ = new List<RewardUIItem>();
			[HideInInspector]
			public List<RewardUIItem> private_reward_ui_item_list_ = new List<RewardUIItem>();
		}

		[Serializable]
		struct BinderFile
		{
			public string tag_;
			public SetBinderTexture binder_;
		}

		public enum RewardType
		{
			ClassChange,
			Rank,
		}

		public void Initialize()
		{
			this.gameObject.SetActive(false);
			this.ok_button_.SetDelegate(this.CloseStart);
		}

		public bool IsOpen()
		{
			return this.gameObject.activeSelf;
		}

		/// <summary>
		/// Only an inactive popup can open, so CanOpen is always the opposite of IsOpen.
		/// </summary>
		public bool CanOpen()
		{
			if (this.gameObject.activeSelf == true)
			{
				return false;
			}

			return true;
		}

		public void OpenStart(RewardType reward_type, UserRankingLogData user_ranking_log)
		{
			if (this.CanOpen() == false)
			{
				Debug.LogWarning("Can't open.");
				return;
			}

			// From here on the back key clicks the OK button, so it closes the popup the same way
			// the button does.
			this.android_back_key_.SetSendMessageObject(this.ok_button_.gameObject, "OnClick");
			
			// The black background is not removed by Close; it stays until RewardAllEnd calls
			// BackOff.
			GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 201, 0.7f, 0);
			// This is the first of two layers. CloseStart pushes the second, and Close pops both.
			GameSystem.button_controller.NextLayer();
			
			// Content is filled while the object is still inactive, so the first frame shown is
			// already complete.
			SetRewardUI(reward_type, user_ranking_log);

			this.gameObject.SetActive(true);

			StartCoroutine(this.LoadBaseTexture());
		}
		
		public void RewardAllEnd()
		{
			GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
		}
		
		
		
		/// <summary>
		/// Each binder coroutine is awaited before the next one starts, and the base texture stays
		/// transparent until all of them finish.
		/// </summary>
		private IEnumerator LoadBaseTexture()
		{
			// 表示されてしまうので一旦透明にしておく
			this.base_texture_.alpha = 0f;
			
			foreach (BinderFile binder in this.binders_)
			{
				string filename = TextureList.GetFileName (binder.tag_);
				// The callback calls Apply on each loaded texture.
				yield return StartCoroutine(binder.binder_.LoadTexture(filename, p => { p.Apply (); }));
			}
			
			this.base_texture_.alpha = 1f;
			
			// 表示の瞬間に右上に出てしまうので「拡大しながら」表示する
			Vector3 scale = Vector3.one;
			scale.x = 0f;
			scale.y = 0f;
			this.scaling_obj_.transform.localScale = scale;
			
			Hashtable args = new Hashtable ();
			
			float delay = 0f;
			args.Clear ();
			args.Add ("x", 1.0f);
			args.Add ("y", 1.0f);
			args.Add ("delay", delay);
			args.Add ("time", 0.3f);
			args.Add ("easetype", iTween.EaseType.easeOutQuint);
			iTween.ScaleTo (this.scaling_obj_, args);
			
			// Open is called by name once the tween's time plus its delay has passed.
			Invoke ("Open", 0.3f + delay);
		}
		
		private void Open()
		{
		}
		
		/// <summary>
		/// The OK button's delegate. The back key is pointed at no object first, so it no longer
		/// sends OnClick while the shrink plays.
		/// </summary>
		private void CloseStart(int flag)
		{
			this.android_back_key_.SetSendMessageObject(null, "OnClick");
			
			// This second layer is held during the shrink; Close pops it together with the one
			// from OpenStart.
			GameSystem.button_controller.NextLayer();
			
			Hashtable args = new Hashtable ();
			
			float delay = 0;
			args.Clear ();
			args.Add ("x", 0.0f);
			args.Add ("y", 0.0f);
			args.Add ("delay", delay);
			args.Add ("time", 0.3f);
			args.Add ("easetype", iTween.EaseType.easeOutQuint);
			iTween.ScaleTo (this.scaling_obj_, args);
			
			// Close runs 0.3 s later, when the shrink tween should be finished.
			Invoke ("Close", 0.3f + delay);
		}
		
		/// <summary>
		/// 非表示にします。
		/// </summary>
		private void Close()
		{
			GameSystem.button_controller.BackLayer();
			GameSystem.button_controller.BackLayer();

			// Any tween still running on the panel is stopped before the object is deactivated.
			iTween.Stop(this.scaling_obj_);
			
			this.gameObject.SetActive(false);
		}
		

		/// <summary>
		/// Both layouts are hidden first, so only the one the switch fills becomes visible. A value
		/// outside the enum leaves both hidden.
		/// </summary>
		private void SetRewardUI(RewardType reward_type, UserRankingLogData user_ranking_log)
		{
			this.reward_ui_class_change_.present_obj_.SetActive(false);
			this.reward_ui_rank_.present_obj_.SetActive(false);

			switch (reward_type)
			{
			case RewardType.ClassChange: SetRewardUIClassChange(user_ranking_log); break;
			case RewardType.Rank:        SetRewardUIRank(user_ranking_log);        break;
			}
		}
		
		private void SetRewardUIClassChange(UserRankingLogData user_ranking_log)
		{
			// A result of 0 or less prints "-". For example, graduatingClass 3 prints "2".
			int class_rank = user_ranking_log.graduatingClass - 1; // graduatingClass には「次のクラス」のIDが入っているので -1 する
			this.reward_ui_class_change_.term_rank_title_.text = string.Format(GetGameText("CLASS_CHANGE_TERM_RANK_TITLE_TEXT"), 
		                                                            			(class_rank > 0 ? class_rank.ToString("#,0") : "-"));
			// A rank of 0 or less, or a percent of -1 or less, prints "-". Otherwise the rank gets
			// group separators (1234 gives "1,234" in cultures that use commas) and the percent
			// two decimals (12.5 gives "12.50").
			this.reward_ui_class_change_.term_rank_.text = string.Format(GetGameText("CLASS_CHANGE_TERM_RANK_TEXT"),
		                                                    			(user_ranking_log.termRank > 0      ? user_ranking_log.termRank.ToString("#,0")          : "-"),
		                                                      			(user_ranking_log.termRankPercent > -1 ? user_ranking_log.termRankPercent.ToString("F2") : "-"));
			
			// Rows from an earlier opening are destroyed before new ones are built, because the
			// same popup is reused.
			foreach (RewardUIItem old in this.reward_ui_class_change_.term_ui_item_list_)
			{
				if (old != null) { GameObject.Destroy(old.gameObject); }
			}
			this.reward_ui_class_change_.term_ui_item_list_.Clear();
			
			// A null present list adds no rows and leaves the no-present label untouched. An empty
			// list shows the no-present text.
			if (user_ranking_log.termRankPresent != null)
			{
				foreach(var t in user_ranking_log.termRankPresent.Select((v, i) => new { v, i } ))
				{
					// Rows stack downward from y 70 in steps of 45, and only the first row gets
					// the title text.
					RewardUIItem ui = CreateRewardUIItem(70, this.reward_ui_class_change_.present_obj_.transform, t.i, t.v, "CLASS_CHANGE_TERM_PRESENT_TITLE_TEXT",
					                                     "CLASS_CHANGE_TERM_PRESENT_TEXT", "CLASS_CHANGE_TERM_PRESENT_NUM_UNIT");
					this.reward_ui_class_change_.term_ui_item_list_.Add(ui);
				}
				if (user_ranking_log.termRankPresent.Count == 0)
				{
					this.reward_ui_class_change_.term_no_prezent_.text = GetGameText ("CLASS_CHANGE_NO PRESENT_TEXT");
					this.reward_ui_class_change_.term_no_prezent_.gameObject.SetActive(true);
				}
			}
			
			this.reward_ui_class_change_.class_title_.text = string.Format(GetGameText("CLASS_CHANGE_CLASS_TITLE_TEXT"),
		                                                                (user_ranking_log.graduatingClass > 0 ? user_ranking_log.graduatingClass.ToString("#,0") : "-"));
			this.reward_ui_class_change_.class_name_.text = string.Format(GetGameText("CLASS_CHANGE_CLASS_NAME_TEXT"), GetClassId());
			
			this.reward_ui_class_change_.class_rank_id_present_title_.text = GetGameText("CLASS_CHANGE_CLASS_RANK_ID_PRESENT_TITLE_TEXT");
			this.reward_ui_class_change_.class_rank_id_present_.text = string.Format(GetGameText("CLASS_CHANGE_CLASS_RANK_ID_PRESENT_TEXT"), user_ranking_log.classRankIdPresent);
			
			// クラスランクのアイコン
			this.reward_ui_class_change_.class_icon_.spriteName = "classroom_rankIcon" + (user_ranking_log.nowClassRankId - 1).ToString ("D2");
			this.reward_ui_class_change_.class_icon_.MakePixelPerfect();
			
			// 下線
			ChangeUnderlineSize(this.reward_ui_class_change_.term_rank_, this.reward_ui_class_change_.term_rank_underline_);
			ChangeUnderlineSizeNewClass(this.reward_ui_class_change_.class_name_, this.reward_ui_class_change_.class_underline_, this.reward_ui_class_change_.class_icon_);

			this.reward_ui_class_change_.present_obj_.SetActive(true);
		}

		private void SetRewardUIRank(UserRankingLogData user_ranking_log)
		{
			int class_rank = user_ranking_log.graduatingClass - 1; // graduatingClass には「次のクラス」のIDが入っているので -1 する
			this.reward_ui_rank_.class_rank_title_.text = string.Format(GetGameText("CLASS_CHANGE_CLASS_RANK_TITLE_TEXT"),
		                                                            	(class_rank > 0 ? class_rank.ToString("#,0") : "-"));
			this.reward_ui_rank_.class_rank_.text = string.Format(GetGameText("CLASS_CHANGE_CLASS_RANK_TEXT"),
		                                                    	(user_ranking_log.classRank > 0      ? user_ranking_log.classRank.ToString("#,0")          : "-"),
		                                                      	(user_ranking_log.classRankPercent > -1 ? user_ranking_log.classRankPercent.ToString("F2") : "-"));
			
			foreach (RewardUIItem old in this.reward_ui_rank_.class_reward_ui_item_list_)
			{
				if (old != null) { GameObject.Destroy(old.gameObject); }
			}
			this.reward_ui_rank_.class_reward_ui_item_list_.Clear();
			
			// Same null and empty handling as the term presents, with rows starting at y 75.
			if (user_ranking_log.classRankPresent != null)
			{
				foreach(var t in user_ranking_log.classRankPresent.Select((v, i) => new { v, i } ))
				{
					RewardUIItem ui = CreateRewardUIItem(75, this.reward_ui_rank_.present_obj_.transform, t.i, t.v, "CLASS_CHANGE_CLASS_RANK_PRESENT_TITLE_TEXT",
					                                     "CLASS_CHANGE_CLASS_RANK_PRESENT_TEXT", "CLASS_CHANGE_CLASS_RANK_PRESENT_NUM_UNIT");
					this.reward_ui_rank_.class_reward_ui_item_list_.Add(ui);
				}
				if (user_ranking_log.classRankPresent.Count == 0)
				{
					this.reward_ui_rank_.class_no_prezent_.text = GetGameText("CLASS_CHANGE_NO PRESENT_TEXT");
					this.reward_ui_rank_.class_no_prezent_.gameObject.SetActive(true);
				}
			}
			
			// The private title is built from the same graduatingClass-derived class_rank as the
			// class title.
			this.reward_ui_rank_.private_rank_title_.text = string.Format(GetGameText("CLASS_CHANGE_PRIVATE_RANK_TITLE_TEXT"),
	                                                              		(class_rank > 0 ? class_rank.ToString("#,0") : "-"));
			this.reward_ui_rank_.private_rank_.text = string.Format(GetGameText("CLASS_CHANGE_PRIVATE_RANK_TEXT"),
	                                                    			(user_ranking_log.privateRank > 0      ? user_ranking_log.privateRank.ToString("#,0")          : "-"),
	                                                      			(user_ranking_log.privateRankPercent > -1 ? user_ranking_log.privateRankPercent.ToString("F2") : "-"));
			if (user_ranking_log.privateRankPresent != null)
			{
				foreach(var t in user_ranking_log.privateRankPresent.Select((v, i) => new { v, i } ))
				{
					// Private rows start at y -125, below the class rows. They go into the class
					// row list, so the next fill's clear removes them as well.
					RewardUIItem ui = CreateRewardUIItem(-125, this.reward_ui_rank_.present_obj_.transform, t.i, t.v, "CLASS_CHANGE_PRIVATE_RANK_PRESENT_TITLE_TEXT",
					                                     "CLASS_CHANGE_PRIVATE_RANK_PRESENT_TEXT", "CLASS_CHANGE_PRIVATE_RANK_PRESENT_NUM_UNIT");
					this.reward_ui_rank_.class_reward_ui_item_list_.Add(ui);
				}
				if (user_ranking_log.privateRankPresent.Count == 0)
				{
					this.reward_ui_rank_.private_no_prezent_.text = GetGameText("CLASS_CHANGE_NO PRESENT_TEXT");
					this.reward_ui_rank_.private_no_prezent_.gameObject.SetActive(true);
				}
			}
			
			// 下線
			ChangeUnderlineSize(this.reward_ui_rank_.class_rank_, this.reward_ui_rank_.class_rank_underline_);
			ChangeUnderlineSize(this.reward_ui_rank_.private_rank_, this.reward_ui_rank_.private_rank_underline_);

			this.reward_ui_rank_.present_obj_.SetActive(true);
		}
		
		/// <summary>
		/// The user's class name with "組" removed, or "-" when the name is null or empty.
		/// </summary>
		private string GetClassId()
		{
			string class_name = GameSystem.user.parameter.class_name;
			if (string.IsNullOrEmpty(class_name) == true)
			{
				return "-";
			}

			// 「組」を除去
			return class_name.Replace ("組", string.Empty).Trim();
		}

		/// <summary>
		/// The underline is the label's printed width plus 20 pixels wide and keeps its own height.
		/// </summary>
		private void ChangeUnderlineSize(UILabel label, UISprite underline)
		{
			underline.SetDimensions(((int)label.printedSize.x + 20), underline.height);
		}
		
		private void ChangeUnderlineSizeNewClass(UILabel label, UISprite underline, UISprite classIcon)
		{
			// With integer division, a printed width of 132 gives (132 - 54) / 26 = 3, which sets
			// the offset x to 3 * 13 - 20 = 19. A width of 60 gives 0, which sets it to -20.
			int peek = ((int)label.printedSize.x - 26 - 28) / (13 * 2);//文字幅が半角（13pix）の可変width変数
			this.reward_ui_class_change_.class_offset_.localPosition = new Vector3((peek * 13) -20, 0);//文字幅による表示座標調整
			// This underline also spans the class icon's width.
			underline.SetDimensions(((int)label.printedSize.x + classIcon.width + 20), underline.height);
		}
		
		private string GetGameText(string in_tag)
		{
			return GameTextList.GetTable (SceneNamePopup, in_tag).text;
		}
		/// <summary>
		/// Instantiates one reward row under in_parent at y = in_init_pos_y - 45 * in_index. For
		/// example, index 2 starting from 70 lands at -20. The number-unit tag is passed to both
		/// the number and the unit setter.
		/// </summary>
		private RewardUIItem CreateRewardUIItem(float in_init_pos_y, Transform in_parent, int in_index, UserRankingLogData.RankPresent in_present, string in_title_tag,
		                                        string in_detaile_tag, string in_num_unit_tag)
		{
			RewardUIItem ri = GameObject.Instantiate(this.reward_ui_item_prefab_) as RewardUIItem;
			Transform tran = ri.transform;
			// The parent is set before scale and position, so the two assignments that follow are
			// local to the present container.
			tran.parent = in_parent;
			tran.localScale    = Vector3.one;
			tran.localPosition = new Vector3(0, in_init_pos_y - (in_index * 45), 0);
			
			ri.SetTitleLabel(in_index == 0 ? GetGameText(in_title_tag) : string.Empty);
			ri.SetIconSprite(in_present.id);
			ri.SetRewardDetaileLabel(string.Format(GetGameText(in_detaile_tag), in_present.name));
			ri.SetRewardNumLabel(in_present.num, in_num_unit_tag);
			ri.SetRewardUnitLabel(in_present.unit, in_num_unit_tag);
			ri.SetActive(true);

			return ri;
		}
		
		#region MonoBehaviour implement.
		
		/// <summary>
		/// Destroys the two UITexture components, then passes each stored RewardUIItem component to
		/// Destroy and sets the item lists to null.
		/// </summary>
		void OnDestroy()
		{
			if (this.base_texture_ != null)
			{
				UnityEngine.GameObject.Destroy(this.base_texture_);
				this.base_texture_ = null;
			}
			if (this.frame_texture_ != null)
			{
				UnityEngine.GameObject.Destroy(this.frame_texture_);
				this.frame_texture_ = null;
			}
			
			if (this.reward_ui_class_change_ != null && this.reward_ui_class_change_.term_ui_item_list_ != null)
			{
				for (int i = 0; i < this.reward_ui_class_change_.term_ui_item_list_.Count; i++)
				{
					GameObject.Destroy(this.reward_ui_class_change_.term_ui_item_list_[i]);
					this.reward_ui_class_change_.term_ui_item_list_[i] = null;
				}
				this.reward_ui_class_change_.term_ui_item_list_.Clear();
				this.reward_ui_class_change_.term_ui_item_list_ = null;
			}
			
			if (this.reward_ui_rank_ != null && this.reward_ui_rank_.class_reward_ui_item_list_ != null)
			{
				for (int i = 0; i < this.reward_ui_rank_.class_reward_ui_item_list_.Count; i++)
				{
					GameObject.Destroy(this.reward_ui_rank_.class_reward_ui_item_list_[i]);
					this.reward_ui_rank_.class_reward_ui_item_list_[i] = null;
				}
				this.reward_ui_rank_.class_reward_ui_item_list_.Clear();
				this.reward_ui_rank_.class_reward_ui_item_list_ = null;
			}
			if (this.reward_ui_rank_ != null && this.reward_ui_rank_.private_reward_ui_item_list_ != null)
			{
				for (int i = 0; i < this.reward_ui_rank_.private_reward_ui_item_list_.Count; i++)
				{
					GameObject.Destroy(this.reward_ui_rank_.private_reward_ui_item_list_[i]);
					this.reward_ui_rank_.private_reward_ui_item_list_[i] = null;
				}
				this.reward_ui_rank_.private_reward_ui_item_list_.Clear();
				this.reward_ui_rank_.private_reward_ui_item_list_ = null;
			}
		}
		
		#endregion
	}
}
