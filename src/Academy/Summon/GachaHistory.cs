/*
 * Runs the summon history screen as a state machine whose nested states share the owner's widgets,
 * data and callback. StartState sets the background and callback, then Init resets the view and
 * moves to Connect, which requests the history and, on success, hands the list to Show. Show
 * builds pooled rows sorted in reverse date order, stacks them down the scroll content, and enters
 * Main, where the back button and Android back key trigger Close. Close plays the button's exit
 * animation, then Exit returns the rows to the pool, hides everything and runs the callback once;
 * a failed request offers a retry or goes straight to Exit.
 */
using UnityEngine;
using FSM;
using System.Collections.Generic;
using API;


namespace Academy.Summon
{
	public class GachaHistory : StateMachine<GachaHistory>
	{
		[SerializeField]
		private GameObject content_ = null;
		[SerializeField]
		private UIScrollView scroll_ = null;
		[SerializeField]
		private UITexture bg_ = null;
		[SerializeField]
		private Transform scroll_content_ = null;
		[SerializeField]
		private GameObject mask_ = null;
		[SerializeField]
		private UI.ButtonTemplate back_button_ = null;
		[SerializeField]
		private Common.MoveCurveAnimation back_button_anim_ = null;
		[SerializeField]
		private AndroidBackKey back_key_ = null;
		[SerializeField]
		private GachaHistoryItem item_prefab_ = null;
		[SerializeField]
		private UILabel no_text_ = null;
		[SerializeField]
		private UILabel notice_ = null;

		private System.Action callback_ = null;

		private List<GachaHistoryData> data_list_ = new List<GachaHistoryData>();
		private List<GachaHistoryItem> item_list_ = new List<GachaHistoryItem>();

		public void StartState(Texture base_tex, System.Action callback)
		{
			// A null texture keeps whatever background is already assigned.
			if(null != base_tex)
			{
				bg_.mainTexture = base_tex;
			}
			callback_ = callback;
			SetState<GachaHistoryInit>();
		}

		protected override void onAwake()
		{
			base.onAwake ();
			// Makes state_machine.owner in every nested state refer to this component.
			SetOwner( this );
		}

		/// <summary>
		/// The int argument is required by the button delegate signature and is ignored.
		/// </summary>
		private void Back(int flag)
		{
			SetState<GachaHistoryClose>();
		}

		private void EndCallback()
		{
			if(null != callback_)
			{
				// The callback is cleared after running so a second pass through Exit does not
				// invoke it again.
				callback_();
				callback_ = null;
			}
		}

		private void Despawn()
		{
			// Each row first releases its own pooled children, then the row itself goes back to
			// the pool.
			for(int i = 0; i < item_list_.Count; ++i)
			{
				item_list_[i].Despawn();
				GameSystem.scene_controller.PoolDespown(item_list_[i].transform);
				item_list_[i] = null;
			}
			item_list_.Clear();
		}


		public class GachaHistoryClose : FSM.StateMachine<GachaHistory>.StateModule
		{
			public override void OnEnter()
			{
				// Animation index 1 is the button's exit; Show starts index 0. Exit only begins
				// once this animation reports completion.
				state_machine.owner.back_button_anim_.StartAnimation(1, () => {state_machine.SetState<GachaHistoryExit>(); } );
			}

			public override void OnExit()
			{
			}
		}

		public class GachaHistoryConnect : FSM.StateMachine<GachaHistory>.StateModule
		{
			public override void OnEnter()
			{
				GachaHistoryAPI api = new GachaHistoryAPI(state_machine);
				state_machine.StartCoroutine(Request<BaseAPIRequest, GachaHistoryResponse>(api));
				// The loading icon is hidden again in both the success and failure handlers.
				GameSystem.scene_manager.ActiveLoadingIcon(true);
			}

			public override void OnExit()
			{
			}

			protected override void RequestSuccess(BaseAPIResponse in_response)
			{
				base.RequestSuccess( in_response );
				
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				GachaHistoryResponse response = in_response as GachaHistoryResponse;
				if(null != response)
				{
					// A response of another type leaves data_list_ null, as Init set it, and Show
					// then displays the empty message.
					state_machine.owner.data_list_ = response.gachaHistory;
				}

				state_machine.SetState<GachaHistoryShow>();
			}

			// .Requestの通信エラーハンドリング用 失敗が返された際は、これを呼ぶ
			protected override void RequestFailure(BaseAPIResponse in_response)
			{
				base.RequestFailure(in_response);
				GameSystem.scene_manager.ActiveLoadingIcon(false);

				// リトライボタン
				UI.ButtonTemplate.DelegateFlag retry_button = new UI.ButtonTemplate.DelegateFlag(
					(int in_code) =>
					{
						// A code of -1 from the popup is treated as the retry choice; any other
						// code leaves the screen.
						if(-1 == in_code)
						{
							state_machine.SetState<GachaHistoryConnect>();
						}
						else
						{
							state_machine.SetState<GachaHistoryExit>();
						}
					}
				);

				ErrorCodeList.ErrorCodePopup(in_response.code, 550, null, retry_button);
			}
		}

		public class GachaHistoryExit : FSM.StateMachine<GachaHistory>.StateModule
		{
			public override void OnEnter()
			{
				// Rows are released before the content is hidden so pooled objects are not left
				// parented under it.
				state_machine.owner.Despawn();

				state_machine.owner.content_.SetActive(false);
				state_machine.owner.bg_.gameObject.SetActive(false);
				state_machine.owner.bg_.mainTexture = null;
				state_machine.owner.mask_.SetActive(false);
				state_machine.owner.back_button_.gameObject.SetActive(false);

				state_machine.owner.EndCallback();
			}

			public override void OnExit()
			{
			}
		}

		public class GachaHistoryInit : FSM.StateMachine<GachaHistory>.StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.content_.SetActive(false);
				state_machine.owner.bg_.gameObject.SetActive(false);
				state_machine.owner.mask_.SetActive(true);
				// Clearing the list here keeps an earlier opening's data from being shown if the
				// new request yields none.
				state_machine.owner.data_list_ = null;
				state_machine.SetState<GachaHistoryConnect>();
			}

			public override void OnExit()
			{
			}
		}

		public class GachaHistoryMain : FSM.StateMachine<GachaHistory>.StateModule
		{
			public override void OnEnter()
			{
				// Input is bound only in this state and unbound on exit, so back presses during
				// loading or closing do nothing.
				state_machine.owner.back_button_.SetDelegate(state_machine.owner.Back);
				state_machine.owner.back_key_.SetSendMessageObject(state_machine.owner.back_button_.gameObject, "OnClick");
			}

			public override void OnExit()
			{
				state_machine.owner.back_button_.DelegateClear();
				state_machine.owner.back_key_.SetSendMessageObject(null, "OnClick");
			}
		}

		public class GachaHistoryShow : FSM.StateMachine<GachaHistory>.StateModule
		{
			public override void OnEnter()
			{
				state_machine.owner.content_.SetActive(false);
				state_machine.owner.bg_.gameObject.SetActive(true);

				// Null and empty lists both show the localized empty message instead of rows.
				if(null == state_machine.owner.data_list_ || 0 >= state_machine.owner.data_list_.Count)
				{
					state_machine.owner.no_text_.gameObject.SetActive(true);
					string no_text = string.Empty;
					GameTextBank.GameTextList.GetText( "Summon", "SUMMON_HISTORY_NO", ref no_text );
					state_machine.owner.no_text_.text = no_text;
				}
				else
				{
					state_machine.owner.no_text_.gameObject.SetActive(false);

					// Compares b against a, so entries with the larger date value come first.
					state_machine.owner.data_list_.Sort( (GachaHistoryData a, GachaHistoryData b) => { return b.date.CompareTo(a.date); } ); 

					float offset_y = 0.0f;
					for(int i = 0; i < state_machine.owner.data_list_.Count; ++i)
					{
						Transform obj = GameSystem.scene_controller.PoolObjectCreate(state_machine.owner.item_prefab_.transform);
						GachaHistoryItem item = obj.GetComponent<GachaHistoryItem>();

						obj.parent = state_machine.owner.scroll_content_;
						obj.localPosition = new Vector3(0.0f, offset_y, 0.0f);
						obj.localRotation = Quaternion.identity;
						obj.localScale = Vector3.one;

						// The last row is told so it omits its separator line.
						item.Init(state_machine.owner.data_list_[i], i == state_machine.owner.data_list_.Count - 1);	// 一番下のものか否か返す
						state_machine.owner.item_list_.Add(item);

						// Each row's offset is negative, so rows stack downward. Example: rows
						// with 2 and 1 arcana are placed at 0 and -152.
						offset_y += item.GetOffsetY();
					}
				}
				string notice_text = string.Empty;
				GameTextBank.GameTextList.GetText( "Summon", "SUMMON_HISTORY_NOTICE", ref notice_text );
				state_machine.owner.notice_.text = notice_text;

				state_machine.owner.content_.SetActive(true);
				state_machine.owner.back_button_.gameObject.SetActive(true);
				state_machine.owner.back_button_anim_.StartAnimation(0, null);

				// Resets the scroll view so a reopened history starts at the top.
				state_machine.owner.scroll_.ResetPosition();

				state_machine.SetState<GachaHistoryMain>();
			}

			public override void OnExit()
			{
			}
		}
	}
}
