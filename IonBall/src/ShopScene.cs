/*
 * Shop screen where upgrades are chosen in a scrolling ShopWindow and paid for with the engine's
 * XP. LoadContent centres the shop sprite, builds one window item per entry in
 * IBEngine.ShopUpgrades and places two buttons below: cancel, which resets pending upgrades, and
 * buy, which purchases them if the total cost fits the XP. A digit counter shows XP left after the
 * pending cost. Upgrade levels change through the manager's ShopUpgradeAction event, subscribed in
 * Initialise and removed in UnhookEvents.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using IonBall.Engine;

using Microsoft.Xna.Framework.Input;
#endregion

namespace IonBall
{
    public class ShopScene : Scene
    {
        private IBEngine m_Engine;

        private Rectangle[] m_Buttons;

        private ShopWindow m_ItemsWindow;

        private RasterizerState m_RState;
        private Rectangle m_ScissorBounds;

        private Vector2 m_ShopPosition;

        private FontRenderer m_XPFR;

        public ShopScene( SceneManager manager, IBEngine engine )
            : base( manager, 1.35, 1.0, SceneTransitionStyle.SlideBottomToTop )
        {
            m_Engine = engine;
        }

        /// <summary>
        /// Applies or withdraws one upgrade level depending on whether the event reports an
        /// addition or a removal.
        /// </summary>
        private void Manager_ShopUpgradeAction( object sender, SceneManager.ShopUpgradeEventArgs e )
        {
            if ( e.Added )
            {
                e.Upgrade.AddLevel();
            }
            else
            {
                e.Upgrade.RemoveLevel();
            }
        }

        internal IBEngine Engine
        {
            get { return m_Engine; }
        }

        public Vector2 ShopPosition
        {
            get { return m_ShopPosition; }
        }

        public override void Initialise()
        {
            base.Initialise();
            Manager.ShopUpgradeAction += Manager_ShopUpgradeAction;

            m_RState = new RasterizerState();
            m_RState.ScissorTestEnable = true;
            m_RState.CullMode = CullMode.None;

            m_ScissorBounds = new Rectangle( 34, 150, 248, 226 );
        }

        public override void UnhookEvents()
        {
            Manager.ShopUpgradeAction -= Manager_ShopUpgradeAction;
        }

        public override void LoadContent()
        {
            LoadBorderFade( 34 );

            Sprite shopSprite = new Sprite( this, Content.Load<Texture2D>( "Shop\\ShopScreen" ), Vector2.Zero );
            // Centres the shop texture horizontally; e.g. a resolution width of 800 and a
            // 560-pixel texture give X = 120, with Y fixed at 31. The item window, buttons and XP
            // counter are all placed relative to this point, so it must be set before them.
            m_ShopPosition = new Vector2( ( Global.Resolution.X - shopSprite.Texture.Width ) / 2, 31 );

            // Add Shop Items and options
            m_ItemsWindow = new ShopWindow( this, new Rectangle( 10 + (int)m_ShopPosition.X, 35 + (int)m_ShopPosition.Y, 536, 342 ),
                Content.Load<Texture2D>( "Shop\\Scroller" ), Manager.Fonts[ SceneFont.ShopTitle ], Manager.Fonts[ SceneFont.ShopDescription ] );

            shopSprite.Position = m_ShopPosition;
            AddSceneItem( shopSprite, 0.2f );

            Texture2D productBG = Content.Load<Texture2D>( "Shop\\ProductTemplate" );

            Texture2D upgradeLevel = Content.Load<Texture2D>( "Shop\\UpgradeLevel" );
            // The icon texture is looked up by the upgrade key's name, so each UpgradeType in the
            // shop needs a matching asset under Shop\Product Icons.
            foreach ( KeyValuePair<UpgradeType, IBUpgrade> upgrade in IBEngine.ShopUpgrades )
            {
                ShopWindowItem item = new ShopWindowItem( productBG, Content.Load<Texture2D>( "Shop\\Product Icons\\" + upgrade.Key.ToString() ),
                    upgradeLevel, upgrade.Value, m_ItemsWindow, new Rectangle( 0, 0, 128, 46 ), new Rectangle( 0, 67, 128, 46 ) );
                m_ItemsWindow.AddWindowItem( item );
            }

            m_Buttons = new Rectangle[]
                        {
                            new Rectangle((int)m_ShopPosition.X + 45, 380 + (int)m_ShopPosition.Y, 97, 46),
                            new Rectangle((int)m_ShopPosition.X + 145, 380 + (int)m_ShopPosition.Y, 97, 46)
                        };

            // XP is padded to six digits, e.g. 1234 shows as 001234.
            m_XPFR = new FontRenderer( this, Manager.Fonts[ SceneFont.ShopDigits ], m_ShopPosition + (new Vector2(183, 16)),
                m_Engine.XP.ToString( "000000" ), -20, -4.0f );
        }

        public override void HandleInput( InputState input )
        {
            // Back opens the pause scene on top and does not skip the rest of input handling.
            if ( input.BackClicked )
            {
                Manager.AddScene( new PauseScene( Manager ) );
            }
            if ( input.ScreenTouched )
            {
                for ( int i = 0; i < m_Buttons.Length; i++ )
                {
                    if ( input.TouchPosition.X >= m_Buttons[ i ].Left && input.TouchPosition.X <= m_Buttons[ i ].Right &&
                        input.TouchPosition.Y >= m_Buttons[ i ].Top && input.TouchPosition.Y <= m_Buttons[ i ].Bottom )
                    {
                        // Cancel: pending selections are reset before leaving so nothing is
                        // bought.
                        if ( i == 0 )
                        {
                            AudioManager.PlaySound( SoundEffectType.SwitchClick );
                            m_ItemsWindow.ResetUpgrades();
                            ExitScene();
                            break;
                        }
                        else if ( i == 1 )
                        {
                            // Buy only when the pending total fits within current XP; otherwise a
                            // buzz plays and the scene stays open.
                            if ( m_ItemsWindow.TotalCost <= m_Engine.XP )
                            {
                                AudioManager.PlaySound( SoundEffectType.Upgrade );
                                m_ItemsWindow.PurchaseUpgrades();
                                // The counter is rewritten from the engine's current XP after the
                                // purchase.
                                m_XPFR.SetText( m_Engine.XP.ToString( "000000" ) );
                                ExitScene();
                                break;
                            }
                            else
                            {
                                AudioManager.PlaySound( SoundEffectType.Buzz );
                                break;
                            }
                        }
                    }
                }
            }

            // The window may change the pending total while handling this input; comparing with
            // the cost taken beforehand rebuilds the counter text only when the selection actually
            // changes.
            int startCost = m_ItemsWindow.TotalCost;
            m_ItemsWindow.HandleInput( input );
            if ( m_ItemsWindow.TotalCost != startCost )
            {
                int remaining = m_Engine.XP - m_ItemsWindow.TotalCost;
                // A negative balance shows dashes instead of a number, e.g. 500 XP against a total
                // of 700 gives -200 and displays ------.
                if ( remaining < 0 )
                {
                    m_XPFR.SetText( "------" );
                }
                else
                {
                    m_XPFR.SetText( remaining.ToString( "000000" ) );
                }
            }
        }

        public override void Update( GameTime gameTime, bool coveredByOtherScene )
        {
            base.Update( gameTime, coveredByOtherScene );
            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;

            m_ItemsWindow.Update( elapsed );
            m_XPFR.Update( elapsed );
        }

        public override void Draw( GameTime gameTime )
        {
            base.Draw( gameTime );
            m_ItemsWindow.Draw( Batch );
            m_XPFR.Draw( Batch );
        }
    }
}
