/*
 * Wraps a BaseList for paged rank lists: it builds, prepends or appends records, and tells from
 * how far the list offset is pulled past either end whether more should be loaded. IsScrollOver
 * records the overrun side in list_create_type, which the caller reads to choose between
 * CreateInsertRecodeList and CreateAddRecodeList.
 */
using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// 各リストシーンの土台
	/// </summary>
	public class BaseUpdateScrollList<Item> : MonoBehaviour
	{
		[SerializeField] private Transform list_offset_;
		[SerializeField] private Academy.UI.DecisionButton firest_button_;	// 上端ボタン
		[SerializeField] private Academy.UI.DecisionButton my_button_;		// 自分の順位ボタン

		/// <summary>リストの生成方法識別</summary>
		private ListCreateType list_create_type_;

		/// <summary>スクロールリスト</summary>
		protected BaseList<Item> base_list_ = new BaseList<Item>();

		/// <summary>
		/// リストが生成される方法
		/// </summary>
		public ListCreateType list_create_type {
			set {
				list_create_type_ = value;
				Debug.Log("***** ListCreateType : " + list_create_type_ + "*****");
			}
			get {
				return list_create_type_;
			}
		}
		public Item highest_data {
			get {
				// A null or empty list gives default(Item), which is null for reference types.
				if((null == base_list_.item_list) || 0 >= base_list_.item_list.Count) {
					return default( Item );
				}
				return base_list_.item_list[ 0 ];
			}
		}
		public Academy.UI.DecisionButton firest_button
		{
			get { return firest_button_; }
		}
		public Academy.UI.DecisionButton my_button
		{
			get { return my_button_; }
		}
		/// <summary>表示区切り先頭の順位数</summary>
		public int begin_rank { get; set; }
		/// <summary>表示区切り順位の数</summary>
		public int rank_count { get; set; }

		// 初期化
		public virtual void Initialize()
		{
		}

		// レコードを作成
		public void CreateRecodeList( System.Collections.Generic.List<Item> in_data_list )
		{
			if( in_data_list == null )  return;
			if( in_data_list.Count <= 0 )  return;

			base_list_.CreateList( in_data_list );
			// スクロールバーの取得元はUIPanel、スクロール自体は
			// Transformの座標を弄っているのでちょっとここで弄る
			base_list_.transform.localPosition = Vector2.zero;
			base_list_.ui_panel.clipOffset = new Vector2( 0, -50 );
		}
		// レコードを作成
		public void CreateInsertRecodeList( System.Collections.Generic.List<Item> in_data_list )
		{
			if( in_data_list == null )  return;
			if( in_data_list.Count <= 0 )  return;

			// All rows are despawned so InsertList rebuilds them with their shifted indices.
			base_list_.AllDespown();
			Vector3 p = list_offset_.localPosition;
			// Shifts the content up and the clip window down by 150 per new record, so what was on
			// screen stays in place after prepending; 3 records move both by 450.
			list_offset_.localPosition = new Vector3(p.x, p.y +150 * in_data_list.Count, p.z);
			base_list_.ui_panel.clipOffset = new Vector2( 0, base_list_.ui_panel.clipOffset.y - 150 * in_data_list.Count );
			base_list_.InsertList(0, in_data_list);
		}

		// レコードを作成
		public void CreateAddRecodeList( System.Collections.Generic.List<Item> in_data_list )
		{
			if( in_data_list == null )  return;
			if( in_data_list.Count <= 0 )  return;
			base_list_.AddList( in_data_list );
		}

		public void Close()
		{
			base_list_.AllDespown();
			// スクロールバーの取得元はUIPanel、スクロール自体は
			// Transformの座標を弄っているのでちょっとここで弄る
			base_list_.transform.localPosition = Vector2.zero;
			base_list_.ui_panel.clipOffset = new Vector2( 0, -50 );
		}

		public bool IsScrollOver()
		{
			// A negative scroll_max means the rows do not fill the view, so neither edge counts as
			// overrun.
			if (base_list_.scroll_max < 0.0f) {
				return false;
			}

			float offset_pos_y = list_offset_.localPosition.y;

			// スクロールの上部が切れたと判定
			if (IsUpperOver(offset_pos_y)) {
				list_create_type_ = ListCreateType.eInsert;
				return true;
			}

			// スクロールの下部が切れたと判定
			if (IsLowerOver(offset_pos_y)) {
				list_create_type_ = ListCreateType.eAdd;
				return true;
			}

			// どちらも切れていない
			return false;
		}

		//判定
		private bool IsUpperOver(float in_offset_pos_y)
		{
			// True once the offset is pulled at least 10 units below its top position.
			return in_offset_pos_y <= -10.0f;
		}

		//判定
		private bool IsLowerOver(float in_offset_pos_y)
		{
			// Example: with scroll_max 720 this is true at Y 730 or more.
			return in_offset_pos_y >= (base_list_.scroll_max + 10.0f);
		}
	}
}
