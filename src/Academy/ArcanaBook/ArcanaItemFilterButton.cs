/*
 * Binds a list of inspector-configured filter buttons to the per-type flags stored in
 * AppGameData.temporary.equip_garment_filter. Setup seeds missing types with false, draws each
 * button's current state and routes clicks to OnSelect. OnSelect flips one flag, redraws that
 * button and passes the whole shared dictionary to the callback. Because the flags live in shared
 * temporary data, a new instance starts from whatever state earlier ones left.
 */
using System;
using System.Collections.Generic;
using Academy.UI;
using UnityEngine;

namespace Academy.ArcanaBook
{
    public class ArcanaItemFilterButton : MonoBehaviour
    {
        #region Type Define

        #region OnFilterデリゲート

        /// <summary>
        /// Receives the shared dictionary itself, so changes made by the callback affect later
        /// filtering too.
        /// </summary>
        public delegate void OnFilter(Dictionary<FilterType, bool> state_data);

        #endregion

        #region フィルターボタンクラス

        [Serializable]
        public class FilterButton
        {
            #region Enviroment variable

            [Header("【設定】フィルター結果種類"), SerializeField] FilterType type_; //!< 対象となるフィルター種類

            [Header("【設定】フィルタONテクスチャ名"), SerializeField] 
            string on_state_sprite_name_ = string.Empty;                            //!< ボタンのスプライト名の接頭辞

            [Header("【設定】フィルタOFFテクスチャ名"), SerializeField]
            string off_state_sprite_name_ = string.Empty;                           //!< ボタンのスプライト名の接頭辞

            #endregion
            #region Enviroment variable(Non-Inspector)

            /// <summary>
            /// Must be assigned before Setup, which sets its return_flag and click delegate.
            /// </summary>
            public DecisionButton button_;  //!< 配置された状態でインスタンス化する

            #endregion
            #region Other variable

            public FilterType type
            {
                get
                {
                    return type_;
                }
            }

            public string on_state_sprite_name
            {
                get
                {
                    return on_state_sprite_name_;
                }
            }

            public string off_state_sprite_name
            {
                get
                {
                    return off_state_sprite_name_;
                }
            }

            #endregion
        }

        #endregion

        #endregion

        #region Enviroment Variable

        [Header("【設定】フィルタボタン用リスト"), SerializeField] List<FilterButton> filters_ = new List<FilterButton>();    //!< フィルター用ボタンリスト

        #endregion

        #region Enviroment Variable(Non-Inspector)

        OnFilter callback_; //!< フィルター結果履歴コーラバック関数

        #endregion

        #region Public Method

        /// <summary>
        /// フィルター用ボタンを設定する
        /// </summary>
        public void Setup(OnFilter callback)
        {
            callback_ = callback;

            for ( int i=0; i<filters_.Count; ++i )
            {
                	  // A type not yet in the dictionary is added as false. An existing entry
                	  // keeps its stored value.
                	  bool	state	= false;
				if( !AppGameData.temporary.equip_garment_filter.TryGetValue( filters_[i].type, out state ) )
				{
					AppGameData.temporary.equip_garment_filter.Add( filters_[i].type, state );
				}

                SetFilterState(filters_[i].type, state);
                // The list index becomes the button's return value, and OnSelect uses it to index
                // filters_.
                filters_[i].button_.return_flag = i;
                filters_[i].button_.SetDelegate(OnSelect);
            }

        }

        /// <summary>
        /// 指定したフィルターの状態を切り替えます
        /// </summary>
        public void SetFilterState(FilterType type, bool active)
        {
            FilterButton target = GetButton(type);
            if ( target != null )
            {
                // Writing through the indexer creates or overwrites the entry for this type.
                AppGameData.temporary.equip_garment_filter[target.type] = active;
                // The OFF sprite shows for false and the ON sprite for true.
                target.button_.ui_sprite.spriteName = active == false ? target.off_state_sprite_name : target.on_state_sprite_name;
            }
        }

        #endregion

        #region Private Method
        /// <summary>
        /// 特定の種類のフィルターボタンを取得する
        /// </summary>
        FilterButton GetButton(FilterType type)
        {
            // Returns the first button with this type, or null when none matches. SetFilterState
            // then does nothing.
            return filters_.Find(p => p.type == type);
        }

        /// <summary>
        /// フィルター設定ボタン押下時処理
        /// </summary>
        void OnSelect(int index)
        {
            FilterType type = filters_[index].type;
            // Toggles the stored flag. The type must already be in the dictionary, which Setup
            // guarantees.
            bool light = !(AppGameData.temporary.equip_garment_filter[type]);
            SetFilterState(type, light);

            if (callback_ != null) callback_(AppGameData.temporary.equip_garment_filter);
        }

        #endregion

        #region Event Method

        /// <summary>
        /// これ自身が生成消去されたときに実行される
        /// </summary>
        void OnDestroy()
        {
            // The callback is dropped on destroy so that nothing later invokes a handler from a
            // destroyed object.
            callback_ = null;
        }

        #endregion
    }
}
