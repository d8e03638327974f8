namespace IonBall.Engine
{
    /// <summary>
    /// Struct to hold information for the sequence objects in the game
    /// </summary>
    internal struct SequenceListInfo
    {
        #region fields
        // the sequence object to load and use
        private string m_Key;
        // whether to run the sequence only once and deactivate it (for such as a tutorial sequence that is effectively done after one run)
        private bool m_RunOnce;
        // whether the sequence is actively running
        private bool m_Active;
        #endregion

        #region constructor
        /// <summary>
        /// Struct fields cannot be given initial values, so Active is set here. A default struct
        /// has Active false and a null key.
        /// </summary>
        internal SequenceListInfo(string key, bool runOnce)
        {
            m_Key = key;
            m_RunOnce = runOnce;
            m_Active = true;
        }
        #endregion

        #region properties
        internal string Key
        {
            get { return m_Key; }
        }
        internal bool RunOnce
        {
            get { return m_RunOnce; }
        }
        internal bool Active
        {
            get { return m_Active; }
            // Because this is a struct, setting Active on a copy taken from a list or property
            // does not change the stored entry.
            set { m_Active = value; }
        }
        #endregion
    }
}
