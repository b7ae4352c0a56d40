/*
 * Lets the player pick a sex with a man and a woman button, each paired with a check mark.
 * ChangeSexTypeCheckMark shows the mark of the given sex and hides the other. Others store the
 * running avatar load in enumerator, and Close stops that load and clears both button delegates
 * before the base close.
 */
using System.Collections;
using UnityEngine;
using Academy.UI;
using Academy.Common;

namespace Academy.CharacterMakeing
{
	/// <summary>
	/// 性別選択.
	/// </summary>
	public class SelectSex : CharacterMakeingObjectBase
	{
		#region プロパティ

		/// <summary>
		/// 男性ボタン.
		/// </summary>
		public SelectSexButton select_man_button
		{
			get{ return select_man_button_; }
		}

		/// <summary>
		/// 女性ボタン.
		/// </summary>
		public SelectSexButton select_woman_button
		{
			get{ return select_woman_button_; }
		}

		/// <summary>
		/// 移動ノードを持っているスクリプト.
		/// </summary>
		public MoveCurveAnimation move_curve_animation
		{
			get{ return move_curve_animation_; }
		}

		/// <summary>
		/// The avatar load running for the selected sex.
		/// </summary>
		public IEnumerator enumerator { get; set; }

		#endregion

		#region インスペクタ接続プロパティ

		[SerializeField]
		private SelectSexButton select_man_button_ = null;
		[SerializeField]
		private SelectSexButton select_woman_button_ = null;
		[SerializeField]
		private GameObject man_check_ = null;
		[SerializeField]
		private GameObject woman_check_ = null;
		[SerializeField]
		private MoveCurveAnimation move_curve_animation_ = null;

		#endregion

		#region publicメソッド

		/// <summary>
		/// 選択チェックを変更.
		/// </summary>
		public void ChangeSexTypeCheckMark( CharacterMakeingController.SexType in_type )
		{
			// Each mark is set from its own comparison, so showing one sex's mark always hides the
			// other's in the same call.
			man_check_.SetActive( in_type == CharacterMakeingController.SexType.kMan );
			woman_check_.SetActive( in_type == CharacterMakeingController.SexType.kWoman );
		}

		public override void Close()
		{
			// The load is stopped before the buttons lose their delegates so it cannot keep
			// running after closing; nulling it lets a second Close skip this step.
			if ( enumerator != null )
			{
				StopCoroutine( enumerator );
				enumerator = null;
			}
			select_man_button_.SetSexDelegate( null );
			select_woman_button_.SetSexDelegate( null );
			base.Close();
		}

		#endregion

		void OnDestroy()
		{
			enumerator = null;
			select_man_button_ = null;
			select_woman_button_ = null;
			man_check_ = null;
			woman_check_ = null;
			move_curve_animation_ = null;
		}
	}
}
