/*
 * Drives a pulldown menu: a main button shows the chosen image, and clicking it slides open a list
 * of the other images beneath it. init stores the enter and cancel callbacks, clears earlier
 * entries and delegates through dest, and runs setup, which sizes the clip area, finds the current
 * choice and stacks depths; list_setup rebuilds the entries on every open. select toggles between
 * open and closed, and picking an entry closes the list, updates the main label and reports that
 * entry's id_ through enter. is_close and select_item are shared by all these paths.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Academy.Common
{
	public class PulldownButton : MonoBehaviour
	{
		/// <summary>
		/// First depth for list entry labels, set by setup to depth + 2; the entry for image i
		/// draws at this value + i.
		/// </summary>
		private int item_depth_start;

        [SerializeField]
        private int sort_order;


        [SerializeField]
        private UIPanel basel_panel_;
        [SerializeField]
        private UIPanel pulldown_panel_;
        [SerializeField]
        private UIPanel cancel_panel_;

        [System.Serializable]
        public class ImageInfo
        {
            public int id_;
            public string atlas_;
            public string sprite_name_;
        }

        [SerializeField]
        private ImageInfo button_label_image_;
        [SerializeField]
        private ImageInfo[] list_images_;

        [System.Serializable]
        public class ItemInfo
        {
            public int width;
            public int height;
        }
        [SerializeField]
        private ItemInfo item_info_;
        [SerializeField]
        private Transform pulldown_item_prefab_;
        [SerializeField]
        private int depth = 100;

        [SerializeField]
        private UISprite button_spr_;
        [SerializeField]
        private UISprite button_label_spr_;
        [SerializeField]
        private Academy.UI.DecisionButton button_;
        [SerializeField]
        private Academy.UI.DecisionButton cancel_btn_;
        [SerializeField]
        private UIGrid grid_;
        [SerializeField]
        private MoveCurveAnimation list_move_;
        [SerializeField]
        private UISprite list_bg_spr_;

        [SerializeField]
		private AndroidBackKey android_back_key_;

        /// <summary>
        /// Entries built by the last list_setup; the image on the main button gets no entry, so a
        /// position here is not an image index.
        /// </summary>
        private List<Transform> item_transforms;
        private List<PulldownItem> item_scripts;

        public delegate void SelectCallback(int index);
        /// <summary>
        /// Set by init; enter gets the picked image's id_, and cancel is called with 0 when the
        /// list closes without a pick.
        /// </summary>
        private SelectCallback enter, cancel;

        /// <summary>
        /// True while the list is closed; select uses it to choose between opening and closing.
        /// </summary>
        private bool is_close = true;
        int select_item;

        /// <summary>
        /// プルダウンメニュー内ボタンイメージ情報のセッター
        /// </summary>
        public void setButtonLabelImage(ImageInfo info)
        {
            button_label_image_ = info;
        }

        /// <summary>
        /// プルダウンメニュー内ボタンイメージ情報リストのセッター
        /// </summary>
        public void setListImages(ImageInfo[] info)
        {
            list_images_ = info;
        }

        /// <summary>
        /// プルダウンメニュー内ボタンインフォのセッター
        /// </summary>
        public void setItemInfo(ItemInfo info)
        {
            item_info_ = info;
        }

		/// <summary>
		/// キャッシュデイトア
		/// </summary>
		public void dest()
		{
			// Destroys every list entry built so far and clears both button delegates; the enter
			// and cancel callbacks are kept.
			if (item_transforms != null)
			{
				for (int i = 0; i < item_transforms.Count; i++)
				{
                    grid_.RemoveChild(item_transforms[i]);
                    item_transforms[i].parent = null;

					Destroy(item_transforms[i].gameObject);
				}
				item_transforms.Clear();
			}

			if(item_scripts != null)
			{
				item_scripts.Clear();
            }

            if (cancel_btn_ != null)
            {
                cancel_btn_.DelegateClear();
            }

            if(button_ != null)
            {
                button_.DelegateClear();
            }
		}

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void init(SelectCallback enterAction, SelectCallback cancelAction)
        {
            enter = enterAction;
            cancel = cancelAction;
			dest();
            setup();
        }

        /// <summary>
        /// セットアップ
        /// </summary>
        private void setup()
        {
            // The main button and the cancel button both route to select, which toggles open or
            // closed.
            button_.SetDelegate(select);
            int width = button_spr_.width;
            var height = button_spr_.height;
            UIPanel pulldown_panel = pulldown_panel_.GetComponent<UIPanel>();
            // Clip height covers every image but the one on the main button, e.g. item height 40
            // with 4 images gives 120.
            height = item_info_.height * (list_images_.Length - 1);
            // With that 120 and a button 60 high, the clip centre sits at y = -(60 + 30) = -90,
            // just under the button, and is 8 taller at 128.
            pulldown_panel.baseClipRegion = new Vector4(0.0f, -((height / 2) + (button_spr_.height / 2)), width, height + 8);
            pulldown_panel.clipOffset = new Vector2(0f, 4);

            cancel_btn_.SetDelegate(select);
            
            
            button_label_spr_.atlas = SceneAtlasManager.GetAtlas(button_label_image_.atlas_);
            button_label_spr_.spriteName = button_label_image_.sprite_name_;
            button_label_spr_.MakePixelPerfect();

            select_item = -1;

            // Finds the list image the main button already shows by matching both atlas and sprite
            // name; that image is left out of the opened list.
            for(int i=0;i<list_images_.Length;i++)
            {
                var image = list_images_[i];
                if (!image.atlas_.Equals(button_label_image_.atlas_))continue;
                if (!image.sprite_name_.Equals(button_label_image_.sprite_name_))continue;
                select_item = i;
                break;
            }
            // With no match select_item stays -1, so list_setup builds an entry for every image.
            if(select_item == -1)
            {
                Debug.LogError("====> デフォルトボタン画像がプルダウンメニューに存在しない！");
            }

            list_bg_spr_.gameObject.SetActive(false);

            // The open position is 4 below the list height; with 40 and 4 images the list slides
            // to y = -124.
            height = item_info_.height * (list_images_.Length-1) + 4;
            list_move_.SetPoint(1, new Vector3(0, -height,0) );
            // Vertical background scale is the list height divided by 93, e.g. 120 / 93 ≈ 1.29.
            float scale = (item_info_.height * (list_images_.Length-1)) / 93f;
            list_bg_spr_.transform.localScale = new Vector3(1.0f,scale, 1.0f);
            basel_panel_.sortingOrder = sort_order;
            pulldown_panel_.sortingOrder = sort_order;
            cancel_panel_.sortingOrder = sort_order;

            // Depths stack upward from depth; with the default 100 and 4 images: cancel panel and
            // sprite 50, background 101, entry labels 102 to 105, pulldown panel 106, button 107,
            // label 108, base panel 109.
            int ad = 0;
            cancel_panel_.depth = depth / 2 + ad;
            UISprite temp = cancel_btn_.gameObject.GetComponent<UISprite>();
            if(temp != null)
            {
                temp.depth = depth / 2 + ad;
            }
            ad++;
            list_bg_spr_.depth = depth + ad;
            ad++;

            item_depth_start = depth + ad;
            // Reserves one depth per image, including the one that gets no entry.
            ad += list_images_.Length;

            
            pulldown_panel_.depth = depth + ad;
            ad++;

            button_spr_.depth = depth + ad;
            ad++;
            button_label_spr_.depth = depth + ad;
            ad++;

            basel_panel_.depth = depth + ad;
            ad++;
        }

        /// <summary>
        /// リスト表示に合わせて再度セットアップ
        /// </summary>
        private void list_setup()
        {
			if (item_transforms != null)
			{
				for (int i = 0; i < item_transforms.Count; i++)
				{
                    grid_.RemoveChild(item_transforms[i]);
                    item_transforms[i].parent = null;

					Destroy(item_transforms[i].gameObject);
				}
				item_transforms.Clear();
			}

			item_transforms = new List<Transform>();
			item_scripts = new List<PulldownItem> ();
            grid_.cellWidth = item_info_.width;
            grid_.cellHeight = item_info_.height;
            for (int i=0;i<list_images_.Length;i++)
            {
                if (select_item == i) continue;
                var item = Instantiate(pulldown_item_prefab_);
                grid_.AddChild(item);
                item.localPosition = Vector3.zero;
                item.localScale = Vector3.one;
                item_transforms.Add(item);

                var script = item.GetComponent<PulldownItem>();
                script.id = i;
                script.label_spr_.atlas = SceneAtlasManager.GetAtlas(list_images_[i].atlas_);
                script.label_spr_.spriteName = list_images_[i].sprite_name_;
                script.label_spr_.MakePixelPerfect();
                // Depth uses the image index, so labels stay inside the block setup reserved even
                // with the selected image skipped.
                script.label_spr_.depth = item_depth_start + i;

                // The hit area is 2 shorter than a cell, e.g. 38 for a 40-high cell.
                var collider = script.button_.GetComponent<BoxCollider>();
                if(collider != null)
                {
                    int width = item_info_.width;
                    int height = item_info_.height - 2;
                    collider.size = new Vector3(width, height, 1.0f);
                }

                script.button_.return_flag = i;
                script.button_.SetDelegate((int flag) => {
                    var info = list_images_[flag];
                    select_item = flag;
                    // enter runs only from the close animation's end, and receives the image's id_
                    // rather than its index.
                    close(0, () =>
                    {
                        if(enter != null)enter(info.id_);
                    });
                    // Marked closed without waiting for the close animation's end callback, so the
                    // next select opens again.
                    is_close = true;
                    button_label_spr_.atlas = SceneAtlasManager.GetAtlas(info.atlas_);
                    button_label_spr_.spriteName = info.sprite_name_;
                    button_label_spr_.MakePixelPerfect();
                });
                item_scripts.Add(script);
            }

            grid_.enabled = true;
		}

        /// <summary>
        /// 選択
        /// </summary>
        private void select(int flag)
        {
            if (is_close)
            {
                // Opening takes one layer here and one in start; start's animation end gives one
                // back and close gives back two, so a full open and close balances.
                GameSystem.button_controller.NextLayer();
                list_setup();
                list_bg_spr_.gameObject.SetActive(true);
                grid_.gameObject.SetActive(true);
                grid_.enabled = true;

                start();

                is_close = false;
            }
            else
            {
                // Closing through the main or cancel button reports a cancel via flag 1.
                close(1);
                is_close = true;
            }
        }

        /// <summary>
        /// アニメーション:オープン
        /// </summary>
        private void start()
        {
            // Resets the list before sliding to point 1, the open position set in setup.
            grid_.transform.localPosition = new Vector3(0, 0, 0);
            GameSystem.button_controller.NextLayer();
            list_move_.StartAnimation(1, () =>
            {
                GameSystem.button_controller.BackLayer();
                cancel_btn_.gameObject.SetActive(true);
                // Once open, the cancel button is shown and android_back_key_ is pointed at its
                // OnClick, so the back key closes the list.
                android_back_key_.SetSendMessageObject(cancel_btn_.gameObject, "OnClick");
            });
        }

        /// <summary>
        /// アニメーション:クローズ
        /// </summary>
        public void close(int flag, System.Action end = null)
        {
            // Back key routing is dropped first so it cannot fire while closing.
            android_back_key_.SetSendMessageObject(null, "OnClick");
            GameSystem.button_controller.NextLayer();
            list_move_.StartAnimation(0, () =>
            {
                GameSystem.button_controller.BackLayer();
                list_bg_spr_.gameObject.SetActive(false);
                grid_.gameObject.SetActive(false);
                cancel_btn_.gameObject.SetActive(false);

                // Only flag 1 calls cancel; a pick uses flag 0 and reports through end instead.
                if (flag == 1 && cancel != null) cancel(0);

                GameSystem.button_controller.BackLayer();

                if(end != null)
                {
                    end();
                }
            });
        }
        /// <summary>
        /// プルダウンメニューのボタンに対応したイメージ情報IDを返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int item_getImageInfoId( int index)
        {
            return list_images_[index].id_;
        }
    }
}
