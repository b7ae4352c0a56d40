/*
 * Each time this object is enabled, it shows the configured friend code in its own UILabel with
 * "ID" beside it, or blanks both if none is set.
 */
using UnityEngine;

namespace Academy
{
	public class FrendCode : MonoBehaviour
	{
		[SerializeField]
		UILabel id_label_;

		UILabel                               label;

		// ================================================================ //

		//! 初期化
		private void Awake()
		{
			label = GetComponent<UILabel>();
		}
		//! 生成直後の初期化
		private void OnEnable()
		{
			// If this object has no UILabel, only the ID label is cleared.
			if( label == null ){
				id_label_.text = string.Empty;
				return;
			}
			if( GameConfig.game_config_data.friend_code == null ) {
				label.text     = string.Empty;
				id_label_.text = string.Empty;
			} else {
				label.text     = GameConfig.game_config_data.friend_code;
				id_label_.text = "ID";
			}
		}
	}
}
