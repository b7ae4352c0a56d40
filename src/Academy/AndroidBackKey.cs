/*
 * Forwards the Escape key, which Unity also reports for the Android back button, as a SendMessage
 * to a chosen object. The message goes out only while that object is active in the hierarchy, and
 * is held back when it has a ButtonTemplate whose collider is disabled.
 */
using UnityEngine;

namespace Academy {
	public class AndroidBackKey : MonoBehaviour {

		private GameObject			send_message_object_ = null;
		private string				send_message_		= "OnClick";		// SendMessage(送信メッセージ名)

		// SendMessage 送信対象と 送信メッセージ名設定
		public void SetSendMessageObject( GameObject in_send_message_object, string in_send_message = "OnClick" )
		{
			// 送信対象変更
			send_message_object_ = in_send_message_object;
			// 送信メッセージ名変更
			send_message_ = in_send_message;
		}

		// Updateは毎フレーム呼ばれる
		private void Update()
		{
			if( send_message_object_ != null && send_message_object_.activeInHierarchy == true && Input.GetKeyDown(KeyCode.Escape) == true )
			{
				// イベント送信
				Academy.UI.ButtonTemplate		u_template = send_message_object_.GetComponent<Academy.UI.ButtonTemplate>();

				// コライダーが無効の場合はイベント送信しない
				bool					u_is_collider		= false;
				// Having no ButtonTemplate or no collider counts as enabled, so plain objects
				// still get the message.
				if( u_template != null && u_template.collider != null )		u_is_collider	= u_template.collider.enabled;
				else														u_is_collider	= true;
				if( u_is_collider == true )
				{
					// イベント送信
					send_message_object_.SendMessage( send_message_, SendMessageOptions.DontRequireReceiver );
				}
			}
		}

		// OnDestroyは GameObject 破棄の際に呼ばれる
		private void OnDestroy()
		{
			// GC対象のコードの参照を消す
			send_message_object_	= null;
		}
	}
}
