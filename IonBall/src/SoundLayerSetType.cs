namespace IonBall
{
    /// <summary>
    /// This defines the ambient layer sets we want to play.
    /// </summary>
    public enum SoundLayerSetType
    {
        /// <summary>
        /// Values run from 0 to 3 in declaration order, so appending keeps existing values stable.
        /// </summary>
        LevelAmbient = 0,
        BossAmbient,
        Titles,
        EndSequence,
    }
}
