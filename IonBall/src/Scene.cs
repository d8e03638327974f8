using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
   /// <summary>
   /// A container for scene items, represents a game state.
   /// </summary>
   public abstract class Scene
   {
      #region Fields

      private SceneManager m_Manager;
      private ContentManager m_Content;
      private SceneState m_State;
      private SceneTransitionStyle m_TransitionStyle;
      private int m_ProgressTotal;
      private int m_ProgressValue;
      private float m_DrawOrder;
      // Times measured in seconds.
      private double m_TransitionOnTime;
      private double m_TransitionOffTime;
      private double m_TransitionTimer;
      protected float transitionPosition;
      protected bool hasUpdated;
      protected Vector2 startPosition;
      protected Vector2 endPosition;
      protected Vector2 position;
      private SpriteBatch m_Batch;
      private List<SceneItem> m_SceneItems = new List<SceneItem>(200);
      private SoundLayerSetType[] m_SoundLayerTypes;

      #endregion


      #region Initialise

      /// <summary>
      /// Constructs a new <see cref="Scene"/> object.
      /// </summary>
      public Scene(SceneManager manager, double transitionOnTime, double transitionOffTime, SceneTransitionStyle transitionStyle)
      {
         // Set the properties.
         m_Manager = manager;
         m_TransitionOnTime = transitionOnTime;
         m_TransitionOffTime = transitionOffTime;
         m_TransitionStyle = transitionStyle;

         // Calculate the starting and ending positions based on the transition style.
         if (transitionStyle == SceneTransitionStyle.SlideTopToBottom)
         {
            // Slide styles start one full screen off in the direction they come from. ItemFade and
            // any other style start at (0,0) and do not move.
            startPosition = new Vector2(0, -Global.Resolution.Y);
         }
         else if (transitionStyle == SceneTransitionStyle.SlideBottomToTop)
         {
            startPosition = new Vector2(0, Global.Resolution.Y);
         }
         else if (transitionStyle == SceneTransitionStyle.SlideLeftToRight)
         {
            startPosition = new Vector2(-Global.Resolution.X, 0);
         }
         else if (transitionStyle == SceneTransitionStyle.SlideRightToLeft)
         {
            startPosition = new Vector2(Global.Resolution.X, 0);
         }

         // Set the position and end position vector, this is then changed by Update based on StartPos, EndPos and completion.
         position = startPosition;
         endPosition = new Vector2(0, 0);
      }

      /// <summary>
      /// Called once all stage changes have been completed.
      /// </summary>
      public virtual void Initialise()
      {
         // Create the content manager.
         m_Content = new ContentManager(m_Manager.Game.Services);
         m_Content.RootDirectory = "Content";

         // Create the sprite batch.
         m_Batch = new SpriteBatch(this.Manager.GraphicsDevice);
      }

      /// <summary>
      /// Loads graphics content for this <see cref="Scene"/>.
      /// </summary>
      public virtual void LoadContent()
      {
      }

      /// <summary>
      /// Unloads graphics content for this <see cref="Scene"/>.
      /// </summary>
      public virtual void UnloadContent()
      {
         // Dispose of all layer sets.
         if (m_SoundLayerTypes != null)
         {
            for (int i = 0; i < m_SoundLayerTypes.Length; ++i)
               AudioManager.DisposeLayerSet(m_SoundLayerTypes[i]);
         }

         // Unload all content.
         m_Content.Unload();
         m_Batch.Dispose();
      }

      /// <summary>
      /// Loads the common fade border elements for showing screen overlap on devices with larger resoliutions.
      /// </summary>
      public void LoadBorderFade(int borderSize)
      {
         Sprite centreBlock = new Sprite(this, Content.Load<Texture2D>("FadeBlock2x2"), 2, 2, 1, 1, Vector2.Zero);
         // The 2x2 block is scaled to cover the area between the borders. For example, on a
         // 480x800 screen with a border of 80, the scale is (240, 320), which gives 480x640.
         centreBlock.Scale = new Vector2(Global.Resolution.X / 2, (Global.Resolution.Y - borderSize*2) / 2);
         centreBlock.Position = new Vector2(0, borderSize);

         // Width 2 scaled by half the screen width spans the full screen; the height is the border
         // size at a scale of 1.
         Sprite topBorder = new Sprite(this, Content.Load<Texture2D>("FadeBorder"), 2, borderSize, 1, 1, Vector2.Zero);
         topBorder.Scale = new Vector2(Global.Resolution.X / 2, 1);
         topBorder.Position = new Vector2(0, 0);

         // The same border texture is flipped vertically so that its fade faces the opposite way
         // at the bottom edge.
         Sprite bottomBorder = new Sprite(this, Content.Load<Texture2D>("FadeBorder"), 2, borderSize, 1, 1, Vector2.Zero, false, true);
         bottomBorder.Scale = new Vector2(Global.Resolution.X / 2, 1);
         bottomBorder.Position = new Vector2(0, Global.Resolution.Y - borderSize);

         AddSceneItem(centreBlock, 0.1f);
         AddSceneItem(topBorder, 0.1f);
         AddSceneItem(bottomBorder, 0.1f);
      }

      #endregion


      #region Scene Items

      /// <summary>
      /// Adds a scene item to this scene.
      /// </summary>
      /// <param name="item">Scene item.</param>
      public void AddSceneItem(SceneItem item, float drawOrder)
      {
         // Adding the same item twice is ignored, so its draw order is not changed and Initialise
         // does not run again.
         if (!m_SceneItems.Contains(item))
         {
            item.DrawOrder = drawOrder;
            // The item's Initialise runs before the item is in the list, so it cannot rely on the
            // scene's items including itself.
            item.Initialise();

            m_SceneItems.Add(item);
         }
      }

      #endregion


      #region Scene managment

      /// <summary>
      /// Removes this scene from the active scenes list, transitioning it off first if needed.
      /// </summary>
      public void ExitScene()
      {
         // If the scene has a zero transition time, remove it immediately.
         if (m_TransitionOffTime == 0)
         {
            // With a zero off-time there is no fade-out, so the sound layers below are stopped at
            // once rather than faded.
            m_Manager.RemoveScene(this);
         }
         // Otherwise flag that it is being removed so it can do the exit transition.
         else
         {
            // The state is set directly without resetting the timer. A scene that exits while
            // still transitioning on therefore carries its elapsed time into the exit.
            m_State = SceneState.TransitionOff;
         }

         // Stop all sound layers associated with this scene if exiting.
         if (m_SoundLayerTypes != null)
         {
            for (int i = 0; i < m_SoundLayerTypes.Length; ++i)
               AudioManager.StopLayerSetType(m_SoundLayerTypes[i]);
         }
      }

      #endregion


      #region Update and Draw methods.

      /// <summary>
      /// Handles input for this scene.
      /// </summary>
      public virtual void HandleInput(InputState input)
      {
      }

      /// <summary>
      /// Updates all of this <see cref="Scene"/>'s items.
      /// </summary>
      public virtual void Update(GameTime gameTime, bool coveredByOtherScene)
      {
         // Cap it out at 30 FPS if Elapsed Time is higher.
         double elapsed = System.Math.Min(0.03, gameTime.ElapsedGameTime.TotalSeconds);

         // If not active, this scene must be transitioning on or off.
         if (State != SceneState.Active)
         {
            m_TransitionTimer += elapsed;

            // A zero on-time divides to infinity (or NaN when the timer is also 0). In that case t
            // is not 1, and the scene never becomes Active.
            double t = System.Math.Min(1.0, m_TransitionTimer / (State == SceneState.TransitionOn ? m_TransitionOnTime : m_TransitionOffTime));
            // This completion test is taken before t is inverted, so transitioning off ends when
            // the reversed t reaches 0.
            bool transComplete = t == 1.0;

            // If transitioning off, then invert t to make things go in reverse.
            if (State == SceneState.TransitionOff)
            {
               // Inverting t runs every effect backwards: the slide moves back towards
               // startPosition, items fade out, and the sound layers lower in volume with it.
               t = 1.0 - t;

               if (m_SoundLayerTypes != null)
               {
                  for (int i = 0; i < m_SoundLayerTypes.Length; ++i)
                     AudioManager.SetLayerVolume(m_SoundLayerTypes[i], (float)t);
               }
            }

            // Store the transition timer in our public float.
            transitionPosition = (float)t;

            // Move the scene based on a new destination based on transition style.
            switch (m_TransitionStyle)
            {
               case SceneTransitionStyle.SlideTopToBottom:
                  position = Vector2.Lerp(startPosition, endPosition, (float)t);
                  break;
               case SceneTransitionStyle.SlideBottomToTop:
                  position = Vector2.Lerp(startPosition, endPosition, (float)t);
                  break;
               case SceneTransitionStyle.SlideRightToLeft:
                  position = Vector2.Lerp(startPosition, endPosition, (float)t);
                  break;
               case SceneTransitionStyle.SlideLeftToRight:
                  position = Vector2.Lerp(startPosition, endPosition, (float)t);
                  break;
               case SceneTransitionStyle.ItemFade:
                  // Go through all scene items and update their alphas and component colours.
                  for (int i = 0; i < m_SceneItems.Count; i++)
                  {
                     // ItemFade overwrites every item's alpha and colour, capped by each item's
                     // MaxAlpha. Any fade an item was running itself is replaced during the
                     // transition.
                     m_SceneItems[i].Alpha = (float)t;
                     m_SceneItems[i].ComponentColor = new Vector3((float)t, (float)t, (float)t);
                  }
                  break;
            }

            // When we've reached our destination, switch to what our final state should be.
            if (transComplete)
            {
               // Switch state.
               if (State == SceneState.TransitionOn)
               {
                  m_State = SceneState.Active;
               }
               else
               {
                  // Remove from the manager queue.
                  m_Manager.RemoveScene(this);
               }

               // Reset the timer for further transitions.
               m_TransitionTimer = 0;
            }
         }

         // Update all items.
         for (int i = 0; i < m_SceneItems.Count; i++)
         {
            if (m_SceneItems[i].Active) m_SceneItems[i].Update(gameTime.ElapsedGameTime.TotalSeconds);
         }

         // Draw waits for this flag, so the scene does not draw its items in their pre-transition
         // state before the first update.
         hasUpdated = true;
      }

      /// <summary>
      /// Draws all of this <see cref="Scene"/>'s items.
      /// </summary>
      public virtual void Draw(GameTime gameTime)
      {
         // Don't draw until updated first.
         if (!hasUpdated) return;

         // Sort the scene items based on draw order.
         m_SceneItems.Sort(new SceneItemDrawOrderCompare());

         // Start the batch.
         m_Batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
         // Draw all items.
         for (int i = 0; i < m_SceneItems.Count; i++)
         {
            if(m_SceneItems[i].Active) m_SceneItems[i].Draw(gameTime.ElapsedGameTime.TotalSeconds, m_Batch);
         }

         // End it for final display.
         m_Batch.End();
      }

      /// <summary>
      /// Sets up the sound layer types this scene uses
      /// so they can be faded in and out by the scene's transition.
      /// </summary>
      protected void SetSoundLayerSetTypes(params SoundLayerSetType[] layerSetTypes)
      {
         // The sound layers set here are faded out during the exit transition and disposed in
         // UnloadContent.
         m_SoundLayerTypes = layerSetTypes;
      }

      #endregion


      #region Abstract Methods

      /// <summary>
      /// Called to unhook any events that may cause leaks, as the scene queue is static (and hence never GC'd).
      /// </summary>
      public abstract void UnhookEvents();

      #endregion


      #region Properties

      /// <summary>
      /// Gets a reference to this <see cref="Scene"/>'s content manager.
      /// </summary>
      public ContentManager Content
      {
         get { return m_Content; }
      }

      /// <summary>
      /// Gets the <see cref="SceneManager"/> this <see cref="Scene"/> is associated with.
      /// </summary>
      public SceneManager Manager
      {
         get { return m_Manager; }
      }

      /// <summary>
      /// Gets the current <see cref="SceneState"/> this <see cref="Scene"/> is in.
      /// </summary>
      public SceneState State
      {
         get { return m_State; }
      }

      /// <summary>
      /// Returns this <see cref="Scene"/>'s DrawOrder value.
      /// </summary>
      public float DrawOrder
      {
         get { return m_DrawOrder; }
         protected set { m_DrawOrder = value; }
      }

      /// <summary>
      /// Gets the time this <see cref="Scene"/> takes to transition on.
      /// </summary>
      protected double TransitionOnTime
      {
         get { return m_TransitionOnTime; }
      }

      /// <summary>
      /// Gets the time this <see cref="Scene"/> takes to transition off.
      /// </summary>
      protected double TransitionOffTime
      {
         get { return m_TransitionOffTime; }
      }

      /// <summary>
      /// Gets the position offset that is added to each of this <see cref="Scene"/>'s scene items.
      /// </summary>
      /// <remarks>If this <see cref="Scene"/> has just transitioned on, this would probably be (0, 0).</remarks>   
      public Vector2 Position
      {
         get { return position; }
      }

      /// <summary>
      /// Gets a reference to the <see cref="SpriteBatch"/> object used to draw scene items.
      /// </summary>
      protected SpriteBatch Batch
      {
         get { return m_Batch; }
      }

      /// <summary>
      /// The value denoting the total progress needed to increase the progress bar to 100%.
      /// </summary>
      /// <remarks>The <see cref="ProgressValue"/> property is used to increase the progress bar,
      /// where the current bar value is calculated from <see cref="ProgressValue"/> / <see cref="ProgressTotal"/> / 10.</remarks>
      public int ProgressTotal
      {
         get { return m_ProgressTotal; }
         protected set { m_ProgressTotal = value; }
      }

      /// <summary>
      /// The value denoting the progress needed to increase the progress bar.
      /// </summary>
      /// <remarks>The <see cref="ProgressValue"/> property is used to increase the progress bar,
      /// where the current bar value is calculated from <see cref="ProgressValue"/> / <see cref="ProgressTotal"/> / 10.</remarks>
      public int ProgressValue
      {
         get { return m_ProgressValue; }
         protected set { m_ProgressValue = value; }
      }

      #endregion
   }
}
