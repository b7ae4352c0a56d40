/*
 * Builds the arcana battle screen's UI objects on a shared base that collects child panels and
 * buttons, stacks panel depths and shows or hides itself. Preparation must run first: it stores
 * the battle controller and collects the panel and button arrays that most other methods read.
 * Hide enables or disables panels, switches buttons with ResetLayer or OutLayer, and shifts the
 * object 10 units on y when entering or leaving Hide. BattleParty pulls four card objects from a
 * prefab pool into fixed slots, lays them out for the normal or reversed view, and keeps their
 * sorting orders and depths in line. BattleProphecyObject runs the prophecy cut-in: start locks
 * the player's cards, sets container flags and opens a skip area, then its two buttons either end
 * with the clamped probability or continue.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// バトルで使うオブジェクトの基底クラス.
	/// </summary>
	[RequireComponent( typeof( UIPanel ) )]
	[AddComponentMenu( "ArcanaBattle/BattleObjectBase" )]
	public class BattleObjectBase : MonoBehaviour
	{
		/// <summary>
		/// Hide has branches only for the Display group, Hide, MoveHalfHide and MoveHide; any other
		/// value is just stored in hide_status_.
		/// </summary>
		public enum HideStates
		{
			Default = 0,
			Display,
			Hide,
			MoveDisplay,
			MoveHalfHide,
			MoveHide,
			VictoryDisplay,
			CptureDisplay,
			VictoryHide,
			CptureHide,
			MoveHideFast,	// 逃走用の高速で表示するやつ
		}

		/// <summary>
		/// PushBackDelegate&lt;int&gt; is how BattleProphecyObject hands the final probability back
		/// to its caller; PushDelegate carries no data.
		/// </summary>
		public delegate void PushBackDelegate<T>( T data );
		public delegate void PushDelegate();

		/// <summary>
		/// Set by Preparation and nulled in OnDestroy, so it is null before preparation.
		/// </summary>
		protected ArcanaBattleController battle_;
		protected GrimoireMemberSelectController grimoire_;
		/// <summary>
		/// Starts as Default (0); Hide reads the previous value to decide whether to move the
		/// object.
		/// </summary>
		protected HideStates						hide_status_;
		/// <summary>
		/// GetComponentsInChildren also returns the components on this GameObject itself, so the
		/// UIPanel required by RequireComponent is included.
		/// </summary>
		protected UIPanel[]							ui_panels_;
		protected Academy.UI.ButtonTemplate[]		buttons_;
		/// <summary>
		/// AllDelegateClear nulls entries in place; only OnDestroy empties the list.
		/// </summary>
		protected List<PushDelegate>		delegates_ = new List<PushDelegate>();
//=============================================================================
// アクセサ
//=============================================================================
		public int main_panel_depth{ get; private set; }
		public HideStates hide{ get{ return hide_status_; } }
		public GrimoireMemberSelectController grimoire { get { return grimoire_; } set { grimoire_ = value; } }
//=============================================================================
// 公開関数
//=============================================================================
		//---------------------------------------------
		/// <summary>
		/// 一番最初にやる準備
		/// </summary>
		//---------------------------------------------
		public virtual void Preparation( ArcanaBattleController in_controller )
		{
			battle_		= in_controller;
			// These arrays hold only the children present at this call, so objects a subclass
			// parents afterwards (such as BattleParty's pooled cards) are not in them.
			ui_panels_	= this.gameObject.GetComponentsInChildren<UIPanel>();
			buttons_	= this.gameObject.GetComponentsInChildren<Academy.UI.ButtonTemplate>();
		}
		public virtual void Close()
		{
			// Unity destroys the object at the end of the frame, and OnDestroy runs then.
			Object.Destroy( this.gameObject );
		}
		/// <summary>
		/// Before Preparation buttons_ is null and the call does nothing.
		/// </summary>
		public virtual void ActiveAllButton( bool active )
		{
			if( null != buttons_ )
			{
				if( active )
				{
					for( int i = 0; i < buttons_.Length; ++i )
					{
						buttons_[i].ResetLayer();
					}
				}
				else
				{
					for( int i = 0; i < buttons_.Length; ++i )
					{
						buttons_[i].OutLayer();
					}
				}
			}
		}
		/// <summary>
		/// Count stays the same; entries are only set to null.
		/// </summary>
		public virtual void AllDelegateClear()
		{
			for( int i = 0; i < delegates_.Count; ++i )
			{
				if( null != delegates_[i] )
				{
					delegates_[i] = null;
				}
			}
		}
		//---------------------------------------------
		/// <summary>
		/// パネルの描画順を設定する.
		/// 大きい方から順番に表示される仕組みなので、先に呼ぶものほど上に表示したいやつを置くように.
		/// </summary>
		//---------------------------------------------
		public virtual void SetPanelDepth( int depth )
		{
			// Does nothing before Preparation, and main_panel_depth then keeps its old value.
			if( null == ui_panels_ ){ return; }
			
			// 先に作ったものが先に描画される.
			// 後ろに作ったものが前.
			main_panel_depth = depth;

			// Panels get consecutive depths in array order, e.g. depth 10 with three panels gives
			// 10, 11 and 12.
			for( int i = 0; i < ui_panels_.Length; ++i )
			{
				ui_panels_[i].depth = depth;
				depth++;
			}
		}
		/// <summary>
		/// The 10-unit y shift happens only on a change into or out of Hide, so repeats do not add
		/// up: Display to Hide moves y from 0 to 10, Hide again keeps 10, then Display brings it
		/// back to 0.
		/// </summary>
		public virtual void Hide( HideStates hide_status )
		{
			switch( hide_status )
			{
			case HideStates.Display:
			case HideStates.MoveDisplay:
			case HideStates.VictoryDisplay:
			case HideStates.CptureDisplay:
			{
				if( null != ui_panels_ )
				{
					for( int i = 0; i < ui_panels_.Length; ++i )
					{
						// Null panel entries are skipped here, but the button loops do no null
						// check.
						if( ui_panels_[i] == null ) continue;
						ui_panels_[i].enabled = true;

					}
				}
				if( null != buttons_ )
				{
					for( int i = 0; i < buttons_.Length; ++i )
					{
						buttons_[i].ResetLayer();
					}
				}

				// Hide から 表示に上げる場合の処置
				if( hide_status_ == HideStates.Hide )
				{
					Vector3 position = transform.position;
					position.y = position.y - 10.0f;
					transform.position = position;
				}
			}
				break;

			case HideStates.Hide:
			{
				if( null != ui_panels_ )
				{
					for( int i = 0; i < ui_panels_.Length; ++i )
					{
						if( ui_panels_[i] == null ) continue;
						ui_panels_[i].enabled = false;
					}
				}
				if( null != buttons_ )
				{
					for( int i = 0; i < buttons_.Length; ++i )
					{
						buttons_[i].OutLayer();
					}
				}

				// 表示から Hideに下げる場合の処置
				if( hide_status_ != HideStates.Hide )
				{
					Vector3 position = transform.position;
					position.y = position.y + 10.0f;
					transform.position = position;
				}
			}
				break;

			case HideStates.MoveHalfHide:
			case HideStates.MoveHide:
			{
				if( null != buttons_ )
				{
					for( int i = 0; i < buttons_.Length; ++i )
					{
						buttons_[i].OutLayer();
					}
				}

				// Coming from Hide, this restores the position but leaves the panels disabled as
				// Hide set them.
				if( hide_status_ == HideStates.Hide )
				{
					Vector3 position = transform.position;
					position.y = position.y - 10.0f;
					transform.position = position;
				}
			}
				break;
			}

			// Stored last because each branch compares against the previous state.
			hide_status_ = hide_status;
		}
		/// <summary>
		/// If AutoDestroyMaterial is missing it is added first, so DestroyStanby is always called
		/// on a single component.
		/// </summary>
		public virtual void DestroyStanby()
		{
			if( null == this.gameObject.GetComponent<Academy.Common.AutoDestroyMaterial>() )
			{
				this.gameObject.AddComponent<Academy.Common.AutoDestroyMaterial>().DestroyStanby();
			}
			else
			{
				this.gameObject.GetComponent<Academy.Common.AutoDestroyMaterial>().DestroyStanby();
			}
		}
//=============================================================================
// 内部関数.
//=============================================================================
		protected virtual void		OnDestroy()
		{
			// buttons_ is used without a null check and is only filled by Preparation.
			for( int i = 0; i < buttons_.Length; ++i )
			{
				buttons_[i].DelegateClear();
			}
			battle_		= null;
			grimoire_		= null;
			ui_panels_	= null;
			buttons_	= null;
			delegates_.Clear();
		}
	}

	/// <summary>
	/// パーティの情報クラス.
	/// </summary>
	[AddComponentMenu( "ArcanaBattle/BattleParty" )]
	public class BattleParty : BattleObjectBase
	{
		// とりあえずシンプルに４つで固定で使用する.
		private List<ArcanaCardObject>	_card_list;
		// 使用するカードのプレハブ.
		[SerializeField] private Transform		card_prefab_;

		/// <summary>
		/// The party panel's sorting order is the base that the card gauges and effects are offset
		/// from.
		/// </summary>
		[SerializeField] private UIPanel	party_ui_panel_;
		/// <summary>
		/// One panel per card slot, indexed like _card_list; Preparation reads indices 0 to 3, so
		/// it needs at least four.
		/// </summary>
		[SerializeField] private List<UIPanel> arcana_parent_panel_;
//=============================================================================
// アクセサ
//=============================================================================
		public List<ArcanaCardObject> card_list{ get{ return _card_list; } }
		public UIPanel party_ui_panel{ get { return party_ui_panel_; } }
//=============================================================================
// 公開関数
//=============================================================================
		//---------------------------------------------
		/// <summary>
		/// Sort orderを変更する.
		/// </summary>
		//---------------------------------------------
		public void SetArcanaSortOder( int in_sort_oder, bool in_evenness = false)
		{
			// Without evenness, status gauges go two above the card and effects one above; with
			// in_sort_oder 5 that gives 5, 7 and 6, and with evenness all three are 5.
			int status_sort_order_add = 2;
			int effect_sort_order_add = 1;
			if( in_evenness == true )
			{
				status_sort_order_add = 0;
				effect_sort_order_add = 0;
			}
			party_ui_panel_.sortingOrder = in_sort_oder;
			for( int i = 0; i < arcana_parent_panel_.Count; i++ )
			{
				arcana_parent_panel_[i].sortingOrder = in_sort_oder;
			}
			// Reads back the sorting order just assigned, so it equals in_sort_oder.
			foreach( ArcanaCardObject obj_card in this._card_list )
			{
				// status gaugeのsort order は card より　ふたつ大きい.
				obj_card.arcana_card.SetStatusSortingOrder( party_ui_panel_.sortingOrder + status_sort_order_add);
				// effect( 弱点説明とか ) のsort orderは card より　ひとつ大きい.
				obj_card.arcana_card.SetStatusEffectSortingOrder( party_ui_panel_.sortingOrder + effect_sort_order_add);
			}
		}
		//---------------------------------------------
		/// <summary>
		/// Sort orderを変更する.
		/// </summary>
		//---------------------------------------------
		public void SetOneArcanaSortOder( int index, int in_sort_oder, bool in_evenness = false)
		{
			// Ignores any index that does not exist in both the panel list and the card list.
			if( index < 0 ||
				arcana_parent_panel_.Count <= index ||
				_card_list.Count <= index) { return; }
			int status_sort_order_add = 2;
			int effect_sort_order_add = 1;
			if( in_evenness == true )
			{
				status_sort_order_add = 0;
				effect_sort_order_add = 0;
			}
			arcana_parent_panel_[index].sortingOrder = in_sort_oder;
			// The weekday effect gets the base order with no offset.
			_card_list[index].arcana_card_card.SetWeekEffectSortOrder( in_sort_oder );
			// status gaugeのsort order は card より　ふたつ大きい.
			_card_list[index].arcana_card.SetStatusSortingOrder( in_sort_oder + status_sort_order_add);
			// effect( 弱点説明とか ) のsort orderは card より　ひとつ大きい.
			_card_list[index].arcana_card.SetStatusEffectSortingOrder( in_sort_oder + effect_sort_order_add);
		}
		//---------------------------------------------
		/// <summary>
		/// SetOneArcanaSortOderした後のdepthを再設定.sortOderはトランプのみ変更しているから。
		/// </summary>
		//---------------------------------------------
		public void SetOneArcanaDepth( int index, int in_depth)
		{
			// Checks only the panel list, because card objects are not touched here.
			if( index < 0 ||
				arcana_parent_panel_.Count <= index){ return; }

			arcana_parent_panel_[index].depth = in_depth;
		}
		//---------------------------------------------
		/// <summary>
		///  個別に値の取得
		/// </summary>
		//---------------------------------------------
		public int GetArcanaDepth ( int index )
		{
			// Out-of-range indices return 0, which looks the same as a real depth of 0.
			if( index < 0 ||
			arcana_parent_panel_.Count <= index){ return 0; }

			return arcana_parent_panel_[index].depth;
		}
		public override void Preparation( ArcanaBattleController in_controller )
		{
			base.Preparation( in_controller );

			_card_list	= new List<ArcanaCardObject>();

			// The pool is registered with the controller before any card is spawned from it.
			PrefabPool card_pool = new PrefabPool( card_prefab_ );
			battle_.PrefabPoolCreate( card_pool );

			for( int i = 0;i < 4; ++i )
			{
				// カードを実際に作成.
				Transform trans		= battle_.PoolObjectCreate( card_prefab_ );

				// 親と座標などを設定.
				trans.parent		= arcana_parent_panel_[i].cachedTransform;
				trans.localScale	= Vector3.one;
				Vector3 position	= Vector3.zero;
				// Gives x values of -240, -80, 80 and 240 for slots 0 to 3, spaced 160 apart
				// around the centre; SetPosition below then replaces them.
				position.x = (i-2)*160+80;
				trans.localPosition = position;

				// 必要なインスタンスを取得.
				ArcanaCardObject	cardc		= trans.GetComponent<ArcanaCardObject>();
				cardc.Preparation( battle_ );
				_card_list.Add(cardc);
			}
			// The final layout comes from the reverse flag in the battle environment.
			SetPosition( AppGameData.temporary.arcana_battle_container.battle_environment.reverse );
		}
		//---------------------------------------------
		/// <summary>
		/// 情報
		/// </summary>
		//---------------------------------------------
		public void SetArcanaData()
		{
			// Slot i receives battle_arcana_list[i], so both lists need at least four entries.
			for( int i = 0;i < 4; ++i )
			{
				_card_list[i].SetArcana( AppGameData.temporary.arcana_battle_container.battle_arcana_list[i], true, false );
			}
		}
		//---------------------------------------------
		/// <summary>
		/// カードの並びを変える.
		/// </summary>
		//---------------------------------------------
		public void CardPositionDress( int in_dress_type )
		{
			// The reversed layout ignores any dress change.
			if( AppGameData.temporary.arcana_battle_container.battle_environment.reverse == true )
			{ return; }
			switch( in_dress_type )
			{
			// Puts each card back at the world y saved in old_position_y, keeping its x and z.
			case 0:// 下げる
				foreach( ArcanaCardObject arcana_card in card_list )
				{
					Vector3 position = arcana_card.transform.position;
					arcana_card.transform.position = new Vector3( position.x, arcana_card.old_position_y, position.z);
				}
				break;
			// Cases 1 and 2 set only the middle cards (slots 1 and 2) to world y -0.2 or -0.3;
			// other values change nothing.
			case 1:// 大真
				for( int i = 0; i < card_list.Count; ++i )
				{
					if( i == 1 || i == 2 )
					{
						Vector3 position = card_list[i].transform.position;
						card_list[i].transform.position = new Vector3( position.x, -0.2f, position.z);
					}
				}
				break;
			case 2:// 万能
				for( int i = 0; i < card_list.Count; ++i )
				{
					if( i == 1 || i == 2 )
					{
						Vector3 position = card_list[i].transform.position;
						card_list[i].transform.position = new Vector3( position.x, -0.3f, position.z);
					}
				}
				break;
			}
		}
		/// <summary>
		/// After the base assigns consecutive depths, every card slot panel is set to the party
		/// panel's depth so all slots share it.
		/// </summary>
		public override void SetPanelDepth(int depth)
		{
			base.SetPanelDepth( depth );
			if( null == party_ui_panel_ ) return;

			for( int i = 0; i < arcana_parent_panel_.Count; ++i )
			{
				arcana_parent_panel_[i].depth = party_ui_panel_.depth;
			}

		}
		//---------------------------------------------
		/// <summary>
		/// 位置調整
		/// </summary>
		//---------------------------------------------
		public void SetPosition( bool is_reverse)
		{
			// Resets the world position, then sets the local offset: 320 up when reversed, 115
			// down otherwise.
			transform.position = Vector3.zero;
			float BASE_SIZE = 160f;
			if( is_reverse )
			{
				transform.localPosition = Vector3.up*320f;
				for( int i = 0; i < 4; ++i )
				{
					Vector3 pos = Vector3.zero;
					// Reversed example: slot 1 becomes x -80 - 6.5 = -86.5 and slot 2 becomes
					// 86.5, both at y 110, while the outer slots stay at y 0.
					pos.x = (i-2)*BASE_SIZE + BASE_SIZE/2;
					if(i == 1 || i == 2)
					{
						// The sign of x tells which side the card is on, so the 6.5 offset pushes
						// both middle cards outward.
						pos.x += (pos.x > 0)? 6.5f: -6.5f ;
						pos.y = 110f;
					}
					_card_list[i].transform.localPosition = pos;
				}
			}
			else
			{
				transform.localPosition = Vector3.up*-115f;
				for( int i = 0; i < 4; ++i )
				{
					Vector3 pos = Vector3.zero;
					pos.x = (i-2)*BASE_SIZE + BASE_SIZE/2;
					if(i == 1 || i == 2)
					{
						// Here the middle cards move 1 unit inward, giving x -79 and 79 at y -110.
						pos.x += (pos.x > 0)? -1f: 1f;
						pos.y = -110f;
					}
					_card_list[i].transform.localPosition = pos;
				}
			}
		}
		//---------------------------------------------
		/// <summary>
		///  曜日補正エフェクトの表示非表示
		/// </summary>
		//---------------------------------------------
		public void ActiveBattlePartyWeekEffect( bool in_active )
		{
			foreach( ArcanaCardObject arcana_oj in card_list )
			{
				// Slots that are empty or have no parameter are skipped.
				if( arcana_oj == null ) continue;
				if( arcana_oj.parameter == null ){ continue; }

				// 死んでたら表示しない.
				if( arcana_oj.IsArcanaDie() == true )
				{
					arcana_oj.arcana_card.card.SetActiveWeekEffect( false, null );	
				}
				else
				{
					// 曜日補正　表示
					arcana_oj.arcana_card.card.SetActiveWeekEffect( in_active, arcana_oj.arcana_card.arcana_data );
				}
			}
		}
		//---------------------------------------------
		/// <summary>
		///  コリジョンモードにする
		/// </summary>
		//---------------------------------------------
		public void SetColliderEnabled( bool i_enabled )
		{
			// Does nothing before Preparation has built the list.
			if( null == this._card_list ){ return; }
			for( int i = 0; i < _card_list.Count; ++i )
			{
				_card_list[i].SetColliderEnable( i_enabled );
			}
		}

		/// <summary>
		/// The base cleanup runs first, and then this class's own references are dropped.
		/// </summary>
		protected override void	OnDestroy()
		{
			base.OnDestroy();
			if( null != this._card_list )
			{
				this._card_list.Clear();
			}
			_card_list = null;
			card_prefab_ = null;
			party_ui_panel_ = null;
		}
	}

	/// <summary>
	/// 占いオブジェ背クラス.
	/// </summary>
	[AddComponentMenu( "ArcanaBattle/BattleProphecy" )]
	public class BattleProphecyObject : BattleObjectBase
	{
		// 資料へ進むボタン.
		[SerializeField] private Academy.UI.ButtonTemplate	continue_button_;
		// 終わるボタン.
		[SerializeField] private Academy.UI.ButtonTemplate	finish_button_;

		/// 確率の情報.
		[SerializeField] private Academy.Common.SpriteNumber		probability_num_;

		[SerializeField] private Transform	effect_anchor_0_;
		[SerializeField] private Transform	effect_anchor_1_;

		[SerializeField] private GameObject	confirm_;
		[SerializeField] private GameObject	not_confirm_;

		[SerializeField] private AndroidBackKey	android_back_key_;

		/// <summary>
		/// Cut-in effects are created on first use and then reused across prophecy runs.
		/// </summary>
		private GameObject	cutin_st_;
		private GameObject	cutin_st_confirm_;
		private GameObject	cutin_confirm_;

		private GameObject	button_parent_;
		private GameObject	panel_parent_;

		/// <summary>
		/// Kept within 0 to 100 by BattleProphecyStart.
		/// </summary>
		private int			probability_;

		[SerializeField]private Academy.UI.ButtonTemplate		skip_area_;

//=============================================================================
// アクセサ
//=============================================================================
		public BattleObjectBase.PushBackDelegate<int>	push_end				{ get; set; }
		public BattleObjectBase.PushDelegate			push_continue			{ get; set; }
//=============================================================================
// 公開関数
//=============================================================================
		public override void Preparation( ArcanaBattleController in_controller)
		{
			base.Preparation( in_controller );
			button_parent_ = finish_button_.transform.parent.gameObject;
			panel_parent_ = confirm_.transform.parent.gameObject;

			// Adds the delegate value push_continue holds at this moment, possibly null; a later
			// assignment to the property does not change this entry.
			delegates_.Add( push_continue );

			// Both buttons call ContinueSelect; the return_flag values below are the 0 and 1 that
			// ContinueSelect tests.
			finish_button_.SetDelegate( this.ContinueSelect );
			continue_button_.SetDelegate( this.ContinueSelect );

			finish_button_.return_flag = 0;
			continue_button_.return_flag = 1;

			skip_area_.SetDelegate( this.SkipButton );
			// Hidden until StartSkipArea shows it.
			skip_area_.gameObject.SetActive( false );
		}
		//---------------------------------------------
		/// <summary>
		/// 占い処理開始.
		/// </summary>
		//---------------------------------------------
		public void	BattleProphecyStart( bool is_reverse, bool prophecy_type, int probability )
		{
			// 押せないようにする.
			foreach( ArcanaCardObject arcana_oj in battle_.player_party.card_list )
			{
				// Player cards stop receiving taps during the prophecy; End turns their colliders
				// back on.
				arcana_oj.SetColliderEnable( false );
			}

			// 戦闘コンテナに占い中の情報を格納.
			AppGameData.temporary.arcana_battle_container.prophecy_play = true;
			// 確率
			probability_ = Mathf.Clamp( probability, 0, 100 );
			// カットインのSE再生.
			CRI.AtomAudioPlayer.Play( "BATTLE_PROPHECY_CUTIN_01", false, false );
			// 全部非表示のしとく.
			confirm_.SetActive( false );
			not_confirm_.SetActive( false );
			// ワールドでの座標を調整.
			Vector3 position = finish_button_.transform.localPosition;
			position.y = 0f;
			finish_button_.transform.localPosition = position;
			position = continue_button_.transform.localPosition;
			position.y = 0f;
			continue_button_.transform.localPosition = position;

			if( is_reverse )
			{
				position = transform.localPosition;
				// Only the reversed view moves the object to local y -160; otherwise its position
				// is left as it is.
				position.y = -160f;
				transform.localPosition = position;
			}

			probability_num_.SetNum( probability_ );

			if( null == cutin_confirm_ )
			{
				// The confirm cut-in goes on anchor 1 at scale 568 and is created only once.
				Transform transform = battle_.effect_manager.CreateSetDepht( "ef_battle_cutin_foretel_01",4000,0 );
				transform.parent = effect_anchor_1_;
				transform.localPosition = Vector3.zero;
				transform.localScale = new Vector3( 568f, 568f, 568f );
				cutin_confirm_ = transform.gameObject;
			}
			// prophecy_type false uses the cutin_st_confirm_ effect and true uses cutin_st_; each
			// is made on first use and then reactivated.
			if( prophecy_type == false )
			{
				if( null == cutin_st_confirm_ )
				{
					Transform transform = battle_.effect_manager.CreateSetDepht( "ef_battle_cutin_foretel_02",4000,0 );
					transform.parent = effect_anchor_0_;
					transform.localPosition = Vector3.zero;
					transform.localScale = Vector3.one;
					cutin_st_confirm_ = transform.gameObject;
				}
				cutin_st_confirm_.SetActive(true);
			}
			else
			{
				if( null == cutin_st_ )
				{
					Transform transform = battle_.effect_manager.CreateSetDepht( "ef_battle_cutin_foretel_00",4000,0 );
					transform.parent = effect_anchor_0_;
					transform.localPosition = Vector3.zero;
					transform.localScale = Vector3.one;
					cutin_st_ = transform.gameObject;
				}
				cutin_st_.SetActive(true);
			}
			// Clears the skip flag and shows the skip area.
			Continue();
		}

		//----------------------------------------------
		/// <summary>
		/// 中央の確率表示のON or OFF。そして、音ならし.
		/// </summary>
		//----------------------------------------------
		public void DisplayPercentage( bool isActive )
		{
			if( isActive )
			{
				// Only the active case hides the skip area and the opening cut-ins; the sound
				// effect plays in both cases.
				skip_area_.gameObject.SetActive( false );
				if( null != cutin_st_confirm_ )
				{
					cutin_st_confirm_.SetActive(false);
				}
				if( null != cutin_st_ )
				{
					cutin_st_.SetActive(false);
				}
			}
			// カットインのSE再生.
			CRI.AtomAudioPlayer.Play( "BATTLE_PROPHECY_END_CUTIN", false, false );
			panel_parent_.SetActive( isActive );
			button_parent_.SetActive( isActive );
			// Exactly 100 shows confirm_; any lower value shows not_confirm_.
			confirm_.SetActive( probability_ == 100 );
			not_confirm_.SetActive( probability_ < 100 );
			// The Android back key is routed to the continue button's OnClick.
			android_back_key_.SetSendMessageObject(continue_button_.gameObject, "OnClick");
		}
		//---------------------------------------------
		/// <summary>
		///  終了
		/// </summary>
		//---------------------------------------------
		public void End()
		{
			// End resets both prophecy flags and sets the mono-tone volume to 0.
			AppGameData.temporary.arcana_battle_container.prophecy_skip = false;
			// 占い用の画面
			// 押せるようにする.
			foreach( ArcanaCardObject arcana_oj in battle_.player_party.card_list )
			{
				arcana_oj.SetColliderEnable( true );
			}

			// 戦闘コンテナに占い中の情報を削除.
			AppGameData.temporary.arcana_battle_container.prophecy_play = false;
			battle_.mono_tone.tone_volume = 0f;
			if( null != cutin_st_ )
			{
				cutin_st_.SetActive(false);
			}
			if( null != cutin_st_confirm_ )
			{
				cutin_st_confirm_.SetActive(false);
			}

			button_parent_.SetActive( false );
			panel_parent_.SetActive( false );

		}
//=============================================================================
// 内部関数.
//=============================================================================
		//---------------------------------------------
		/// <summary>
		/// 占いの情報を開始.
		/// </summary>
		//---------------------------------------------
		private void		Continue()
		{
			AppGameData.temporary.arcana_battle_container.prophecy_skip = false;
			// スキップ範囲を出現させる.
			StartSkipArea();
		}
		private void		ContinueSelect( int flag )
		{
			// Flag 0 ends before calling push_end, so the callback sees prophecy_play already
			// false; any other flag restarts the skip area and then calls push_continue.
			if( flag == 0 )
			{
				End();
				if( null != push_end )
				{
					push_end( probability_ );
				}
			}
			else
			{
				Continue();
				if( null != push_continue )
				{
					push_continue();
				}
			}
		}
		//---------------------------------------------
		/// <summary>
		/// スキップエリアをだど
		/// </summary>
		//---------------------------------------------
		private void		StartSkipArea()
		{
			Debug.Log( "==> prophecy_skip start." );
			skip_area_.gameObject.SetActive( true );
		}
		/// <summary>
		/// The flag is ignored; a skip just hides the area and sets prophecy_skip, which Continue
		/// and End clear again.
		/// </summary>
		private void		SkipButton( int flag )
		{
			Debug.Log( "==> prophecy_skip!!" );
			skip_area_.gameObject.SetActive( false );
			AppGameData.temporary.arcana_battle_container.prophecy_skip = true;
		}
		//---------------------------------------------
		/// <summary>
		/// 破棄
		/// </summary>
		//---------------------------------------------
		protected override void		OnDestroy()
		{
			// Runs the base cleanup first, then clears the delegates on this class's three
			// buttons.
			base.OnDestroy();
			continue_button_.DelegateClear();
			finish_button_.DelegateClear();
			skip_area_.DelegateClear();
			
			continue_button_ = null;
			finish_button_ = null;
			cutin_st_ = null;
			cutin_st_confirm_ = null;
			probability_num_ = null;
			button_parent_ = null;
			panel_parent_ = null;

			skip_area_ = null;

			effect_anchor_0_ = null;
			effect_anchor_1_ = null;
			confirm_ = null;
			not_confirm_ = null;
			// Unregisters the back-key target before dropping the reference.
			android_back_key_.SetSendMessageObject(null, "OnClick");
			android_back_key_ = null;
		}
	}
}
