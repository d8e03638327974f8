using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IonBall.Engine
{
    #region Enums

    // ball speeds
    public enum BallSpeed
    {
        Slow,
        Normal,
        Fast
    }

    // which side of the bat the ball is stuck to, if its stuck
    public enum BallState
    {
        Normal,
        Stuck,
        Exploder
    }

    // for the auto assist option
    public enum AutoAssistLevel
    {
        low,
        high,
        none
    }

    // orderings of the bricks when they are hit - to find out which brick
    // to morph into
    public enum BrickOrder
    {
        /// <summary>
        /// Eternal is -1 so that parsing BrickEternal as a hit count sets 0 hits, which Hit treats
        /// as unbreakable.
        /// </summary>
        BrickEternal = -1,
        BrickShield,
        /// <summary>
        /// Each value after BrickShield is the number of hits that colour needs, so the order sets
        /// which colour a brick shows as it weakens.
        /// </summary>
        BrickGreen,
        BrickAqua,
        BrickBlue,
        BrickYellow,
        BrickOrange,
        BrickRed,
        BrickPurple,
        BrickViolet,
        BrickBlack
    }

    public enum BrickType
    {
        Standard,
        Shield,
        Eternal,
        Destructable,
        Key,
        Warp,
        DeathBlossom
    }

    #endregion
}
