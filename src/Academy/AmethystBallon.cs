/*
 * Shows an amethyst count on a label, using the numeric format string when one is given, and swaps
 * the balloon sprite by name.
 */
using UnityEngine;

namespace Academy {
namespace Common {
public class AmethystBallon : MonoBehaviour {
	[SerializeField]
	UISprite    ballon_sprite_;
	[SerializeField]
	UILabel     amethyst_num_label_;

    public void SetAmethystNum(int in_num, string in_format = null)
    {
        amethyst_num_label_.text = in_format != null ? in_num.ToString(in_format) : in_num.ToString();
    }

    public void SetBallonSprite(string in_sprite_name,string in_atlas_name = null)
    {
        ballon_sprite_.spriteName = in_sprite_name;
    }
}
}
}
