using UnityEngine;
using Academy.Common;
using Academy.UI;
using API;

namespace Academy.CsLog
{
	public class CsLogController : Academy.Common.SceneControllerBase
	{
		[SerializeField] private CsLogState
		cs_log_state_;

		public System.Action connection_end_;

		private API.CSLogPostData post_data_;
		public API.CSLogPostData post_data {  get { return post_data_; } }

		public override void Initialize ()
		{
			base.Initialize ();
			connection_end_ = null;
			post_data_ = null;
		}

		public override void ChangeScene ()
		{
			base.ChangeScene ();
		}

		public override void Final ()
		{
			base.Final ();
			connection_end_ = null;
		}

		public void CsLogConnectionStart (System.Action in_end, int in_log_type, int? in_param = null)
		{
			connection_end_ = null;
			// Each start replaces any earlier callback and payload, so only the latest request's
			// callback runs at the end.
			connection_end_ = in_end;
			post_data_ = null;
			post_data_ = new API.CSLogPostData {
				csLogType = in_log_type,
				param = in_param,
			};
			// Starting the init state hands control to the state machine, which moves straight on
			// to sending.
			cs_log_state_.SetState<CsLogState.CsLogInitState> ();
		}
	}
}
