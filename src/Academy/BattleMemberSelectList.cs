/*
 * Holds inspector references to a profile object, a title sprite and a label for one list entry,
 * exposed read-only.
 */
using UnityEngine;

namespace Academy
{
	namespace ArcanaBattle
	{
		public class BattleMemberSelectList : MonoBehaviour
		{
			[SerializeField] GameObject prof_obj_ = null;
			[SerializeField] UISprite title_spr_ = null;
			[SerializeField] UILabel label_ = null;

			public GameObject prof_obj { get { return prof_obj_; } }
			public UISprite title_spr { get { return title_spr_; } }
			public UILabel label { get { return label_; } }
		}
	}
}
