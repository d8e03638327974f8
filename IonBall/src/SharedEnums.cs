/*
 * Enumerations shared by scenes and game code: axes for layer scrolling, scene transition styles
 * and states, keys into the manager's font table, particle effects, sequence commands and keys,
 * control methods and game modes.
 */
#region Using Directives
#endregion

namespace IonBall
{
    /// <summary>
    /// Direction an axis can go in
    /// </summary>
    public enum Axis
    {
        XAxis,
        /// <summary>
        /// EndSequenceScene passes YAxis to ScrollLayer for its vertical landscape scroll.
        /// </summary>
        YAxis
    }

    /// <summary>
    /// Which type of composite should go into a sprite (i.e generates no global/shared groups) 
    /// </summary>
    public enum CompositeType
    {
        HUD,
        GameOver
    }

    public enum ControlMethod
    {
        slide,
        tilt,
        touch
    }

    public enum FadeDirection
    {
        In,
        Out
    }

    public enum GameMode
    {
        StartGame,
        StartingSequence,
        Playing,
        NewPlatform,
        LevelComplete,
        LevelEndSequence,
        GameOver,
        Transitioning
    }

    public enum ParticleEffect
    {
        HazardExplosion,
        BulbSparksBlue,
        BulbSparksOrange,
        LostBall,
        BossExplosion,
        PlatformShield,
        BallSmashed,
        Freeze,
        IonBall,
        SecondChance,
        TitleMenuButton,
        TitleBallSparks,
        ExtraLife,
        BossHit
    }

    public enum SceneFont
    {
        MenuItem_HeaderFont,
        MenuFont_Main,
        Game_HudDigits,
        Game_HudDigitsLarge,
        Game_HudTVDigits,
        Scene_HeaderFont,
        ShopTitle,
        ShopDescription,
        ShopUpgrade,
        ShopDigits,
        ShopDigitsRed,
        /// <summary>
        /// Indexes the font used for every credit line in EndSequenceScene.
        /// </summary>
        EndSequence,
    }

    public enum SceneState
    {
        /// <summary>
        /// TelvaRiaScene holds its animation until Active, and EndSequenceScene hides its sun
        /// during TransitionOff.
        /// </summary>
        TransitionOn,
        Active,
        TransitionOff
    }

    public enum SceneTransitionStyle
    {
        None,
        /// <summary>
        /// Used by both the end sequence and the logo intro scenes.
        /// </summary>
        ItemFade,
        SlideTopToBottom,
        SlideRightToLeft,
        SlideLeftToRight,
        SlideBottomToTop
    }

    public enum SequenceCommandType
    {
        Move,
        Scale,
        PlaySound,
    }

    public enum SequenceKey
    {
        NewPlatform,
        LightOrangeBulb,
        LightBlueBulb,
        LightOrangeBulbSmall,
        LightBlueBulbSmall,
        ExtinguishOrangeBulb,
        ExtinguishBlueBulb,
        LightLeftWall,
        DimLeftWall,
        LightRightWall,
        DimRightWall,
        LightEnergyBarrier,
        DimEnergyBarrier,
        ScaleInEnergyBar,
        ScaleOutEnergyBar,
        GameOver,
        SwapLevelBossInfo,
        SwapBossLevelInfo,
    }

    
}
