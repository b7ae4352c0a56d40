/*
 * Shows the on-screen feedback for a hit in the arcana battle: number pops, miss and critical
 * pops, guard and barrier effects, and sound effects, picked from the damage, guard code and
 * barrier damage given to CreatePop. CreatePop is the entry point; for target 4 when battle_type
 * is 2 it also calls BarrierBreak, which queues delayed effects through barrier_play coroutines
 * and sound methods through Invoke by name, and updates the shared barrier temp HP and meter.
 * old_GuardStatus carries the previous guard code from one call to the next: Preparation resets it
 * to 0, init sets a baseline, and BarrierBreak overwrites it unless a prophecy play is running.
 * _controller must be set through SetControllerInstance before any positive damage reaches
 * CreatePop's numeric branch, which reads it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.Skill;
using Academy.UI;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// ダメージポップを管理するクラス
	/// </summary>
	public class DamagePopManager : BattleObjectBase
	{
		/// <summary>
		/// Numeric damage or heal pop, taken from the battle_ pool through PoolObjectCreate rather
		/// than instantiated.
		/// </summary>
		[SerializeField] private Transform                   damage_pop;
		/// <summary>
		/// Instantiated fresh for each miss and destroyed by MissPopDespown once its tween
		/// finishes.
		/// </summary>
		[SerializeField] private Transform                   miss_pop;
		/// <summary>
		/// Instantiated on each critical hit by CriticalPop.
		/// </summary>
		[SerializeField] private Transform                   critical_pop;
		/// <summary>
		/// Pooled pop shown only when the barrier damage is positive.
		/// </summary>
		[SerializeField] private Transform                   barrier_damage_pop;

		/// <summary>
		/// Cached in Preparation; PlayPopAction fetches it again if it is still null.
		/// </summary>
		private UIPanel panel = null;

		// 以下のFlag値になる
		// 12 ガード0段階
		// 13 ガード0段階 の状態で破壊なしでアクションして一段階上がった状態
		// 14 ガード1段階 の状態で破壊なしでアクションして一段階上がった状態
		// 15 ガード2段階 の状態で破壊なしでアクションして一段階
		// 16 ガード0段階 の状態で破壊してアクション
		public int old_GuardStatus = 0;

		private enum PopType
		{
			Damage,
			Barrier,
		}

		/// <summary>
		/// Compared against the guard code in GuardBreak, where it picks the same effect as code 7.
		/// </summary>
		private const int checkretry = 10;
		
		/// <summary>
		/// Resetting to 0 matters to BarrierBreak's guard-16 path, which treats an old status of 0
		/// like one step above the base.
		/// </summary>
		public override void Preparation( ArcanaBattleController in_controller )
		{
			base.Preparation( in_controller );
			panel = transform.GetComponent<UIPanel>();
			old_GuardStatus = 0;
		}
		/// <summary>
		/// Sets the guard baseline to 12, or to 13 when the enemy arcana passes
		/// IsMutationMajorArcana; needs battle_.enemy_arcana to be set already.
		/// </summary>
		public void init()
		{
			old_GuardStatus = 12;
			int arcana_id = battle_.enemy_arcana.arcana.id;
			// 大アルカナのみ該当
			if ( GameSystem.arcana_manager.IsMutationMajorArcana( arcana_id ) )
			{
				old_GuardStatus = 13;
			}
		}

		/// <summary>
		/// ダメージポップを生成
		/// </summary>
		/// <param name="target">ダメージとるやつ(攻撃側からなら0, 防御側からなら1, アーカナ0から3は4)</param>
		/// <param name="damage">何点ダメージとった</param>
		/// <param name="buff_only_hit">バフ補正だけか</param>
		/// <param name="miss_only">MISS</param>
		/// <param name="critical">クリティカル</param>
		/// <param name="guard">ガード系</param>
		public void CreatePop( int target, int damage, bool buff_only_hit = false, bool miss_only = false, bool critical = false, int guard = 0, int barrier_damage = 0, string damage_se = "BATTLE_DAMAGE" )
		{
			// Skill type 38 with no barrier damage forces barrier_damage to -1. That shows no
			// barrier pop, since -1 is not positive, but makes BarrierBreak take its negative
			// path, which returns true and stops all later pops.
			SkillData play_skilldata = AppGameData.temporary.arcana_battle_container.play_skillData;
			if ( play_skilldata.type == 38 && barrier_damage == 0 )
			{
				barrier_damage = -1;
			}
			// The barrier block runs for any nonzero barrier damage; BarrierBreak is reached only
			// when battle_type is 2 and target is 4.
			if ( barrier_damage != 0 )
			{
				bool damage_print_flag = false;	// 攻撃力0で数字が出ないとき用

				//バリアダメージ
				if ( 0 < barrier_damage )
				{
					// The barrier pop sits 0.19 units below the target in both positions.
					Transform _transform = battle_.PoolObjectCreate( barrier_damage_pop );
					_transform.transform.parent = this.transform;
					_transform.transform.localScale = Vector3.one;
					if (target == 4 && !AppGameData.temporary.arcana_battle_container.battle_environment.reverse)
					{
						_transform.transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * -0.19f;
					}
					else
					{
						_transform.transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * -0.19f;
					}
					
					// Barrier numbers use the white sprite set at 60x94 and depth 100, the same
					// size and depth as damage pops.
					StartCoroutine( PlayPopAction( _transform, "btl_damage_num_w_0", barrier_damage, 60, 94, 100, PopType.Barrier ) );
				}
				// PvPでバリアダメージが出ず、直接4番に攻撃
				if ( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 && target == 4 )
				{
					// 攻撃力0
					if ( damage == 0 && !buff_only_hit )
					{
						// 攻撃座標にダメージポップを作る
						Transform _transform = battle_.PoolObjectCreate( damage_pop );
						// Zero-damage hit in this branch: it still shows a red 0 and plays the
						// target's damage animation.
						_transform.transform.parent = this.transform;
						_transform.transform.localScale = Vector3.one;
						AppGameData.temporary.arcana_battle_container.arcana_objects[target].DamageAnimation();
						StartCoroutine( PlayPopAction( _transform, "btl_damage_num_r_0", damage, 60, 94, 100 ) );
						// The flag makes the method return early after BarrierBreak, so the
						// general guard and pop logic below is skipped.
						damage_print_flag = true;
						// Guard codes 2 to 5 pick the defend effect at levels 00 to 03, the same
						// mapping as in the general path below.
						if ( 2 <= guard && guard <= 5 )
						{
							// ガード成功
							if ( guard == 2 )
							{
								battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_00", target );
							}
							else if ( guard == 3 )
							{
								battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_01", target );
							}
							else if ( guard == 4 )
							{
								battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_02", target );
							}
							else if ( guard == 5 )
							{
								battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_03", target );
							}
							CRI.AtomAudioPlayer.Play( "BATTLE_GUARD_SUCCESS" );
							if ( critical == true )
							{
								CriticalPop( target );
							}
						}
						else if ( 6 <= guard && guard <= 8 )
						{
							// ガード破壊
							GuardBreak( target, guard );
							if ( critical == true )
							{
								CriticalPop( target );
							}
						}
						else
						{
							// The damage sound plays through a coroutine after 0.01 seconds
							// instead of at once.
							StartCoroutine(CreatePop_se_Damage(damage_se));
						}
					}
					// バリアブレイクが発動したかどうか
					if ( BarrierBreak( target, guard, barrier_damage ) == true )
					{
						// 攻撃座標にダメージポップを "作らない"
						return;
					}
					// バリアが残っていて何らかのポップが出ているのでreturnする
					if ( damage_print_flag == true )
					{
						// Both early returns also skip the AddDamage call at the end of the
						// method.
						return;
					}
				}
			}

			// ガード成功
			if ( 2 <= guard && guard <= 5  )
			{
				// Guard codes 2 to 5 replace the number pop entirely with a defend effect and the
				// guard-success sound.
				if (guard == 2)
				{
					battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_00", target );
				}
				else if ( guard == 3 )
				{
					battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_01", target );
				}
				else if ( guard == 4 )
				{
					battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_02", target );
				}
				else if ( guard == 5 )
				{
					battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_defend_03", target );
				}

				CRI.AtomAudioPlayer.Play( "BATTLE_GUARD_SUCCESS" );
				if ( critical == true )
				{
					CriticalPop( target );
				}
			}
			else if ( 6 <= guard && guard <= 8 )
			{
				// ガード破壊
				GuardBreak( target, guard );
				if ( critical == true )
				{
					CriticalPop( target );
				}
			}
			else if ( damage == 0 && !buff_only_hit )
			{
				// Miss pops are instantiated, not pooled, and MissPopDespown destroys them.
				Transform _transform = GameObject.Instantiate( miss_pop ) as Transform;
				_transform.parent = this.transform;
				if ( target == 4 && !AppGameData.temporary.arcana_battle_container.battle_environment.reverse )
				{
					// Only target 4 in the non-reversed position is raised by 0.19 units; every
					// other case uses the target's own position.
					_transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * 0.19f;
				}
				else
				{
					_transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position;
				}
				_transform.localScale = Vector3.one;
				UILabel _label = _transform.GetComponentInChildren<UILabel>();
				// Depth 100 matches the depth given to number pops.
				_label.depth = 100;
				StartCoroutine( MissPopDespown( _transform ) );
				CRI.AtomAudioPlayer.Play( "BATTLE_ATACK_MISS" );
			}
			else if ( !miss_only )
			{
				// Reached when the guard code is outside 2 to 8, miss_only is false, and either
				// damage is nonzero or buff_only_hit is true.
				Transform _transform = battle_.PoolObjectCreate( damage_pop );
				_transform.transform.parent = this.transform;
				_transform.transform.localScale = Vector3.one;
				if ( target == 4 && !AppGameData.temporary.arcana_battle_container.battle_environment.reverse )
				{
					_transform.transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * 0.19f;
				}
				else
				{
					_transform.transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position;
				}
				// Positive damage shows red numbers; zero or negative shows green with the care
				// sound, for example a buff-only hit of 0 shows a green 0.
				if ( damage > 0 )
				{
					// Last shot starts when auto battle is off, the target is 4 and the hit would
					// leave under 1 HP, for example temp HP 30 and damage 30 gives 0.
					if ( !_controller.auto_battle && target == 4 && AppGameData.temporary.arcana_battle_container.arcana_params[4].GetTempHp() - damage < 1 )
					{
						// ラストショット開始
						StartCoroutine( LastShot() );
					}

					CRI.AtomAudioPlayer.Play( damage_se );
					AppGameData.temporary.arcana_battle_container.arcana_objects[target].DamageAnimation();
					StartCoroutine( PlayPopAction( _transform, "btl_damage_num_r_0", damage, 60, 94, 100 ) );
				}
				else
				{
					CRI.AtomAudioPlayer.Play( "BATTLE_CARE_POP" );
					StartCoroutine( PlayPopAction( _transform, "btl_damage_num_g_0", damage, 60, 94, 100 ) );
				}
				if ( critical == true )
				{
					CriticalPop( target );
				}

				// Codes 9 to 11 play a break effect on top of the number pop, while codes 6 to 8
				// replace the pop.
				if ( 9 <= guard && guard <= 11 )
				{
					GuardBreak( target, guard );
				}
			}

			// The raw damage is added on every path except the two early returns in the barrier
			// block.
			AppGameData.temporary.arcana_battle_container.arcana_objects[target].AddDamage(damage);
		}

		/// <summary>
		/// ダメージSE再生
		/// </summary>
		/// <param name="se_no">再生SE</param>
		private IEnumerator CreatePop_se_Damage(string se_no)
		{
			// The short wait moves this sound past other sounds started in the same frame.
			yield return new WaitForSeconds(0.01f);

			CRI.AtomAudioPlayer.Play(se_no);
		}

		/// <summary>
		/// ポップ再生
		/// </summary>
		/// <returns></returns>
		private IEnumerator PlayPopAction( Transform trans, string SpriteName, int damage, int width, int height, int depth, PopType type = PopType.Damage )
		{
			if ( panel == null )
			{
				panel = transform.GetComponent<UIPanel>();
			}

			// Without a SpriteNumPop component the coroutine ends and the pop stays as it was
			// created.
			SpriteNumPop pop = trans.GetComponent<SpriteNumPop>();

			if ( pop == null )
			{
				yield break;
			}

			pop.SetBattleScene( true, true );
			pop.SetSpriteName( SpriteName );
			//Celテクスチャを見に行って、貼り付けるUVを変更するのに1frame待つ必要があるらしい。
			yield return new WaitForEndOfFrame();
			// Number, size and depth are set only after the frame wait that lets the sprite name
			// take effect.
			pop.SetNum( damage );
			pop.SetSpriteSize( width, height );
			pop.SetDepth( depth );

			// Refreshing the panel and waiting one more frame happens before the pop animation
			// starts.
			if ( panel )
			{
				panel.Refresh();
				yield return new WaitForEndOfFrame();
			}

			pop.PlayPopAction();

			yield return true;
		}

		/// <summary>
		/// クリティカルポップを作る
		/// </summary>
		/// <param name="target"></param>
		private void CriticalPop( int target )
		{
			// Offsets: target 4 sits 0.1 below in both positions; other targets sit 0.25 below
			// when reversed and 0.3 above otherwise.
			Transform _transform = GameObject.Instantiate( critical_pop ) as Transform;
			_transform.SetParent( this.transform );

			bool is_reverse = AppGameData.temporary.arcana_battle_container.battle_environment.reverse;
			if ( target == 4 )
			{
				if ( is_reverse )
				{
					_transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * -0.1f;
				}
				else
				{
					_transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * -0.1f;
				}
			}
			else
			{
				if ( is_reverse )
				{
					_transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * -0.25f;
				}
				else
				{
					_transform.position = AppGameData.temporary.arcana_battle_container.arcana_objects[target].transform.position + Vector3.up * 0.3f;
				}
			}
			_transform.localScale = Vector3.one;
			CriticalPop _pop = _transform.GetComponent<CriticalPop>();
			// PlayPop gets true when battle_type is 2.
			_pop.PlayPop( AppGameData.temporary.arcana_battle_container.battle_environment.battle_type == 2 );
			AppGameData.temporary.arcana_battle_container.arcana_objects[target].PlayCritical();
		}

		/// <summary>
		/// Codes 6 or 9 play break_00, 7 or 10 play break_01, and 8 or 11 play break_02; any other
		/// code plays no effect but still plays the break sound.
		/// </summary>
		private void GuardBreak( int target, int guard )
		{
			if ( guard == 9 || guard == 6 )
			{
				battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_break_00", target );
			}
			else if ( guard == checkretry || guard == 7 )
			{
				battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_break_01", target );
			}
			else if ( guard == 11 || guard == 8 )
			{
				battle_.effect_manager.BattleEffectPlay( "ef_battle_defense_break_02", target );
			}

			CRI.AtomAudioPlayer.Play( "BATTLE_GUARD_BREAK" );
		}

		/// <summary>
		/// バリアのエフェクト・SE再生と一時HPの更新
		/// </summary>
		/// <param name="target"></param>
		/// <param name="guard"></param>
		/// <param name="damage"></param>
		/// <returns>バリアブレイクしたか</returns>
		private bool BarrierBreak( int target, int guard, int damage )
		{
			// Returns true when the barrier damage is negative after any capping, so from
			// CreatePop it is true exactly for negative barrier damage, and that stops the attack
			// pop.
			bool barrier_break_flag = false;

			// The barrier type is formatted into effect names as two digits, for example 3 becomes
			// "_03".
			int barriar_type = AppGameData.temporary.arcana_battle_container.battle_environment.major_barriar_type;

			bool seiki_over_damage_flag = false;

			// Positive damage builds matching lists of effect names and options plus a separate
			// sound list, then plays them staggered.
			if ( 0 <= damage )
			{
				List<string> barrier_name = new List<string>();
				List<int> barrier_status = new List<int>();
				List<string> barrier_se = new List<string>();

				/// <根性残済みエフェクト> ///
				if (guard == 12 || guard == 13 || guard == 14 || guard == 15)
				{
					// 前回より段階が下がっていた場合は解除エフェクトを流す
					if ( 12 <= old_GuardStatus && old_GuardStatus <= 15 && guard < old_GuardStatus )
					{
						// A drop from the previous 12 to 15 status first adds a release effect and
						// two sounds; the flag is passed on to the meter update.
						seiki_over_damage_flag = true;
						// ガード解除済み
						barrier_name.Add("ef_battle_barrier_dis_" + string.Format("{0:D2}", barriar_type));
						barrier_status.Add(1);

						barrier_se.Add("BarrierBreak_SE_Success");

						barrier_se.Add("BarrierBreak_SE_BBreak");
					}

					// 根性発動。ガード解除していない状態。
					barrier_se.Add("BarrierBreak_SE_Success");
					barrier_se.Add("BarrierBreak_SE_Damage");

					// 発動エフェクト
					barrier_name.Add("ef_battle_barrier_app_" + string.Format("{0:D2}", barriar_type));
					// Code 12 plays the appear effect with option 0, and codes 13 to 15 with
					// option 1.
					switch ( guard )
					{
					case 12:
						barrier_status.Add( 0 );
						break;
					case 13:
					case 14:
					case 15:
						barrier_status.Add( 1 );
						break;
					}
				}

				/// <ガード解除エフェクト> ///
				else if (guard == 16)
				{
					int arcana_id = battle_.enemy_arcana.arcana.id;
					// 大アルカナのみ該当
					if ( GameSystem.arcana_manager.IsMutationMajorArcana(arcana_id) )
					{
						if ( old_GuardStatus == 0 || ( 12 < old_GuardStatus && old_GuardStatus < 16 ) )
						{
							// Extra release steps: old status 13 gives 1, 14 gives 2, 15 gives 3
							// and 0 gives 1; old 14 thus yields 3 effects and 6 sounds including
							// the final release.
							int cnt = old_GuardStatus - 12;
							if ( old_GuardStatus == 0 ) cnt = 1;
							for ( int i = 0; i < cnt; i++ )
							{
								barrier_se.Add( "BarrierBreak_SE_GBreak" );
								barrier_se.Add( "BarrierBreak_SE_BBreak" );
								barrier_name.Add( "ef_battle_barrier_dis_" + string.Format( "{0:D2}", barriar_type ) );
								barrier_status.Add( 1 );
							}
						}
					}
					//ガード解除
					barrier_name.Add("ef_battle_barrier_dis_" + string.Format("{0:D2}", barriar_type));
					barrier_status.Add(0);

					//SEを鳴らすときは順番大事
					barrier_se.Add("BarrierBreak_SE_GBreak");
					barrier_se.Add("BarrierBreak_SE_BBreak");
				}

				float interval_time = 0.5f;

				// 超越の時。時間長くしておく
				if ( 1 < barrier_status.Count && guard == 16 )
				{
					interval_time = 2f;
					// バリア解除だけでバリア自体は0以上ある時も時間を伸ばします(abr-141030)
					battle_.skill_manager.BarrierBreakWait( 4f );
				}

				float delay = 0f;
				// Effect i starts after i times the interval, for example 0, 0.5 and 1.0 seconds.
				for ( int i = 0; i < barrier_name.Count; i++ )
				{
					string eff_name = barrier_name[i];
					int opt         = barrier_status[i];

					StartCoroutine( barrier_play( eff_name, target, opt, delay ) );

					delay += interval_time;
				}

				delay = 0;
				// Each sound adds 0.01 seconds and every third adds the interval as well; with 0.5
				// the delays run 0.01, 0.02, 0.52, 0.53, 0.54, 1.04.
				for ( int i = 0; i < barrier_se.Count; i++ )
				{
					//同時にSEが重なるとなる場合があるので、ちょっとずらしながら複数同時SE処理です
					delay += 0.01f;
					if ( 2 == i % 3 )
					{
						delay += -0.01f + interval_time;
					}

					string se_name  = barrier_se[i];
					// Invoke looks up the method by name, so each sound string must match a
					// BarrierBreak_SE_ method name exactly.
					Invoke( se_name, delay );

				}

			}
			else
			{
				// Negative damage plays one appear effect at once and resets guard to 12 or 13
				// whatever code came in.
				int opt = 0;
				string eff_name = "ef_battle_barrier_app_" + string.Format("{0:D2}", barriar_type);

				int temp_hp = AppGameData.temporary.arcana_battle_container.barrier_params[ 0 ].temp_hp;
				if (temp_hp <= 0)
				{
					guard = 12;
				}
				else
				{
					guard = 12;

					int arcana_id = battle_.enemy_arcana.arcana.id;
					// 大アルカナのみ該当
					if ( GameSystem.arcana_manager.IsMutationMajorArcana( arcana_id ) )
					{
						int barrier_max_hp = AppGameData.temporary.arcana_battle_container.barrier_params[ 0 ].max_hp;
						// 根性残が50%残っている時
						if (barrier_max_hp / 2 < temp_hp)
						{
							guard = 13;
							opt = 1;
						}
						// 50%を切っているが攻撃が超える(abr-140206)
						// このまま受けると数値がおかしくなる
						else if (barrier_max_hp / 2 - temp_hp < Mathf.Abs(damage))
						{
							damage = -( barrier_max_hp / 2 - temp_hp );
							barrier_break_flag = true;
						}
					}
				}
				// A failing effect call is logged instead of stopping the method.
				try 
				{
					battle_.effect_manager.BattleEffectPlay( eff_name, target, true, 2f, false, opt );
				}
				catch
				{
					Debug.LogError(@"Not Found. " + eff_name);
				}
			}

			if ( damage < 0 )
			{
				barrier_break_flag = true;
			}

			// Subtracting negative damage raises temp HP; the result is clamped to 0 through
			// max_hp.
			if (!AppGameData.temporary.arcana_battle_container.prophecy_play)
			{
				// ダメージ量を、一時HPから減らす処理
				// ダメージをもらっていない時や、マイナスの時はそのまま
				AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp -= damage;
				// The meter percent rounds up, for example temp 1 of max 3 gives 33.3, shown as
				// 34.
				AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp = Mathf.Clamp(AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp, 0,
					AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);

				//根性残数値のメーター(自分)
				int per = Mathf.CeilToInt(100f * AppGameData.temporary.arcana_battle_container.barrier_params[0].temp_hp / AppGameData.temporary.arcana_battle_container.barrier_params[0].max_hp);

				//ガードゲージの更新。今根性値
				battle_.meter.SetMajorBarrierMeter(per, true, seiki_over_damage_flag, old_GuardStatus, battle_);
			}

						
			// During a prophecy play neither HP nor old_GuardStatus changes, so the next real hit
			// compares against the earlier status.
			if (!AppGameData.temporary.arcana_battle_container.prophecy_play)
			    old_GuardStatus = guard;
			
			return barrier_break_flag;

		}
		/// <summary>
		/// 根性残状態エフェクトを遅らせて出します
		/// </summary>
		/// <param name="name"></param>
		/// <param name="target"></param>
		/// <param name="opt"></param>
		/// <param name="delay"></param>
		/// <returns></returns>
		IEnumerator barrier_play( string name, int target, int opt, float delay )
		{
			// Each effect waits for its own delay, so effects queued in one loop overlap in time.
			yield return new WaitForSeconds( delay );
			try 
			{
				battle_.effect_manager.BattleEffectPlay( name, target, true, 2f, false, opt );
			}
			catch
			{
				Debug.LogError(@"Not Found. " + name);
			}
		}
		/// <summary>
		/// ガード成功SE
		/// </summary>
		private void BarrierBreak_SE_Success()
		{
			// This method and the three below it are reached only through Invoke by name from
			// BarrierBreak, so renaming them breaks the lookup.
			CRI.AtomAudioPlayer.Play( "BATTLE_GUARD_SUCCESS" );
		}
		/// <summary>
		/// 根性残発動SE
		/// </summary>
		private void BarrierBreak_SE_Damage()
		{
			CRI.AtomAudioPlayer.Play( "BATTLE_BARRIER_DAMAGE" );
		}
		/// <summary>
		/// ガード解除
		/// </summary>
		private void BarrierBreak_SE_GBreak()
		{
			CRI.AtomAudioPlayer.Play( "BATTLE_GUARD_BREAK" );
		}
		/// <summary>
		/// 根性残解除
		/// </summary>
		private void BarrierBreak_SE_BBreak()
		{
			CRI.AtomAudioPlayer.Play( "BATTLE_BARRIER_BREAK" );
		}

		private IEnumerator MissPopDespown( Transform _transform )
		{
			// ダメージポップが立っていれば
			if ( _transform )
			{
				// Activates the pop, restarts the "Miss" child's tween from zero, and destroys the
				// whole pop after the tween's duration.
				_transform.gameObject.SetActive( true );
				// Needs a child named "Miss"; if it is missing, the gameObject access fails.
				GameObject go = _transform.FindChild( "Miss" ).gameObject;
				go.transform.localPosition = Vector3.zero;
				TweenPosition poptween = go.transform.GetComponent<TweenPosition>();
				poptween.enabled = true;
				yield return new WaitForSeconds( poptween.duration );
				GameObject.Destroy( _transform.gameObject );
			}
		}

		// Util

		private ArcanaBattleController _controller { get; set; }

		/// <summary>
		/// Must run before CreatePop gets positive damage, because the last-shot check reads
		/// _controller.
		/// </summary>
		public void SetControllerInstance( ArcanaBattleController controller_ )
		{
			_controller = controller_;
		}

		// ラストショットが起動されているか
		private IEnumerator LastShot()
		{
			// Does nothing while a last shot is already running.
			if ( _controller.is_lastshot )
			{
				yield break;
			}
			if ( _controller.LastShotMask )
			{
				UIPanel _uipanel = _controller.LastShotMask.gameObject.transform.GetComponent<UIPanel>();
				if ( _uipanel )
				{
					// Shows the mask panel and waits one frame before starting the fade.
					_controller.LastShotMask.gameObject.SetActive( true );
					_uipanel.enabled = true;
					yield return true;
					if ( _controller.LastShotMaskUI )
					{
						TweenAlpha _itweenAlpha = _controller.LastShotMaskUI.gameObject.transform.GetComponent<TweenAlpha>();
						if ( _itweenAlpha )
						{
							_itweenAlpha.enabled = true;
							_itweenAlpha.PlayForward();
							_uipanel.Refresh();
							// スローモーション演出の時間が経ってから終了する
							Invoke( "LastShotEnd", _controller.lastshot_waittime );

							_controller.skill_manager.SetLuaStatPending( false );
							yield return true;

							_controller.is_lastshot = true;

							int skill_num = AppGameData.temporary.arcana_battle_container.play_skillNum;
							// Play skill number 6 also prints the special-skill finish flag.
							if ( skill_num == 6 )
							{
								_controller.player_command.PrintClearFlag( PlayerCommand.PrintID.SpecialSkillFinish );
							}
							// Time scale changes only after is_lastshot is set, so another hit in
							// the meantime does not start a second last shot.
							GameSystem.scene_manager.SetTimeScale( _controller.lastshot_scaletime );
							yield return true;
						}
					}
				}
			}

			//最後のワンショットはBGM切ります。
			CRI.AtomAudioPlayer.StopBGM();
			// BGM stops on every path except the early exit for an already running last shot.
			yield return true;
		}
		private void LastShotEnd()
		{
			GameSystem.scene_manager.SetTimeScale( 1.0f );
			_controller.is_lastshot = false;
		}

		/// <summary>
		/// Clears prefab and controller references after the base cleanup.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			damage_pop = null;
			miss_pop = null;
			critical_pop = null;
			barrier_damage_pop = null;
			_controller = null;
		}

	}
}
