using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;

namespace IonBall
{
    /// <summary>
    /// Runs the HUD's animations: each sequence is a list of steps (SequencerInfo) read from
    /// Data\Sequencer_Info.xml, played in order on the draw infos of a CompositeTextureRenderer.
    /// One instance runs one sequence at a time, and tells the SceneManager when it ends.
    /// </summary>
    public class Sequencer
    {
        // Shared by every instance; filled by Initialise and emptied by ClearSequences.
        private static Dictionary<SequenceKey, List<SequencerInfo>> m_Sequences = new Dictionary<SequenceKey, List<SequencerInfo>>();

        private SceneManager m_Manager;
        private CompositeTextureRenderer m_Renderer;

        private CompositeType m_Composite;
        private SequenceKey m_SequenceKey;
        private List<SequencerInfo> m_Steps;
        private int m_StepIndex;
        private double m_StepTimer;
        private bool m_StepStarted;
        private Vector2 m_StepStartPosition;
        // -1 keeps each step's own draw info index.
        private int m_DrawInfoIndex;
        private bool m_Executing;
        private Vector2 m_LinkedPosition = new Vector2(-1, -1);
        private double m_OverrideStepTime;

        public Sequencer(SceneManager manager, CompositeTextureRenderer renderer)
        {
            m_Manager = manager;
            m_Renderer = renderer;
        }

        /// <summary>
        /// True from ExecuteSequence until the last step of the sequence has finished.
        /// </summary>
        public bool Executing
        {
            get { return m_Executing; }
        }

        /// <summary>
        /// The position that linked move steps go to; a coordinate of -1 is left as it is.
        /// </summary>
        public Vector2 LinkedPosition
        {
            set { m_LinkedPosition = value; }
        }

        /// <summary>
        /// Added to the time of every step that this instance runs from now on.
        /// </summary>
        public double OverrideStepTime
        {
            set { m_OverrideStepTime = value; }
        }

        /// <summary>
        /// Reads the sequences: &lt;sequence key="SequenceKey"&gt; elements holding &lt;cmd type="Move|Scale|PlaySound"
        /// partkey [drawinfo] [time] [sound] [link="1"] [offset="x,y"] [startscale="x,y"] [targetscale="x,y"]
        /// [startalpha] [targetalpha]/&gt; steps.
        /// </summary>
        public static void Initialise(string file)
        {
            using XmlReader reader = XmlReader.Create(TitleContainer.OpenStream(file), new XmlReaderSettings { CloseInput = true });
            List<SequencerInfo> steps = null;

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (reader.Name.ToLower() == "sequence")
                {
                    steps = new List<SequencerInfo>();
                    m_Sequences[(SequenceKey)Enum.Parse(typeof(SequenceKey), reader.GetAttribute("key"))] = steps;
                }
                else if (reader.Name.ToLower() == "cmd")
                {
                    SequenceCommandType type = (SequenceCommandType)Enum.Parse(typeof(SequenceCommandType), reader.GetAttribute("type"));
                    string partKey = reader.GetAttribute("partkey");
                    double time = ReadFloat(reader, "time", 0);
                    int drawInfoIndex = Int32.Parse(reader.GetAttribute("drawinfo") ?? "0");
                    string sound = reader.GetAttribute("sound");
                    bool link = reader.GetAttribute("link") == "1";

                    if (type == SequenceCommandType.Scale)
                    {
                        steps.Add(new SequencerInfo(type, partKey, ReadVector(reader, "startscale", Vector2.One), ReadVector(reader, "targetscale", Vector2.One),
                            (float)ReadFloat(reader, "startalpha", 1), (float)ReadFloat(reader, "targetalpha", 1), time, drawInfoIndex, sound, link));
                    }
                    else
                    {
                        steps.Add(new SequencerInfo(type, partKey, ReadVector(reader, "offset", Vector2.Zero), time, drawInfoIndex, sound, link));
                    }
                }
            }
            reader.Close();
        }

        private static double ReadFloat(XmlReader reader, string attribute, double defaultValue)
        {
            string value = reader.GetAttribute(attribute);
            return value == null ? defaultValue : Double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static Vector2 ReadVector(XmlReader reader, string attribute, Vector2 defaultValue)
        {
            string value = reader.GetAttribute(attribute);
            if (value == null)
                return defaultValue;

            string[] parts = value.Split(',');
            return new Vector2(Single.Parse(parts[0], CultureInfo.InvariantCulture), Single.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Pairs with Initialise.
        /// </summary>
        public static void ClearSequences()
        {
            m_Sequences.Clear();
        }

        /// <summary>
        /// Starts a sequence, unless this instance is already running one.
        /// </summary>
        public void ExecuteSequence(CompositeType composite, SequenceKey sequenceKey)
        {
            ExecuteSequence(composite, sequenceKey, false);
        }

        /// <summary>
        /// Starts a sequence; with restart, a running one is dropped and raises no SequenceFinished.
        /// </summary>
        public void ExecuteSequence(CompositeType composite, SequenceKey sequenceKey, bool restart)
        {
            Start(composite, sequenceKey, -1, restart);
        }

        /// <summary>
        /// Starts a sequence with every step on the given draw info, unless one is running.
        /// </summary>
        public void ExecuteSequence(CompositeType composite, SequenceKey sequenceKey, int drawInfoIndex)
        {
            Start(composite, sequenceKey, drawInfoIndex, false);
        }

        private void Start(CompositeType composite, SequenceKey sequenceKey, int drawInfoIndex, bool restart)
        {
            if (m_Executing && !restart)
                return;

            m_Composite = composite;
            m_SequenceKey = sequenceKey;
            m_Steps = m_Sequences[sequenceKey];
            m_DrawInfoIndex = drawInfoIndex;
            m_StepIndex = 0;
            m_StepTimer = 0;
            m_StepStarted = false;
            m_Executing = true;
        }

        /// <summary>
        /// Advances the current step, and raises SequenceFinished after the last one.
        /// </summary>
        public void Update(double elapsed)
        {
            if (!m_Executing)
                return;

            m_StepTimer += elapsed;
            while (m_StepIndex < m_Steps.Count)
            {
                SequencerInfo step = m_Steps[m_StepIndex];
                step.Time = m_OverrideStepTime;
                if (m_DrawInfoIndex >= 0)
                    step.DrawInfoIndex = m_DrawInfoIndex;

                if (!m_StepStarted)
                {
                    m_StepStarted = true;
                    if (!String.IsNullOrEmpty(step.Sound))
                        AudioManager.PlaySound(step.Sound);
                    if (step.CommandType == SequenceCommandType.Move)
                        m_StepStartPosition = m_Renderer.GetDrawInfo(m_Composite, step.PartKey, step.DrawInfoIndex).Position;
                }

                float amount = step.Time <= 0 ? 1 : (float)Math.Min(1, m_StepTimer / step.Time);
                Apply(step, amount);

                if (amount < 1)
                    return;

                m_StepTimer = Math.Max(0, m_StepTimer - Math.Max(0, step.Time));
                m_StepIndex++;
                m_StepStarted = false;
            }

            m_Executing = false;
            m_Manager.OnSequenceFinished(new SceneManager.SequenceFinishedEventArgs(m_SequenceKey));
        }

        private void Apply(SequencerInfo step, float amount)
        {
            if (step.CommandType == SequenceCommandType.Move)
            {
                CompositeDrawInfo drawInfo = m_Renderer.GetDrawInfo(m_Composite, step.PartKey, step.DrawInfoIndex);
                Vector2 target = drawInfo.OriginalPosition;
                bool linkX = step.LinkPosition && m_LinkedPosition.X != -1;
                bool linkY = step.LinkPosition && m_LinkedPosition.Y != -1;
                if (linkX)
                    target.X = m_LinkedPosition.X;
                if (linkY)
                    target.Y = m_LinkedPosition.Y;

                Vector2 position = Vector2.Lerp(m_StepStartPosition, target + step.TargetOffset, amount);
                m_Renderer.SetPosition(m_Composite, step.PartKey, step.DrawInfoIndex, position, linkX && !linkY, linkY && !linkX);
            }
            else if (step.CommandType == SequenceCommandType.Scale)
            {
                CompositeDrawInfo drawInfo = m_Renderer.GetDrawInfo(m_Composite, step.PartKey, step.DrawInfoIndex);
                Vector2 scale = Vector2.Lerp(step.StartScale, step.TargetScale, amount) * drawInfo.OriginalScale;
                m_Renderer.SetScaleAndAlpha(m_Composite, step.PartKey, step.DrawInfoIndex, scale, MathHelper.Lerp(step.StartAlpha, step.TargetAlpha, amount));
            }
        }
    }
}
