/*
 * Wraps the sex and birthday input page for the classroom. Preparation creates the page from its
 * prefab as a child of this object and prepares it with no controller, and Hide then drives the
 * fade and the page's slide-in.
 */
using UnityEngine;
using Academy;
using Academy.CharacterMakeing;

namespace Academy.ClassRoom
{
	/// <summary>
	/// 誕生日と性別の入力オブジェクト.
	/// </summary>
	public class BirthdayAndSexInputObject : ClassRoomObjectBase
	{
		// プロパティ -----------------------
		/// <summary>誕生日と性別の入力ページ プロパティ [get].</summary>
		public CharacterMakeing.UserSexAndBirthday user_sex_and_birthday
		{
			get;
			private set;
		}

		// インスペクタ接続予定 -----------------------
		[SerializeField]	private	UserSexAndBirthday	user_sex_and_birthday_prefab_;	///< 誕生日と性別の入力ページ プレハブ.

		/// <summary>初期化.</summary>
		/// <param name="in_controller">コントローラー.</param>
		public override void Preparation( ClassRoomController in_controller )
		{
			base.Preparation( in_controller );

			this.user_sex_and_birthday									= Instantiate( this.user_sex_and_birthday_prefab_ ) as CharacterMakeing.UserSexAndBirthday;
			// Parenting then resetting scale and position places the page at x = -650 in this
			// object's space, the same start x that UserSexAndBirthday.Hide uses.
			this.user_sex_and_birthday.transform.parent		= this.transform;
			this.user_sex_and_birthday.transform.localScale	= Vector3.one;
			this.user_sex_and_birthday.transform.localPosition	= new Vector3( -650.0f, 0.0f, 0.0f );
			// Receives null because this page is not run by a character-making controller here.
			this.user_sex_and_birthday.Preparation( null );
		}

		/// <summary>オブジェクトを隠す(外部から制御する場合はこちらを使ってください).</summary>
		public		override	void	Hide( HideStates hide_status )
		{
			base.Hide( hide_status );
			switch ( hide_status )
			{
			case HideStates.Display:
				GameSystem.fade_controller.FadeOn( 0, 0.5f );
				// Display moves this container to y = -40 and starts the page's move animation;
				// Hide only turns the fade off and leaves positions as they are.
				this.transform.localPosition = new Vector3( 0.0f, -40.0f, 0.0f );
				this.user_sex_and_birthday.move_animation.StartAnimation( 1, null );
				break;
			case HideStates.Hide:
				GameSystem.fade_controller.FadeOff();
				break;
			}
		}
	}
}
