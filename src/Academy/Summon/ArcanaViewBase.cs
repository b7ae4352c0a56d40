/*
 * Drives an NGUI panel that shows one arcana's suit, name, rank, degree, description, summon
 * weekday sprite and artwork, and animates it into view. ArcanaDataSet fills the labels from the
 * arcana manager, lays out the rank and weekday rows, and starts a coroutine that loads the
 * artwork when the texture object is active. ArcanaViewAnimation fades the whole object in with
 * TweenAlpha, and on the path without a callback also scales and fades the artwork in with iTween.
 * The arcana stored by ArcanaDataSet is what WeekEffect later reads, so data must be set before
 * the effect is toggled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


namespace Academy.Summon
{
	public class ArcanaViewBase : MonoBehaviour
	{
		// week_sprite name
		const string week_name_ = "week_";

		// ArcanaViewを構成するオブジェクトまとめたclass
		[System.Serializable]
		private class ArcanaParamObj
		{
			public GameObject arcana_param_obj_;	// ArcanaView
			public UILabel arcana_suit_label_;	// スート
			public UILabel arcana_name_label_;	// アルカナ名
			public UISprite arcana_rank_sprite_;	// アルカナランク
			public UILabel arcana_degree_label_;	// アルカナ名
			public UILabel arcana_description_label_;	// アルカナ説明文
			public UITexture arcana_texture_;		// アルカナ画像
			public UISprite week_sprite_;			// 召喚曜日
			public UISprite week_base_sprite_;	// 召喚曜日下地
		}
		[SerializeField]
		private ArcanaParamObj param_obj_ = new ArcanaParamObj();
		
		[SerializeField]
		private UIPanel param_panel_ = null;	// Panel
		[SerializeField]
		private AnimationCurve alpha_curve_ = null;	// アニメーションカーブ
		[SerializeField]
		private Common.EffectDepthSet effect_depth_set_ = null;

		/// <summary>
		/// Holds the most recent fade tween so Skip can stop it and the next animation call can
		/// detach the previous finish callback.
		/// </summary>
		private TweenAlpha tween_alpha_ = null;		// TweenAlpha

		/// <summary>
		/// Texture created by LoadTexture and owned by this view; ArcanaTextureDestroy releases it.
		/// </summary>
		private Texture2D arcana_tex_;

		/// <summary>
		/// Callback currently registered on the fade tween, kept so it can be removed before a new
		/// one is added.
		/// </summary>
		private EventDelegate end_delegate_ = null;	// 最後のデリゲート参照用

		/// <summary>
		/// アルカナの情報を表示しているオブジェクトのActive設定
		/// </summary>
		/// <param name="active">アクティブ設定</param>
		public void ArcanaDataActiveSet( bool active )
		{
			param_obj_.arcana_param_obj_.SetActive( active );
		}
	
		/// <summary>
		/// アルカナ画像のオブジェクトのActive設定
		/// </summary>
		/// <param name="active">アクティブ設定</param>
		public void ArcanaTextureActiveSet( bool active )
		{
			param_obj_.arcana_texture_.gameObject.SetActive( active );
		}

		/// <summary>
		/// ArcanaView専用: Panel Depth設定
		/// </summary>
		/// <param name="depth">PanelのDepth値</param>
		/// <param name="sort_order">優先値</param>
		public void ArcanaViewPanelDepth( int depth, int sort_order = 0 )
		{
			param_panel_.depth = depth;
			param_panel_.sortingOrder = sort_order;
		}

		/// <summary>
		/// ArcanaView専用: Panel Alpha値設定
		/// </summary>
		/// <param name="alpha">透明度</param>
		public void ArcanaViewPanelAlpha( float alpha )
		{
			param_panel_.alpha = alpha;
		}

		public void SuitLabelColor( Color color )
		{
			param_obj_.arcana_suit_label_.color = color;
		}
		/// <summary>
		/// アルカナのデータをセットする
		/// </summary>
		/// <param name="arcana_id">アルカナのid</param>
		public void ArcanaDataSet( int arcana_id )
		{
			// The other manager lookups below read fields of this result without a null check.
			Arcana.ArcanaData arcana_data = GameSystem.arcana_manager.GetArcanaData(arcana_id);

			// スート
			param_obj_.arcana_suit_label_.color = new Color(0.98f, 0.89f, 0.63f);
			// Suit text is set before SetCenterPosition runs, because that layout measures this
			// label's character count.
			param_obj_.arcana_suit_label_.text = GameSystem.arcana_manager.GetSuitData(arcana_data.suit).name;
			// アルカナ名
			param_obj_.arcana_name_label_.text = arcana_data.name;
			// アルカナランク
			param_obj_.arcana_rank_sprite_.spriteName = GameSystem.arcana_manager.GetSpriteNameBattleBeforeRank(arcana_data);
			// アルカナ名
			param_obj_.arcana_degree_label_.text = arcana_data.degree;
			// アルカナ説明文
			param_obj_.arcana_description_label_.text = arcana_data.description;
			// 召喚曜日
			param_obj_.week_sprite_.spriteName = string.Format("{0}{1,0:D2}", week_name_, arcana_data.week_type);
			// Must run after the degree text is assigned, since the layout width is derived from
			// that text.
			SetRankPosition();

			SetCenterPosition(param_obj_.week_base_sprite_, param_obj_.arcana_suit_label_ );

			// The artwork is only loaded when its object is active, so
			// ArcanaTextureActiveSet(false) before this call skips the load.
			if (param_obj_.arcana_texture_.gameObject.activeSelf)
			{
				StartCoroutine(LoadTexture(arcana_data));
			}

			// Cached for WeekEffect, which decides from it whether the weekday effect applies
			// today.
			arcana_data_ = arcana_data;
		}	

		// 週効果演出
		public void WeekEffect(bool in_active)
		{
			// Turning on only shows the effect if the stored arcana's weekday check passes;
			// turning off always hides it.
			if(in_active)
			{
				effect_depth_set_.gameObject.SetActive(AppGameData.IsWeekEffectActiveDay(arcana_data_));
			}
			else
			{
				effect_depth_set_.gameObject.SetActive(in_active);
			}
		}

		/// <summary>
		/// アニメーションをスキップする
		/// </summary>
		public void Skip()
		{
			// Disabling the tween freezes it where it is; its finish callbacks are not run here.
			if ( null != tween_alpha_ )
			{
				tween_alpha_.enabled = false;
			}
		}
		
		/// <summary>
		/// アルカナViewのアニメーション
		/// </summary>
		// ストーリーテキストでの表示演出に、操作明示の意味合いを含んでいるのでアニメーション速度を変更するのに慎重になること
		public void ArcanaViewAnimation( EventDelegate end_delegate )
		{
			float alpha_time = 0.2f;
			// アルカナ召喚ストーリーを次に進めない様に解除
			if ( null != end_delegate_ )
			{
				tween_alpha_.RemoveOnFinished(end_delegate_);
				end_delegate_ = null;
			}
			// 再登録
			end_delegate_ = end_delegate;
			//	リザルトから召喚の場合はend_delegate == null
			if ( null == end_delegate ) 
			{
				// This branch also pops the artwork in: it starts at 4x scale and alpha 0.3 and
				// settles near 1x and full alpha within 0.2 seconds.
				CRI.AtomAudioPlayer.Play( "ANSWER_HIT_TEXT", false, false );		// SE再生
				tween_alpha_ = TweenAlpha.Begin(gameObject, alpha_time, 0f);
				tween_alpha_.from = 0f;
				tween_alpha_.to = 1f;
				tween_alpha_.animationCurve = alpha_curve_;
				tween_alpha_.onFinished.Add(end_delegate_);
				param_obj_.arcana_texture_.alpha = 0.3f;
				param_obj_.arcana_texture_.gameObject.transform.localScale = new Vector3(0.98f, 0.98f, 1f);
				param_obj_.arcana_texture_.gameObject.SetActive(true);
				float mag_time = 0.2f;	
				// ScaleFrom runs 0.199 seconds, then ScaleTo covers the remaining 0.001 seconds
				// after that delay, snapping from 0.98 to exactly 1.
				float from = 0.199f ;		// ずれないようにややズラす

				Hashtable hash = new Hashtable();
				hash.Add("scale", new Vector3(4f,4f,1f));
				hash.Add("time", from);
				hash.Add("easetype", iTween.EaseType.easeOutQuart);
				iTween.ScaleFrom(param_obj_.arcana_texture_.gameObject, hash);
				hash.Clear();
				hash.Add("scale", new Vector3(1f,1f,1f));
				hash.Add("time", mag_time - from );
				hash.Add("delay", from);
				hash.Add("easetype", iTween.EaseType.easeInExpo);
				iTween.ScaleTo(param_obj_.arcana_texture_.gameObject, hash);
				hash.Clear();
				hash.Add("from", 0.3f);
				hash.Add("to", 1f);
				hash.Add("time", mag_time);
				// iTween calls this method by its name string on this GameObject, so renaming
				// ArcanaAlphaUpdate silently stops the artwork fade.
				hash.Add("onupdate", "ArcanaAlphaUpdate");
				hash.Add("onupdatetarget", gameObject);
				hash.Add("easetype", iTween.EaseType.easeOutQuart);
				iTween.ValueTo(param_obj_.arcana_texture_.gameObject, hash);
			}
			else
			{
				// With a callback the fade is shorter and the artwork is left as it is.
				float fadein_time = 0.15f;
				tween_alpha_ = TweenAlpha.Begin(gameObject, fadein_time, 0f);
				tween_alpha_.from = 0f;
				tween_alpha_.to = 1f;
				tween_alpha_.animationCurve = alpha_curve_;
				tween_alpha_.onFinished.Add(end_delegate_);
			}
		}

		/// <summary>
		/// Positions the weekday base sprite and suit label side by side around the centre,
		/// estimating text width as characters times font size. Example: 4 characters at size 24
		/// gives 96, so the sprite goes to x = -48; a 60 wide sprite puts the label at x = 30. Both
		/// y values become 0.
		/// </summary>
		void SetCenterPosition( UISprite sprite, UILabel label )
		{
			float sprite_width = sprite.width;
			float text_width = label.text.Length * label.fontSize;

			Vector3 set_pos = Vector3.zero;
			set_pos.x = -text_width/2f;
			sprite.transform.localPosition = set_pos;
			set_pos.x = sprite_width/2f;
			label.transform.localPosition = set_pos;
		}

		/// <summary>
		/// アルカナ画像のαカーブ用
		/// </summary>
		/// <param name="value">α値</param>
		void ArcanaAlphaUpdate( float value )
		{
			// Receives each interpolated value from iTween.ValueTo, from 0.3 up to 1.
			param_obj_.arcana_texture_.alpha = value;
		}

		/// <summary>
		/// アルカナ画像を破棄する
		/// </summary>
		public void ArcanaTextureDestroy()
		{
			// The widget reference is cleared before the texture is destroyed so the UITexture
			// does not keep pointing at it.
			param_obj_.arcana_texture_.mainTexture = null;
			GameObject.Destroy(arcana_tex_);
		}
		
		// ランクの表示位置設定
		private void SetRankPosition()
		{
			float pos_length = 0f;					// 全体表示位置
			float rank_level_width = 0f;			// アルカナランク横幅
			float level_label_width = 0f;			// LVラベル横幅

			// The extra 10 adds a gap after the rank sprite.
			rank_level_width = param_obj_.arcana_rank_sprite_.width + 10;
			level_label_width = param_obj_.arcana_degree_label_.text.Length * param_obj_.arcana_degree_label_.fontSize;
			pos_length = rank_level_width + level_label_width;

			Vector3 set_pos = new Vector3(0f, param_obj_.arcana_rank_sprite_.transform.localPosition.y, param_obj_.arcana_rank_sprite_.transform.localPosition.z);
			// Example: sprite width 40 gives 50, a 3 character degree at size 20 gives 60, total
			// 110; the sprite goes to (50 - 60 - 110) / 4 = -30 and the label to (50 - 60 + 110) /
			// 4 = 25. The sprite's y and z are kept.
			set_pos.x = (rank_level_width - level_label_width - pos_length) / 4f;
			param_obj_.arcana_rank_sprite_.transform.localPosition = set_pos;
			set_pos.x = (rank_level_width - level_label_width + pos_length) / 4f;
			param_obj_.arcana_degree_label_.transform.localPosition = set_pos;	
		}

		IEnumerator LoadTexture( Arcana.ArcanaData arcana_data )
		{
			string arcana_name = GameSystem.arcana_manager.GetArcanaUpSpriteName( arcana_data.id, false );
			// Waits until the binder has loaded the bytes, which are then read from its load_files
			// table under the same name.
			yield return StartCoroutine(GameSystem.binder.LoadFile(this, arcana_name));

			// Size 0 by 0 is only a placeholder: LoadImage resizes the texture to the decoded
			// image.
			arcana_tex_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			arcana_tex_.name = "ArcanaView Tex " + arcana_name;
			arcana_tex_.LoadImage(GameSystem.binder.load_files[arcana_name]);
			param_obj_.arcana_texture_.mainTexture = arcana_tex_;
		}

		private void OnDisable()
		{
			// The weekday effect is hidden whenever this view is disabled, so it must be switched
			// on again through WeekEffect after re-enabling.
			effect_depth_set_.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			end_delegate_ = null;
		}

		private Arcana.ArcanaData arcana_data_;
		
	}
}
