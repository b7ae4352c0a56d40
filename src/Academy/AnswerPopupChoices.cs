/*
 * Holds the choices window: a finish/cancel pair of buttons, an SNS share area with next and
 * continue buttons, and a battle ticket label. Callers attach the click handlers through the
 * delegate setters and switch parts on or off.
 */
using UnityEngine;
using GameTextBank;

namespace Academy
{
namespace Prophecy
{
	/// <summary>
	/// 選択肢ウィンドウ処理
	/// </summary>
	public class AnswerPopupChoices : MonoBehaviour
	{
		[SerializeField]
		private GameObject prophecy_end_base_ = null;
		[SerializeField]
		private UI.ButtonTemplate cancel_button_ = null;

		[SerializeField]
		private UI.ButtonTemplate finish_button_ = null;

		[SerializeField]
		private UISprite finish_sprite_ = null;

		[SerializeField]
		private GameObject sns_share_base_ = null;
		[SerializeField]
		private UI.ButtonTemplate next_button_ = null;
		[SerializeField]
		private UI.ButtonTemplate continue_button_ = null;
		[SerializeField]
		private UILabel sns_share_label_ = null;

		[SerializeField]
		private UILabel battle_ticket_label_ = null;

		private void Start()
		{
			// Fills the share text from the Prophecy text table once, at Start.
			sns_share_label_.text = GameTextList.GetTable("Prophecy", "SNS_SHARE_TEXT_01").text;
		}

		public void SetProphecyEndActive(bool active)
		{
			prophecy_end_base_.SetActive(active);
		}


		public void CancelButtonDelegate(UI.ButtonTemplate.DelegateFlag method)
		{
			cancel_button_.SetDelegate(method);
		}


		public void FinidhButtonDelegate(UI.ButtonTemplate.DelegateFlag method)
		{
			finish_button_.SetDelegate(method);
		}

		/// <summary>
		/// The questionnaire check comes first, so it wins over free_ride; free ride and special
		/// prophecies share sprite 06, and all other cases use 05.
		/// </summary>
		public void FinishSpriteSet(bool free_ride)
		{
			// アンケート予言の場合は別画像
			if(ProphecyUtil.IsQuestionnaireProphecyCategory(AppGameData.temporary.select_prophecy_data) == true)
			{
				finish_sprite_.spriteName = "prophecybranch_09";
			}
			else
			{
				// フリーライド
				if(free_ride == true)
				{
					finish_sprite_.spriteName = "prophecybranch_06";
				}
				// スペシャル予言
				else if (ProphecyUtil.IsSpecialProphecyCategory(AppGameData.temporary.select_prophecy_data) == true)
				{
					finish_sprite_.spriteName = "prophecybranch_06";
				}
				else
				{
					finish_sprite_.spriteName = "prophecybranch_05"; 
				}
			}
		}


		public void SetSnsButtonActive(bool active)
		{
			sns_share_base_.SetActive(active);
		}

		public void NextSnsButtonDelegate(UI.ButtonTemplate.DelegateFlag method)
		{
			next_button_.SetDelegate(method);
		}

		public void ContinueSnsButtonDelegate(UI.ButtonTemplate.DelegateFlag method)
		{
			continue_button_.SetDelegate(method);
		}

		public void viewBadge()
		{
			// Puts the user's current battle_right count into the BATTLE_TEXT_76 format string.
			battle_ticket_label_.text = string.Format(GameTextList.GetTable("Battle", "BATTLE_TEXT_76").text, GameSystem.user.item_data.battle_right);
		}

		/// <summary>
		/// 自信ありフラグでレイアウトを切り替える
		/// </summary>
		public void SwitchLayoutByConfident(bool confident_flag)
		{
			// Places the cancel and finish buttons at fixed local heights; the confident layout
			// spreads them further apart.
			if (confident_flag == true)
			{
				cancel_button_.transform.localPosition = new Vector3(0, -146, 0);
				finish_button_.transform.localPosition = new Vector3(0, -349, 0);
			}
			else
			{
				cancel_button_.transform.localPosition = new Vector3(0, -170, 0);
				finish_button_.transform.localPosition = new Vector3(0, -336, 0);
			}
		}
	}
}
}
