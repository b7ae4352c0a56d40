/*
 * A tarot card popup that plays a timed reveal. LoadCard binds a cpk archive, puts the back face
 * on card_ and keeps the front face in load_texture_, then releases the binding. LoadTexture loads
 * two optional title images. SetData fills the labels, hides the results and starts the sequence:
 * half flip, swap to the front face, flip back, move the card, show the detail, slide the
 * character in, then AnimationEnd reveals the message and OK button. Each delayed step runs
 * through PlayMethod, whose coroutines are recorded so Skip and AnimationEnd can stop them. The OK
 * button or back key calls Close and then push_close.
 */
using System.Collections;
using System.Collections.Generic;
using Academy.Common;
using Academy.UI;
using UnityEngine;

namespace Academy.DailyDivination
{
	/// <summary>
	/// Daily divination object.
	/// からのタロットバインド時の追加処理を同時実行して読み込みを行.
	/// </summary>
	public class DailyDivinationObject : ObjectBase {
		/// <summary>
		/// Card IDs wrap at this count, so an id of 25 becomes card 3.
		/// </summary>
		private const int max_num = 22;
		private const string cpk_name = "tarotcard.cpk";
		private const string card_name_top = "tarotcard_";
		private const string card_back_name_top = "tarotcard_back";
		private const string texture_bottom = ".png";


		/// <summary>
		/// Called after Close when the popup is dismissed; the caller uses it to despawn the
		/// object.
		/// </summary>
		public ObjectBase.PushDelegate push_close;

		[SerializeField] ButtonTemplate
		ok_button_; 

		[SerializeField] ButtonTemplate
		area_button_;

		[SerializeField] UILabel detail_;	
		[SerializeField] UILabel message_;	
		[SerializeField] GameObject message_obj_;	
		[SerializeField] Transform chara_obj_;	
		[SerializeField] UITexture card_;
		[SerializeField] UILabel name_;	
		[SerializeField] UISprite bonus_;
		[SerializeField] AndroidBackKey android_back_key_;
        [SerializeField] Academy.Common.SetBinderTexture binder_texture_;
        [SerializeField] UITexture title_;
        [SerializeField] UITexture title_base_;
        private int card_id_;
		private bool reverse_;

		private Texture2D load_texture_;
		/// <summary>
		/// The play col list.
		/// ディレイで動いているInvokを覚えておきスキップを行う.
		/// </summary>
		private List<IEnumerator> play_col_list_ = new List<IEnumerator>(); 

		delegate void play_method();

		/// <summary>
		/// 読み込んだタロットカードの表示開始.
		/// 名前、占い本文はあらかじめ配置する.
		/// </summary>
		public void SetData(string detail, string message, int id, int reverse_type,
			string name, string sprite_name)
		{
			card_id_ = id % max_num;
			reverse_ = reverse_type == 1;
			detail_.text = detail;
			message_.text = message;
			ok_button_.SetDelegate (PushButton);
			// The first tap on the area skips the animation; AnimationEnd later rebinds it to
			// close.
			area_button_.SetDelegate (Skip);
			name_.text = name;
			bonus_.spriteName = sprite_name;
			bonus_.alpha = 0;
			detail_.alpha = 0;
			name_.alpha = 0;
			// The character moves 400 units right of where it is now, so CharaIn can slide it back
			// to x 176.
			chara_obj_.localPosition += Vector3.right * 400;
			ok_button_.gameObject.SetActive (false);
			message_obj_.SetActive(false);
			card_.transform.localPosition = Vector3.zero;
			card_.transform.localRotation = new Quaternion (0, 0, 0, 0);
			if (reverse_) {
				card_.transform.localRotation = new Quaternion (0, 0, 180, 0);	
			}
			CardAnimationStart ();
			if (android_back_key_ != null) {
				// The back key triggers the OK button's OnClick, which closes the popup.
				android_back_key_.SetSendMessageObject (ok_button_.gameObject,"OnClick");
			}
		}

		/// <summary>
		/// すべてのアニメーションを終了時の状態にしてしまう.
		/// </summary>
		public void Skip(int flag)
		{
			// iTween.Stop with no target stops every running tween in the scene. The card and
			// character are then set to the same final pose the sequence ends on: card at (-140,
			// 80), character at (176, -178).
			iTween.Stop ();
			card_.transform.localScale = Vector3.one;
			if(reverse_) {
				card_.transform.localRotation = new Quaternion (0, 0, 180, 0);
			} else {
				card_.transform.localRotation = new Quaternion (0, 0, 0, 0);
			}
			card_.transform.localPosition = new Vector3 (-140, 80, 0);
			chara_obj_.transform.localPosition = new Vector3 (176, -178, 0);
			detail_.alpha = 1;
			name_.alpha = 1;
			ChangeCardSprite ();
			AnimationEnd ();

		}

		/// <summary>
		/// 指定した秒数後に更新メソッドを走らせる.
		/// </summary>
		/// <param name="method">Method.</param>
		/// <param name="delay_time">Delay.</param>
		private void PlayMethod(play_method method, float delay_time)
		{
			// The coroutine is recorded so AnimationEnd can stop it. Entries stay in the list
			// after they finish until AnimationEnd clears it.
			var col = PlayMethodCol (method,delay_time);
			play_col_list_.Add (col);
			StartCoroutine (col);
		}

		/// <summary>
		/// 指定した秒数後に更新メソッドを走らせる.
		/// </summary>
		/// <returns>The update.</returns>
		/// <param name="method">Method.</param>
		/// <param name="delay_time">Delay.</param>
		private IEnumerator PlayMethodCol(play_method method, float delay_time)
		{
			yield return new WaitForSeconds (delay_time);
			method ();
		}

		/// <summary>
		/// 終了.
		/// </summary>
		public override void Close ()
		{
			if (android_back_key_ != null) {
				android_back_key_.SetSendMessageObject (null, "OnClick");
			}
			Destroy (load_texture_);
			Destroy (card_.mainTexture);
			// Pops the button layer that DailyDivination.Open pushed.
			GameSystem.button_controller.BackLayer ();
		}



		/// <summary>
		/// カードのアニメーションを開始.
		/// シーケンス処理
		/// </summary>
		private void CardAnimationStart ()
		{
			card_.transform.localPosition = Vector3.zero;
			card_.transform.localScale = Vector3.one;
			// Timeline from SetData at 0 s: the card rotates to 90° and scales to 1.2 over 1.0–1.5
			// s. At 1.5 s it is edge-on, so ChangeCardSprite swaps the face unseen. It then
			// rotates back to 0 and scales to 1.0 over 1.5–2.0 s, and CardAnimationMove fires at
			// 2.0 s.
			var delay_time = 1.0f;
			var play_time = 0.50f;
			var hashtable = new Hashtable(); 
			hashtable.Add("y", 90);
			hashtable.Add("islocal", true);
			hashtable.Add("delay", delay_time);
			hashtable.Add("time", play_time);
			hashtable.Add("easetype", iTween.EaseType.easeOutCubic);
			iTween.RotateTo(card_.gameObject,hashtable);
			hashtable.Clear();
			hashtable.Add("x", 1.2f);
			hashtable.Add("y", 1.2f);
			hashtable.Add("islocal", true);
			hashtable.Add("delay", delay_time);
			hashtable.Add("time", play_time);
			hashtable.Add("easetype", iTween.EaseType.easeOutCubic);
			iTween.ScaleTo(card_.gameObject,hashtable);
			PlayMethod (ChangeCardSprite, delay_time + play_time);
			delay_time += play_time;

			hashtable.Clear();
			hashtable.Add("y", 0);
			hashtable.Add("islocal", true);
			hashtable.Add("delay", delay_time);
			hashtable.Add("time", play_time);
			hashtable.Add("easetype", iTween.EaseType.easeInCubic);
			iTween.RotateTo(card_.gameObject,hashtable);
			hashtable.Clear();
			hashtable.Add("x", 1.0f);
			hashtable.Add("y", 1.0f);
			hashtable.Add("islocal", true);
			hashtable.Add("delay", delay_time);
			hashtable.Add("time", play_time);
			hashtable.Add("easetype", iTween.EaseType.easeInCubic);
			iTween.ScaleTo(card_.gameObject,hashtable);
			PlayMethod (CardAnimationMove, delay_time + play_time);
		}

		/// <summary>
		/// カードの表面を差し替える.
		/// </summary>
		private void ChangeCardSprite ()
		{
			// Until this runs, the card shows the back face set in LoadCard.
			card_.mainTexture = load_texture_;
		}

		/// <summary>
		/// カードの移動のアニメーション.
		/// シーケンス処理
		/// </summary>
		private void CardAnimationMove()
		{
			// Starting at 2.0 s, the name appears at once. The card moves over 3.0–3.5 s, and
			// DetailIn fires at 3.5 s.
			name_.alpha = 1;
			var delay_time = 1.0f;
			var play_time = 0.50f;
			var hashtable = new Hashtable(); 
			hashtable.Add("x", -140);
			hashtable.Add("y", 80);
			hashtable.Add("islocal", true);
			hashtable.Add("delay", delay_time);
			hashtable.Add("time", play_time);
			hashtable.Add("easetype", iTween.EaseType.easeOutCubic);
			iTween.MoveTo(card_.gameObject,hashtable);
			PlayMethod (DetailIn, delay_time + play_time);
		}

		/// <summary>
		/// 詳細なメッセージの表示.
		/// </summary>
		private void DetailIn()
		{
			detail_.alpha = 1;
			// CharaIn starts straight away with no delay, so the character slides over 3.5–4.5 s
			// and AnimationEnd fires at 4.5 s.
			CharaIn ();
		}

		/// <summary>
		/// キャラ左から移動の開始.
		/// </summary>
		private void CharaIn()
		{
			var delay_time = 0.0f;
			var play_time = 1.00f;
			var hashtable = new Hashtable(); 
			hashtable.Add("x", 176);
			hashtable.Add("islocal", true);
			hashtable.Add("delay", delay_time);
			hashtable.Add("time", play_time);
			hashtable.Add("easetype", iTween.EaseType.easeOutCubic);
			iTween.MoveTo(chara_obj_.gameObject,hashtable);
			PlayMethod (AnimationEnd, delay_time + play_time);
		}

		/// <summary>
		/// アニメーションの終了処理
		/// </summary>
		private void AnimationEnd()
		{
			//実行中のものをすべて削除する　
			foreach(var col in play_col_list_) {
				// Stops any pending step so a skipped sequence does not re-run later steps such as
				// CardAnimationMove.
				StopCoroutine (col);
			}
			play_col_list_.Clear ();
			//アニメーション終了状態にする
			message_obj_.gameObject.SetActive (true);
			ok_button_.gameObject.SetActive (true);
			area_button_.gameObject.SetActive (true);
			bonus_.alpha = 1;
			// After the reveal, tapping the area closes the popup instead of skipping.
			area_button_.SetDelegate (PushButton);
		}

		/// <summary>
		/// スキップ押したら終了する.
		/// </summary>
		private void PushButton(int flag)
		{
			// Close runs before push_close, which may despawn this object.
			Close ();
			if (push_close != null) {
				push_close ();
			}
		}

		/// <summary>
		/// 遅延読み込み(タロット).
		/// </summary>
		/// <returns>The texture.</returns>
		/// <param name="number">Number.</param>
		public IEnumerator LoadCard(int number, UnityEngine.MonoBehaviour mono)
		{
            // 背景の読み込み.
            if (binder_texture_.ui_tex.mainTexture == null) {
                // The parchment background is loaded only once, while the binder texture is still
                // empty.
                yield return mono.StartCoroutine(binder_texture_.LoadTexture(TextureList.GetFileName("PARCHMENT_02"), (p) =>
                {
                    p.Apply();
                }, mono));
            }

            //裏面の読み込み.
            card_id_ = number % max_num;
            // The archive must be bound before the LoadFile calls, and it is unbound at the end
            // once both faces are decoded.
            yield return mono.StartCoroutine(GameSystem.binder.BindCpk(mono, CRI.BindModule.installTargetPath,cpk_name, false));
            var bind_name = card_back_name_top + texture_bottom ;

			yield return mono.StartCoroutine (GameSystem.binder.LoadFile (mono, bind_name));
			Texture2D texture = new Texture2D (0, 0, TextureFormat.ARGB32,false);
			// LoadImage resizes the 0×0 texture to the decoded image. The loaded bytes are removed
			// right after decoding.
			texture.LoadImage (GameSystem.binder.load_files [bind_name]);

			card_.mainTexture = texture;
			GameSystem.binder.RemoveFile (bind_name);

            //表面の読み込み.
            bind_name = string.Format("{0}{1:D2}{2}", card_name_top, card_id_, texture_bottom);
            // The file name is the prefix plus the two-digit card id plus ".png"; card 3 gives
            // "tarotcard_03.png".
            yield return mono.StartCoroutine (GameSystem.binder.LoadFile (mono, bind_name));

			// The front face is kept off-screen in load_texture_ until ChangeCardSprite shows it.
			load_texture_ = new Texture2D (0, 0, TextureFormat.ARGB32,false);
			load_texture_.LoadImage (GameSystem.binder.load_files [bind_name]);
			GameSystem.binder.RemoveFile (bind_name);

			GameSystem.binder.RemoveBind (cpk_name);
		}

		/// <summary>
		/// 独自テクスチャの読み込み（2種類）.
		/// </summary>
		/// <returns>The texture.</returns>
		public IEnumerator LoadTexture(UnityEngine.MonoBehaviour mono)
		{
			//「本日の占い」の表示.
			var bind_name= "fortune_txt"+ texture_bottom ;
			yield return mono.StartCoroutine (GameSystem.binder.LoadFile (mono, bind_name));

			// A missing title file disables that UITexture instead of failing.
			if (GameSystem.binder.load_files.ContainsKey (bind_name)) {
				Texture2D texture = new Texture2D (0, 0, TextureFormat.ARGB32,false);
				texture.LoadImage (GameSystem.binder.load_files [bind_name]);
				title_.mainTexture = texture;
				title_.enabled = true;
				GameSystem.binder.RemoveFile (bind_name);
			} else {
				title_.enabled = false;
			}

			//「本日の占い」枠の表示.
			bind_name = "fortune_title" + texture_bottom ;

			yield return mono.StartCoroutine (GameSystem.binder.LoadFile (mono, bind_name));
			// The frame image follows the same rule: if its file is absent, the frame UITexture is
			// disabled.
			if (GameSystem.binder.load_files.ContainsKey (bind_name)) {
				Texture2D texture = new Texture2D (0, 0, TextureFormat.ARGB32,false);
				texture.LoadImage (GameSystem.binder.load_files [bind_name]);
				title_base_.mainTexture = texture;
				title_base_.enabled = true;
				GameSystem.binder.RemoveFile (bind_name);
			} else {
				title_base_.enabled = false;
			}
		}

		/// <summary>
		/// Destroys both loaded textures, clears the button delegates and drops the references.
		/// </summary>
		void OnDestroy()
		{
			if (load_texture_ != null) {
				Destroy (load_texture_);
			}

			if (card_ != null) {
					if (card_.mainTexture != null) {
							Destroy(card_.mainTexture);
					}
			}

			if (ok_button_ != null) {
				ok_button_.DelegateClear ();
				ok_button_ = null;
			}

			if (area_button_ != null) {
				area_button_.DelegateClear ();
				area_button_ = null;
			}
			push_close = null;
			detail_ = null;
			message_ = null;
			message_obj_ = null;
			chara_obj_ = null;
			card_.mainTexture = null;
			card_ = null;
			name_ = null;
			bonus_ = null;
			load_texture_ = null;
		}
	}
}
