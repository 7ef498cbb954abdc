namespace Enums
{
    /// <summary>
    /// The states of LocationUiSystem. None is the default, the state until Start first sets
    /// Playing; it is never added to the state machine.
    /// </summary>
    public enum LocationUiStates
    {
        None,
        Playing,
        Moving,
        Popup,
        Tab,
        Achievements,
        Leaderboard,
        Avatars,
        Quests,
        Workers,
        Specials,
        X2AdPopup,
        X2AdSuccess
    }
}
