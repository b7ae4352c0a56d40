/*
 * Moves an object's x coordinate for the current aspect ratio, using a scale factor or an offset
 * from GameSystem. Init stores the position at Start as base_pos_ (the world position for the
 * world type, the local one otherwise). Adjust always derives its result from that base, so
 * repeated calls do not compound.
 */
using UnityEngine;

namespace Academy
{
namespace Common
{
// 16:9 の比で調整する
public class AdjustPositionByAspectRatio : AdjustByAspectRatioBase
{
	[SerializeField]
	AdjustType type_;

	Vector3 base_pos_;

	// virtual start
	public override void Init()
	{
		base.Init();
		SetupBasePosition();
	}
	// main
	public override void Adjust()
	{
		if(trans_ != null)
		{
			Vector3 out_pos = GetAdjustPosition(base_pos_);
			if(type_ == AdjustType.kAdjustTypeWorldRatio)
			{
				trans_.position = out_pos;
			}
			else
			{
				trans_.localPosition = out_pos;
			}
		}
	}

	// 初期化
	public void SetupBasePosition()
	{
		// 現在位置を基準位置にする
		if(trans_ != null)
		{
			base_pos_ = type_ == AdjustType.kAdjustTypeWorldRatio ? trans_.position : trans_.localPosition;
		}
	}
	// 調整pos 取得
	public Vector3 GetAdjustPosition()
	{
		if(trans_!= null)
		{
			// Unlike Adjust, this works from the current position rather than base_pos_, so
			// calling it after an adjustment applies the change a second time.
			return GetAdjustPosition(type_ == AdjustType.kAdjustTypeWorldRatio ? trans_.position : trans_.localPosition);
		}
		return Vector3.zero;
	}

	// 調整 pos 取得
	#region static
	public enum AdjustType
	{
		kAdjustTypeLocalRatio,	// 比率で通常の localPosition を変更
		kAdjustTypeWorldRatio,	// 比率で通常の position を変更
		kAdjustTypeLocalDiff,	// 差分 localPosition.x, localPosition.x >= 0.0f で -200 など
	}
	static public Vector3 GetAdjustPosition(AdjustType type, Vector3 base_pos)
	{
		float u_ratio = GameSystem.GetGameObjectPosXRatio();
		int u_diff = GameSystem.GetGameObjectPosXDifference();
		Vector3 out_pos = base_pos;
		switch(type)
		{
		case AdjustType.kAdjustTypeLocalRatio:	// 横だけ変更
			out_pos.x = out_pos.x * u_ratio;
			break;
		case AdjustType.kAdjustTypeWorldRatio:	// 横だけ変更
			out_pos.x = out_pos.x * u_ratio;
			break;
		case AdjustType.kAdjustTypeLocalDiff:
			{
				// Pushes x further from zero by u_diff: with x = -300 and u_diff = 40 the result
				// is -340, and since Mathf.Sign(0) is 1, an x of 0 moves by +u_diff.
				out_pos.x = out_pos.x + u_diff * Mathf.Sign(out_pos.x);
			}
			break;
		}
		return out_pos;
	}

	public Vector3 GetAdjustPosition(Vector3 base_pos)
	{
		return GetAdjustPosition(type_, base_pos);
	}
	#endregion
}
} // namespace Common
} // namespace Academy
