/*
 * End-of-demo screen that shows one image and offers two touch buttons: the left opens the
 * platform marketplace and the right loads the title scene. Update also moves to the title scene
 * on its own once the game is no longer in trial mode. The m_TitlesLoading flag makes sure the
 * load is started only once, whichever path reaches it first.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using IonBall.Engine;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

#endregion

namespace IonBall
{
    public class EndDemoScene : Scene
    {
        private bool m_TitlesLoading;
        private Rectangle[] m_Buttons;

        public EndDemoScene( SceneManager manager )
            : base( manager, 2.0, 2.0, SceneTransitionStyle.ItemFade )
        {
        }

        public override void UnhookEvents()
        {
        }

        public override void Initialise()
        {
            base.Initialise();

            // Touch regions in screen coordinates; index 0 is the marketplace button and index 1
            // the titles button, matching selected values 1 and 2 below.
            m_Buttons = new Rectangle[] 
                        {
                            new Rectangle( 40, 400, 160, 60 ),
                            new Rectangle( 500, 400, 160, 60 )
                        };
        }

        public override void LoadContent()
        {
            Sprite gameOverSprite = new Sprite( this, Content.Load<Texture2D>( "EndOfDemo" ), Vector2.Zero );
            AddSceneItem( gameOverSprite, 0.2f );
        }

        public override void HandleInput( InputState input )
        {
            base.HandleInput( input );

            // A back press also enters this block and is tested against input.TouchPosition, so it
            // only selects a button when that position falls inside one of the rectangles.
            if ( input.ScreenTouched || input.BackClicked )
            {
                Vector2 touchPoint = input.TouchPosition;
                // 0 means no button was hit; otherwise it holds the button index plus one, e.g. a
                // touch at (100, 430) lies in the first rectangle and gives 1.
                int selected = 0;
                for ( int i = 0; i < m_Buttons.Length; i++ )
                {
                    if ( touchPoint.X >= m_Buttons[ i ].Left && touchPoint.X <= m_Buttons[ i ].Right &&
                        touchPoint.Y >= m_Buttons[ i ].Top && touchPoint.Y <= m_Buttons[ i ].Bottom )
                    {
                        AudioManager.PlaySound( SoundEffectType.SwitchClick );
                        selected = i + 1;
                        break;
                    }
                }

                switch ( selected )
                {
                    case 0:
                        break;

                    case 1:
                        {
                            // The marketplace is opened only when the Guide is not already
                            // showing, so repeated touches do not stack requests.
                            if ( !Guide.IsVisible )
                            {
                                Guide.ShowMarketplace( PlayerIndex.One );
                            }

                            break;
                        }

                    case 2:
                        if ( !m_TitlesLoading )
                        {
                            LoadingScene.Load( Manager, true, new TitleScene( Manager ) );
                            m_TitlesLoading = true;
                        }
                        break;
                }
            }
        }


        public override void Update( GameTime gameTime, bool coveredByOtherScene )
        {
            base.Update( gameTime, coveredByOtherScene );

            if(!Guide.IsTrialMode && !m_TitlesLoading)
            {
                LoadingScene.Load( Manager, true, new TitleScene( Manager ));
                m_TitlesLoading = true;
            }
        }
    }
}
