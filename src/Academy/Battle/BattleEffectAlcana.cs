/*
 * Plays a fade-and-scale burst of an arcana card in battle. Play shows the object, sets alpha to 1
 * and starts an iTween scale toward to_scale. Update then waits out the delay before lowering
 * alpha linearly over alpha_time_. When a texture load ends, the object is hidden until the next
 * Play.
 */
using UnityEngine;
using System.Collections;
using Academy.Arcana;

namespace Academy.Battle
{
	public class BattleEffectAlcana : ArcanaButton
	{
		[SerializeField]
		private AnimatedAlpha alpha_;

		private float alpha_time_ = 0.3f;
		/// <summary>
		/// Seconds counted since the delay ended; Play resets it to 0.
		/// </summary>
		private float carrent_time_ = 0.0f;
		private float delay_time_ = 0.0f;

		private GameObject this_object_;
		private Transform this_transform_;

		public override void TextureLoadEnd()
		{
			base.TextureLoadEnd();
			this_object.SetActive(false);
		}

		public void SetColor()
		{
			texture_.transform.localScale = Vector3.one;
			// Makes the card texture fully transparent and resets its scale, ready for the next
			// Play.
			texture_.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			alpha_.alpha = 0.0f;
		}

		public void SetAlpha(float value)
		{
			alpha_.alpha = value;
		}

		/// <summary>
		/// Cached gameObject, fetched on first use.
		/// </summary>
		public GameObject this_object
		{
			get
			{
				if (this_object_ == null)
				{
					this_object_ = gameObject;
				}

				return this_object_;
			}
		}

		public Transform this_transform
		{
			get
			{
				if (this_transform_ == null)
				{
					this_transform_ = transform;
				}

				return this_transform_;
			}
		}

		/// <summary>
		/// The same delay goes to iTween and to Update, so the scale and the fade both start after
		/// it.
		/// </summary>
		public void Play(float time, float to_scale, float delay = 0.0f)
		{
			alpha_time_ = time;
			delay_time_ = delay;

			this_object.SetActive(true);
			carrent_time_ = 0.0f;
			alpha_.alpha = 1.0f;
			this_transform.localScale = Vector3.one;

			Hashtable ht = new Hashtable();
			ht.Add("x", to_scale);
			ht.Add("y", to_scale);
			ht.Add("delay",	delay);
			ht.Add("time", time);
			ht.Add("islocal", true);
			ht.Add("easetype", iTween.EaseType.easeOutQuad);
			iTween.ScaleTo(this_object, ht);
		}

		void Update()
		{
			// Alpha stays at 1 while the delay runs down.
			if(delay_time_ > 0.0f)
			{
				delay_time_ -= Time.deltaTime;
				return;
			}

			// The formula below gives a value under -1 once carrent_time_ passes twice
			// alpha_time_. With the default of 0.3 s, that is 0.6 s after the delay.
			if (alpha_.alpha < -1)
			{
				gameObject.SetActive(false);
				this_transform.localScale = Vector3.one;
			}
			carrent_time_ += Time.deltaTime;

			alpha_.alpha = 1.0f - (carrent_time_ / alpha_time_);
		}
	}
}
