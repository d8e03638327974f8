#region Usings
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IonBall;
#endregion 

namespace IonBall
{
    /// <summary>
    /// User-drawn sprite with multiple cog attachments
    /// </summary>
    public class CogsSprite : SceneItem
    {
        #region Fields

        #region Private
        /// <summary>
        /// Sprites for the cogs
        /// </summary>
        private Sprite[] m_Cogs = new Sprite[4];

        /// <summary>
        /// Centre position for the cogs
        /// </summary>
        private Vector2 m_CentrePos;

        /// <summary>
        /// SpriteText object for the string font
        /// </summary>
        private SpriteText m_SpriteText;

        /// <summary>
        /// Rotation speed modifier
        /// </summary>
        private float m_SpeedModifier = 1f;

        /// <summary>
        /// Font the text should be rendered in
        /// </summary>
        private SpriteFont m_Font;

        /// <summary>
        /// The text to draw in the cogs
        /// </summary>
        private string m_Text;

        /// <summary>
        /// The spacing between the letters in the text
        /// </summary>
        private int m_Spacing;

        /// <summary>
        /// The scaling amount for the text
        /// </summary>
        private Vector2 m_TextScale;

        /// <summary>
        /// The position for the text to be rendered, relative to the cogs
        /// </summary>
        private Vector2 m_TextPosition;
        #endregion

        #endregion
        #region Properties

        /// <summary>
        /// This is read only in Initialise, so changing it afterwards has no effect on cogs that
        /// have already been created.
        /// </summary>
        public float SpeedModifier
        {
            get { return m_SpeedModifier; }
            set { m_SpeedModifier = value; }
        }
        #endregion 
        #region Constructor
        /// <summary>
        /// Overloads default to no letter spacing and a text scale of one.
        /// </summary>
        public CogsSprite(Scene parent, Vector2 centrePosition, SpriteFont font, string text, Vector2 textPosition) :
            this(parent, centrePosition, font, text, textPosition, 0)
        {
        }

        public CogsSprite(Scene parent, Vector2 centrePosition, SpriteFont font, string text, 
            Vector2 textPosition, int spacing) :
            this(parent, centrePosition, font, text, textPosition, spacing, Vector2.One)
        {
        }

        public CogsSprite(Scene parent, Vector2 centrePosition, SpriteFont font, string text,
            Vector2 textPosition, int spacing, Vector2 textScale) :
            base(parent)
        {
            m_CentrePos = centrePosition;
            m_Font = font;
            m_Text = text;
            m_Spacing = spacing;
            m_TextPosition = textPosition;
            m_TextScale = textScale;
        }
        #endregion 

        /// <summary>
        /// Ininitalises the sprites for the cogs at the centre position
        /// </summary>
        public override void Initialise()
        {
            //Small cog to the top right
            m_Cogs[0] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearSmall"),
                new Vector2(0.5f, 0.5f));
            // Each cog's time value is divided by SpeedModifier, so a larger modifier gives a
            // smaller value; for example, 2 turns 4.0 into 2.0.
            m_Cogs[0].SetAutoRotation(4.0 / m_SpeedModifier, -1);
            m_Cogs[0].Position = m_CentrePos + new Vector2(40f, -35f);

            //Big cog
            m_Cogs[1] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearBig"),
                new Vector2(0.5f, 0.5f));
            m_Cogs[1].Position = m_CentrePos;
            m_Cogs[1].SetAutoRotation(1.0 / m_SpeedModifier, 1);

            //Mid cog
            m_Cogs[2] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearMiddleB"),
                new Vector2(0.5f, 0.5f));
            m_Cogs[2].Position = m_CentrePos + new Vector2(-65, 15);
            m_Cogs[2].SetAutoRotation(3.0 / m_SpeedModifier, 1);

            //Mid cog
            m_Cogs[3] = new Sprite(ParentScene, ParentScene.Content.Load<Texture2D>("GearMiddleA"),
                new Vector2(0.5f, 0.5f));
            m_Cogs[3].Position = m_CentrePos + new Vector2(45, 45);
            m_Cogs[3].SetAutoRotation(2.0 / m_SpeedModifier, -1);

            // The text is created last and drawn after the cogs, so it appears on top of them.
            m_SpriteText = new SpriteText(ParentScene, m_Font, m_Text, true, m_TextPosition, m_Spacing, m_TextScale);
        }

        /// <summary>
        /// Updates the sprites for the cogs
        /// </summary>
        /// <param name="elapsed">The time between the last update and this one, in seconds</param>
        public override void Update(double elapsed)
        {
            // Update and Draw assume Initialise has already run, because until then the cog slots
            // and the text are null.
            for (int i = 0; i < m_Cogs.Length; i++)
                m_Cogs[i].Update(elapsed);
        }

        /// <summary>
        /// Draws the sprites on the cogs
        /// </summary>
        /// <param name="elapsed">The time between the last update and this one, in seconds</param>
        /// <param name="batch">The SpriteBatch object to use for drawing</param>
        public override void Draw(double elapsed, SpriteBatch batch)
        {
            for (int i = 0; i < m_Cogs.Length; i++)
                m_Cogs[i].Draw(elapsed, batch);
            m_SpriteText.Draw(elapsed, batch);
        }
    }
}
