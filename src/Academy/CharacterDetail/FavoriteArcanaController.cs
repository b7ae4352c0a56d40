/*
 * Fills a grid with recommended-arcana cards for a classmate, pads it with face-down cards up to
 * four, and empties the grid when the component is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy.CharacterDetail
{
    public class FavoriteArcanaController : MonoBehaviour
    {
        const int ARCANA_CARD_MAX_NUM = 4;
        [SerializeField] CharacterDetailFavoriteArcana favorite_arcana_prefab_;
        [SerializeField] UIGrid arcana_list_grid_;

        public void CreateFavoriteArcana(API.ClassMateData in_class_mamte_data)
        {
            // cnt counts the real cards, so padding starts where they end: two recommendations
            // give two face-up and two reversed cards, while five give five and no padding.
            int cnt = 0;
            foreach (API.ClassMateData.RecommendArcanaData recommend_arcana_data
                in in_class_mamte_data.recommendArcanaList)
            {
                // Each card is parented under the grid and its scale reset to one, then its card
                // object is created before data is applied.
                CharacterDetailFavoriteArcana favorite_arcana = Instantiate(favorite_arcana_prefab_);
                arcana_list_grid_.AddChild(favorite_arcana.transform);
                favorite_arcana.transform.localScale = Vector3.one;
                favorite_arcana.InstantiateCardObject();
                favorite_arcana.SetArcanaCard(recommend_arcana_data);
                cnt++;
            }

            for( ; cnt < ARCANA_CARD_MAX_NUM; cnt++)
            {
                CharacterDetailFavoriteArcana favorite_arcana = Instantiate(favorite_arcana_prefab_);
                arcana_list_grid_.AddChild(favorite_arcana.transform);
                favorite_arcana.transform.localScale = Vector3.one;
                favorite_arcana.InstantiateCardObject();
                favorite_arcana.ReverseArcanaCard();
            }
        }

        void OnDisable()
        {
            // Removes and destroys each child, so the next CreateFavoriteArcana starts from an
            // empty grid instead of adding to old cards.
            List<Transform> di_list = arcana_list_grid_.GetChildList();
            for (int i = 0; i < di_list.Count; i++)
            {
                Transform tran = di_list[i];
                arcana_list_grid_.RemoveChild(tran);
                Destroy(tran.gameObject);          
            }
        }        
    }
}
