namespace IonBall
{
    /// <summary>
    /// The title screen's menu items are enumerated here so we can easily refer to them.
    /// </summary>
    public enum TitleMenu
    {
        /// <summary>
        /// Members number from 0 in declaration order, so reordering them renumbers every later
        /// item.
        /// </summary>
        NewGame,
        ContinueGame,
        Difficulty,
        ControlMethod,
        PlatformPosition,
        AutoAssist,
        AmbienceVolume,
        EffectsVolume,
        CreditSequence,
        Quit
    }
}
