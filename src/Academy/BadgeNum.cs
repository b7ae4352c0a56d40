/*
 * Displays a badge count clamped to 0..max, 99 by default: 150 shows "99" and -3 shows "0".
 * Changing max affects only later BadgeNumSet calls.
 */
using UnityEngine;

namespace Academy
{
namespace Common
{
public class BadgeNum : MonoBehaviour {

	[SerializeField]
	protected UILabel				badge_num_label_;

	int max = 99;

	// バッジ Active設定
	public virtual void BadgeActiveSet( bool active )
	{
		this.gameObject.SetActive( active );
	}

	// バッジ数変更
	public virtual void BadgeNumSet( int num )
	{
		num	= Mathf.Clamp( num, 0, max );
		badge_num_label_.text = num.ToString();
	}

	// バッジ最大変更
	public virtual void BadgeMaxSet( int in_max )
	{
		max = in_max;
	}

}

} // namespace Common
} // namespace Academy
