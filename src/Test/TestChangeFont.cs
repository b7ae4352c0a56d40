/*
 * Instantiates a font prefab at start and swaps its font with the label's bitmap font on each
 * click, toggling between the two.
 */
using UnityEngine;

namespace Test
{
	public class TestChangeFont : MonoBehaviour
	{
		[SerializeField] UILabel label_;
		[SerializeField] GameObject fontPrefab;

		UIFont font_;

		void OnClick()
		{
			var temp = font_;
			font_ = label_.bitmapFont;
			label_.bitmapFont = temp;
		}

		// Use this for initialization
		void Start()
		{
			var obj = GameObject.Instantiate( fontPrefab );
			font_  = obj.GetComponent<UIFont>();
		}
	}
}
