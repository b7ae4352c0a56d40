/*
 * Holds references to the SetBinderTexture and DecisionButton of a textured event button and
 * exposes them read-only. RequireComponent makes Unity add UITexture, SetBinderTexture,
 * DecisionButton and BoxCollider, and ExecuteInEditMode also runs the component in the editor.
 */
using UnityEngine;

using Academy.Common;
using Academy.UI;

namespace Academy.SpecialEvent
{
	[RequireComponent( typeof(UITexture), typeof(SetBinderTexture))]
	[RequireComponent( typeof(DecisionButton), typeof(BoxCollider))]
	[ExecuteInEditMode]
	public class SpecialEventTexButtonObject : MonoBehaviour 
	{
		//--------------------------------------------------------------------------------
		[SerializeField]	private SetBinderTexture	tex_;

		[SerializeField]	private DecisionButton		button_;

		//--------------------------------------------------------------------------------
		public SetBinderTexture	tex		{ get { return tex_; } }
		public DecisionButton	button	{ get { return button_; } }
	}
}	// Academy.SpecialEvent
