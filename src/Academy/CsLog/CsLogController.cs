using UnityEngine;
using Academy.Common;
using Academy.UI;
using API;

namespace Academy.CsLog
{
	public class CsLogController : Academy.Common.SceneControllerBase
	{
		/// <summary>
		/// csLogType values sent from the screens that hold this controller. The link logs sit
		/// together: 71 prophecy official page, 74 old prophecy page, 76 and 77 SNS.
		/// </summary>
		public enum LogEvent
		{
			kOtherLink = 72,	// その他画面の公式リンク
		}

		/// <summary>
		/// csLogType of a link that leads out to another app's page (the notice's BRIDGE links).
		/// </summary>
		public enum ConnectTypeList
		{
			download = 73,
		}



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
