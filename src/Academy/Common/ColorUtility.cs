using UnityEngine;

namespace Academy.Common
{
	/// <summary>
	/// 色の変換
	/// </summary>
	public static class ColorUtility
	{
		/// <summary>
		/// "rrggbb" の16進数を色にする (不透明)
		/// </summary>
		public static Color ToRGB(string hex)
		{
			int value = System.Convert.ToInt32(hex, 16);
			return new Color(((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f, 1f);
		}
	}
}
