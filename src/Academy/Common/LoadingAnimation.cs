/*
 * Shows a loading overlay with three parts: a progress bar cloned in Awake, a card that makes one
 * eased full turn every rotate_time_ once its textures are ready, and tip messages that cycle
 * under it. Visible starts the fade coroutines on GameSystem.instance rather than on this
 * component, so they can run while this object is still inactive and can switch it on or off. On
 * the first show the card backgrounds stay hidden until the texture manager reports completion,
 * and only then does Update start spinning the card. Each time the card turns to its back face,
 * one more shuffled effect texture is enabled until all are showing; then they are cleared and
 * reshuffled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Academy;
using Academy.Common;
using Academy.SpecialEvent;

namespace Academy.Common
{
/// <summary>
/// ローディングアニメーション
/// </summary>
public class LoadingAnimation : MonoBehaviour
{
	#region define
	/// <summary>ランダムで表示するお知らせ文のID基底</summary>
	private const string		const_loading_message_base_		= "STORY_LOADING_MESSAGE_";
	#endregion

	#region member
	/// <summary>プログレスバープレハブ</summary>
	[SerializeField]
	private UIProgressBar		progress_prefab_	= null;
	/// <summary>非ロード状態表示</summary>
	[SerializeField]
	private GameObject			normal_icon_		= null;
	/// <summary>ローディングトランスフォーム</summary>
	[SerializeField]
	private Transform			loading_transfrom_	= null;
	/// <summary>カードトランスフォーム</summary>
	[SerializeField]
	private Transform			card_transfrom_		= null;
	/// <summary>パネルリスト</summary>
	[SerializeField]
	private List<UIPanel>		panel_list_			= null;
	/// <summary>カードの背景テクスチャ（表面）</summary>
	[SerializeField]
	private UITexture			card_background_f_	= null;
	/// <summary>カードの背景テクスチャ（裏面）</summary>
	[SerializeField]
	private UITexture			card_background_b_	= null;
	/// <summary>カードのエフェクトテクスチャ</summary>
	[SerializeField]
	private UITexture[]			card_elements_		= null;
	/// <summary>解説ラベル</summary>
	[SerializeField]
	private UILabel				label_info_			= null;
	/// <summary>キャラクターカードテクスチャマネージャー</summary>
	[SerializeField]
	private SpecialEventTextureManager	card_tex_manager_	= null;
	/// <summary>プログレスバー</summary>
	private UIProgressBar		progress_bar_		= null;
	/// <summary>インフォ順番インデックス</summary>
	private int					info_order_index_	= 0;
	/// <summary>カードエフェクト順番インデックス</summary>
	private int					order_index_		= 0;
	/// <summary>パネル階層デフォルト値</summary>
	private List<int>			default_panel_depth_		= null;
	/// <summary>インフォ一覧</summary>
	private List<string>		info_wards_			= null;
	/// <summary>順番リスト</summary>
	private UITexture[]			orders_				= null;

	/// <summary>カード回転時間</summary>
	[SerializeField]
	private float	rotate_time_		= 2.0f;
	/// <summary>経過時間</summary>
	private float	elapse_time_		= 0.0f;
	/// <summary>カード準備完了したか</summary>
	private bool	card_complete_		= false;
	/// <summary>カード背景を準備待ちで非表示中か</summary>
	private bool	card_hidden_		= false;
	/// <summary>非表示前のカード背景（表面）表示状態</summary>
	private bool	card_last_f_		= false;
	/// <summary>非表示前のカード背景（裏面）表示状態</summary>
	private bool	card_last_b_		= false;

	/// <summary>表示コルーチン</summary>
	private Coroutine	visible_coroutine_ = null;
	/// <summary>インフォコルーチン</summary>
	private Coroutine	info_coroutine_ = null;
	#endregion

	#region accessor
	/// <summary>
	/// プログレルバー値
	/// </summary>
	public float progress_value { get { return progress_bar_.value; } set { progress_bar_.value = value; } }
	/// <summary>
	/// プログレスアイコン表示
	/// </summary>
	public bool visible_progress_icon { get { return progress_bar_.gameObject.activeSelf; } set { normal_icon_.SetActive( !value ); progress_bar_.gameObject.SetActive( value ); } }
	/// <summary>
	/// 処理中
	/// </summary>
	public bool busy { get { return panel_list_.Find( i => i.alpha > 0 && i.alpha < 1 ) != null; } }
	#endregion

	#region public
	/// <summary>
	/// パネル階層変更
	/// </summary>
	/// <param name="depth">階層値</param>
	public void SetDepth( int depth )
	{
		// Overrides sortingOrder on every panel. ResetDepth restores the values captured in Start.
		for( int i = 0; i < panel_list_.Count; ++i ) panel_list_[i].sortingOrder = depth;
	}
	
	/// <summary>
	/// パネル階層リセット
	/// </summary>
	public void ResetDepth()
	{
		// default_panel_depth_ is filled in Start with one entry per panel, in the same order.
		// This therefore works only after Start and only while panel_list_ keeps that order.
		for( int i = 0; i < panel_list_.Count; ++i ) panel_list_[i].sortingOrder = default_panel_depth_[i];
	}

	/// <summary>
	/// ロード表示
	/// </summary>
	/// <param name="visible">表示フラグ</param>
	public void Visible( MonoBehaviour mono, bool visible )
	{
		// Coroutines are hosted on GameSystem.instance whatever is passed in, so they keep running
		// while this object is inactive. OnDestroy stops them there.
		mono = GameSystem.instance;

		// Stopping the previous fade first keeps two fade coroutines from writing panel alpha at
		// once, for example when a hide is started during a show.
		if( visible_coroutine_ != null )
		{
			mono.StopCoroutine( visible_coroutine_ );
			visible_coroutine_ = null;
		}

		// タッチエフェクトの表示設定
		Academy.TouchEffect.TouchEffectController.SetActive( !visible );

		this.visible_coroutine_ = mono.StartCoroutine( VisibleCoroutine( visible ) );

		if( info_coroutine_ != null ) this.info_coroutine_ = null;

		if( visible ) // 表示時のみ
		{
			// A random start index means each show begins with a different tip. With 3 messages, a
			// start of 2 shows messages 2, 0, 1, 2 and so on.
			info_order_index_ = Random.Range( 0, info_wards_.Count );

			info_coroutine_ = mono.StartCoroutine( VisibleInfoCoroutine() );
		}
	}
	#endregion

	#region private
	/// <summary>
	/// 表示コルーチン
	/// </summary>
	/// <param name="visible">表示フラグ</param>
	private IEnumerator VisibleCoroutine( bool visible )
	{
		// Fade length in seconds for both directions. Alpha is elapse / 0.2, so 0.1 s into a
		// fade-in it is 0.5.
		float time = 0.2f;
		float elapse = 0.0f;

		// Runs only until the card textures are first ready. card_complete_ then stays true, so
		// later shows skip straight to the fade.
		if( visible && card_complete_ == false ) 
		{
			gameObject.SetActive( true );

			// If an earlier show was stopped while the backgrounds were hidden, the saved states
			// are kept rather than overwritten with the hidden (false) values.
			if( card_hidden_ == false )
			{
				card_last_f_ = card_background_f_.enabled;
				card_last_b_ = card_background_b_.enabled;
				card_hidden_ = true;
			}

			card_background_f_.enabled = false;
			card_background_b_.enabled = false;

			yield return 0;

			// Polls once per frame until the texture manager finishes, so the card never appears
			// with incomplete textures.
			while( card_tex_manager_.is_complete == false )
			{
				yield return 0;
			}

			card_background_f_.enabled = card_last_f_;
			card_background_b_.enabled = card_last_b_;
			card_hidden_ = false;

			// Setting this also lets Update start rotating the card.
			card_complete_ = true;

			yield return 0;
		}

		if( visible ) 
		{
			gameObject.SetActive( true );

			// Loops while any panel is below full alpha. Every panel gets the same value, so they
			// all finish together.
			while( panel_list_.Find( i => i.alpha < 1 ) != null )
			{
				elapse += Time.deltaTime;

				foreach( var panel in panel_list_ )
				{
					panel.alpha = 1 * ( elapse / time );
				}

				yield return 0;
			}
		}
		else
		{
			// The object is deactivated only once every panel reaches alpha 0. That deactivation
			// also ends the loop in VisibleInfoCoroutine.
			while( panel_list_.Find( i => i.alpha > 0 ) != null )
			{
				elapse += Time.deltaTime;

				foreach( var panel in panel_list_ )
				{
					panel.alpha = 1 - 1 * ( elapse / time );
				}

				yield return 0;
			}

			gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// 表示インフォコルーチン
	/// </summary>
	private IEnumerator VisibleInfoCoroutine()
	{
		float elapse = 0.0f;

		// The active check happens once per full message cycle, so the current message finishes
		// its cycle before the loop ends.
		while( gameObject.activeSelf )
		{
			label_info_.text = info_wards_[info_order_index_];
			// Wraps back to 0 after the last message: with 3 messages, index 2 advances to 0.
			info_order_index_ = ( info_order_index_ + 1 ) % info_wards_.Count;
	
			// 表示
			elapse = 0.0f;
			// Each message gets a 0.5 s fade-in, a 2 s hold, a 0.5 s fade-out and a 0.5 s gap,
			// about 3.5 s in all.
			while( label_info_.alpha < 1.0f )
			{
				elapse += Time.deltaTime;

				label_info_.alpha = 1.0f * ( elapse / 0.5f );

				yield return 0;
			}

			// 待機
			elapse = 0.0f;
			while( elapse < 2.0f )
			{
				elapse += Time.deltaTime;

				yield return 0;
			}

			// 非表示
			elapse = 0.0f;
			while( label_info_.alpha > 0.0f )
			{
				elapse += Time.deltaTime;

				label_info_.alpha = 1.0f - 1.0f * ( elapse / 0.5f );

				yield return 0;
			}

			// 待機
			elapse = 0.0f;
			while( elapse < 0.5f )
			{
				elapse += Time.deltaTime;

				yield return 0;
			}
		}

		yield return 0;

		info_coroutine_ = null;
	}

	/// <summary>
	/// カードエフェクト制御
	/// </summary>
	private void SetVisibleElement()
	{
		// The shuffled order is built on first use and rebuilt after each clear, so each round of
		// effects gets a new order.
		if( orders_ == null )
		{
			// リストのディープコピー
			int count = card_elements_.Length;
			orders_ = new UITexture[count];
			// Array.Copy copies references, so enabling an entry in orders_ enables the same
			// texture held in card_elements_.
			System.Array.Copy( card_elements_, orders_, count );

			// シャッフル
			for( int i = 0; i < count; ++i )
			{
				UITexture tmp = orders_[i];
				// Each position is swapped with any random index, which can be itself.
				int swap = Random.Range( 0, count );
				orders_[i] = orders_[swap];
				orders_[swap] = tmp;
			}
		}
		
		// Each call enables one more effect. With 3 effects, calls 1 to 3 enable one each, and
		// call 4 hides all of them and resets for a new shuffle.
		if( order_index_ < orders_.Length )
		{
			orders_[order_index_].enabled = true;

			order_index_++;
		}
		else
		{
			// クリア
			for( int i = 0; i < orders_.Length; ++i )
			{
				orders_[i].enabled = false;
			}
			orders_ = null;
			order_index_ = 0;
		}
	}

	/// <summary>
    /// Easing関数（Easing.InOutQuad）
    /// </summary>
	/// <param name="start">開始</param>
	/// <param name="end">終了</param>
	/// <param name="value">数値</param>
	private float TweenEaseInOutQuad( float start, float end, float value )
    {
        // Maps progress 0..1 onto 0..2, so the first half eases in and the second half eases out.
        // For 0 to 360: 0.25 gives 45 degrees, 0.5 gives 180 and 0.75 gives 315.
        value /= 0.5f;
        end -= start;
        
		if ( value < 1 ) return end / 2 * value * value + start;
        
		value--;
        
		return -end / 2 * (value * (value - 2) - 1) + start;
    }

	/// <summary>
	/// インフォ用テキストの設定
	/// </summary>
	private void SetupInfoTextList()
	{
		info_wards_ = new List<string>();

		// A user_id of -1 counts as not logged in. In that case at most two messages are taken;
		// otherwise every consecutive one is.
		bool is_login_ = GameSystem.user.parameter.user_id != -1;
		
		int cnt = 0;

		var list = GameTextBank.GameTextList.GetTableList( "Story" ).ConvertAll( p => p.tag );

		while( is_login_ || ( !is_login_ && cnt < 2 ) )// 非ログインの場合は2個まで設定
		{
			string tag = const_loading_message_base_ + cnt++;

			var str = list.Find( p => p == tag );

			// Tags are tried as the base plus 0, 1, 2 and so on. The first missing number stops
			// the scan, so a gap in the numbering hides every later message.
			if( string.IsNullOrEmpty( str ) ) break;

			info_wards_.Add( GameTextBank.GameTextList.GetTable( "Story", str ).text );
		}
	}
	#endregion

	#region monobehaviour
	/// <summary>
	/// 初期化
	/// </summary>
	private void Awake()
	{
		// プログレスバー生成
		progress_bar_ = Instantiate( progress_prefab_ );

		progress_bar_.name = progress_prefab_.name;
		// Setting transform.parent keeps the world pose, so local position, rotation and scale are
		// reset next to seat the bar exactly at the anchor.
		progress_bar_.transform.parent		= 	loading_transfrom_;
		progress_bar_.transform.localPosition = Vector3.zero;
		progress_bar_.transform.localRotation = Quaternion.identity;
		progress_bar_.transform.localScale 	= Vector3.one;

		// インフォテキストテーブルの設定
		SetupInfoTextList();
	}

	/// <summary>
	/// Start
	/// </summary>
	private void Start()
	{
		// エフェクトテクスチャ非表示
		for( int i = 0; i < card_elements_.Length; ++i )
		{
			card_elements_[i].enabled = false;
		}

		// パネル設定いじるので、初期値は保存しておく。
		this.default_panel_depth_ = panel_list_.ConvertAll( i => i.sortingOrder );
		
		// Shows the progress bar and hides normal_icon_.
		visible_progress_icon = true;

		card_tex_manager_.Initialize();
	}

	/// <summary>
	/// 更新
	/// </summary>
	private void Update()
	{
		if( this.card_complete_ == true )
		{
			UpdateRotateCard();
		}
	}

	/// <summary>
	/// カードの回転制御
	/// </summary>
	private void UpdateRotateCard()
	{
		elapse_time_ += Time.deltaTime;

		// Subtracting keeps the leftover time: with rotate_time_ at 2, an elapsed 2.1 becomes 0.1
		// rather than 0.
		if( elapse_time_ >= rotate_time_ ) elapse_time_ -= rotate_time_;

		float time_pow = elapse_time_ / rotate_time_;

		float val_deg = TweenEaseInOutQuad( 0, 360.0f, time_pow );
		
		Quaternion rot = card_transfrom_.localRotation;
		Vector3 ang = rot.eulerAngles;
		ang.y = val_deg;
		rot.eulerAngles = ang;

		card_transfrom_.localRotation = rot;

		bool last = card_background_b_.enabled;

		// The back face shows while the y angle is above 90 and below 270, that is, while the card
		// faces away.
		card_background_b_.enabled = ang.y > 90.0f && ang.y < 270.0f;

		// Only the switch from front to back adds an effect, so each turn adds one.
		if( last == false && card_background_b_.enabled == true )
		{
			SetVisibleElement();
		}
	}

	/// <summary>
	/// 破棄
	/// </summary>
	private void OnDestroy()
	{
		iTween.Stop( card_transfrom_.gameObject );
		
		// プログレスバー削除
		if( progress_bar_ != null ) Destroy( progress_bar_.gameObject );
		progress_bar_ = null;

		progress_prefab_	= null;
		normal_icon_		= null;
		loading_transfrom_	= null;
		card_transfrom_		= null;

		card_background_b_	= null;
		card_elements_		= null;
		orders_				= null;

		label_info_			= null;
		info_wards_			= null;

		// These coroutines run on GameSystem.instance, so they outlive this object unless they are
		// stopped here.
		if( this.visible_coroutine_ != null ) 
		{
			GameSystem.instance.StopCoroutine( visible_coroutine_ );
			visible_coroutine_ = null;
		}

		if( this.info_coroutine_ != null ) 
		{
			GameSystem.instance.StopCoroutine( info_coroutine_ );
			info_coroutine_ = null;
		}
		// リスト削除
		panel_list_.Clear();
		default_panel_depth_.Clear();

		// テクスチャマネージャ終了
		card_tex_manager_.Final();
	}
	#endregion
}
}
