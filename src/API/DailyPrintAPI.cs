/*
 * Loads the day's prints from /story/todayPrint. When the reply carries a reward, it copies
 * positive amethyst and gold totals into the user's header data before refreshing the header.
 * Errors are swallowed, because OnError does not call the base handler.
 */
using UnityEngine;
using Academy;


namespace API
{
	public class DailyPrintAPI : APIBase<BaseAPIRequest, DailyPrintDataList>
	{
	    public const string RequestPoint = "/story/todayPrint";
	    
	    public DailyPrintAPI( MonoBehaviour in_mono ) : base( in_mono )
	    {
	        this.SetAPIPath( RequestPoint );
	        // エラー時のデリゲート
	        this.error = OnError;
	        // 完了時のデリゲート
	        this.complete = OnComplete;
	    }

	    protected override byte[] GetRequestData()
	    {
			AES();
	        return this.form.data;
	    }

	    protected override void OnComplete( byte[] in_response )
	    {
	        base.OnComplete( in_response );
	        
			if (data.reward != null) 
			{
				// A total of 0 or below keeps the stored value. For example, totalGold 0 leaves
				// the current money unchanged.
				if (data.reward.totalAmethyst > 0)
					GameSystem.user.header_data.user_item_.amethyst = data.reward.totalAmethyst;

				if (data.reward.totalGold > 0)
					GameSystem.user.header_data.user_item_.money = data.reward.totalGold;

				// 支払い直後のHEADERの情報は古いのでデータを設定し直す
				GameSystem.header.SetData( false );
			}
	    }
	    
	    protected override void OnError( ErrorData in_error_data )
		{
			// エラー時に何も処理を行わない
	    }
	}
}
