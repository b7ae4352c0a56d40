/*
 * Plays an arcana card effect on top of ArcanaButton. SetDieMode switches between a dark,
 * half-transparent death look and a hidden normal look, and moves the object to a given position.
 * Play runs an iTween scale tween together with a value tween that drives AlphaUpdate and ends in
 * End, which hides the object. FadeOut and FadeIn are coroutines that step alpha_ or the texture
 * colour once per frame. this_object and this_transform cache the GameObject and Transform the
 * first time they are read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Arcana;

namespace Academy.ArcanaBattle
{
	[AddComponentMenu("ArcanaBattle/BattleEffectAlcana")]
	public class BattleEffectAlcana : ArcanaButton
	{
		[SerializeField]
		private AnimatedAlpha		alpha_;				//!< フェード用

		private GameObject			this_object_;		//!< this.gameObject
		private Transform			this_transform_;	//!< this.transoform

		private bool				is_set_die_;		//!< 死亡演出関係か

		private List<UISprite>		sprites			=	new List<UISprite>();

		public bool is_set_die
		{
			get {return this.is_set_die_;}
		}
		// 使用しているテクスチャ
		public UITexture			arcana_texture	{get; set;}


		/// <summary>
		/// テクスチャの読み込み終了
		/// </summary>
		public override void TextureLoadEnd()
		{
			base.TextureLoadEnd();
			// Hides the effect as soon as its texture loads; it becomes visible again through
			// SetDieMode(true) or Play.
			this.this_object.SetActive(false);
		}

		/// <summary>
		/// アルファーを設定する
		/// </summary>
		/// <param name='value'>
		/// 0.0 ～ 1.0
		/// </param>
		public void SetAlpha(float value)
		{
			alpha_.alpha = value;
		}

		/// <summary>
		/// this_objectのゲットプロパティー
		/// </summary>
		public GameObject this_object
		{
			get
			{
				if(this_object_ == null)
				{
					this_object_ = this.gameObject;
				}
				return this_object_;
			}
		}

		/// <summary>
		/// this_object.transformのゲットプロパティー
		/// </summary>
		public Transform this_transform
		{
			get
			{
				if(this_transform_ == null)
				{
					this_transform_ = this.transform;
				}
				return this_transform_;
			}

		}
		/// <summary>
		/// 死亡演出に切り替える
		/// </summary>
		/// <param name='die'>
		/// true	死亡演出に切り替える
		/// false	死亡演出を終了する
		/// </param>
		public void SetDieMode(bool die, Vector3 pos, bool is_card = true)
		{
			// Falls back to the base texture_ on first use. FadeOut and FadeIn read arcana_texture
			// without this fallback, so unless it is assigned elsewhere, SetDieMode must run
			// before them.
			if(arcana_texture == null)
			{
				arcana_texture = texture_;
			}

			// With is_card false, the sprite list from an earlier call is reused; it starts out
			// empty.
			if(is_card)
			{
				sprites = card.GetSprites();
			}


			is_set_die_ = die;
			if(die)
			{
				// Stopping the tweens first keeps a Play in progress from rescaling or hiding the
				// object after it switches to the death look.
				iTween.Stop(this_object);
				arcana_texture.color = new Color(0.0f,0.0f,0.0f,1.0f);
				alpha_.alpha = 0.5f;
				this.this_transform.localScale = Vector3.one;
				enabled = false;
				this_object.SetActive(true);

				for(int i = 0; i < sprites.Count; i++)
				{
					sprites[i].color = Color.clear;
				}
			}
			else
			{
				arcana_texture.color = new Color(1.0f,1.0f,1.0f,1.0f);
				alpha_.alpha = 0.0f;
				this.this_transform.localScale = Vector3.one;
				enabled = true;
				this_object.SetActive(false);
				for(int i = 0; i < sprites.Count; i++)
				{
					sprites[i].color = Color.white;
				}
			}
			this.this_transform.position = pos;
		}

		/// <summary>
		/// エフェクト再生
		/// 縮小→アルファ
		/// </summary>
		/// <param name='time'>
		/// 再生時間
		/// </param>
		public void Play(float time,float to_scale,float delay = 0.01f)
		{
			this.this_object.SetActive(true);
			alpha_.alpha = 1.0f;
			this.this_transform.localScale = Vector3.one;
			Hashtable hash = new Hashtable();
			// Both tweens share delay and time. Alpha therefore falls from 1 to 0 while the scale
			// moves to to_scale, and End then hides the object and resets its scale.
			hash.Add("x",to_scale);
			hash.Add("y",to_scale);
			hash.Add("delay",delay);
			hash.Add("time",time);
			hash.Add("islocal",true);
			hash.Add("easetype", iTween.EaseType.easeOutQuad);
			iTween.ScaleTo(this_object,hash);
			
			hash = new Hashtable();
			hash.Add("from",0);
			hash.Add("to",1);
			hash.Add("delay",delay);
			hash.Add("time",time);
			hash.Add("onupdate","AlphaUpdate");
			hash.Add("oncomplete","End");
			
			iTween.ValueTo(this_object,hash);
		}
		
		/// <summary>
		/// フェードアウト
		/// </summary>
		/// <returns>
		/// The out.
		/// </returns>
		public IEnumerator FadeOut()
		{
			arcana_texture.color = new Color(0.5f,0.5f,0.5f,1.0f);
			float time_alpha = 0.0f;
			while(alpha_ != null && alpha_.alpha > 0.0f)
			{
				// Alpha follows 1 − t², where t grows by half the frame time. It reaches 0 after
				// about 2 seconds; for example, at 1 s it is 0.75.
				time_alpha += Time.deltaTime/2.0f;
				alpha_.alpha = 1.0f - time_alpha*time_alpha;
				yield return true;
			}
		}
		
		/// <summary>
		/// フェードイン
		/// </summary>
		/// <returns>
		/// The in.
		/// </returns>
		/// <param name='play_time'>
		/// Play_time.
		/// </param>
		public IEnumerator FadeIn(float play_time = 2.0f)
		{
			Color c = new Color(1.0f,1.0f,1.0f,0.0f);
			arcana_texture.color = c;
			float time_alpha = 0.0f;
			while(alpha_ != null &&  c.a < 1.0f)
			{
				// Each frame adds t² to the alpha, with t = elapsed / play_time, so the additions
				// pile up. Once the alpha reaches 1 the loop ends and the colour is set fully
				// opaque.
				time_alpha += Time.deltaTime/play_time;
				c.a += 0.0f + time_alpha * time_alpha;
				
				arcana_texture.color = c;
				yield return true;
			}
			arcana_texture.color = new Color(1.0f,1.0f,1.0f,1.0f);
		}
		
		/// <summary>
		/// 再生終了
		/// </summary>
		private void End()
		{
			gameObject.SetActive(false);
			this.this_transform.localScale = Vector3.one;
			iTween.Stop(gameObject);
		}
		
		/// <summary>
		/// エフェクトアルファを下げる
		/// </summary>
		private void AlphaUpdate(float time)
		{
			alpha_.alpha = 1.0f - time;
		}

		public override void OnDestroy()
		{
			// StopCoroutine with a string stops only coroutines that were started by that same
			// name.
			StopCoroutine("FadeOut");
			base.OnDestroy();
			alpha_ = null;
			this_object_ = null;
			this_transform_ = null;
			sprites.Clear();
			sprites = null;
		}
	}
}
