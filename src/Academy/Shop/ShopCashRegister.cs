/*
 * Builds a vertical stack of pooled register buttons with separator lines between them, laid out
 * by a UIGrid inside a frame widget sized to fit. Initialize sets up the grid and the pool and
 * starts hidden. OpenCashRegisterButtonList builds only while no buttons exist, so
 * CloseCashRegisterButtonList must run between two opens. Closing clears each button's delegate,
 * removes buttons and lines from the grid, returns them to the pool and hides the object.
 */
using UnityEngine;
using Academy.Common;
using Academy.UI;
using System.Collections.Generic;
using System;

namespace Academy.Shop
{
    public class ShopCashRegister : PoolControllerBace
    {
        [SerializeField]
        private UIWidget optical_frame_widget_;

        [SerializeField]
        private Transform cash_register_line_prefab_;

        [SerializeField]
        private Transform cash_register_button_prefab_;

        [SerializeField]
        private UIGrid grid_;

        /// <summary>
        /// Each pooled button is kept with its DecisionButton so closing can clear the delegate
        /// without another GetComponent.
        /// </summary>
        private List<KeyValuePair<Transform, DecisionButton>> button_list_ = new List<KeyValuePair<Transform, DecisionButton>>();
        private List<Transform> line_list_ = new List<Transform>();


        public void Initialize()
        {
            grid_.arrangement = UIGrid.Arrangement.Vertical;
            grid_.pivot = UIWidget.Pivot.Bottom;
            grid_.sorting = UIGrid.Sorting.None;

            // The pool key is the runtime type name of the line prefab's Transform component, not
            // the prefab's name.
            PoolCreate(cash_register_line_prefab_.GetType().Name, gameObject, false);

            // With both lists empty, this only deactivates the object.
            CloseCashRegisterButtonList();
        }

        /// <summary>
        /// レジのボタンリストを作成し表示する。
        /// </summary>
        /// <param name="in_button_info_list">ボタンの情報を持つリスト。</param>
        /// <param name="in_cell_height">レジの高さ。</param>
        public void OpenCashRegisterButtonList(List<KeyValuePair<string, ButtonTemplate.DelegateFlag>> in_button_info_list, int in_cell_height, List<bool> in_new_list)
        {
            if (in_button_info_list == null)
            {
                return;
            }
            // If buttons are already shown, the call returns with no changes.
            if (button_list_ == null || button_list_.Count > 0)
            {
                return;
            }

            gameObject.SetActive(true);

            // Loop index i becomes the button's flag, so the shared delegate can tell which row
            // was pressed.
            for (int i = 0; i < in_button_info_list.Count; i++)
            {
                // ボタン生成
                Transform button = PoolObjectCreate(cash_register_button_prefab_);
                button.parent = grid_.transform;
                button.localScale = Vector3.one;
                button.name = cash_register_button_prefab_.name + i.ToString();

                // ボタンにスプライト設定
                UISprite button_sprite = button.GetComponent<UISprite>();
                button_sprite.spriteName = in_button_info_list[i].Key;

                // The collider is sized to the sprite just assigned, so the hit area matches the
                // image.
                BoxCollider colider = button.GetComponent<BoxCollider>();
                colider.size = new Vector3(button_sprite.width, button_sprite.height);

                DecisionButton decision_button = button.GetComponent<DecisionButton>();
                decision_button.flag = i;
                decision_button.SetDelegate(in_button_info_list[i].Value);
                decision_button.ResetLayer();

                // in_new_list needs at least as many entries as in_button_info_list; the button's
                // first child is shown when its entry is true.
                bool new_new = in_new_list[i];
                button.GetChild(0).gameObject.SetActive(new_new);

                // ボタン関係リストにボタン追加
                button_list_.Add(new KeyValuePair<Transform, DecisionButton>(button, decision_button));
                grid_.AddChild(button);

                // 次に設置するボタンが無ければループ抜ける
                if (i + 1 >= in_button_info_list.Count)
                {
                    break;
                }

                // ラインを生成
                Transform line = PoolObjectCreate(cash_register_line_prefab_);
                line.parent = grid_.transform;
                line.localScale = Vector3.one;
                line.name = cash_register_line_prefab_.name + i.ToString();

                // ラインリストにライン追加
                line_list_.Add(line);

                //ラインを追加
                grid_.AddChild(line);
            }

            // 設置したボタン数に合わせて、レジの高さを決定
            int button_num = in_button_info_list.Count;
            // For example, a cell height of 40 with 3 buttons gives 40 * (3 + 2) + 40 = 240.
            optical_frame_widget_.height = in_cell_height * (button_num + (button_num - 1)) + in_cell_height; // (配置するボタン数 * 下書きの高さ) + (ラインでボタンとボタンの間隔[ボタン数-1]を埋める数 * 下書きの高さ) + レジの上の穴分のスペース
            optical_frame_widget_.gameObject.SetActive(true);

            grid_.cellHeight = in_cell_height;
            // The grid is raised by one cell height before Reposition applies the bottom-pivoted
            // vertical layout.
            grid_.transform.localPosition = new Vector3(0.0f, in_cell_height, 0.0f);

            grid_.Reposition();
        }

        /// <summary>
        /// 表示しているレジのボタンリストを閉じる。
        /// </summary>
        public void CloseCashRegisterButtonList()
        {
            // Delegates are cleared before despawning so a reused pooled button cannot fire an old
            // callback.
            foreach (var button in button_list_)
            {
                button.Value.DelegateClear();
                grid_.RemoveChild(button.Key);
                PoolDespown(button.Key);
            }
            foreach (var line in line_list_)
            {
                grid_.RemoveChild(line);
                PoolDespown(line);
            }

            button_list_.Clear();
            line_list_.Clear();

            gameObject.SetActive(false);
        }
    }
}
