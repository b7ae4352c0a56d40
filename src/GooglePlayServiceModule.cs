#if UNITY_EDITOR
#elif UNITY_ANDROID
using GooglePlayGames;
#elif UNITY_IOS
#endif

using UnityEngine;

public class GooglePlayServiceModule
{
    public enum AchievementStatus
    {
        Close,
        Open,
        Hide,
    }

    private static bool alreay_login;
    
    public bool IsAuthenticated
    {
        get { return Social.localUser.authenticated; }
    }

    public void Activate()
    {
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    public void SingIn(System.Action<bool> in_result)
    {
		Debug.Log("@@@@@@@@@@@@@@@@@@@\n@@@@@@@@@@@@@@@@@@@\n@@@@@@@@@@@@@@@@@@@\n@@@@@@@@@@@@@@@@@@@\n@@@@@@@@@@@@@@@@@@@\n");
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = false;
		if (!alreay_login)
		{
			Social.localUser.Authenticate ((bool success) => {
				
				Debug.Log("login: " + success);
				if (success) {
					alreay_login = true;
					Debug.Log("Authentication successful");
					Debug.Log(Social.localUser.userName);
					Debug.Log(Social.localUser.id);
					((GooglePlayGames.PlayGamesLocalUser)Social.localUser).GetStats ((GooglePlayGames.BasicApi.CommonStatusCodes rc, GooglePlayGames.BasicApi.PlayerStats stats) => {
						if (rc <= 0)
						if (stats.HasDaysSinceLastPlayed())
						{
							Debug.Log ("It has been " + stats.DaysSinceLastPlayed + " days");
						}
					});
				} else {
					Debug.Log("Authentication failed");
				}
				in_result(success);
			});
		}
		else
		{
			in_result(true);
		}
    }

    public static void Achievement(string achievementID, AchievementStatus status, System.Action<bool> callback)
    {
        double progress = 0;
        switch (status)
        {
            case AchievementStatus.Close: progress = 0; break;
            case AchievementStatus.Open: progress = 100; break;
            case AchievementStatus.Hide: progress = -1; break;
        }
        GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(achievementID, progress, callback);
    }

    public void ShowAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }

    public void SignOut()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
        alreay_login = false;
    }
}
