/*
 * Fills one ranking row from a person ranking record and switches its layout between the private
 * (per-person) list and the class list. SetItem first calls the base SetItem, then lets the
 * record's list type decide which labels show, where the point label sits, which frame sprite is
 * used and whether the button scale effect is on. Both branches then use SetRankingDisplay, which
 * draws ranks 1 to SPRITE_RANK_MAX as medal sprites and other ranks as text, and SetClassDisplay,
 * which builds the class frame, color and icon sprite names from the record. The point and class
 * id labels are written last, after the branch.
 */
using UnityEngine;

namespace Academy.ClassRoom
{
	/// @brief プライベートランキング用の一件.
	public class ClassRankingItem : BaseItem<Academy.GameData.PersonRankingData>
	{
		[SerializeField]
		private UISprite						base_sprite_;
		[SerializeField]
		private UISprite						ranking_sprite_;
		[SerializeField]
		private UILabel							ranking_label_;
		[SerializeField]
		private UILabel							point_name_;
		[SerializeField]
		private UILabel 						point_;
		[SerializeField]
		private UILabel 						class_name_;
		[SerializeField]
		private UILabel							name_;
		[SerializeField]
		private UILabel							level_;
		[SerializeField]
		private UILabel							whole_rate_;	// 全体に対してのパーセント
		[SerializeField]
		private UISprite						whole_base_sprite_;
		[SerializeField]
		private UISprite						class_color_;
		[SerializeField]
		private UISprite						class_color_base_;
		[SerializeField]
		private UISprite						class_type_;
		[SerializeField]
		private UISprite						friend_icon_;
		[SerializeField]
		private UIButtonScale					button_scale_;
		//-------------------------------------------------------------------------------
		//Table Read : Ranking Sprite
		readonly int	SPRITE_RANK_MAX		= 3;
		/// <summary>
		/// Ranks from 1 up to SPRITE_RANK_MAX use a sprite named by this prefix plus the rank minus
		/// one, so rank 2 becomes classroom_rankingBig_01.
		/// </summary>
		readonly string SPRITE_NAME_TOP		= "classroom_rankingBig_0"; 
		
		/// @brief アイテム情報を設定.
		/// @param (in_item_data) アイテム情報.
		/// @param (in_delegate) On押下時の呼び出しDelegate.
		public override void SetItem(Academy.GameData.PersonRankingData in_item_data, PushItemDelegate in_delegate)
		{
			// The code below reads the record mostly through the inherited item_data_ field and in
			// a few places through in_item_data directly.
			base.SetItem(in_item_data, in_delegate);

			// The friend icon is hidden first; only the private branch can turn it back on, so
			// class rows and unknown list types never show it.
			this.friend_icon_.gameObject.SetActive( false );
			switch( item_data_.list_type )
			{
				case ClassRoomRanking.ListType.PrivateRanking:
					// Both branches set this flag, because the class branch turns it off for rows
					// that are not applicable.
					this.button_scale_.enabled = true;

					this.name_.text		= item_data_.name;
					// The level text is a text-bank prefix, a dot and the level number, so level
					// 12 reads as the prefix followed by ".12".
					this.level_.text	= GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_02").text + "." + item_data_.level;

					this.point_name_.text = GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_06").text;
					// The two branches use different positions and sizes for the point labels, so
					// each branch sets all of them rather than relying on earlier values.
					this.point_name_.transform.localPosition = new Vector3( 80, -30, 0 );
					this.point_.transform.localPosition = new Vector3( 133, 0, 0 );
					this.point_.width  = 100;
					this.point_.height =  24;

					this.friend_icon_.gameObject.SetActive( item_data_.isFriend );
					// A partner value of 1 or 2 selects the alternate friend sprite, and any other
					// value the default one; the name is set even when the icon is hidden.
					if( in_item_data.partner == 1 || in_item_data.partner == 2 )
					{
						this.friend_icon_.spriteName = "classroom_friend_02";
					}
					else
					{
						this.friend_icon_.spriteName = "classroom_friend";
					}

					// Other users' rows get the kSelfFalse frame and no percentage; the user's own
					// row gets the kSelfTrue frame and may show the percentage.
					if( !in_item_data.is_self )
					{
						this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kSelfFalse;
						this.whole_base_sprite_.gameObject.SetActive( false );
					}
					else
					{
						this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kSelfTrue;
						// A dispRank of -1 or below means there is no rank, so the whole-rate
						// block stays hidden.
						if( in_item_data.dispRank <= -1 )
						{
							this.whole_base_sprite_.gameObject.SetActive( false );
						}
						else
						{
							this.ShowRankingWholeRate();
							this.whole_base_sprite_.gameObject.SetActive( true );	
						}
					}
					this.name_.gameObject.SetActive( true );
					this.level_.gameObject.SetActive( true );
					
					this.ResetLayer();
					break;
				case ClassRoomRanking.ListType.ClassRanking:
					this.name_.gameObject.SetActive( false );
					this.level_.gameObject.SetActive( false );
					
					this.point_name_.text     = GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_07").text;
					this.point_name_.transform.localPosition  = new Vector3( 20, -30, 0 );
					this.point_.width  = 142;
					this.point_.height = 24;
					this.point_.transform.localPosition = new Vector3( 154, 0, 0 );

					// Rows that are not applicable lose the press scale effect and get the
					// kSelfFalse frame; ClassRankingList also ignores presses on such rows.
					if( !item_data_.applicable )
					{
						this.button_scale_.enabled = false;
						this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kSelfFalse;
						this.whole_base_sprite_.gameObject.SetActive( false );
					}
					else
					{
						this.button_scale_.enabled = true;
						this.base_sprite_.spriteName = "classroom_ranking_frame_0" + (int)PartnerBaseType.kSelfTrue;
						if( item_data_.dispRank <= -1 )
						{
							this.whole_base_sprite_.gameObject.SetActive( false );
						}
						else
						{
							this.whole_base_sprite_.gameObject.SetActive( true );
							this.ShowRankingWholeRate();	
						}
					}
					break;
				default:
					// An unknown list type only logs an error; the rank, class, point and class
					// name display below still run.
					Debug.LogError("ClassRoomRanking.ListType");
					break;
			}
			
			this.SetRankingDisplay( item_data_.dispRank );

			this.SetClassDisplay();

			// The "#,0" format adds group separators and no decimals, so 12345 becomes "12,345"
			// (separator depends on culture), followed by the text-bank unit.
			this.point_.text = item_data_.point.ToString("#,0") + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_04").text;
			this.class_name_.text = item_data_.classId + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_03").text;
			
		}

		/// @brief ランキング全体でのパーセント表示処理
		private void ShowRankingWholeRate()
		{
			// The percentage is printed with two decimals inside an NGUI color tag that [-]
			// closes, so 3.14159 becomes "[320000]3.14[-]".
			whole_rate_.text = "[320000]" + item_data_.percent.ToString( "F2" ) + "[-]";
		}
		
		/// @brief ランキング表示データ設定.
		/// @param (in_show_rank): 表示用ランキング
		private void SetRankingDisplay( int		in_show_rank )
		{
			// A rank of exactly -1 shows a dash with the rank suffix instead of a number or
			// sprite.
			if( in_show_rank == -1 )
			{
				ranking_label_.text = "- " + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_05").text;
				ranking_sprite_.gameObject.SetActive( false );
				ranking_label_.gameObject.SetActive( true );
			}
			else if( in_show_rank <= SPRITE_RANK_MAX )
			{
				// Rank 1 gets a 134 by 134 sprite size and ranks 2 and 3 get 134 by 96; these are
				// set before MakePixelPerfect is called.
				if( in_show_rank == 1 )
				{
					this.ranking_sprite_.width  = 134;
					this.ranking_sprite_.height = 134;
				}
				else
				{
					this.ranking_sprite_.width  = 134;
					this.ranking_sprite_.height = 96;
				}
				
				this.ranking_sprite_.spriteName = SPRITE_NAME_TOP + (in_show_rank - 1);
				this.ranking_sprite_.gameObject.SetActive( true );
				this.ranking_sprite_.MakePixelPerfect();
                this.ranking_label_.gameObject.SetActive( false );
			}
			else
			{
				// Ranks above SPRITE_RANK_MAX are shown as text, the number followed by the
				// text-bank suffix, such as 15 plus the suffix.
				ranking_label_.text = in_show_rank + GameTextBank.GameTextList.GetTable( "ClassRoom", "CLASS_ROOM_TEXT_05").text;
				ranking_sprite_.gameObject.SetActive( false );
				ranking_label_.gameObject.SetActive( true );
			}
		}

		/// @brief クラス表示設定
		private void SetClassDisplay()
		{
			// class_rank counts from 1 and the frame suffix is class_rank minus one padded to two
			// digits, so rank 3 gives classroom_classcolor_frame_02; class_color 7 gives
			// classcolor_007.
			this.class_color_base_.spriteName = "classroom_classcolor_frame_" + (item_data_.class_rank-1).ToString("D2");
			this.class_color_.spriteName = "classcolor_" + (item_data_.class_color).ToString("D3");
			// Private rows show the class-type icon and place the class name at (20, 22); class
			// rows hide the icon and move the name to (-56, -30).
			if( item_data_.list_type == ClassRoomRanking.ListType.PrivateRanking)
			{
                class_type_.gameObject.SetActive( true );

                if (this.class_type_ != null)
                {
                    this.class_type_.spriteName = "classroom_rankIcon" + (item_data_.class_rank - 1).ToString("D2");
                }

                class_type_.MakePixelPerfect();
                this.class_name_.transform.localPosition = new Vector3( 20, 22, 0 );
			}
			else
			{
                class_type_.gameObject.SetActive( false );
				this.class_name_.transform.localPosition = new Vector3( -56, -30, 0 );
			}
		}
	}
}
