/*
 * Friend data for battle: Bustup plus the friend's id, name, degree text, level and connection
 * value, with Connection naming three relationship kinds.
 */
using Academy.GameData;
using Academy.Common;
using Academy.Arcana;
using Academy.Skill;


namespace Academy.GameData
{
	public class BattleFriendData : Bustup
	{
		public string       friendId;                 // アルカナID
		public string       name;                           // アルカナ名
		public string       degree;                          // 人脈
		public int          level;                          // レベル
		public int          connection;                     // 人脈値

		// 人脈
		public enum Connection
		{
			Rival,
			Friend,
			Lover,
		}
	}

}
