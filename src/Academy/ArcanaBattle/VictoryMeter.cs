
/*
 * Drives the battle's victory meter display each time the base meter runs OnProc. Once
 * current_value reaches 100 outside a Major battle, the button switches to Auto a single time: the
 * victory object and two tweened effects appear, a confirm sound plays and the end callback fires.
 * Below 100, or in a Major battle, the button goes back to Escape and the effect sprite fills in
 * proportion to the value. The button's collider is on only while the meter is still and
 * is_collider is set.
 */
namespace Academy.ArcanaBattle
{
	public class VictoryMeter : Academy.UI.MeterBase
	{
		// パーツ設定
		[UnityEngine.SerializeField] private Academy.UI.ButtonTemplate			button_;			// ボタン

		[UnityEngine.SerializeField] private UnityEngine.GameObject				victry_obj_;		// 勝利時のオブジェクト
		[UnityEngine.SerializeField] private UnityEngine.GameObject				escape_obj_;		// 逃走時のオブジェクト
		[UnityEngine.SerializeField] protected UISprite							meter_ef_sprite_;	// メーターエフェクト
		[UnityEngine.SerializeField] private UnityEngine.GameObject				victry_eff_1_;		// 勝利時エフェクト1
		[UnityEngine.SerializeField] private UnityEngine.GameObject				victry_eff_2_;		// 勝利時エフェクト2
		[UnityEngine.SerializeField] private UnityEngine.GameObject				victry_eff_3_;		// 勝利時エフェクト3
		
		// フラグ関連
		public bool	 is_collider;		// コライダーフラグ

		// コールバック系
		public System.Action proc_endAction_;		// 進行が終了したとき

		[UnityEngine.SerializeField]protected UISprite	meter1_sprite_;		// メーター1スプライト
		[UnityEngine.SerializeField]protected UISprite	meter2_sprite_;		// メーター2スプライト
		[UnityEngine.SerializeField]protected UISprite	arrow_sprite_;		// 矢印スプライト
		[UnityEngine.SerializeField]protected UISprite	bg_sprite_;			// 背景スプライト

		public UISprite meter1_sprite
		{
			get{ return this.meter1_sprite_; }
		}
		public UISprite meter2_sprite
		{
			get{ return this.meter2_sprite_; }
		}
		public UISprite arrow_sprite
		{
			get{ return this.arrow_sprite_; }
		}
#region ボタン設定
		
		/// <summary>
		/// プロセス終了時アクション設定
		/// </summary>
		public void setProcEndAction(System.Action action)
		{
			this.proc_endAction_ = action;
		}
#endregion

		/// <summary>
		/// 処理直前
		/// </summary>
		public void Start(){
			// All three victory effects start hidden, and OnProc's victory branch brings back
			// effects one and two.
			victry_eff_1_.SetActive (false);
			victry_eff_2_.SetActive (false);
			victry_eff_3_.SetActive (false);
		}

		/// <summary>
		/// 表示処理
		/// </summary>
		protected override void OnProc()
		{
			if (this.current_value >= 100f && AppGameData.temporary.arcana_battle_container.battle_environment.battle_type != (int)Academy.GameData.BattleType.Major) {
				// This check makes the branch run once per completion. Later frames at 100 or more
				// skip it until the else branch sets the flag back to Escape.
				if(button_.return_flag != (int)ButtonFlag.Auto){
					button_.return_flag = (int)ButtonFlag.Auto;
					victry_obj_.SetActive(true);
					_setActive(victry_eff_1_);
					_setActive(victry_eff_2_);
					escape_obj_.SetActive(false);
					CRI.AtomAudioPlayer.Play("BATTLE_BARRIER_CONFIRM", false, false);
					if (this.proc_endAction_ != null) {
						this.proc_endAction_();
					}
				}
			} else {
				button_.return_flag = (int)ButtonFlag.Escape;
				victry_obj_.SetActive(false);
				escape_obj_.SetActive(true);
				// Fill is the value as a fraction of 100; a value of 75 gives 0.75.
				this.meter_ef_sprite_.fillAmount = this.current_value / 100f;
			}

			//! メーターが動いているとき、あるいは基準外のときボタンを無効にする
			if (this.is_move || !this.is_collider) {
				button_.collider.enabled = false;
			} else if (this.is_collider) {
				button_.collider.enabled = true;
			}
		}

		/// <summary>
		/// The object must carry both TweenAlpha and TweenScale. It is shown, set to hide itself
		/// when the alpha tween finishes, and both tweens are replayed from their start.
		/// </summary>
		private void _setActive(UnityEngine.GameObject o){
			TweenAlpha tweenA = o.GetComponent<TweenAlpha>(); 
			TweenScale tweenS = o.GetComponent<TweenScale>();
			o.SetActive(true);
			tweenA.SetOnFinished(()=>{
				o.SetActive(false);
			});
			tweenA.enabled = true;
			tweenA.ResetToBeginning();
			tweenS.enabled = true;
			tweenS.ResetToBeginning();
		}

		/// <summary>
		/// 破棄処理
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.button_			= null;
			this.victry_obj_		= null;
			this.escape_obj_		= null;
			this.meter_ef_sprite_	= null;
			this.proc_endAction_	= null;
		}

#region 列挙型

		//! ボタンのフラグ管理
		private enum ButtonFlag{
			Escape	= 0,			//! 逃走
			Auto	= 1,			//! Auto
		}
#endregion
	}
}
