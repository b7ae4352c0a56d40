/*
 * Shows a capture gauge whose sub meter sprite fills in step with the meter's current value.
 */
using UnityEngine;
using Academy.UI;

namespace Academy
{
    namespace ArcanaBattle
    {
        /// <summary>
        /// キャプチャゲージ
        /// </summary>
        public class CaptureMeter : MeterBase
        {
            [SerializeField]
            protected UISprite sub_meter_sprite_;             // サブに表示するメーター

            protected override void OnProc()
            {
                // Reads current_value as 0 to 100: a value of 50 gives a fillAmount of 0.5.
                sub_meter_sprite_.fillAmount = current_value / 100f;
            }
            protected override void OnDestroy()
            {
                base.OnDestroy();

                // Drops the sprite reference after the base cleanup.
                sub_meter_sprite_ = null;
            }
        }
    }
}
