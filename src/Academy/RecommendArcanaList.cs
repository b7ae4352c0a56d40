/*
 * Shows a sliding panel listing recommended arcana, one row per id passed to start, or a no-data
 * label when the list is empty. start stores the ids and callback, builds the rows, and slides the
 * panel in. The close button and the Android back key both lead to _close, which slides the panel
 * out and then calls the stored callback. A button layer is pushed for each slide and popped when
 * that slide completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy.Arcana;
using Academy.GameData;
using Academy.UI;

namespace Academy
{
	namespace ArcanaBattle
	{
		namespace BattleSelect
		{
			public class RecommendArcanaList: MonoBehaviour
			{
				[SerializeField]
				private Common.MoveCurveAnimation move_;
				[SerializeField]
				private DecisionButton close_btn_;
				[SerializeField]
				private UILabel nodata_label_;
				[SerializeField]
				private UIGrid grid_;
				[SerializeField]
				private Transform item_prefab_;
				[SerializeField]
				private AndroidBackKey android_back_key_;

                /// <summary>
                /// The list given to start is kept as passed, not copied, and must not be null
                /// because _init reads its Count.
                /// </summary>
                private List<int> pickup_suits_ = new List<int>();

				private System.Action end_ = null;
				
				private List<Transform> items = null;

				private bool is_first_ = true;
				//--------------------------------------------------
				// 起動
				//--------------------------------------------------
				public IEnumerator start(List<int> pickup_suits, System.Action end)
				{
					pickup_suits_ = pickup_suits;
					end_ = end;

					_init();

					GameSystem.button_controller.NextLayer();

					//-------------------------
					// アニメーション開始
					move_.StartAnimation(1, () =>
					{
						GameSystem.button_controller.BackLayer();
					});

					yield return 0;
				}

				//--------------------------------------------------
				// 初期化
				//--------------------------------------------------
				private void _init()
				{
					// Set on every start so the delegate removed in end is restored when the panel
					// is opened again.
					close_btn_.SetDelegate((int flag) => _close(flag));
					android_back_key_.SetSendMessageObject(close_btn_.gameObject, "OnClick");

					//-------------------------
					// 1回だけ
					if (is_first_)
					{
						//-------------------------
						// 存在しなければ
						if (pickup_suits_.Count == 0)
						{
							nodata_label_.gameObject.SetActive(true);
							nodata_label_.text = GameTextBank.GameTextList.GetTable("Battle", "MAJOR_RECOMMENDARCANA_NONE").text;
						}
						//-------------------------
						// スート一覧を生成
						else
						{
							nodata_label_.gameObject.SetActive(false);
							items = new List<Transform>();

							for (int i = 0; i < pickup_suits_.Count; i++)
							{
								Transform obj = GameSystem.scene_controller.PoolObjectCreate(item_prefab_);
								grid_.AddChild(obj);
								obj.localScale = Vector3.one;

								RecommendArcanaListItem arcana = obj.GetComponent<RecommendArcanaListItem>();

								// Each row builds its card in its own coroutine, which is not
								// waited on here.
								StartCoroutine(arcana.start(pickup_suits_[i]));
								items.Add(obj);
							}

							grid_.enabled = true;
							grid_.Reposition();

							//-------------------------
							// 座標の調整
							float x_pos = (pickup_suits_.Count - 1) * -75.0f;
							float y_pos = grid_.transform.localPosition.y;
							grid_.transform.localPosition = new Vector3(x_pos, y_pos, 0);
						}
						is_first_ = false;
					}
				}

				//--------------------------------------------------
				// 終了
				//--------------------------------------------------
				private void _close(int flag)
				{
					// The back key is detached first, so further presses do not trigger the close
					// again while the panel slides out.
					android_back_key_.SetSendMessageObject(null, "OnClick");

					end();
				}

				//--------------------------------------------------
				// 終了
				//--------------------------------------------------
				private void end()
				{
					GameSystem.button_controller.NextLayer();

					//-------------------------
					// アニメーション終了
					move_.StartAnimation(0, () =>
					{
						GameSystem.button_controller.BackLayer();
						close_btn_.DelegateClear();
						end_();
					});
				}

				//--------------------------------------------------
				// 開放
				//--------------------------------------------------
				public void destroy()
				{
					if (items != null)
					{
						items.Clear();
					}

					move_ = null;
					close_btn_ = null;
					grid_ = null;
					item_prefab_ = null;
					android_back_key_ = null;
					items = null;
					is_first_ = true;
				}
			}
		}
	}
}
