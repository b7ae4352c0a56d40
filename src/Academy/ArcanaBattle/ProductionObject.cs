/*
 * Runs the staging that opens an arcana battle. Preparation resets the fade panels, the meter and
 * the skip button. ProductionStart spawns the summon effect and makes the skip button only record
 * a reservation. ReverseStart runs iTween tweens for blur, vortex, fade scale and fade alpha, and
 * their completion calls reverse_start_end. FafeOpenStart then switches those effects off and
 * slides the top and under panels open before calling fade_end. The tween callbacks are given to
 * iTween by method name, so it reaches these private methods through messages on this gameObject.
 */
using System.Collections;
using UnityEngine;
namespace Academy.ArcanaBattle
{
	[AddComponentMenu("ArcanaBattle/ProductionObject")]
	public class ProductionObject : BattleObjectBase
	{
		#region Field Section
		/// <summary>
		/// Duration in seconds shared by the blur and vortex tweens in ReverseStart.
		/// </summary>
		private const int to_time = 1;
		/// <summary>
		/// End value of the blur tween, which SetMotionBlur truncates to whole blur iterations.
		/// </summary>
		private const int to_blur_value = 80;
		private const int to_twirl_value = 120;

		[System.Serializable]
		private class CreatePrefab
		{
			public Transform enemy_illminate;

		}
		[System.Serializable]
		private class FadeObject
		{
			public GameObject main;
			public AnimatedAlpha[] alpha;
			public Transform top;
			public Transform under;
			public GameObject fade;
		}
		#endregion
	
		#region Serialize Field
		[SerializeField]

		CreatePrefab	create_prefab_;		//!<	生成用プレファブ
		[SerializeField]
	
		Academy.UI.MeterBase 		meter_;			//!<	ルーレット
		[SerializeField]
		GameObject					possession_;	//!<　秘奥発動エフェクト
		[SerializeField]
		GameObject					meter_effect_;	//!<	メータセレクトエフェクト
		[SerializeField]
		Academy.UI.ButtonTemplate	skip_area_;		//!<　スキップボタン
		[SerializeField]
		FadeObject					fade_obj_;		//<	フェード用オブジェクト
		/// <summary>
		/// Created only for battles that are not Major, so it may stay null, and ProductionEnd
		/// checks it before destroying it.
		/// </summary>
		Transform	start_effect_;					//!<	召喚陣エフェクト
		/// <summary>
		/// Found by the "DontDestroy" tag in ProductionStart, and null when no object has that tag.
		/// </summary>
		GameObject	warld_effect_;					//!<	世界観演出用エフェクト
		Animator	warld_effect_anim_;				//!<	世界観演出用エフェクト動作用
		#endregion

		#region Delegate Section
		public PushDelegate  call_skip 			{ get; set; }		//!<	スキップ用関数
		public PushDelegate  reverse_start_end	{ get; set; }		//!<	逆演出終了時の関数
		public PushDelegate  fade_end			{ get; set; }		//!<　フェード終了時の関数
		#endregion


		/// <summary>
		/// Cleared in ProductionStart and set when the skip button is pressed after that, so
		/// callers poll isSkipReserve instead of receiving a callback.
		/// </summary>
		bool is_skipReserve;
		public bool isSkipReserve()
		{
			return is_skipReserve;
		}

		#region Virtual Function Section
		public override void Preparation (ArcanaBattleController in_controller)
		{
			base.Preparation (in_controller);

			// With resume_state at 2 or more, the skip delegate is not registered and the fade and
			// meter keep their scene state.
			if (AppGameData.temporary.arcana_battle_container.resume_state < 2)
			{
				// The list stores the delegate call_skip holds right now, possibly null, so a
				// later SetSkipButton does not change this entry.
				delegates_.Add ( call_skip );

				SetFadeAlpha (0.0f);
				// At 0, OpenFade puts top at y 300 and under at y -300, the closed layout, while
				// SetFadeAlpha(0) makes the panels transparent.
				OpenFade(0.0f);
				fade_obj_.fade.transform.localScale = Vector3.zero;
				meter_.MeterSet( 0.0f, -1.0f );
				meter_.ToNewest();
				meter_.gameObject.SetActive(false);
				skip_area_.SetDelegate(SkipButton);
				ActivePossessionEffect();
			}
		}
		#endregion

		#region  Control Sectipn
		//----------------------------------------
		//	演出初期化
		//----------------------------------------
		public void ProductionStart()
		{
			warld_effect_ = GameObject.FindWithTag("DontDestroy");
			if( warld_effect_ != null )
			{
				warld_effect_anim_ = warld_effect_.transform.FindChild("body").GetComponent<Animator>();
				warld_effect_anim_.SetTrigger("LoopEnd");
			}
			var container = AppGameData.temporary.arcana_battle_container;
			// Quest mode plays the summon animation at three times normal speed.
			if ( container.battle_environment.battle_type != (int)Academy.GameData.BattleType.Major )
			{
				start_effect_ = battle_.PoolObjectCreate(create_prefab_.enemy_illminate);

				var animator = start_effect_.GetComponentInChildren<Animator>();
				if( animator != null )
				{
					if( container.battle_environment.battle_mode == (int)Academy.GameData.BattleMode.Quest )
					{
						animator.speed = 3.0f;
					}
					else
					{
						animator.speed = 1.0f;
					}

				}
			}

			Hide (BattleObjectBase.HideStates.Display);

			is_skipReserve = false;
			// Replaces call_skip, so SkipButton now only flags a reservation.
			SetSkipButton(()=>
			              {
							Debug.Log("========> SkipReserve!!");
							is_skipReserve = true;
			             });
		}

		public void SetMeter( int capture )
		{
			CRI.AtomAudioPlayer.Play( "BATTLE_ROULETTE_START" );
			CRI.AtomAudioPlayer.Play("BATTLE_ROULETTE_BEFORE_EFFECT");
			meter_.MeterSet( capture, -1 );
		}


		public void SetActiveMeter( bool active )
		{
			meter_.gameObject.SetActive(active);
		}

		public void SetSkipButton( PushDelegate method )
		{
			call_skip = method;
		}
		
		//----------------------------------------
		//	演出終了
		//----------------------------------------
		public void ProductionEnd()
		{
			if( start_effect_ != null )
			{
				Destroy(start_effect_.gameObject);
			}
			if( warld_effect_ != null )
			{
				Destroy(warld_effect_);
			}
		}

		//メータの位置変更
		public void SetMeterPosition( bool is_reverse )
		{

			// is_reverse has no effect here, and the meter always lands at local (0, 250, 0).
			Vector3	new_position = Vector3.zero;
			new_position.y = 250.0f;
			meter_.transform.localPosition = new_position;
	
		}

		//秘奥発動エフェクトの表示
		public bool ActivePossessionEffect()
		{
			var is_possession = false;
			// Skipping the result capture takes priority, so the effect shows only when there is
			// no skip and the enemy suit's arcana_data entry is null.
			if( battle_.IsSkipResultCapture() )
			{
				is_possession = false;
			}
			else if( GameSystem.arcana_manager.arcana_data[
				AppGameData.temporary.arcana_battle_container.battle_enemy.suit] == null )
			{
				is_possession = true;
			}
			possession_.SetActive(is_possession);

			return is_possession;
		}

		//秘奥発動時の演出スタート
		public void ReverseStart()
		{
			// Both effects must be enabled before the tweens start feeding them values.
			battle_.blur.enabled = true;
			battle_.vortex.enabled = true;

			var blur_args = new System.Collections.Hashtable();
			blur_args.Add ("time", to_time);
			blur_args.Add ("from", 0);
			blur_args.Add ("to", to_blur_value );
			blur_args.Add ("easetype", iTween.EaseType.easeOutCubic);
			blur_args.Add ("onupdate", "SetMotionBlur");	//更新ごとに呼ぶ
			// Runs 0 to 80 over 1 second, and SetMotionBlur truncates each value, so 40.7 becomes
			// 40 iterations.
			iTween.ValueTo (this.gameObject, blur_args);

			var vortex_args = new System.Collections.Hashtable();
			vortex_args.Add ("time", to_time);
			vortex_args.Add ("from", 0);
			vortex_args.Add ("to", 300.0f);
			vortex_args.Add ("easetype", iTween.EaseType.easeOutCubic);
			vortex_args.Add ("onupdate", "SetVortex");	//更新ごとに呼ぶ
			iTween.ValueTo (this.gameObject, vortex_args);

			var scale_args = new System.Collections.Hashtable();
			scale_args.Add ("time", 0.4f);
			// The fade object grows to scale 40 between 0.7 and 1.1 seconds.
			scale_args.Add ("delay", 0.7f);
			scale_args.Add ("x", 40);
			scale_args.Add ("y", 40);
			scale_args.Add ("easetype", iTween.EaseType.easeOutCubic);
			iTween.ScaleTo (fade_obj_.fade, scale_args);

			var alpha_args = new System.Collections.Hashtable();
			alpha_args.Add ("time", 0.01f);
			// Alpha jumps from 0 to 1 at about 1.1 seconds, as the scale-up ends, and then
			// ReverseStartEnd runs.
			alpha_args.Add ("delay", 1.09f);
			alpha_args.Add ("from", 0);
			alpha_args.Add ("to", 1);
			alpha_args.Add ("easetype", iTween.EaseType.easeOutCubic);
			alpha_args.Add ("onupdate", "SetFadeAlpha");	//更新ごとに呼ぶ
			alpha_args.Add ("oncomplete", "ReverseStartEnd");	//完了時に呼ぶ
			iTween.ValueTo (this.gameObject, alpha_args);

		}

		public void ReverseSkip()
		{
			// Stops every tween on both objects and calls reverse_start_end at once. Unlike
			// ReverseStartEnd, it leaves the delegate assigned.
			iTween.Stop(this.gameObject);
			iTween.Stop(fade_obj_.fade);

			if( reverse_start_end != null )
			{
				reverse_start_end();
			}
		}

		//演出終了時に味方のデッキのフェードインの演出開始
		public void FafeOpenStart()
		{
			battle_.blur.enabled = false;
			battle_.vortex.enabled = false;
			fade_obj_.fade.SetActive(false);

			var args = new System.Collections.Hashtable();
			// After a 0.1 second delay, OpenFade moves top from y 300 to y 900 over 0.1 seconds.
			args.Add ("delay", 0.1f);
			args.Add ("time", 0.1f);
			args.Add ("from", 0);
			args.Add ("to", 1);
			args.Add ("easetype", iTween.EaseType.easeInCubic);
			args.Add ("onupdate", "OpenFade");	//更新ごとに呼ぶ
			args.Add ("oncomplete", "FadeEnd");	//完了時に呼ぶ
			iTween.ValueTo (this.gameObject, args);
		}

		public void RouletteEnd()
		{
			meter_.ToNewest();
			meter_effect_.SetActive(true);
			CRI.AtomAudioPlayer.Play("BATTLE_ROULETTE_END");
		}
		#endregion
		#region Delegate Section
		//----------------------------------------
		//	各処理終了後実行される関数
		//----------------------------------------
		void ReverseStartEnd()
		{
			if( reverse_start_end != null )
			{
				reverse_start_end();
			}
			// Cleared after use, so a later completion cannot run the same callback again.
			reverse_start_end = null;
		}
		void FadeEnd ()
		{
			if( fade_end != null )
			{
				fade_end();
			}
		}
		#endregion
		#region Other Function
		void SetMotionBlur(float value)
		{
			battle_.blur.iterations = (int) value;
		}

		void SetVortex(float value)
		{
			battle_.vortex.angle = value;
		}

		void SetFadeAlpha(float value)
		{
			// The same alpha goes to every AnimatedAlpha, so the panels fade together.
			for( var i = 0 ; i < fade_obj_.alpha.Length ; i++ )
			{
				fade_obj_.alpha[i].alpha = value;
			} 
		}

		void OpenFade(float value)
		{
			var position = fade_obj_.top.localPosition;
			// For example, a value of 0.5 gives 600 for top, and under is mirrored to -600.
			position.y = (600.0f * value) + 300.0f;
			fade_obj_.top.localPosition = position;
			position.y = -position.y;
			fade_obj_.under.localPosition = position;
		}

		void SkipButton (int flag)
		{
			if( call_skip != null )
			{
				call_skip();
			}
		}

		#endregion

		/// <summary>
		/// Hides the meter, meter effect and skip area before dropping references, so these
		/// serialized fields must still be assigned when the object is destroyed.
		/// </summary>
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			meter_.gameObject.SetActive(false);
			meter_effect_.SetActive(false);
			skip_area_.gameObject.SetActive(false);
			create_prefab_ = null;
			meter_ = null;
			meter_effect_ = null;
			skip_area_ = null;
			fade_obj_ = null;
			start_effect_ = null;
			warld_effect_ = null;
			warld_effect_anim_ = null;
		}
	}
}
