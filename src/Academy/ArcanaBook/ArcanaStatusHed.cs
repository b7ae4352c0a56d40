/*
 * Fills a status header for one arcana from an ArcanaData: rank and suit sprites, name, level
 * against the rank's level limit, and experience and evp figures with their sliders. Initialize
 * stores the data and the in-book flag, then draws everything at once through ArcanaDataSet, which
 * uses ArcanaCardSet to choose how the card is shown. The in-book flag decides whether a suit's
 * displayed id locks the card and whether level colours come from the manager. The card texture is
 * released each time the object is disabled.
 */
using UnityEngine;
using Academy.Common;
using Academy.UI;
using Academy.Arcana;

namespace Academy.ArcanaBook
{
	public class ArcanaStatusHed : MonoBehaviour
	{
		[SerializeField]
		UISprite          rank_sprite_;				//ランクのスプライト
		[SerializeField]
		ArcanaCard        arcana_card_;				//アルカナ
		[SerializeField]
		UILabel           arcana_name_;				//アルカナの名前
		[SerializeField]
		UILabel           arcana_suit_;				//アルカナのスート名
		[SerializeField]
		UISprite          suit_sprite_;				//スートのスプライト
		[SerializeField]
		UISprite          level_sprite_;          //レベルのスプライト
		[SerializeField]
		UISprite          slash_sprite_;          //スラッシュのスプライト
		[SerializeField]
		SpriteNumber      lv_num_;					//レベル
		[SerializeField]
		SpriteNumber      max_lv_num_;				//最大のレベル
		[SerializeField]
		SpriteNumber      exp_now_num_;				//現在の経験値
		[SerializeField]
		SpriteNumber      exp_next_num_;			//次の経験値
		[SerializeField]
		SpriteNumber      evp_now_num_;				//現在の晶素
		[SerializeField]
		SpriteNumber      evp_next_num_;			//次の晶素
		[SerializeField]
		UISlider          exp_slider_;				//現在の経験値のスライダー
		[SerializeField]
		UISlider          evp_slider_;				//現在の晶素のスライダ－

		ArcanaData		 arcana_data_;				//arcanaのデータ
		/// <summary>
		/// Initialize sets this to true by default; false shows the card directly and turns off its
		/// weak effect.
		/// </summary>
		bool			 in_arcana_book_ = false;	//アルカナブックの中かどうか

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="data">Data.</param>
		public void Initialize(ArcanaData data,bool arcana_book = true)
		{
			arcana_data_ = data;
			in_arcana_book_ = arcana_book;

			ArcanaDataSet();
		}
		
		/// <summary>
		/// アルカナのカードをセット
		/// </summary>
		public void ArcanaCardSet()
		{
			// In the book, a positive dispArcanaId on the suit's entry shows a locked card with
			// that id instead of this arcana's own card.
			if (in_arcana_book_)
			{
				//マイ・マルカナマネージャの中にスートの中にIDが入っているかどうか
				if ( GameSystem.arcana_manager.arcana_data[arcana_data_.suit].dispArcanaId > 0 )
				{
					//鍵のIDを入れる
					arcana_card_.LockArcanaCard( GameSystem.arcana_manager.arcana_data[arcana_data_.suit].dispArcanaId );
				}
				else
				{
					//カードをセットする
					arcana_card_.ViewArcanaCard(arcana_data_.id);
				}
			}
			else
			{
				arcana_card_.ViewArcanaCard(arcana_data_.id);
				//エフェクトの切り替え
				arcana_card_.WeekEffctActive(false);
			}
		}

		public void	UpdateArcanaGarmentNum( int in_suit )
		{
			arcana_card_.is_show_garment = true;
			arcana_card_.UpdateMyArcanaGarmentNum( in_suit );
		}

		/// <summary>
		/// 弱点属性のエフェクトのオンオフ
		/// </summary>
		/// <param name="active">If set to <c>true</c> active.</param>
		public void SetWeekEffect(bool active)
		{
			// The effect uses the manager's dictionary entry for this id, not the stored
			// arcana_data_.
			ArcanaData arcana_data = GameSystem.arcana_manager.GetDictionaryArcana(arcana_data_.id);
			arcana_card_.SetActiveWeekEffect(active,arcana_data);
		}


		public	void	SetActive( bool active )
		{
			this.gameObject.SetActive( active );
		}
		
		#region Private

		/// <summary>
		/// アルカナデータのセット
		/// </summary>
		void ArcanaDataSet()
		{
			//ランクのスプライトをセット
			rank_sprite_.spriteName = "common_rank_a_0" + arcana_data_.rank.ToString();
			// The rank sprite name above is the prefix plus the rank, so rank 3 gives
			// common_rank_a_03.
			ArcanaCardSet();

			//ゲームシステムからいろんなデータを呼び出す
			if (in_arcana_book_) {
				// Outside the book, the level digits and sprites keep their current colours.
				Color color = GameSystem.arcana_manager.GetLevelColor (arcana_data_);
				lv_num_.SetColor (color);
				max_lv_num_.SetColor (color);
				level_sprite_.color = color;
				slash_sprite_.color = color;
			}
			arcana_suit_.text = GameSystem.arcana_manager.GetSuitData(arcana_data_.suit).name;
			arcana_name_.text = arcana_data_.name;
			suit_sprite_.spriteName = string.Format("arcana_bk_hd_icon_0{0}",GameSystem.arcana_manager.GetSuitData(arcana_data_.suit).suit);
			lv_num_.SetNum(arcana_data_.level);
			// The maximum shown is the rank's limit level, not a value stored on the arcana.
			max_lv_num_.SetNum(Academy.Common.GameData.ArcanaLimitLevel.GetLimitLevel(arcana_data_.rank));

			//経験値の数値と割合をセット
			int exp = GameSystem.arcana_manager.GetCurrentExp(arcana_data_.rank,arcana_data_.level,arcana_data_.exp);
			int max_exp = arcana_data_.max_exp;
			exp_now_num_.SetNum(exp);
			exp_next_num_.SetNum(max_exp);
			float exp_slider_value = 0f;
			// Ratio of current to needed experience, which stays 0 when exp is 0: exp 30 with
			// max_exp 120 gives 0.25.
			if (exp != 0) exp_slider_value = (float)((float)exp / (float)max_exp);

			//晶素の数値と割合をセット
			float evp_slider_value = 0f;
			// Evp is shown relative to the rank's needed evp: evp 150, need 100 and max_evp 300
			// give a slider value of (150-100)/(300-100) = 0.25 and labels of 50 and 200; an evp
			// of 0 keeps the slider at 0.
			if (arcana_data_.evp != 0) evp_slider_value = (float)(((float)arcana_data_.evp - (float)GameSystem.arcana_manager.GetArcanaNeedEvp(arcana_data_.rank)) / ((float)arcana_data_.max_evp - (float)GameSystem.arcana_manager.GetArcanaNeedEvp(arcana_data_.rank)));

			int min_evp = GameSystem.arcana_manager.GetArcanaNeedEvp(arcana_data_.rank);
			exp_slider_.value = exp_slider_value;
			evp_now_num_.SetNum(arcana_data_.evp - min_evp);
			evp_next_num_.SetNum(arcana_data_.max_evp - min_evp);
			evp_slider_.value = evp_slider_value;
		}

		void TextureReset()
		{
			arcana_card_.DestroyTexture();
		}

		void OnDisable()
		{
			// The card texture is destroyed on every disable; calling ArcanaCardSet or Initialize
			// sets the card again.
			TextureReset();	
		}

		#endregion
	}
}
