/*
 * Shows one story background on a UITexture. LoadTexture asks the story manager to load an
 * encrypted image by numeric id, and the load callback swaps in the texture and records the id,
 * which ends the loading state. FadeIn, FadeOut and Shake drive the texture with iTween and keep
 * is_fading or is_shaking true until their completion callbacks run. While the manager is
 * skipping, each jumps straight to its end state. Start has to run before SetVisible or Shake,
 * because it caches the texture's GameObject.
 */
using UnityEngine;

using System.Collections;

using Academy.Common;
using Academy.Story;

namespace Academy.Story
{
	using System.Text.RegularExpressions;

	#region ストーリー背景管理クラス
	/// <summary>
	/// ストーリー背景クラス
	///
	/// ストーリー背景の設定と取得を行う
	/// </summary>
	public class AdvBackground : MonoBehaviour
	{
		private const int		invalid_id_					= -1;
		/// <summary>
		/// Ids are zero-padded to two digits, so id 3 gives story_bg_03.png, and the regex below
		/// reads the number back out of this name.
		/// </summary>
		private const string	resouces_background_path_	= "story/background/story_bg_{0:00}.png";

		[SerializeField] private	UITexture					texture_ = null;
		[SerializeField] private	BaseClass.StoryManagerBase	manager_ = null;

		// 画像・BGM 系

		private bool						is_fading_;
		private bool						is_shaking_;
		private int							background_id_;
		private GameObject					texture_gameobject_;
		private Regex						regex_bg_id_ = new Regex("story_bg_(?<id>\\d+)");

		/// <summary>
		/// -1 means no background yet or a load in progress. Start sets it, so this stays true
		/// until the first load completes.
		/// </summary>
		public bool							is_loading { get{ return background_id_ == invalid_id_; } }
		public bool							is_shaking { get{ return is_shaking_; } }
		public bool							is_fading { get{ return is_fading_; } }

		// ローディングのセットアップ
		public void							LoadTexture(int id)
		{
			// Asking for the id already shown does nothing: there is no reload and no loading
			// state.
			if(background_id_ != id) {
				background_id_ = invalid_id_;
				string bind_name = CRI.BindModule.installTargetPath;
				string file_path = string.Format(resouces_background_path_, id);
				manager_.LoadEncryptTextureData(bind_name, file_path, OnLoadCompletedTexture);
			}
		}

		private void OnLoadCompletedTexture(string path, Texture texture)
		{
			// Frees the previous texture before the new one replaces it, since this component
			// destroys whatever texture it displays.
			DestroyResouce();

			texture_.mainTexture = texture;

			// パスからテクスチャのIDを取得
			Match match			= regex_bg_id_.Match( path );
			// For story/background/story_bg_03.png the id group is 03, which parses to 3, so
			// background_id_ matches the requested id again and is_loading turns false.
			background_id_		= int.Parse(match.Groups["id"].Value);
		}

		public void SetVisible( bool visible )
		{
			texture_gameobject_.SetActive( visible );
		}

		public void FadeIn()
		{
			if(manager_.is_continue_skipping == false) {
				is_fading_ = true;

				// Stops any tween running on this object so a new fade replaces one in progress,
				// and the new fade starts from the current alpha.
				iTween.Stop(gameObject);

				Hashtable hash = new Hashtable();
				hash.Add("from", texture_.alpha);
				hash.Add("to", 1.0f);
				hash.Add("time", 0.8f);
				hash.Add("onupdate", "OnFade");
				hash.Add("oncomplete", "OnCompleteFade");

				iTween.ValueTo( gameObject, hash );
			}
			else {
				OnFade(1.0f);
				OnCompleteFade();
			}
		}

		public void FadeOut()
		{
			if(manager_.is_continue_skipping == false) {
				is_fading_ = true;

				iTween.Stop(gameObject);

				Hashtable hash = new Hashtable();
				hash.Add("from", texture_.alpha);
				hash.Add("to", 0.0f);
				hash.Add("time", 0.8f);
				hash.Add("onupdate", "OnFade");
				hash.Add("oncomplete", "OnCompleteFade");

				iTween.ValueTo( gameObject, hash );
			}
			else {
				OnFade(0.0f);
				OnCompleteFade();
			}
		}

		// フェードアイン・アウトのイベント
		private void OnFade(float value)
		{
			texture_.alpha = value;
		}

		private void OnCompleteFade()
		{
			is_fading_ = false;
		}

		public void Shake(int shake_type, float shake_power, float shake_time)
		{
			if(manager_.is_continue_skipping == false) {
				// Type 0 returns at once and leaves is_shaking_ as it is.
				if(shake_type == 0) return;

				is_shaking_ = true;

				iTween.Stop(texture_gameobject_);

				Hashtable hash = new Hashtable();

				switch(shake_type)
				{
				case 1: // Y方向だけ
					hash.Add("y", shake_power);
					break;
				case 2: // X方向だけ
					hash.Add("x", shake_power);
					break;
				case 3: // XとY
					hash.Add("x", shake_power);
					hash.Add("y", shake_power);
					break;
				}
				hash.Add("time", shake_time);
				hash.Add("islocal", true);
				hash.Add("oncomplete", "OnEndShake");
				// The tween runs on the texture's object, but OnEndShake lives on this component,
				// so the completion message is sent here.
				hash.Add("oncompletetarget", gameObject);
				hash.Add("looptype", iTween.LoopType.none);

				iTween.ShakePosition( texture_gameobject_, hash );
			}
			else {
				OnEndShake();
			}
		}

		private void OnEndShake()
		{
			is_shaking_ = false;
		}

		private void Start()
		{
			background_id_			= invalid_id_;
			texture_gameobject_		= texture_.gameObject;

			is_fading_				= false;
			is_shaking_				= false;
		}
		
		private void OnDestroy()
		{
			DestroyResouce();

			texture_				= null;
			manager_				= null;
			texture_gameobject_		= null;
		}

		private void DestroyResouce()
		{
			if(texture_.mainTexture != null) {
				Destroy(texture_.mainTexture);
				texture_.mainTexture		= null;
			}
		}
	}
	#endregion
}
