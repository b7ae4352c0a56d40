/*
 * A Unity component for one arcana detail card: it places itself on a horizontal row by index,
 * shows a texture sized by arcana type with description text, sets its panel depth and sort order,
 * and wires a zoom button. OnDesableReset clears the texture and text, and DestroyData clears the
 * button's delegate.
 */
using UnityEngine;
using Academy;
using Academy.UI;

namespace Academy.ArcanaBook
{
	public class ArcanaDetileOne : MonoBehaviour {

		private const float kBaseX = -1850.0f;
		private const float kSizeX = 740.0f;

		[SerializeField]
		private UITexture ui_texture_;
		[SerializeField]
		private ButtonTemplate button_;
		[SerializeField]
		private UILabel description_;
		[SerializeField]
		private UIPanel panel_; // パネルパラメータ操作

		public void SetActive( bool active )
		{
			this.gameObject.SetActive( active );
		}

		// 自分のトランスフォーム座標を取得.
		public Transform GetTransform()
		{
			return this.transform;
		}

		/// <summary>
		/// ゲームオブジェクトを指定して、自分が中心にあるかを判定する
		/// </summary>
		/// <returns><c>true</c> if is center the specified go; otherwise, <c>false</c>.</returns>
		public bool IsCenter( GameObject go )
		{
			return this.gameObject == go;
		}

		// 親の設定.
		public void SetParent( Transform parent )
		{
			this.transform.parent = parent;
		}

		// 指定した位置を設定.
		// 指示されたインデックスから、位置を作成し設定する
		public void SetPosition( int index )
		{
			// Cards sit 740 units apart from a base of -1850, so index 0 gives x = -1850, index 1
			// gives -1110 and index 5 gives 1850.
			Vector3 pos = new Vector3( kBaseX + kSizeX * index, 0.0f, 0.0f );
			this.transform.localPosition = pos;
		}

		// 現在のテクスチャを取得.
		public Texture GetTexture()
		{
			return ui_texture_.mainTexture;
		}

		// アルカナのテクスチャセット.
		public void ArcanaTextureSet( ListSelect.SelectArcanaType arcana_type, Texture2D tex )
		{
			ui_texture_.mainTexture = tex;

			// テクスチャサイズ変更
			if( arcana_type == ListSelect.SelectArcanaType.Major )
			{
				// Arcana types other than Major and SpMinor keep the texture's current dimensions.
				ui_texture_.SetDimensions( 720, 720 );
			}
			else if( arcana_type == ListSelect.SelectArcanaType.SpMinor )
			{
				ui_texture_.SetDimensions( 920, 920 );
			}
		}

		// パネルパラメータ設定.
		public void SetPanelParam( int depth, int sort_order  )
		{
			panel_.depth = depth;
			panel_.sortingOrder = sort_order;
		}

		// アルカナの文章セット.
		public void ArcanaDescriptionSet( string description )
		{
			description_.text = description;
		}

		// 拡大に使用するボタンの登録.
		public void RegisterZoomButton( int index, ButtonTemplate.DelegateFlag in_push )
		{
			// The card index is stored as the button's return flag, set before the push delegate
			// is registered.
			button_.return_flag = index;
			button_.SetDelegate( in_push ); // デリゲート
		}

		// 拡大ボタンの初期化.
		public void ZoomButtonReset()
		{
			button_.ResetLayer();
		}

		// 無効化時にリセットする.
		public void OnDesableReset()
		{
			ui_texture_.mainTexture = null;
			description_.text = string.Empty;
		}

		// 消去時に呼ばれる関数.
		public void DestroyData()
		{
			// The null check skips clearing when no button is assigned.
			if( null != button_ )
			{
				button_.DelegateClear(); // デリゲートの破棄
			}
		}
	}
}
