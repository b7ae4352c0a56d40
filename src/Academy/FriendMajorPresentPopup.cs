/*
 * Fetches a friend log from the server, then shows a reward popup for each entry whose status is
 * nonzero, one after another. load must finish first, since start reads the list it stores. start
 * refreshes the player's currency and item data before the first popup, and dest empties the list
 * so that a later start only runs its callback. Both requests push a button layer and show the
 * loading icon while waiting. On a failed code they show an error popup and run themselves again
 * when it closes, so the caller's callback is reached only after a success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Academy;
using Academy.UI;

namespace Academy
{
	namespace ArcanaBattle
	{
		namespace BattleSelect
		{
			public class FriendMajorPresentPopup : MonoBehaviour
			{
				[SerializeField]
				private Transform predab_;

				private List<API.FriendMajorLog> list_ = new List<API.FriendMajorLog>();

				//--------------------------------------------------
				// ロード
				//--------------------------------------------------
				public IEnumerator load(System.Action in_end)
				{
					GameSystem.button_controller.NextLayer();
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					API.GetFriendMajorLogAPI api = new API.GetFriendMajorLogAPI(this);

					API.BattleGetFriendMajorLogPost post_data = new API.BattleGetFriendMajorLogPost();
					// is_new is sent as 1 on every call.
					post_data.is_new = 1;
					api.SetPostParam(post_data);
					yield return StartCoroutine(api.RequestToPost());

					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.button_controller.BackLayer();

					//-------------------------
					// エラーコードの取得
					int error_code = 0;
					if (api == null)
					{
						error_code = -1;
					}
					else if (api.data != null)
					{
						error_code = api.data.code;
					}
					else if (api.error_data != null)
					{
						error_code = api.error_data.code;
					}
					else
					{
						error_code = -1;
					}

					if (error_code == 0)
					{
						list_ = api.data.list;
						// The received list is reversed in place, so popups appear from the last
						// received entry to the first.
						list_.Reverse();

						in_end();
					}
					else
					{
						// Whatever flag the error popup returns, a fresh load starts with the same
						// callback, and this coroutine ends without calling in_end.
						API.ErrorCodeList.ErrorCodePopup(error_code, 500, null, (int in_flag) =>
						{
							StartCoroutine(load(in_end));
						});
					}
				}

				//--------------------------------------------------
				// 起動
				//--------------------------------------------------
				public IEnumerator start(int order, System.Action in_end)
				{
					// After dest the list is null, so start skips every popup and only calls
					// in_end.
					if (list_ == null)
					{
						in_end();
						yield break;
					}

					// The background, item refresh and popups happen only if at least one entry
					// has a nonzero status; otherwise only in_end runs.
					if (isExistWin())
					{
						bool wait = true;

						//-------------------------
						// 背景
						GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 0, 0.7f, order);

						//-------------------------
						// アイテムを取得する
						wait = true;
						yield return StartCoroutine(updateItemList(()=> wait =false ));
						// On a failed request updateItemList ends before its callback runs, and
						// the retry goes on in another coroutine. This loop keeps waiting until
						// that retry succeeds and clears the flag, and it always yields at least
						// one frame.
						do { yield return 0; } while (wait);

						for (int i = 0; i < list_.Count; i++)
						{
							API.FriendMajorLog tmp = list_[i];

							// Status 0 entries get no popup, matching the test in isExistWin.
							if (tmp.status == 0) continue;

							//-------------------------
							// 背景
							GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 499, 0.7f, order);

							wait = true;
							Transform popup_transform = GameSystem.scene_controller.PoolObjectCreate(predab_);
							popup_transform.localPosition = Vector3.zero;
							popup_transform.localScale = Vector3.one;
							Popup.FriendMajorRewardPopup popup = popup_transform.GetComponent<Popup.FriendMajorRewardPopup>();
							yield return StartCoroutine(popup.Open(tmp, 500, () => wait = false));
							do { yield return 0; } while (wait);

							// The popup goes back to the pool only after it reports done, and the
							// 0.3 s wait spaces it from the next one.
							GameSystem.scene_controller.PoolDespown(popup_transform);

							yield return new WaitForSeconds(0.3f);
						}

						GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);
					}

					//-------------------------
					// 終了
					in_end();
				}

				//--------------------------------------------------
				// ポップアップを表示する人物が存在するか
				//--------------------------------------------------
				private bool isExistWin()
				{
					for (int i = 0; i < list_.Count; i++)
					{
						API.FriendMajorLog tmp = list_[i];

						if (tmp.status == 0) continue;

						return true;
					}

					return false;
				}

				//--------------------------------------------------
				// アイテム一式を更新
				//--------------------------------------------------
				private IEnumerator updateItemList(System.Action in_end)
				{
					GameSystem.button_controller.NextLayer();
					GameSystem.scene_manager.ActiveLoadingIcon(true);

					API.AmuletGetListAPI api = new API.AmuletGetListAPI(this);
					API.AmuletGetListAPI.Post post = new API.AmuletGetListAPI.Post();
					api.SetPostParam(post);
					yield return StartCoroutine(api.RequestToPost());

					GameSystem.scene_manager.ActiveLoadingIcon(false);
					GameSystem.button_controller.BackLayer();

					//-------------------------
					// エラーコードの取得
					int error_code = 0;
					if (api == null)
					{
						error_code = -1;
					}
					else if (api.data != null)
					{
						error_code = api.data.code;
					}
					else if (api.error_data != null)
					{
						error_code = api.error_data.code;
					}
					else
					{
						error_code = -1;
					}

					if (error_code == 0)
					{
						//-------------------------
						// 更新
						GameSystem.user.item_data.amethyst = api.data.amethyst;
						GameSystem.user.item_data.money = api.data.gold;
						// The header is redrawn after the new amethyst and gold values are
						// written, so it shows the refreshed amounts.
						GameSystem.header.SetData(false);

						// Each item list is applied only when the response carries it; a missing
						// list leaves the stored items unchanged.
						if (api.data.garmentList != null)
						{
							GameSystem.user.item_data.UpdateArcanaItem(api.data.garmentList);
						}
						if (api.data.amuletList != null)
						{
							GameSystem.user.item_data.UpdateArcanaItem(api.data.amuletList);
						}
						
						in_end();
					}
					else
					{
						API.ErrorCodeList.ErrorCodePopup(error_code, 500, null, (int in_flag) =>
						{
							StartCoroutine(updateItemList(in_end));
						});
					}
				}
				//--------------------------------------------------
				// メモリを開放する
				//--------------------------------------------------
				public void dest()
				{
					if (list_ != null) list_.Clear();
					// With list_ null, a later start returns at once, until load assigns a new
					// list.
					list_ = null;
				}
			}
		}
	}
}
