namespace Academy.CharacterDetail
{
    /// <summary>
    /// The swipe modes of CharacterDetailController.SwitchSwipeMode.
    /// </summary>
    public static class SwitchSwipeList
    {
        public static class SwipeMode
        {
            public const int PROFILE = 0;
            public const int FRIEND_PROFILE = 1;
            public const int NEUTRAL = 2;
        }
    }
}
