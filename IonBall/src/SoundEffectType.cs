/*
 * Lists the one-off sound effects the game can play, kept apart from music, as an enum numbered
 * upward from zero.
 */
namespace IonBall
{
    /// <summary>
    /// These are all the special in-game sound effects, but not the music.
    /// </summary>
    public enum SoundEffectType
    {
        /// <summary>
        /// None is zero, so a default value of this type means no sound; the rest follow in order
        /// from HitBrick as 1, so inserting or reordering members shifts their numbers.
        /// </summary>
        None = 0,
        HitBrick,
        HitPlatform,
        HitWall,
        SmashBrick,
        PlatformDoor_Down,
        PlatformEjected,
        PlatformDoor_Up,
        LostBall,
        XPBonusUp,
        ExtinguishBulb,
        HitEnergyBarrier,
        MutatorOn,
        MutatorOff,
        HitHazard,
        BossMoveStart,
        BossMoveEnd,
        BossLaserFire,
        BossCannonRotate,
        BossHit,
        BossExplosion,
        PlatformShieldHit,
        MetallicHit,
        GameOver,
        BigExplosion,
        SwitchClick,
        Buzz,
        SecondChance,
        Clang,
        ExtraLife,
        Upgrade
    }
}
