using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
   /// <summary>
   /// Holds a custom sized  texture for drawing on screen including animation.
   /// </summary>
   public class Sprite : SceneItem
   {
      #region Fields

      private Texture2D m_Texture;
      private Rectangle m_Source = new Rectangle();
      private int m_CellWidth;
      private int m_CellHeight;
      private int m_Frames;
      private int m_Cols;
      private int m_TargetFPS;
      private double m_AnimTime;
      private int m_AnimFrame;
      private bool m_PingPong;
      private int m_AnimDir;
      private Vector2 m_Scale = Vector2.One;
      private Vector2 m_Origin;
      private bool m_AutoRotate;
      private double m_RotationTime;
      private double m_RotationTimer;
      private int m_RotationDir;
      private float m_Rotation;
      private bool m_MirrorX;
      private bool m_MirrorY;

      #endregion


      #region Creation

      public Sprite(Scene parentScene, Texture2D texture, Vector2 handle)
         : this(parentScene, texture, 0, 0, 0, 0, handle)
      { }

      public Sprite(Scene parentScene, Texture2D texture, int cellWidth, int cellHeight, int frames, int animCols, Vector2 handle)
         : this(parentScene, texture, cellWidth, cellHeight, frames, animCols, handle, false, false)
      { }

      public Sprite(Scene parentScene, Texture2D texture, int cellWidth, int cellHeight, int frames, int animCols, Vector2 handle, bool mirrorX, bool mirrorY)
         : base(parentScene)
      {
         m_Texture = texture;

         // Don't need to do a div by zero check here because of the check below.
         if (cellWidth == 0) m_CellWidth = texture.Width;
         else m_CellWidth = cellWidth;
         // Ditto.
         if (cellHeight == 0) m_CellHeight = texture.Height;
         else m_CellHeight = cellHeight;

         m_Frames = frames;
         m_Cols = animCols;

         // If the sprite isn't animated (cols are zero) then we'll set up the source now.
         if (m_Cols == 0) m_Source = new Rectangle(0, 0, texture.Width, texture.Height);

         // Handle is a fraction of one cell: a handle of (0.5, 0.5) on a 64x32 cell gives an
         // origin of (32, 16), the cell centre.
         m_Origin = new Vector2(m_CellWidth * handle.X, m_CellHeight * handle.Y);

         m_MirrorX = mirrorX;
         m_MirrorY = mirrorY;
      }

      #endregion


      #region Public methods

      public override bool Touched(Vector2 touchPosition)
      {
         // The hit box is one cell placed at position minus origin. Scale, rotation and the parent
         // scene's offset are not taken into account.
         Rectangle sceneItemRect = new Rectangle((int)(position.X - m_Origin.X), (int)(position.Y - m_Origin.Y), m_CellWidth, m_CellHeight);
         // Both edges are inclusive, so a touch exactly on the right or bottom edge counts.
         return touchPosition.X >= sceneItemRect.Left && touchPosition.X <= sceneItemRect.Right
            && touchPosition.Y >= sceneItemRect.Top && touchPosition.Y <= sceneItemRect.Bottom;

      }

      public void SetAnimationProperties(int targetFps, bool pingPong)
      {
         m_TargetFPS = targetFps;
         m_PingPong = pingPong;
         // Animation always restarts playing forwards, even if a ping-pong sprite was mid-reverse.
         m_AnimDir = 1;
      }

      public void SetAutoRotation(double rotationTime, int rotationDir)
      {
         m_AutoRotate = true;
         m_RotationTime = rotationTime;
         m_RotationDir = rotationDir;
         m_RotationTimer = 0;
      }

      #endregion


      #region SceneItem Methods

      /// <summary>
      /// Update logic for this scene item.
      /// </summary>
      /// <param name="elapsed">Elapsed time in seconds since last update.</param>
      public override void Update(double elapsed)
      {
         m_AnimTime += elapsed;

         // If SetAnimationProperties was never called, TargetFPS is 0. Float division then gives
         // infinity, so the loop never runs and the frame stays at 0.
         float animTime = 1/(float)m_TargetFPS;
         // A loop is used, not an if, so a long frame advances several animation frames. For
         // example, 0.1 s at 30 fps advances 3 frames.
         while (m_AnimTime >= animTime)
         {
            m_AnimFrame += m_AnimDir;
            // Final frame check, either reset at the end of animation or reverse direction depending on settings.
            if (m_AnimFrame == m_Frames && m_AnimDir > 0)
            {
               if (m_PingPong)
               {
                  // Going back to the final frame and then reversing means a ping-pong sprite
                  // shows its last frame twice, once in each direction.
                  m_AnimFrame = m_Frames - 1;
                  m_AnimDir = -1;
               }
               else
               {
                  m_AnimFrame = 0;
               }
            }
            // Either at the start of the animation or playing in reverse. Reset or reverse depending on settings.
            else if (m_AnimFrame < 0 && m_AnimDir < 0)
            {
               // Reverse play only ever happens in ping-pong mode, so reaching the start always
               // turns the animation forwards again.
               m_AnimFrame = 0;
               m_AnimDir = 1;
            }

            m_AnimTime -= animTime;
         }
      }

      /// <summary>
      /// Draws the texture to screen.
      /// </summary>
      /// <param name="elapsed">Elapsed time since last update.</param>
      /// <param name="batch">A <see cref="SpriteBatch"/> object for rendering 2D sprites.</param>
      public override void Draw(double elapsed, SpriteBatch batch)
      {
         if (m_AutoRotate)
         {
            m_RotationTimer += elapsed;
            // The ratio is capped at 1, so each turn ends on exactly 360 degrees before the timer
            // restarts. Any extra time beyond the turn is dropped.
            double r = System.Math.Min(1, m_RotationTimer / m_RotationTime);
            m_Rotation = (float)(360 * r * m_RotationDir);
            if (r == 1) m_RotationTimer = 0;
         }

         if (m_Cols > 0)
         {
            // Frames are laid out in rows of Cols cells: with 4 columns, frame 6 is at column 2,
            // row 1.
            m_Source.X = m_CellWidth * (m_AnimFrame % m_Cols);
            m_Source.Y = m_CellHeight * (m_AnimFrame / m_Cols);
            m_Source.Width = m_CellWidth;
            m_Source.Height = m_CellHeight;
         }

         // Add this scenes position to the base position.
         Vector2 newPosition = position + ParentScene.Position;

         // Set up mirroring effects.
         SpriteEffects spriteEffect = SpriteEffects.None;
         if (m_MirrorX) spriteEffect |= SpriteEffects.FlipHorizontally;
         if (m_MirrorY) spriteEffect |= SpriteEffects.FlipVertically;

         // Draw the texture
         Color multiColor = new Color(ComponentColor.X, ComponentColor.Y, ComponentColor.Z, Alpha);
         // Rotation is kept in degrees, and SpriteBatch expects radians, hence the conversion.
         batch.Draw(m_Texture, newPosition, m_Source, multiColor, MathHelper.ToRadians(m_Rotation), m_Origin, m_Scale, spriteEffect, DrawOrder);
      }

      #endregion


      #region Properties

      /// <summary>
      /// Gets the Texture2D property for this sprite.
      /// </summary>
      public Texture2D Texture
      {
         get { return m_Texture; }
      }

      public float Rotation
      {
         get { return m_Rotation; }
         // While auto-rotation is on, this setter is ignored, because Draw overwrites the rotation
         // every frame.
         set { if (!m_AutoRotate) m_Rotation = value; }
      }

      /// <summary>
      /// Scales the texture when it is drawn.
      /// </summary>
      public Vector2 Scale
      {
         get { return m_Scale; }
         set { m_Scale = value; }
      }

      #endregion
   }
}
