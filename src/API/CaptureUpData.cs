/*
 * Reply type that BattleCaptureUpAPI parses for battle/captureUp, with the updated user
 * information.
 */
using Academy;
using Academy.GameData;
using Academy.ArcanaBattle;


namespace API
{
	public class CaptureUpData : BaseAPIResponse
	{
        public int  captureRate;    // 捕獲率
        public int  amethyst;       // アメジストの数
        public int  freeAmethyst;   // フリーアメジストの数
        public UserInformation user_info;
    }
}
