/*
 * Banner row for BaseNoticeBanner: it shows a loading icon until its image is set, keeps the
 * banner entry and two callbacks given by CallSpawn, and on click hands the entry to both.
 * DestroyItem frees the icon and the loaded texture.
 */
using UnityEngine;
using Academy.UI;
using API;

namespace Academy.Common
{
	/// <summary>
	/// BaseNoticeBannerのBanner情報子クラス
	/// </summary>
	public class BaseNoticeBannerItem : ButtonTemplate
	{
		[SerializeField] private	LoadingIcon					loading_icon_prefab_;
		[SerializeField] private	UITexture					banner_texture_;    // バナーを使用するUITextureマネージャー

		protected API.BannerInfoData.OpenInfoData	banner_info_data_;
		private	System.Action<API.BannerInfoData.OpenInfoData>		push_call_;         // 呼び出しもとの決定ボタンが押された時に呼び出される関数のデリゲート
		private	System.Action<API.BannerInfoData.OpenInfoData>		called_when_pushed_; // 呼び出された時に呼び出される関数のデリゲート



		private LoadingIcon loading_icon_;

		public UITexture banner_texture { get { return banner_texture_; } }
		public API.BannerInfoData.OpenInfoData banner_info_data { get { return banner_info_data_; } }

		// 初期化処理
		public virtual void Initialization()
		{
			// The icon is created once per instance and kept when the row comes back from the
			// pool.
			if (loading_icon_ == null) {
				loading_icon_ = Object.Instantiate(loading_icon_prefab_);
				loading_icon_.transform.parent = transform;
				loading_icon_.transform.localScale = Vector3.one;
				loading_icon_.transform.localPosition = Vector3.zero;
				loading_icon_.gameObject.SetActive (true);
			}
		}

		// Itemの生成・セットを行う関数
		public virtual void CallSpawn( API.BannerInfoData.OpenInfoData in_banner_info_data, System.Action<API.BannerInfoData.OpenInfoData> in_push_call, System.Action<API.BannerInfoData.OpenInfoData> in_called_when_pushed )
		{
			banner_info_data_ = in_banner_info_data;
			push_call_ = in_push_call;
			called_when_pushed_ = in_called_when_pushed;
		}

		public virtual void Despown()
		{
		}

		public override void Click()
		{
			// The owner's push callback runs before the outside caller's, each only if set.
			if( push_call_ != null ) push_call_( banner_info_data_ );
			if( called_when_pushed_ != null ) called_when_pushed_( banner_info_data_ );
		}

		public virtual void DestroyItem()
		{
			Object.Destroy(loading_icon_);
			loading_icon_ = null;
			// Destroys the texture the banner loader created; after this the icon and UITexture
			// references are gone, so the row cannot show another banner.
			Object.Destroy(banner_texture_.mainTexture);
			banner_texture_.mainTexture = null;
			banner_texture_ = null;
		}

		public void LoadingIcon(bool in_active)
		{
			// Needs Initialization to have created the icon.
			loading_icon_.gameObject.SetActive(in_active);
		}
	}
}
