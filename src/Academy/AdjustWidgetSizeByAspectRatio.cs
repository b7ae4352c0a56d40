/*
 * Resizes an NGUI widget in proportion to the game width, on the width, the height or both
 * according to the selected type. Init caches the widget and any BackGyro on the same object, then
 * records the starting size. Adjust rescales from that stored size through GetToSize, restores the
 * unscaled dimension to its base value, and can then widen both sides by the gyro travel.
 */
using UnityEngine;

namespace Academy
{
namespace Common
{
// 16:9 の比で調整する
// sprite は 座標の調整をしない場合は 縦横比を保った分割にする
public class AdjustWidgetSizeByAspectRatio : AdjustByAspectRatioBase
{
	[SerializeField]
	AdjustType type_;
	[SerializeField]
	bool	is_offset_gyro_ = false;

	UIWidget widget_;
	Vector2 base_size_;

	//background にしかついてないと思うけど作ったときちゃんと確認してない
	private BackGyro	back_gyro_;		// base射撃のGyro

	// virtual start
	public override void Init()
	{
		base.Init();
		widget_ = trans_.GetComponent<UIWidget>();
		back_gyro_ = trans_.GetComponent<BackGyro>();
		SetupBasePosition();
	}
	// main
	public override void Adjust()
	{
		if(widget_ != null)
		{
			Vector2 to_size = GetToSize();
			if(type_ == AdjustType.kAdjustTypeWidthAndHeight || type_ == AdjustType.kAdjustTypeWidth)
			{
				if(widget_.width != (int)to_size.x)
				{
					widget_.width = (int)to_size.x;
				}
			}
			else if(type_ == AdjustType.kAdjustTypedHeight)
			{
				if(widget_.width != (int)base_size_.x)
				{
					widget_.width = (int)base_size_.x;
				}
			}
			if(type_ == AdjustType.kAdjustTypeWidthAndHeight || type_ == AdjustType.kAdjustTypedHeight)
			{
				if(widget_.height != (int)to_size.y)				
				{
					widget_.height = (int)to_size.y;
				}
			}
			else if(type_ == AdjustType.kAdjustTypeWidth)
			{
				if(widget_.height != (int)base_size_.y)				
				{
					widget_.height = (int)base_size_.y;
				}
			}
		}
		//BackGroundにGyroによるスケール処理が入っているのでGyro滑動幅を加算する
		if(is_offset_gyro_ && back_gyro_!=null){
			// Adds twice the first gyro entry's width_ to both dimensions, on top of whatever size
			// the widget has at this point.
			int offset = (int)GyroOffset();
			widget_.width += offset;
			widget_.height += offset;
		}
	}

	// 初期化
	public void SetupBasePosition()
	{
		// 現在位置を基準位置にする
		if(widget_ != null)
		{
			base_size_ = new Vector2(widget_.width, widget_.height);
		}
	}
	// width 取得
	public Vector2 GetToSize()
	{
		Vector2 out_size = Vector2.zero;
		Vector2 ratio = Vector2.zero;

		int u_width = GameSystem.GetGameWidth();
		// Both dimensions use this width ratio, so the height follows the game width rather than
		// the game height.
		ratio.x = u_width / 640.0f;

		// 小数点以下がでると誤差が発生するので、
		out_size.x = Mathf.CeilToInt(base_size_.x * ratio.x);
		// Rounds odd results up to even: a base of 96 with game width 660 gives ratio 1.03125, 99
		// after the ceiling, then 100.
		out_size.x = out_size.x + ((out_size.x % 2) != 1 ? 0 : 1);
		out_size.y = Mathf.CeilToInt(base_size_.y * ratio.x);
		out_size.y = out_size.y + ((out_size.y % 2) != 1 ? 0 : 1);
		return out_size;
	}
	//BackGyroコンポーネントが載っていた場合はそのGyro分を返す
	private float GyroOffset(){
		if(back_gyro_!=null){
			return back_gyro_.GetGyroData(0).width_*2;
		}
		return 0.0f;
	}

	private enum AdjustType
	{
		kAdjustTypeWidthAndHeight,	
		kAdjustTypeWidth,	
		kAdjustTypedHeight,
	}
}
} // namespace Common
} // namespace Academy
