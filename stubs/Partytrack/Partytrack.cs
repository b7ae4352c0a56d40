// Stand-in for the Partytrack ad-measurement SDK: measures and sends nothing.
public static class Partytrack
{
	public static void start(int app_id, string app_key)
	{
	}

	public static void sendPayment(string item_name, int item_num, string currency, double price)
	{
	}
}
