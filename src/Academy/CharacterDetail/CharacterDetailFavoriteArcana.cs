/*
 * Shows one recommended arcana as a card with its name label. InstantiateCardObject creates the
 * card once, and it must run before SetArcanaCard, which fills that card. An optional display
 * arcana can change the card face while the frame and name come from the recommended arcana.
 */
using UnityEngine;

namespace Academy.CharacterDetail
{
    public class CharacterDetailFavoriteArcana : MonoBehaviour
    {
        [SerializeField]
        Academy.Arcana.ArcanaCard prefab_arcana_card_;

        [SerializeField]
        UILabel arcana_name_label_;

        Academy.Arcana.ArcanaCard arcana_card_;

        [SerializeField]
        float card_scale_rate_ = 1.0f;

        /// <summary>
        /// Returns without change when the id is unknown or yields no data.
        /// </summary>
        public void SetArcanaCard(API.ClassMateData.RecommendArcanaData in_recommend_arcana_data)
        {
            if (GameSystem.arcana_manager.CheckArcanaID(in_recommend_arcana_data.id) == false)
            {
                // エラー
                return;
            }
            Academy.Arcana.ArcanaData a_arcana_data = GameSystem.arcana_manager.GetArcanaData(in_recommend_arcana_data.id);
            if(a_arcana_data == null)
            {
                // エラー
                return;
            }
            Academy.Arcana.ArcanaData a_disp_arcana_data = null;

            // A display id of 0 or less, or an unknown one, leaves the display arcana null, so the
            // card face falls back to the recommended arcana.
            if(in_recommend_arcana_data.dispArcanaId > 0 &&
               GameSystem.arcana_manager.CheckArcanaID(in_recommend_arcana_data.dispArcanaId))
            {
                a_disp_arcana_data = GameSystem.arcana_manager.GetArcanaData(in_recommend_arcana_data.dispArcanaId);
                // Both data objects get the recommended level, so the face and the frame show the
                // same level.
                a_disp_arcana_data.level = in_recommend_arcana_data.level;
            }

            a_arcana_data.level = in_recommend_arcana_data.level;
            arcana_card_.PossessionArcanaCard(a_disp_arcana_data != null ? a_disp_arcana_data :a_arcana_data, true);
            arcana_card_.SetFlame(a_arcana_data, false);
            // The garment count shown comes from the number of garments in the recommendation.
            arcana_card_.UpdateArcanaGarmentNum(in_recommend_arcana_data.garments.Count);
            arcana_name_label_.text = a_arcana_data.name;
        }

        public void ReverseArcanaCard()
        {
            arcana_card_.ReverseArcanaCard();
        }

        public void InstantiateCardObject()
        {
            // The null check keeps repeat calls from making a second card.
            if(arcana_card_ == null)
            {
                arcana_card_ = (Academy.Arcana.ArcanaCard)GameObject.Instantiate(prefab_arcana_card_);
                arcana_card_.transform.parent = transform;
                arcana_card_.transform.localPosition = Vector3.zero;
                arcana_card_.transform.localRotation = Quaternion.identity;
                // card_scale_rate_ scales all three axes; the default 1 keeps the prefab size.
                arcana_card_.transform.localScale = Vector3.one * card_scale_rate_;
                arcana_card_.is_show_garment = true;
            }
        }

        void OnDestroy()
        {
            if(arcana_card_ != null)
            {
                // Frees the card's texture before the card is destroyed, then clears the
                // references.
                arcana_card_.DestroyTexture();
                Destroy(arcana_card_);
            }
            arcana_card_ = null;
            prefab_arcana_card_ = null;
            arcana_name_label_ = null;
        }
    }
}
