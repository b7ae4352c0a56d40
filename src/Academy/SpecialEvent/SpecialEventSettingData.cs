/*
 * Serializable settings for a special event, covering the title, background, button, tweet button,
 * characters and time-windowed arcana entries. GetArcanaInfo and GetEventArcanaInfo pick the
 * single entry whose window contains a given time, and BeginnerData builds a fixed setup in code.
 * SettingPosition is the base for the tweet button and character data. EventArcanaInfo extends
 * ArcanaInfo with a decoration string and reuses its date parsing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Academy.SpecialEvent
{
    [Serializable]
    public class SpecialEventSettingData
    {
        public int eventNo;
        public string title = string.Empty;
        public SettingPosition titleAdjust = new SettingPosition();
        public string background = string.Empty;
        public TweetButtonData tweetButton = new TweetButtonData();
        public SettingButton buttonInfo = new SettingButton();
        public SettingPosition bannerAdjust = new SettingPosition();
        public bool spPrintFlag;
        public bool sealedStory;
        public bool festivalFlag;
        public SettingCharaData leftChara;
        public SettingCharaData rightChara;
        public SettingCharaData leftCharaBattle;
        public SettingCharaData rightCharaBattle;
        public List<ArcanaInfo> arcanaInfo;
		public List<EventArcanaInfo> eventsArcanaInfo;

        public ArcanaInfo GetArcanaInfo(System.DateTime time)
        {
            if (arcanaInfo == null || arcanaInfo.Count == 0)
            {
                Debug.Log("not arcanaInfo");
                return null;
            }

            // Both bounds are strict, so a time equal to an entry's start or end matches nothing.
            // Example: if only window A contains the time, A is returned; if windows A and B both
            // contain it, the result is null with an error log.
            var findArcanas = arcanaInfo.FindAll(p => p.GetStartDate() < time);
            var findArcana = findArcanas.FindAll(p => time < p.GetEndDate());

            if (findArcana.Count == 0)
            {
                Debug.Log("not found target arcanaInfo");
                return null;
            }

            // Overlapping windows are treated as a setting error, so the caller gets null rather
            // than either entry.
            if (findArcana.Count > 1)
            {
                Debug.LogError("found plural arcanaInfo");
                return null;
            }

            return findArcana[0];
        }

		public EventArcanaInfo GetEventArcanaInfo(System.DateTime time)
		{
			if (eventsArcanaInfo == null || eventsArcanaInfo.Count == 0)
			{
				Debug.Log("not arcanaInfo");
				return null;
			}

			// Applies the same rules as GetArcanaInfo to eventsArcanaInfo.
			var findArcanas = eventsArcanaInfo.FindAll(p => p.GetStartDate() < time);
			var findArcana = findArcanas.FindAll(p => time < p.GetEndDate());

			if (findArcana.Count == 0)
			{
				Debug.Log("not found target arcanaInfo");
				return null;
			}

			if (findArcana.Count > 1)
			{
				Debug.LogError("found plural arcanaInfo");
				return null;
			}

			return findArcana[0];
		}

        public static SpecialEventSettingData BeginnerData()
        {
            // Character textures come from TextureList by tag, with fixed screen offsets for each
            // side.
            var caitlynData = new SettingCharaData(TextureList.GetFileName("TEACHER_CAITLYN"), "BalloonCaitlyn", -165, -300);
            var marseilleData = new SettingCharaData(TextureList.GetFileName("TEACHER_MARSEILLE"), "BalloonMarseille", 244, -222);
            var arcanaInfo = new List<ArcanaInfo>();
            // The arcana list is empty, so GetArcanaInfo on this data returns null.
            // eventsArcanaInfo stays null, so GetEventArcanaInfo returns null too.
            var buttonInfo = new SettingButton(string.Empty, string.Empty, string.Empty, 0, 0);

            var settings = new SpecialEventSettingData();
            settings.eventNo = 1;
            settings.title = TextureList.GetFileName("EVENT_WELCOME_TITLE");
            settings.background = TextureList.GetFileName("EVENT_WELCOME_BG");
            settings.leftChara = caitlynData;
            settings.rightChara = marseilleData;
            settings.arcanaInfo = arcanaInfo;
            settings.buttonInfo = buttonInfo;
            settings.spPrintFlag = true;
            settings.festivalFlag = true;

            return settings;
        }
    }

    [Serializable]
    public class SettingPosition
    {
        public int position_x;
        public int position_y;
    }

    [Serializable]
    public class TweetButtonData : SettingPosition
    {
        public bool visible;
        public bool adjustRatio = true;
        /// <summary>
        /// The field initializers give these values to any instance built with new.
        /// </summary>
        public int panelDepth = 32;
    }

    [Serializable]
    public class SettingCharaData : SettingPosition
    {
        public string bodyFile = string.Empty;
        public string balloonTag = string.Empty;

        public SettingCharaData() { }

        public SettingCharaData(string in_bodyFile, string in_balloonTag, int in_x, int in_y)
        {
            bodyFile = in_bodyFile;
            balloonTag = in_balloonTag;
            position_x = in_x;
            position_y = in_y;
        }
    }

    [Serializable]
    public class ArcanaInfo
    {
        public int arcanaId;
        public string banner = string.Empty;
        public string startDate = string.Empty;
        public string endDate = string.Empty;

        public ArcanaInfo() { }

        public ArcanaInfo(int in_arcanaId, string in_banner, string in_startDate, string in_endDate)
        {
            arcanaId = in_arcanaId;
            banner = in_banner;
            startDate = in_startDate;
            endDate = in_endDate;
        }

        public System.DateTime GetStartDate()
        {
            // Needs the exact "yyyy-MM-dd HH:mm:ss" form. A null provider means the current
            // culture, and any other form throws FormatException, which also escapes the lookup
            // methods above.
            return System.DateTime.ParseExact(startDate, "yyyy-MM-dd HH:mm:ss", null);
        }

        public System.DateTime GetEndDate()
        {
            return System.DateTime.ParseExact(endDate, "yyyy-MM-dd HH:mm:ss", null);
        }
    }

	[Serializable]
	public class EventArcanaInfo : ArcanaInfo
	{
        public string decoration = string.Empty;

        public EventArcanaInfo() { }

		public EventArcanaInfo(int in_arcanaId, string in_banner, string in_decoration,  string in_startDate, string in_endDate) : base(in_arcanaId, in_banner, in_startDate, in_endDate)
		{
            decoration = in_decoration;
		}
	}
}
