/*
 * Controls one reel of a drum roll. The reel's child transforms are its values, and a
 * UICenterOnChild moves the reel so that a chosen child sits in the centre. The children are
 * collected on first access to reel_transform, which also hooks the centring's onFinished to
 * re-enable it. Values are read back by parsing the centred child's name, so child i is expected
 * to be named i.
 */
using UnityEngine;

namespace Academy.UI
{
    public class DrumRollNum : MonoBehaviour
    {
        #region variable

        /** @brief 表示する数値 */
        [SerializeField]
        private UICenterOnChild reel_center_;

        /** @brief リールの数値トランスフォーム */
        private Transform[] reel_transform_;

        /** @brief リールの数値トランスフォーム */
        public Transform[] reel_transform
        {
            get
            {
                // nullだったら作成
                if (reel_transform_ == null)
                {
                    SetReel();
                }

                return reel_transform_;
            }
        }

        #endregion variable

        #region function

        /**
         * リールの数値の設定
         * @param num 数値
         * @param is_fast true : 瞬時に移動する false : 徐々に移動する(デフォルト)
         */
        public void NumSet(int num, bool is_fast = false)
        {
            if (!is_fast)
            {
                reel_center_.CenterOn(reel_transform[num]);

            }
            else
            {
                // 瞬時にセンターにする
                var temp = reel_center_.springStrength;
                reel_center_.springStrength = 100000000.0f;
                reel_center_.CenterOn(reel_transform[num]);
                reel_center_.springStrength = temp;
            }
        }

        /**
		 * @brief 現在のセンター位置の数値を取得する
		 * @return 数値
		 */
        public int GetCenterNum()
        {
            if (reel_center_.centeredObject == null)
            {
                // When nothing is centred yet, the reel reads as 0.
                return 0;
            }

            return int.Parse(reel_center_.centeredObject.name);
        }

        /**
         * @brief リールを回転
         * @param up_move Trueなら上方向へ、Falseなら下方向へ
         */
        public void ReelNumMove(bool up_move)
        {
            // Steps from the centred child's name and wraps around the child count: with 10
            // children, up from 9 goes to 0 and down from 0 goes to 9.
            int temp_number = int.Parse(reel_center_.centeredObject.name);

            if (up_move)
            {
                temp_number++;
                if (temp_number >= reel_transform.Length)
                {
                    temp_number = 0;
                }
            }
            else
            {
                temp_number--;
                if (temp_number < 0)
                {
                    temp_number = reel_transform.Length - 1;
                }
            }
            reel_center_.CenterOn(reel_transform[temp_number]);
        }

        /**
         * @brief 移動終了時の処理
         */
        public void CenterFinished()
        {
            reel_center_.enabled = true;
        }

        /**
		 * @brief リール作成
		 */
        private void SetReel()
        {
            int index = 0;
            reel_transform_ = new Transform[transform.childCount];
            // Children are stored in hierarchy order, and NumSet and ReelNumMove index by that
            // order.
            foreach (Transform temp_trans in transform)
            {
                reel_transform_[index] = temp_trans;
                index++;
            }

            // Assigned here, so onFinished is hooked only once reel_transform has been read.
            reel_center_.onFinished = CenterFinished;
        }

        #endregion function
    }
}
