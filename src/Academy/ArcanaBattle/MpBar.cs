/*
 * Shows the player's MP as text and as a slider. SetData stores the battle controller and reads
 * the total MP once; it must be called before the first Update, which reads current_mp from the
 * battle every frame.
 */
using UnityEngine;

namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 味方の MPバー 統括クラス
	/// </summary>
	public class MpBar : MonoBehaviour
	{
		[SerializeField] private UISlider slider_;
		[SerializeField] private UILabel slider_text_;

		private	ArcanaBattleController	battle_;

		private int	max_mp_;
		
		public void SetData(ArcanaBattleController battle)
		{
			battle_		= battle;
			max_mp_ 	= GameSystem.user.GetTotalMP();
		}

		void Update ()
		{
			int	num = battle_.player_command.current_mp;
			slider_text_.text = "" + num + "/" + max_mp_;
			// 30 of 120 MP shows "30/120" and sets the slider to 0.25; the float casts avoid
			// integer division.
			slider_.value	  = (float)num / (float)max_mp_;
		}

		void OnDestroy()
		{
			slider_			= null;
			slider_text_	= null;
			battle_			= null;
		}
	}
}
