/*
 * Fills one row of the friend window from an AnswerFriendData: name, level, bet, odds, hit rates
 * and a count label. It then picks the row background and badge from the confident flag and the
 * free-ride target, and starts a coroutine that loads the friend's bust-up image. Calling
 * Initialize again on the same row first stops any earlier image coroutine. The row is bound to
 * the scroll view passed in.
 */
using UnityEngine;
using System;
using System.Collections;
using Academy.Common;

namespace Academy.Answer
{
    //===========================================================================================================
    /// <summary>
    /// 　フレンドウィンドウのフレンド１人分
    /// 
    /// </summary>
    // -----------------------------------------------------------------------------------------------------------
    public class AnswerFriend : MonoBehaviour
	{
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// パラメーターオブジェクト
        /// </summary>
        // ------------------------------------------------------------------------------------------------------
		[Serializable]
        private class ParameterOpj
		{
			public UILabel name_label_;							//名前ラベル.
			public SpriteNumber level_number_;						//レベル.
			public UILabel bet_label_;								//掛け金.
			public UILabel ods_label_;								//オッズ.
			public UILabel bet_mul_;								//掛け合わせ.
			public GameObject confident_object_;					//確信オブジェクト.
			public UISprite confident_sprite_;						//確信スプライト.
			public GameObject batch_object_;						//一括払いオブジェクト.
			public UILabel batch_num_;								//一括払いラベル.
			public SpriteNumber genre_hit_sprite_;				//ジャンル合致.
			public SpriteNumber all_hit_sprite_;					//総合的中.

			public BustupMix bustup_mix_;							//バストアップの画像.

			public UISprite base_sprite_;
		}
		
		/// <summary>
		/// Serialized holder for the widgets the row writes to, wired in the inspector.
		/// </summary>
		[SerializeField]
		private ParameterOpj param_obj_ = new ParameterOpj();			//プロパティ.
        [SerializeField]
		private UIDragScrollView drag_scroll_view_;						//貰ったスクロールビュー.
		
		/// <summary>
		/// Kept so a later Initialize can stop the previous image load before starting a new one.
		/// </summary>
		private IEnumerator enumerator_icon_;							//コルーチンの中身.

		const string SpriteNameFriendBase = "prophecytest_friendlist";
		const string SpriteNameFormatFriendBase = "prophecytest_friendlist_0{0}";
        //------------------------------------------------------------------------------------------------------
        /// <summary>
        /// AnswerFriendの初期化
        /// </summary>
        // ------------------------------------------------------------------------------------------------------
        public void Initialize(AnswerFriendData friend_data, UIScrollView scroll)
		{
			param_obj_.name_label_.text					= friend_data.friend_.friendName;
			param_obj_.level_number_.SetNum(friend_data.friend_.friendLevel);
			// '#,0' adds group separators and no decimals, so 12345 shows as 12,345G where the
			// culture uses a comma separator.
			param_obj_.bet_label_.text					= friend_data.answer_.friendAmount.ToString("#,0") + "G";
			param_obj_.ods_label_.text					= friend_data.answer_.friendOds.ToString("f1");
			
			// Lays the multiplier and then the bet out leftwards from the odds label using printed
			// widths. With odds at x 100 and width 30, bet_mul_ goes to 70; a 20-wide bet_mul_
			// then puts the bet at 50.
			Vector3 set_pos			= param_obj_.ods_label_.transform.localPosition;
			set_pos.x				-= param_obj_.ods_label_.printedSize.x;
			param_obj_.bet_mul_.transform.localPosition = set_pos;
			
			set_pos.x				-= param_obj_.bet_mul_.printedSize.x;
			param_obj_.bet_label_.transform.localPosition = set_pos;

			// Only 0 and 1 are handled; any other value leaves confident_object_ as it was.
			if(friend_data.answer_.friendConfidentFlg == 0)
			{
				param_obj_.confident_object_.SetActive(false);
			}
			else if(friend_data.answer_.friendConfidentFlg == 1)
			{
				param_obj_.confident_sprite_.spriteName = "prophecytest_flag_icon";
				param_obj_.confident_sprite_.MakePixelPerfect();
				param_obj_.confident_object_.SetActive(true);
			}
			
			// Casting truncates, so 87.9 shows as 87.
			param_obj_.genre_hit_sprite_.SetNum((int)friend_data.friend_.friendJanePercent);
			param_obj_.all_hit_sprite_.SetNum((int)friend_data.friend_.friendAllPercent);

			if(friend_data.answer_.friendFreeRidden <= 0)
			{
				param_obj_.batch_object_.SetActive(false);
			}
			else
			{
				param_obj_.batch_object_.SetActive(true);
				param_obj_.batch_num_.text = friend_data.answer_.friendFreeRidden.ToString();
			}

			// 自分への相乗り.
			if(friend_data.answer_.freeRideTo == GameSystem.user.parameter.user_id)
			{
				// This runs after the flag check and overrides it: the badge becomes the ticket
				// sprite and is shown even when friendConfidentFlg is 0. The format gives the base
				// name with suffix _01, and the party case below gives _02.
				param_obj_.base_sprite_.spriteName = string.Format( SpriteNameFormatFriendBase, (1).ToString() );
				param_obj_.confident_sprite_.spriteName = "prophecytest_ticket_02";
				param_obj_.confident_sprite_.MakePixelPerfect();
				param_obj_.confident_object_.SetActive(true);
			}
			// パーティメンバーに含まれるか.
			else if ( friend_data.free_ride_to_ == true )

			{
				param_obj_.base_sprite_.spriteName = string.Format( SpriteNameFormatFriendBase, (2).ToString() );
			}
			// ノーマル.
			else
			{
				param_obj_.base_sprite_.spriteName = SpriteNameFriendBase;
			}

			if (enumerator_icon_ != null)
			{
				StopCoroutine(enumerator_icon_);
				enumerator_icon_ = null;
			}

			// Sets the drag forwarder's target so dragging this row scrolls the given list.
			drag_scroll_view_.scrollView = scroll;
			param_obj_.bustup_mix_.LoadingTex(-15f);
			enumerator_icon_ = param_obj_.bustup_mix_.SetBustup( friend_data.friend_ );
			StartCoroutine ( enumerator_icon_ );

		}
	}
}
