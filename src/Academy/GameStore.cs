using UnityEngine;

namespace Academy
{
	/// <summary>
	/// ゲームストア
	/// </summary>
	public static class GameStore
	{
		/// <summary>
		/// URL文字取得
		/// </summary>
		private static string GetURLFomat()
		{
			return "market://details?id={0}";
		}

		/// <summary>
		/// ストア立ち上げ
		/// </summary>
		public static void Open()
		{
			Application.OpenURL(string.Format(GetURLFomat(), Academy.GameConfig.StoreCode));
		}
		
	}
}
