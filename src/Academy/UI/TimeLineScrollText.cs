/*
 * A serializable message and its priority for TimeLineScroll, which sorts higher priority_ values
 * first; entries made without a priority get 5.
 */
using UnityEngine;
using System;


namespace Academy.UI
{
    [Serializable]
    public class TimeLineScrollText
    {
        public const int kDefaultPriority = 5;

        //  表示文字
        public string  message_    = null;
        //  優先度(大きい程優先)
        public int     priority_   = kDefaultPriority;

        public TimeLineScrollText( string message , int priority=kDefaultPriority )
        {
            message_    = message;
            priority_   = priority;
        }
    }
}
