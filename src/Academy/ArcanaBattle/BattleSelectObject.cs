/*
 * Shows the fight, escape and side-option buttons for the current arcana battle and forwards
 * presses to callbacks the controller supplies. SetSelectButton reads battle_mode and battle_type
 * from the shared battle container and chooses one of four button groups: quest when battle_mode
 * is 1, otherwise major, trans or minor. The minor group also serves Story, Special and any other
 * type. Hide, PushBattle and the fast-skip methods repeat the same choice, so they act on
 * whichever group SetSelectButton showed. OnDestroy unhooks every button and the back key.
 */
using UnityEngine;
using System;
using System.Collections;
using Academy;
using Academy.GameData;
using Academy.UI;

namespace Academy.ArcanaBattle
{
	[AddComponentMenu("ArcanaBattle/BattleSelectObject")]
	public class BattleSelectObject : BattleObjectBase {
		[System.Serializable]
		private class Buttons
		{
			public GameObject main_obj;
			public ButtonTemplate battle;
			public ButtonTemplate escape;
			public ButtonTemplate other;
			public void DelegateClear()
			{
				if (battle != null)
					battle.DelegateClear();
				if (escape != null)
					escape.DelegateClear();
				if (other != null)
					other.DelegateClear();
			}
		}
		[SerializeField]
		private Buttons      major_;
		[SerializeField]
		private Buttons      minor_;
		[SerializeField]
		private Buttons      trans_;
		[SerializeField]
		private Buttons      quest_;
		[SerializeField]
		private AndroidBackKey android_back_key_;
		[SerializeField]
		private Academy.Common.BadgeNum minor_reserve_badge_num_;
		/// <summary>
		/// Cached by SetSelectButton and read again by Hide and PushBattle, so those must run after
		/// it.
		/// </summary>
		private BattleType   arcana_type_ = BattleType.Minor;
		public BattleObjectBase.PushDelegate push_battle { get; set; }
		public BattleObjectBase.PushDelegate push_escape { get; set; }
		public BattleObjectBase.PushDelegate push_reserve { get; set; }
		public BattleObjectBase.PushDelegate push_avoidance { get; set; }
		/// <summary>
		/// Adds the four push_* delegates to the base list as they are at the time of the call;
		/// values assigned later through SetSelectButton are not added here.
		/// </summary>
		public override void Preparation(ArcanaBattleController in_controller)
		{
			base.Preparation(in_controller);
			delegates_.Add(push_battle  );
			delegates_.Add(push_escape  );
			delegates_.Add(push_reserve );
			delegates_.Add(push_avoidance);
		}
		public void        UpdateReserveBadgeNum(int in_reserve_num)
		{
			minor_reserve_badge_num_.BadgeNumSet(in_reserve_num);
		}
		/// <summary>
		/// The four callbacks are stored before any button is wired, so a press always reaches the
		/// newest set.
		/// </summary>
		public void SetSelectButton(BattleObjectBase.PushDelegate battle, BattleObjectBase.PushDelegate escape, BattleObjectBase.PushDelegate reserve, BattleObjectBase.PushDelegate avoidance)
		{
			push_battle  = battle;
			push_escape  = escape;
			push_reserve = reserve;
			push_avoidance = avoidance;
			arcana_type_ = (BattleType)AppGameData.temporary.arcana_battle_container.battle_environment.battle_type;

			// Clears the back-key target first; each branch below then points it at the button
			// that group uses, the fight button for quest and Story and the escape button for the
			// rest.
			android_back_key_.SetSendMessageObject(null, "OnClick");
			// battle_mode 1 is tested before battle_type, so quest mode overrides every battle
			// type.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode==1)
			{
				major_.main_obj.SetActive(false);
				minor_.main_obj.SetActive(false);
				trans_.main_obj.SetActive(false);
				quest_.main_obj.SetActive(true);

				quest_.battle.SetDelegate(this.PushBattle);
				SetButtonSprite();
				android_back_key_.SetSendMessageObject(quest_.battle.gameObject, "OnClick");
			}
			else if (arcana_type_ == BattleType.Major)
			{
				minor_.main_obj.SetActive(false);
				major_.main_obj.SetActive(true);
				trans_.main_obj.SetActive(false);
				quest_.main_obj.SetActive(false);

				// Quest and trans groups wire no avoidance or reserve handler; only major uses
				// PushAvoidance.
				major_.battle.SetDelegate(this.PushBattle);
				major_.escape.SetDelegate(this.PushEscape);
				major_.other.SetDelegate(this.PushAvoidance);

				// フレンドが出したメジャーは回避をしない
				if(AppGameData.temporary.battle_friendMajorBattle == 1)
				{
					major_.other.gameObject.SetActive(false);
				}else{
					major_.other.gameObject.SetActive(true);
				}
				android_back_key_.SetSendMessageObject(major_.escape.gameObject, "OnClick");
			}
			else if (arcana_type_ == BattleType.Trans)
			{
				minor_.main_obj.SetActive(false);
				major_.main_obj.SetActive(false);
				trans_.main_obj.SetActive(true);
				quest_.main_obj.SetActive(false);

				trans_.battle.SetDelegate(this.PushBattle);
				trans_.escape.SetDelegate(this.PushEscape);

				android_back_key_.SetSendMessageObject(trans_.escape.gameObject, "OnClick");
			}
			else if (arcana_type_ == BattleType.Story)
			{
				major_.main_obj.SetActive(false);
				minor_.main_obj.SetActive(true);
				trans_.main_obj.SetActive(false);
				quest_.main_obj.SetActive(false);

				// Story keeps only the fight button, so escape and the side button are hidden here
				// instead of wired.
				minor_.battle.SetDelegate(this.PushBattle);
				minor_.escape.gameObject.SetActive(false);
				minor_.other.gameObject.SetActive(false );
				SetButtonSprite();
				android_back_key_.SetSendMessageObject(minor_.battle.gameObject, "OnClick");
			}
			else if (arcana_type_ == BattleType.Special)
			{ // spキャンペーン
				major_.main_obj.SetActive(false);
				minor_.main_obj.SetActive(true);
				trans_.main_obj.SetActive(false);
				quest_.main_obj.SetActive(false);

				minor_.battle.SetDelegate(this.PushBattle);
				minor_.escape.SetDelegate(this.PushEscape);
				minor_.escape.gameObject.SetActive(true);
				minor_.other.gameObject.SetActive(true);

				// 回避ボタンを控えの押下ボタンにする(80回避できないのでこのようにしました)
				minor_.other.SetDelegate(this.PushReserve);

				SetButtonSprite();
				android_back_key_.SetSendMessageObject(minor_.escape.gameObject, "OnClick");
			}
			else
			{ // マイナー
				major_.main_obj.SetActive(false);
				minor_.main_obj.SetActive(true);
				trans_.main_obj.SetActive(false);
				quest_.main_obj.SetActive(false);

				minor_.battle.SetDelegate(this.PushBattle);
				minor_.escape.SetDelegate(this.PushEscape);
				minor_.other.SetDelegate(this.PushReserve);
				minor_.escape.gameObject.SetActive(true);
				minor_.other.gameObject.SetActive(true);

				SetButtonSprite();
				android_back_key_.SetSendMessageObject(minor_.escape.gameObject, "OnClick");
			}
		}
		/// <summary>
		/// Tweens the active button group to a local y target: 250 for MoveDisplay, otherwise 0.
		/// </summary>
		public override void Hide(BattleObjectBase.HideStates hide_status)
		{
			base.Hide(hide_status);
            // Half a second normally; fast skip sets it to zero so the move finishes at once.
            float time      = 0.5f;
			int   hide_movedistance = 0;
			if (AppGameData.temporary.arcana_battle_container.is_fast_skip)
			{
				time = 0.0f;  // １フレームで移動させる
			}
            switch (hide_status_)
            {
                case BattleObjectBase.HideStates.Display  : 
				// Display and Hide keep distance 0, so they still tween the group to y 0.
				case BattleObjectBase.HideStates.Hide     : 
					break;
				case BattleObjectBase.HideStates.MoveDisplay: 
					hide_movedistance = 250;
					break;
				case BattleObjectBase.HideStates.MoveHide: 
					hide_movedistance = 0;
					break;
                // Any other state logs and returns before a tween is built, leaving the group
                // where it is.
                default:
                    Debug.LogError("select hide type none");
                    return;
            }
			Hashtable hash = new Hashtable();
			hash.Add("y", hide_movedistance);
			hash.Add("time", time);
			hash.Add("islocal", true);
			hash.Add("easetype", iTween.EaseType.easeInOutCubic);
			// Same group choice as SetSelectButton; Story and Special fall to the else branch and
			// move the minor group.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode==1)
			{
				// Stopping first keeps a running tween from fighting the new target when Hide is
				// called twice quickly.
				iTween.Stop(quest_.main_obj);
				iTween.MoveTo(quest_.main_obj, hash);
			}
			else if (arcana_type_ == BattleType.Major)
			{
				iTween.Stop(major_.main_obj);
				iTween.MoveTo(major_.main_obj, hash);
			}
			else if (arcana_type_ == BattleType.Trans)
			{
				iTween.Stop(trans_.main_obj);
				iTween.MoveTo(trans_.main_obj, hash);
			}
			else
			{
				iTween.Stop(minor_.main_obj);
				iTween.MoveTo(minor_.main_obj, hash);
			}
		}
		/// <summary>
		/// Used when the intro is skipped: re-enables the panels and resets button layers, then
		/// puts the major group straight at its resting position without tweening.
		/// </summary>
		public void MajorFastSkip()
		{
			if (ui_panels_ != null)
			{
				for (int i=0; i<ui_panels_.Length; ++i)
					ui_panels_[i].enabled = true;
			}
			if (buttons_ != null)
			{
				for (int i=0; i<buttons_.Length; ++i)
					buttons_[i].ResetLayer();
			}
			// Position is set before SetActive so the group never shows at its old place for a
			// frame.
			major_.main_obj.transform.localPosition = new Vector3(0.0f, -5430.0f, 0.0f);
			major_.main_obj.SetActive(true);
		}
		/// <summary>
		/// Minor counterpart of MajorFastSkip; unlike it, this one checks battle_mode and places
		/// the quest group when that is 1.
		/// </summary>
		public void MinorFastSkip()
		{
			

			if (ui_panels_ != null)
			{
				for(int i=0;i<ui_panels_.Length;i++)
					ui_panels_[i].enabled = true;
			}
			if (buttons_ != null)
			{
				for(int i=0;i<buttons_.Length;i++)
					buttons_[i].ResetLayer();
			}
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode==1)
			{
				quest_.main_obj.transform.localPosition = new Vector3(0.0f, -5430.0f, 0.0f);
				quest_.main_obj.SetActive(true);
			}
			else
			{
				minor_.main_obj.transform.localPosition = new Vector3(0.0f, -5430.0f, 0.0f);
				minor_.main_obj.SetActive(true);
			}
		}

		// --------------------------------
		// 回避ボタンの画像を変更する
		// --------------------------------
		private void SetButtonSprite()
		{
			// The saved flag, or a raw battle_type of 3, picks the first sprite; every other case
			// picks the second.
			if (AppGameData.temporary.arcana_battle_container.battle_environment.saved==true ||
				AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 3)
			{
				minor_.other.SetSprite("btlst_btn_00"); // 「控え」　同行は外す
			}
			else
			{
				minor_.other.SetSprite("btlst_btn_03"); // 「同行」　控えは外す
			}
		}

		/// <summary>
		/// The flag argument is ignored; the pressed fight button is moved out of its layer before
		/// the controller callback runs.
		/// </summary>
		private void PushBattle(int flag)
		{
			if (AppGameData.temporary.arcana_battle_container.battle_environment.battle_mode==1)
			{
				quest_.battle.OutLayer();
			}
			else if (arcana_type_ == BattleType.Major)
			{
				major_.battle.OutLayer();
			}
			else if (arcana_type_ == BattleType.Trans)
			{
				trans_.battle.OutLayer();
			}
			else if (arcana_type_ == BattleType.Story) 
			{
				minor_.battle.OutLayer();
			}
			else if (arcana_type_ == BattleType.Special) 
			{
				minor_.battle.OutLayer();
			}
			else 
			{
				minor_.battle.OutLayer();
			}

			push_battle();
		}

		/// <summary>
		/// These three wrappers only adapt the button's int-argument delegate to the parameterless
		/// controller callbacks.
		/// </summary>
		private void PushEscape(int flag)
		{
			push_escape();
		}
		private void PushReserve(int flag)
		{
			push_reserve();
		}
		private void PushAvoidance(int flag)
		{
			push_avoidance();
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Buttons are unhooked before the group references are nulled, since DelegateClear
			// needs them.
			major_.DelegateClear();
			minor_.DelegateClear();
			trans_.DelegateClear();
			quest_.DelegateClear();
			// Detaches the back key so it no longer sends OnClick to a button of this destroyed
			// object.
			android_back_key_.SetSendMessageObject(null, "OnClick");
			push_battle  = null;
			push_escape  = null;
			push_reserve = null;
			push_avoidance = null;
			major_  = null;
			minor_  = null;
			trans_  = null;
			quest_  = null;
			android_back_key_ = null;
		}

	}
}
