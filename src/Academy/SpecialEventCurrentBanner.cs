/*
 * Loads a banner image from the CDN and shows it on a UITexture. The CDN path plus url is split at
 * the last slash, so "a/b.png" gives file "b.png" in directory "<CDN>/a". After the binder loads
 * that file, its bytes are decoded into a new texture. On failure the cached file and the texture
 * are discarded, and OnDestroy frees any texture that was kept.
 */
using UnityEngine;
using System.Collections;

namespace Academy {
	namespace SpecialEvent {
		public class SpecialEventCurrentBanner : MonoBehaviour {
			[SerializeField] UITexture banner_tex_ = null;
			Texture2D texture_ = null;

			public IEnumerator SetBanner(string url){

				string full_path = GameConfig.CDNServerPath + "/" + url;
				string file_name = full_path.Substring (full_path.LastIndexOf ("/") + 1);
				string file_path = full_path.Substring (0, full_path.LastIndexOf ("/"));

				Debug.Log ("Loading Start : " + file_name );
				Debug.Log ("Loading Start : " + file_path );

				yield return 0;

				yield return GameSystem.scene_controller.StartCoroutine ( GameSystem.binder.LoadFile ( GameSystem.scene_controller , file_path , file_name ) );

				texture_ = new Texture2D (0, 0, TextureFormat.ARGB32, false);

				try	{
					texture_.name = file_name;

					if (texture_.LoadImage (GameSystem.binder.load_files [file_name]) == false) {
						// Thrown so that a decode failure gets the same cleanup as any other
						// exception here.
						throw new System.Exception ("----- load_texture.LoadImage error!!! -----");
					}

					banner_tex_.mainTexture = texture_;
					banner_tex_.MakePixelPerfect ();
				}catch (System.Exception except) {
					Debug.LogWarning (except.Message);

					GameSystem.binder.RemoveFile ( file_name );
					Destroy (texture_);
					texture_ = null;
				}
			}
			void OnDestroy(){
				if( texture_ != null ){
					Destroy( texture_ );
					texture_ = null;
				}
			}

		}
	}
}
