/*
 * Shows a collection rank icon, a "count/max" label and either a COMPLETE marker or a percentage,
 * depending on how far count has reached max.
 */
using UnityEngine;

namespace Academy.ArcanaBook
{
    public class ArcanaGetCount : MonoBehaviour
    {
        #region// フィールド

        [SerializeField]
        private UISprite rank_ = null;

        [SerializeField]
        private UILabel count_ = null;

        [SerializeField]
        private GameObject complete_ = null;

        [SerializeField]
        private UILabel complete_rate_ = null;

        #endregion

        #region// メソッド

        /// <summary>
        /// COMPLETE包含の初期化
        /// </summary>
        /// <param name="rank"></param>
        /// <param name="count"></param>
        /// <param name="max"></param>
        /// <param name="is_sp"></param>
        public void Init(int rank, int count, int max, bool is_sp)
        {
            rank_.spriteName = GameSystem.arcana_manager.GetSpriteNameArcanaCountRank(rank, is_sp);
            rank_.MakePixelPerfect();

            // The ratio is clamped to 0–1, so a count above max still counts as complete. For
            // example, 15 of 20 gives 0.75 and the label shows "(75.00%)".
            float rate = (float)count / (float)max;
            rate = Mathf.Clamp(rate, 0f, 1f);

            //コンプリート確認
            if (1f <= rate)
            {
                complete_.SetActive(true);
                complete_rate_.gameObject.SetActive(false);

                // The "[E5DF66]…[-]" markup colours the complete count, while the incomplete
                // branch below uses white.
                count_.text = string.Format("[E5DF66]{0}/{1}[-]", count, max);
            }
            else
            {
                complete_.SetActive(false);
                complete_rate_.gameObject.SetActive(true);
                complete_rate_.text = string.Format("({0:f2}%)", rate * 100f);

                count_.text = string.Format("[ffffff]{0}/{1}[-]", count, max);
            }
        }

        #endregion
    }
}
