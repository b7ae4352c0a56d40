/*
 * Runs the paged, horizontally scrolling record screen. Initialize wires up the page counter,
 * ranking, radar chart and record sheet, then sizes each grid cell to the scaled screen width and
 * derives scroll_width_ from it. Every frame, CameraRotate turns this transform's x position into
 * a page index and, while no drag is in progress, sends changes to the page counter. The arrow
 * buttons step current_page_ and centre on the matching scroll collider. LoadRankingItem queues
 * texture loads for the binder list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy.MyRecord
{
	// マイレコードのマネージャークラス
	public class MyRecordManager : Common.ManagerBase<MyRecordController>
	{
		private const int SCROLL_OFFSET = 100;

		[System.Serializable]
		public class BinderData
		{
			public Common.SetBinderTexture	binder_ = null;
			public string 					tag_name_ = string.Empty;
		}

		//配列
		[SerializeField]
		Transform						scroll_count_obj_ = null;			// スクロールカウントオブジェクト
		[SerializeField]
		BoxCollider[] 					scroll_collider_ = null;			// スクロールコライダー
		[SerializeField]
		int 							page_count_ = 0;					// ページ数
		[SerializeField]
		RecodeRanking					ranking_obj_ = null;				// ランキングオブジェクト
		[SerializeField]
		GameObject						ranking_object_ = null;				// ダウンロードして付けたやつを消す用
		[SerializeField]
		MyRecordRank					my_record_rank_ = null;				// マイレコードランクのオブジェクト
		[SerializeField]
		MyRecordSheet1					my_record_sheet1_ = null;			// マイレコードの成績一覧
		[SerializeField]
		RadarChartManager				rader_chart_manager_ = null; 		// レーダーチャートマネージャー
		[SerializeField]
		UIGrid							grid_ = null;						// グリッド
		[SerializeField]
		List<BinderData> 				binder_data_list_ = new List<BinderData>(); 

		//スクリプト
		UIScrollView 					scroll_view_;							// 指定したページにスクロールコンポーネント
		UICenterOnChild 				center_;								// 指定したページにスクロール
		Common.PageNumList				page_count_obj_;						// ページ計測オブジェクト

		//数値
		int								current_page_;							// 現在のページ
		/// <summary>
		/// Initialize sets this to -(cell width) + SCROLL_OFFSET, so 1000-pixel cells give -900.
		/// CameraRotate divides x by it and truncates: x -1800 gives page 2, and x -850 gives page
		/// 0.
		/// </summary>
		float							scroll_width_ = -700;					// 1ページあたりのスクロールの値
		/// <summary>
		/// Starts at 1 while the page is 0, so the first frame without dragging still sends page 0
		/// to the counter.
		/// </summary>
		int								old_view_count_ = 1;					// 一個前にいたページ

		// 成績一覧取得
		public Common.PageNumList page_num_list{ get{ return page_count_obj_; } }
		// ランキングオブジェクト取得
		public RecodeRanking ranking_obj{get{return ranking_obj_;}}	
		// センターオン取得
		public UICenterOnChild center{ get{ return center_; } }
		// マイレコードランク
		public MyRecordRank my_record_rank{ get{ return my_record_rank_; } }

		
		//初期化
		public override void Initialize(MyRecordController controller)
		{
			base.Initialize(controller);

			transform_.localScale = Vector3.one;

			//コンポーネント取得
			center_ = GetComponent<UICenterOnChild>();
			scroll_view_ = GetComponent<UIScrollView>();

			//シート上にある、アトラス設定がされていない場合、アトラスを設定する
			var sprites = new List<UISprite>(FindObjectsOfType<UISprite>());
			// FindObjectsOfType scans every active UISprite in the scene, not only this sheet's,
			// and fills in any missing atlas.
			foreach (var sprite in sprites.FindAll(p => p.atlas == null))
				sprite.SetAtlasFromName();

			//スクロールカウントの作成
			var next_count_obj = scene_controller_.PoolObjectCreate(scroll_count_obj_.transform);
			next_count_obj.parent = transform.parent;
			next_count_obj.localPosition = Vector3.zero;
			next_count_obj.localScale = Vector3.one;
			page_count_obj_ = next_count_obj.GetComponent<Common.PageNumList>();
			//スクロールカウントの作成終了
			//カウント設定・矢印
			page_count_obj_.Initialize(page_count_);
			page_count_obj_.SetPageNum(0,false);
			page_count_obj_.SetArrowDelegate(LeftArrowButton,RightArrowButton);
			page_count_obj_.IconSpriteSet(3);
			current_page_ = 0;
			//ランキングの初期化
			ranking_obj_.InitList();
			ranking_obj_.transform.parent = transform.parent;

			//レーダーチャートの初期化
			rader_chart_manager_.Initialize();			
			//成績一覧の設定
			//成績一覧(上) 記録はもうしてある
			my_record_sheet1_.SetRecord();

			//グリッドのセルのサイズを調整　※現状は横に広げてスクロールで表示
			int grid_cell_width = (int)((float)Screen.width * GameSystem.GetGameWidthRatio());	//WidthRatioCountは拡縮のパーセントにする食う。

			//スクロールバーの調整
			grid_.cellWidth = grid_cell_width;					//スクロールバーの横幅を決める。
			grid_.pivot = UIWidget.Pivot.Left;						//スクロールバーの配置を決める。
			grid_.Reposition();									//上記の設定でスクロールバーを配置しなおす。

			//1ページあたりの移動力
			scroll_width_ = -grid_cell_width + SCROLL_OFFSET;						//1ページあたりの大きさを決める。
		}


		/// <summary>
		/// 年鑑ロード
		/// </summary>
		public void LoadRankingItem(System.Action in_end)
		{
			foreach(var item in binder_data_list_)
			{
				// Each binder's texture is looked up by its tag name and applied when it loads.
				// The callback passed to LoadStart hides ranking_object_ and then calls in_end if
				// it is not null.
				GameSystem.instance.resource_load_manager.AddTask(item.binder_.LoadTexture(TextureList.GetFileName(item.tag_name_),
				                                                                           (Common.SetBinderTexture p) =>
				{
					p.Apply();
				}, null), null);
			}

			GameSystem.instance.resource_load_manager.LoadStart(	() => 
			{
				ranking_object_.SetActive(false);
				if(in_end != null)
				{
					in_end();
				}
			});
		}


		/// <summary>
		/// マイレコードページのセンターオン
		/// </summary>
		public void MyRecodePageCenterOn()
		{
			// Scroll collider 0 is the first page.
			center_.CenterOn(scroll_collider_[0].transform);
		}

		/// <summary>
		/// 矢印活性状態変更
		/// </summary>
		/// <param name="in_active">If set to <c>true</c> in_active.</param>
		public void ActiveScrollArrow(bool in_active)
		{
			page_count_obj_.SetArrowColliderActive(in_active);
		}

		//スクロールビューのコンポーネントを調整
		public void AcriveScrollView(bool in_active)
		{
			scroll_view_.enabled = in_active;
		}
		//毎フレーム行われる
		void Update()
		{
			//カメラ位置のセット
			CameraRotate();
		}
		//無効になったときに呼ばれる
		void OnDisable()
		{
			// Leaving this screen resets the fade back-off and the header's back button.
			GameSystem.fade_controller.BackOff(UI.FadeController.BackType.kNonePanel);
			GameSystem.header.ResetBackButton();
		}
		//破棄されるに呼ばれる
		void OnDestroy()
		{
			scroll_count_obj_ = null;
			scroll_collider_ = null;
			ranking_obj_ = null;
			scroll_view_ = null;
			center_ = null;
			page_count_obj_ = null;
			GameSystem.header.SetBackButton(null,0,2);
		}
		//戻るボタンでトップに戻った時に行われる
		void BackButton(int flag)
		{
			GameSystem.header.BackButtonAnimation(1,null);
			GameSystem.scene_manager.NextScene(4, true, true, null);
		}
		//左矢印で前のページに
		void LeftArrowButton(int flag)
		{
			// Steps from current_page_, which CameraRotate overwrites every frame from the scroll
			// position. The index is not range-checked here, so current_page_ must stay within
			// scroll_collider_.
			center_.CenterOn(scroll_collider_[--current_page_].transform);
		}
		//右矢印でレコードページに飛ぶ
		void RightArrowButton(int flag)
		{
			center_.CenterOn(scroll_collider_[++current_page_].transform);
		}

		//カメラをスクロールさせる
		void CameraRotate()
		{
			//現在のカメラ位置の取得
			current_page_ = (int)(transform.localPosition.x / scroll_width_);
			//タッチしていないか、移動中じゃなかったら
			if(!scroll_view_.isDragging)
				if(current_page_ != old_view_count_)
				{
					//ページに現在のページを送る
					page_count_obj_.SetPageNum(current_page_, false);
					//一個前のページを更新
					old_view_count_ = current_page_;
				}
		}

	}

}
