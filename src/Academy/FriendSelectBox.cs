/*
 * Three-button confirmation box: start shows it over a black backdrop with the message and
 * one-shot callbacks, and close undoes each of those steps.
 */
using UnityEngine;
using Academy.UI;

namespace Academy
{
	namespace Friend
	{
		public class FriendSelectBox : MonoBehaviour {
			[SerializeField]
			private UILabel label_;
			[SerializeField]
			private DecisionButton no_;
			[SerializeField]
			private DecisionButton yes_;
			[SerializeField]
			private DecisionButton cancel_;
			[SerializeField]
			private AndroidBackKey android_back_key_;

			public void init() {
				
			}

			public void dest() {
				label_ = null;
				no_ = null;
				yes_ = null;
				cancel_ = null;
			}

			public void start(string message, System.Action noFunc, System.Action yesFunc, System.Action cancelFunc) {
				GameSystem.button_controller.NextLayer();

				GameSystem.fade_controller.BackOn(FadeController.BackType.kBlack, 0, 299, 0.7f, 0);

				gameObject.SetActive(true);

				// Each button closes the box before running its callback, so the layer and
				// backdrop are released first; a null callback is skipped.
				no_.SetDelegate(delegate(int flag){
					close();
					if (noFunc != null) {
						noFunc();
					}
				});

				yes_.SetDelegate(delegate(int flag){
					close();
					if (yesFunc != null) {
						yesFunc();
					}
				});

				cancel_.SetDelegate(delegate(int flag){
					close();
					if (cancelFunc != null) {
						cancelFunc();
					}
				});

				label_.text = message;

				// Routes the Android back key to the cancel button's OnClick, so back behaves like
				// cancel.
				android_back_key_.SetSendMessageObject (cancel_.gameObject, "OnClick");
			}

			private void close() {
				GameSystem.button_controller.BackLayer();

				GameSystem.fade_controller.BackOff(FadeController.BackType.kBlack);

				gameObject.SetActive(false);

				// Clearing the delegates keeps a later press from firing this call's callbacks.
				no_.DelegateClear();
				yes_.DelegateClear();
				cancel_.DelegateClear();
			}
		}
	}
}
