using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IonBall
{
   /// <summary>
   /// A single scene item, typically a texture.
   /// </summary>
   public abstract class SceneItem
   {
      #region Fields

      private Scene m_ParentScene;
      private bool m_Active;
      private float m_Alpha = 1;
      private float m_MaxAlpha = 1;
      private Vector3 m_ComponentColor = Vector3.One;
      protected Vector2 position;
      private float m_DrawOrder;

      #endregion


      #region SceneItem Initialization

      /// <summary>
      /// Constructs a new scene item.
      /// </summary>
      public SceneItem(Scene parentScene)
      {
         // Set the properties.
         m_ParentScene = parentScene;
         // Items start active, so a new item is updated and drawn as soon as it is added to a
         // scene.
         m_Active = true;
      }

      #endregion


      #region Public Methods

      /// <summary>
      /// Called once all stage changes have been completed.
      /// </summary>
      public virtual void Initialise()
      {
      }

      /// <summary>
      /// Update logic for this scene item.
      /// </summary>
      /// <param name="elapsed">Elapsed time since last update in seconds.</param>
      public virtual void Update(double elapsed)
      {
      }

      /// <summary>
      /// Draws the scene item.
      /// </summary>
      /// <param name="elapsed">Elapsed time since last update.</param>
      /// <param name="batch">A <see cref="SpriteBatch"/> object for rendering sprites.</param>
      public abstract void Draw(double elapsed, SpriteBatch batch);

      /// <summary>
      /// Shows the scene item.
      /// </summary>
      public void Show()
      {
         m_Active = true;
      }

      /// <summary>
      /// Hides the scene item.
      /// </summary>
      public void Hide()
      {
         m_Active = false;
      }

      /// <summary>
      /// Sets the composite colours for alpha and colour.
      /// </summary>
      /// <param name="composite">Composite colour value.</param>
      public void SetFullCompositeColor(float composite)
      {
         // Colour channels are set directly here and are not capped by MaxAlpha, unlike the
         // ComponentColor and Alpha setters.
         m_ComponentColor.X = composite;
         m_ComponentColor.Y = composite;
         m_ComponentColor.Z = composite;
         // Alpha is also set straight to the field, so a composite above MaxAlpha is kept as
         // given.
         m_Alpha = composite;
      }

      /// <summary>
      /// Whether or not the scene item has been touched.
      /// </summary>
      /// <param name="touchPosition">Touch position.</param>
      public virtual bool Touched(Vector2 touchPosition)
      {
         // By default an item never reports a touch; subclasses with a size override this.
         return false;
      }

      #endregion


      #region Properties

      /// <summary>
      /// The scene that owns this item.
      /// </summary>
      protected Scene ParentScene
      {
         get { return m_ParentScene; }
      }

      /// <summary>
      /// Whether or not the <see cref="SceneItem"/> is active and able to be updated and drawn.
      /// </summary>
      public bool Active
      {
         get { return m_Active; }
         set { m_Active = value; }
      }

      /// <summary>
      /// The position of this scene item relative to its owning <see cref="Scene" />.
      /// </summary>
      public virtual Vector2 Position
      {
         get { return position; }
         set { position = value; }
      }

      /// <summary>
      /// DrawOrder value for this <see cref="SceneItem"/>.
      /// </summary>
      public float DrawOrder
      {
         get { return m_DrawOrder; }
         set { m_DrawOrder = value; }
      }

      /// <summary>
      /// Alpha of this sceneitem.
      /// </summary>
      public float Alpha
      {
         get { return m_Alpha; }
         // Values above MaxAlpha are capped, so a fade that drives Alpha to 1 stops at MaxAlpha.
         // Lowering MaxAlpha later does not reduce an Alpha that is already set.
         set { m_Alpha = System.Math.Min(value, m_MaxAlpha); }
      }

      /// <summary>
      /// The alpha this item can have at maximum, this is defaulted to 1.
      /// </summary>
      public float MaxAlpha
      {
         get { return m_MaxAlpha; }
         // Only writes made after this are capped; the current Alpha and ComponentColor are left
         // as they are.
         set { m_MaxAlpha = value; }
      }

      /// <summary>
      /// The colour components of this scene item.
      /// </summary>
      public Vector3 ComponentColor
      {
         get { return m_ComponentColor; }
         set {
            Vector3 newColor = value;
            // Each colour channel is capped by MaxAlpha rather than by 1, so a MaxAlpha of 0.5
            // also dims the colour to half.
            newColor.X = System.Math.Min(m_MaxAlpha, newColor.X);
            newColor.Y = System.Math.Min(m_MaxAlpha, newColor.Y);
            newColor.Z = System.Math.Min(m_MaxAlpha, newColor.Z);
            m_ComponentColor = newColor;
         }
      }

      #endregion
   }

   /// <summary>
   /// Sorts scene items by draw order, lowest first, so higher orders draw on top.
   /// </summary>
   public class SceneItemDrawOrderCompare : IComparer<SceneItem>
   {
      public int Compare(SceneItem x, SceneItem y)
      {
         return x.DrawOrder.CompareTo(y.DrawOrder);
      }
   }
}
