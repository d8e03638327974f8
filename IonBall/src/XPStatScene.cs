using IonBall.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace IonBall
{
   /// <summary>
   /// A <see cref="Scene"/> object that displays XP related to a particular game level before it finishes.
   /// </summary>
   public class XPStatScene : Scene
   {
      #region Fields

      private int m_LevelXP;
      private int m_PerfectRoundXP;
      private int m_SkillXP;
      private float m_XPModifier;
      private SpriteText m_TotalXP;
      private double m_TotalXPTimer;
      private SpriteText m_TapContinue;
      private const double TotalTime = 2.5;
      private const float TotalScale = 4;

      #endregion


      #region Initialise

      /// <summary>
      /// Constructs a new <see cref="XPStatScene"/> object.
      /// </summary>
      public XPStatScene(SceneManager manager)
         : base(manager, 2.0, 1.0f, SceneTransitionStyle.SlideBottomToTop)
      {
      }

      /// <summary>
      /// Populates the level, perfect round and skill XP values and the XP modifier.
      /// </summary>
      public void SetValues(int levelXP, int perfectRoundXP, int skillXP, float XPModifier)
      {
         m_LevelXP = levelXP;
         m_PerfectRoundXP = perfectRoundXP;
         m_SkillXP = skillXP;
         m_XPModifier = XPModifier;
      }

      /// <summary>
      /// Loads graphics content for this <see cref="XPStatScene"/>.
      /// </summary>
      public override void Initialise()
      {
         base.Initialise();

         Vector2 headingScale = new Vector2(0.85f, 0.85f);
         SpriteFont headingFont = this.Manager.Fonts[SceneFont.EndSequence];
         float headingHeight = headingFont.MeasureString("A").Y * headingScale.Y;

         // Set the gap between left sided and right sided items.
         int diff = -16;

         // The block is four heading rows tall, one for each of the four stat lines.
         float blockHeight = headingHeight * 4;
         // The text box is four fifths of the play area's width and is centred within it.
         float textBoxWidth = IBGlobal.PlayArea.Width - IBGlobal.PlayArea.Width / 5;
         float headingLeft = IBGlobal.PlayArea.Left + (IBGlobal.PlayArea.Width - textBoxWidth) / 2;
         // Values are right-aligned to the width of a three-digit "000" string measured at the
         // font's full size, not the 0.85 heading scale.
         float headingRight = headingLeft + textBoxWidth - headingFont.MeasureString("000").X;
         float vPos;

         // Create all levelXP items.
         vPos = ((float)Global.Resolution.Y - blockHeight) / 2;
         SpriteText lblLevelXP = new SpriteText(this, headingFont, "Level Experience:", false, new Vector2(headingLeft, vPos), diff, headingScale);
         this.AddSceneItem(lblLevelXP, 0.2f);
         SpriteText levelXPValue = new SpriteText(this, headingFont, m_LevelXP.ToString("000"), false, new Vector2(headingRight, vPos), diff, headingScale);
         this.AddSceneItem(levelXPValue, 0.2f);
         vPos += headingHeight;

         SpriteText lblPerfectRoundXP = new SpriteText(this, headingFont, "Perfect Round Bonus:", false, new Vector2(headingLeft, vPos), diff, headingScale);
         this.AddSceneItem(lblPerfectRoundXP, 0.2f);
         levelXPValue = new SpriteText(this, headingFont, m_PerfectRoundXP.ToString("000"), false, new Vector2(headingRight, vPos), diff, headingScale);
         this.AddSceneItem(levelXPValue, 0.2f);
         vPos += headingHeight;

         SpriteText lblSkillXP = new SpriteText(this, headingFont, "Skill Bonus:", false, new Vector2(headingLeft, vPos), diff, headingScale);
         this.AddSceneItem(lblSkillXP, 0.2f);
         levelXPValue = new SpriteText(this, headingFont, m_SkillXP.ToString("000"), false, new Vector2(headingRight, vPos), diff, headingScale);
         this.AddSceneItem(levelXPValue, 0.2f);
         vPos += headingHeight;

         SpriteText lblXPModifier = new SpriteText(this, headingFont, "XP Modifier:", false, new Vector2(headingLeft, vPos), diff, headingScale);
         this.AddSceneItem(lblXPModifier, 0.2f);
         // The modifier is shown as a percentage above 1: a modifier of 1.25 shows "25%", and 0.9
         // shows "-10%".
         levelXPValue = new SpriteText(this, headingFont, ((m_XPModifier - 1) * 100).ToString("0") + "%", false, new Vector2(headingRight, vPos), diff, headingScale);
         this.AddSceneItem(levelXPValue, 0.2f);
         // The extra 2.2 rows leave space for the total line, which starts at four times scale.
         vPos += headingHeight * 2.2f;

         // Convert.ToInt32 rounds to the nearest integer, with halves going to even, instead of
         // truncating. For example, 123 × 1.5 = 184.5, which rounds to 184.
         int totalXPValue = System.Convert.ToInt32((m_LevelXP + m_PerfectRoundXP + m_SkillXP) * m_XPModifier);
         // Create the total XP
         m_TotalXP = new SpriteText(this, headingFont, string.Format("Total Experience Gained: {0}", totalXPValue), true, new Vector2(IBGlobal.PlayArea.Left + IBGlobal.PlayArea.Width / 2, vPos), diff, new Vector2(TotalScale, TotalScale));
         this.AddSceneItem(m_TotalXP, 0.3f);
         // The total starts invisible; Update fades it in and shrinks it from four times scale
         // over TotalTime.
         m_TotalXP.Alpha = 0;

         // Create the tap to continue prompt.
         m_TapContinue = new SpriteText(this, this.Manager.Fonts[SceneFont.MenuFont_Main], "Tap screen to continue", true, new Vector2(IBGlobal.PlayArea.Left + IBGlobal.PlayArea.Width / 2, Global.Resolution.Y - 50), 0, new Vector2(0.9f, 0.9f));
         m_TapContinue.SetFlashValues(1, 0.5);
         m_TapContinue.Hide();
         this.AddSceneItem(m_TapContinue, 0.3f);
      }

      /// <summary>
      /// Called to unhook any events that may cause leaks, as the scene queue is static (and hence never GC'd).
      /// </summary>
      public override void UnhookEvents()
      {
      }

      #endregion


      #region Scene Methods

      /// <summary>
      /// Handles input for this scene, pressing back will request the pause menu, tapping the screen at any point after the total is displayed will continue.
      /// </summary>
      public override void HandleInput(InputState input)
      {
         base.HandleInput(input);

         if (input.BackClicked)
         {
            this.Manager.AddScene(new PauseScene(this.Manager));
         }

         // Taps are ignored until the total has finished animating, which is also when the prompt
         // appears.
         if (input.ScreenTouched && m_TotalXPTimer >= TotalTime)
         {
            ExitScene();
         }
      }

      /// <summary>
      /// Update logic for this scene.
      /// </summary>
      public override void Update(GameTime gameTime, bool coveredByOtherScene)
      {
         base.Update(gameTime, coveredByOtherScene);

         // Increment the total XP timer.
         if (m_TotalXPTimer < TotalTime)
         {
            // The timer uses raw elapsed time, not the capped time used by the scene transition.
            // It also starts while the scene is still sliding in.
            m_TotalXPTimer += gameTime.ElapsedGameTime.TotalSeconds;
            float r = (float)System.Math.Min(1, m_TotalXPTimer / TotalTime);

            m_TotalXP.Alpha = r;
            m_TotalXP.Scale = Vector2.Lerp(new Vector2(TotalScale, TotalScale), Vector2.One, r);

            // r is exactly 1 only on the step that reaches TotalTime; after that the outer check
            // stops this block, so the sound plays once.
            if (r == 1)
            {
               AudioManager.PlaySound(SoundEffectType.Clang);
               m_TapContinue.Show();
            }
         }
      }

      #endregion
   }
}
