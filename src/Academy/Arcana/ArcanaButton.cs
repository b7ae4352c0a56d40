/*
 * Binds arcana data to a card button and shows how far that arcana's rest has progressed. A caller
 * fills the button either from a friend's ArcanaData, which is rebuilt into a BattleArcanaData
 * with garments applied, or from an existing BattleArcanaData. SetRest then reads arcana_data,
 * looks up the remaining rest time and fraction from the arcana manager, and drives the bar, timer
 * label and ready effect. A texture can be loaded into load_texture_ by a coroutine; it is
 * destroyed before each reload and again in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Academy.UI;

namespace Academy.Arcana
{
	public class ArcanaButton : ButtonTemplate
	{
		[SerializeField]
		protected ArcanaCard arcana_card_;
		[SerializeField]
		protected GameObject rest_obj_;
		[SerializeField]
		protected UISprite rest_bar_;
		[SerializeField]
		protected GameObject rest_ef_;
		[SerializeField]
		protected UILabel rest_timer_;
		[SerializeField]
		protected UIPanel status_ui_panel_;

		/// <summary>
		/// Runtime-created texture. It must be released with Object.Destroy, which DestroyTexture
		/// does, or it stays in memory after the button is gone.
		/// </summary>
		private Texture2D load_texture_;

		public BattleArcanaData arcana_data { get; set; }

		public UITexture texture_ { get { return arcana_card_.arcana_tex; } }
		public ArcanaCard card { get { return arcana_card_; } }
		/// <summary>
		/// -1 when the button holds no arcana; otherwise the arcana's suit.
		/// </summary>
		public int chara_id { get; set; }

		public virtual void TextureLoadEnd() { }

		// 友達のデータセット.
		public void SetDataFriend(ArcanaData arcana)
		{
			// An empty slot clears the data and card and marks chara_id as -1, the same empty
			// state SetData uses.
			if (arcana == null)
			{
				arcana_data = null;
				arcana_card_.SetArcanaCard(null, false, false);
				chara_id = -1;
				return;
			}

			// The base object is created from suit, rank and exp only, so the friend's id and
			// stats have to be copied onto it afterwards.
			BattleArcanaData d = GameSystem.arcana_manager.CreateArcanaData(arcana.suit, arcana.rank, arcana.exp);
			arcana_data = d;
			arcana_data.id = arcana.id;
			arcana_data.dispArcanaId = arcana.dispArcanaId;
			arcana_data.hp = arcana.hp;
			arcana_data.pow = arcana.pow;
			arcana_data.def = arcana.def;
			arcana_data.beauty = arcana.beauty;
			arcana_data.agi = arcana.agi;
			arcana_data.garments = arcana.garments;

			// equip returns the object to keep, so its result replaces arcana_data; it runs after
			// garments is copied because it reads that list.
			arcana_data = GameSystem.arcana_garment.equip(arcana_data,arcana_data.garments);

            arcana_card_.SetArcanaCard(arcana, true, true);
            chara_id = arcana.suit;
        }

		// 召喚室データセット.
		public void SetData(BattleArcanaData arcana, bool isBattle = false, bool isFriend = false)
		{
			arcana_data = arcana;
			if (arcana == null)
			{
				arcana_card_.SetArcanaCard(null, false, false);
				chara_id = -1;
			}
			else
			{
				arcana_card_.SetArcanaCard(arcana, isBattle, isFriend);
				chara_id = arcana.suit;
			}
		}

		public void CheckPickupEffect(List<int> suits)
		{
			arcana_card_.CheckPickupEffect(suits);
		}

		/// <summary>
		/// The file must finish loading through the binder before its bytes are read from
		/// load_files. The previous texture is destroyed only after that, so the old image stays
		/// until the new one is ready.
		/// </summary>
		private IEnumerator LoadTexture()
		{
			string name = GameSystem.arcana_manager.GetArcanaCardSpriteName(arcana_data.id, false);

			yield return GameSystem.instance.StartCoroutine(GameSystem.binder.LoadFile(GameSystem.instance, name));
			DestroyTexture();
			// The size given here is a placeholder; LoadImage replaces it with the decoded image's
			// size.
			load_texture_ = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			load_texture_.name = "ArcanaBookIcon " + name;
			load_texture_.LoadImage(GameSystem.binder.load_files[name]);
			load_texture_.Apply(true, true);

			// Drops the cached file bytes once they are in the texture, then lets subclasses react
			// through TextureLoadEnd.
			GameSystem.binder.RemoveFile(name);
			TextureLoadEnd();
		}

		private void DestroyTexture()
		{
			if (load_texture_ != null)
			{
				UnityEngine.Object.Destroy(load_texture_);
				load_texture_ = null;
			}
		}

		public void RestView(bool visible)
		{
			rest_obj_.SetActive(visible);
		}
		/// <summary>
		/// Without rest_bar_ the method returns before anything else, so it does not even hide
		/// rest_obj_ for an empty button.
		/// </summary>
		public void SetRest()
		{
			if (rest_bar_ == null)
			{
				return;
			}

			float rest = 0.0f;

			if (arcana_data == null)
			{
				if (rest_obj_.activeSelf)
				{
					rest_obj_.SetActive(false);
				}
				return;
			}

			if (!rest_obj_.activeSelf)
			{
				rest_obj_.SetActive(true);
			}

			int se = GameSystem.arcana_manager.GetRestTime(arcana_data.id);

			// Splits seconds into minutes and seconds without wrapping hours: 125 → "02:05" and
			// 3700 → "61:40".
			int sc = se % 60;
			int mn = (se - sc) / 60;

			rest_timer_.text = string.Format("{0:D2}:{1:D2}", mn, sc);


			// The bar fills as rest progresses. It is full, and shows the ready effect in place of
			// the timer, only when the remaining percentage is exactly 0.
			rest = 1.0f - GameSystem.arcana_manager.GetRestTimePercentage(arcana_data.id);
			if(rest == 1.0f)
			{
				if(!rest_ef_.activeSelf)
				{
					rest_ef_.SetActive(true);
				}


				if(rest_timer_.cachedGameObject.activeSelf)
				{
					rest_timer_.cachedGameObject.SetActive(false);
				}

				rest = 1.0f;
			}
			else
			{
				if(rest_ef_.activeSelf)
				{
					rest_ef_.SetActive(false);
				}
				if(!rest_timer_.cachedGameObject.activeSelf)
				{
					rest_timer_.cachedGameObject.SetActive(true);
				}
			}

			rest_bar_.fillAmount = rest;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			DestroyTexture();
			arcana_card_ = null;
			rest_obj_ = null;
			rest_bar_ = null;
			rest_ef_ = null;
			status_ui_panel_ = null;
			load_texture_ = null;
		}
	}

	public class ArcanaIcon : ArcanaButton
	{
		/// <summary>
		/// Clicking only runs the delegate registered on the button.
		/// </summary>
		public override void Click()
		{
			CallDelegate();
		}
	}
}
