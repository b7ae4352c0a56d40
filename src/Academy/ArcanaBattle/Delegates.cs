namespace Academy.ArcanaBattle
{
	/// <summary>
	/// 演出オブジェクトが終わりを知らせるデリゲート
	/// </summary>
	public class Delegates
	{
		public delegate void DelegateMethod();
	}
}
