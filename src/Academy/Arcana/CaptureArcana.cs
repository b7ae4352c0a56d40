/*
 * Fills an arcana panel on the capture screen from an arcana id. SetParameter asks the arcana
 * manager for the id's suit and rank and builds battle data from them, passing 0 as the third
 * argument. SetUIData then writes that data into the icon and labels held in the serialized
 * ParameterOpj group. Every ParameterOpj reference must be assigned in the inspector before
 * SetParameter runs.
 */
using System;
using UnityEngine;

namespace Academy.Arcana{
  public class CaptureArcana : MonoBehaviour{

    [Serializable]
    class ParameterOpj{
      [SerializeField]
      public ArcanaIcon        arcana_icon;
      [SerializeField]
      public UILabel        name_label;
		  [SerializeField]
			public UISprite        rank_label;
      [SerializeField]
      public UILabel        level_label;
      [SerializeField]
			public UILabel 	 	pow_label;
      [SerializeField]
			public UILabel 		  def_label;
      [SerializeField]
			public UILabel 		  agi_label;
      [SerializeField]
			public UILabel 		  deauty_label;
      [SerializeField]
			public UILabel		  hp_label;
    }

    private BattleArcanaData arcana_data_;

    public bool is_levelup_end{
      get{ return( is_levelup_end_ );
      }
    }

    private bool is_levelup_end_;


    [SerializeField]
    private ParameterOpj param_obj_ = new ParameterOpj();

    public void SetParameter( int id )
    {
      arcana_data_ = new BattleArcanaData();

      var suit = GameSystem.arcana_manager.GetSuit(id);
      var rank = GameSystem.arcana_manager.GetRank(id);

      // The object returned here is the one SetUIData reads.
      arcana_data_ = GameSystem.arcana_manager.CreateArcanaData(suit,rank,0);

      SetUIData();
    }


    private void SetUIData()
    {
      param_obj_.arcana_icon.SetData(arcana_data_);

      param_obj_.name_label.text = arcana_data_.name;
		  // The rank is padded to two digits, so rank 3 selects "common_rank_a_03" and rank 12
		  // selects "common_rank_a_12".
		  param_obj_.rank_label.spriteName = "common_rank_a_" + string.Format("{0:D2}", arcana_data_.rank);
      // Each number becomes label text by concatenating it with an empty string.
      param_obj_.level_label.text = "" + arcana_data_.level;
      param_obj_.pow_label.text = "" + arcana_data_.pow;
			param_obj_.def_label.text = "" + arcana_data_.def;
			param_obj_.agi_label.text = "" + arcana_data_.agi;
			// The deauty label shows the data's beauty value.
			param_obj_.deauty_label.text = "" + arcana_data_.beauty;
			param_obj_.hp_label.text = "" + arcana_data_.hp;
    }


  }


}
