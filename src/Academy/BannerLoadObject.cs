/*
 * Loads a banner image from the CDN path into a private texture and shows it on this object's
 * UITexture. Awake creates the 1x1 texture and finds the UITexture, so loading must come after
 * Awake. The load hides the texture, fills it through the binder, frees the binder's copy and
 * calls the action; Apply then uploads the texture, sizes the widget to it and makes it visible.
 * With load_on_start_ set, Start runs the load with Apply as the action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Academy
{
namespace Common
{
	//シーン遷移時に任意のオブジェクトにバナーリソースをつけて捨てるためのコンポーネント
	public class BannerLoadObject : MonoBehaviour
	{
		[SerializeField]
		private bool		load_on_start_ = false;
		[SerializeField]
		private string		file_name_;

		public UITexture	ui_texture {get; set;}
		public CRI.BindModule binder {get;set;}

		private Texture2D	texture_;

		public IEnumerator LoadBannerTexture(string in_file_name,System.Action action){
			yield return StartCoroutine(LoadBannerTexture(GameSystem.binder,in_file_name,action));
		}
		public IEnumerator LoadBannerTexture(CRI.BindModule in_binder, string in_file_name,System.Action action){
			binder = in_binder;
			file_name_ = in_file_name;

			ui_texture.alpha = 0;
			string l_full_file_name = GameConfig.CDNServerPath+file_name_;
			yield return StartCoroutine( binder.LoadFile( GameSystem.instance, l_full_file_name ) );
			texture_.LoadImage(binder.load_files[l_full_file_name]);
			binder.RemoveFile(l_full_file_name);
			action();
		}

		//ロードしたのを適用
		public void Apply(){
			texture_.Apply();
			ui_texture.mainTexture = texture_;
			ui_texture.MakePixelPerfect();
			ui_texture.alpha = 1;
		}

		void Awake()
		{
			texture_ = new Texture2D(1,1,TextureFormat.ARGB32,false);
			ui_texture = GetComponent<UITexture>();
		}

		void OnDestroy()
		{
			Destroy(texture_);
		}

		void Start()
		{
			if(load_on_start_)
			{
				StartCoroutine(LoadBannerTexture(file_name_,Apply));
			}
		}
	}
} // namespace Common
} // namespace Academy
