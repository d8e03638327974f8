// Stand-in for the phone's touch screen: MonoGame's DesktopGL platform makes no touches from the
// mouse, so this component hands the left mouse button to TouchPanel as one finger, before the
// other components read TouchPanel in the same frame.
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Phone
{
    public class MouseTouchScreen : GameComponent
    {
        private static readonly MethodInfo m_AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            null, new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        private bool m_Down;
        private bool m_JustPressed;

        public MouseTouchScreen(Game game) : base(game)
        {
            UpdateOrder = -1;
            TouchPanel.EnableMouseTouchPoint = true;
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down || m_Down)
            {
                TouchLocationState state = !down ? TouchLocationState.Released : (m_Down ? TouchLocationState.Moved : TouchLocationState.Pressed);
                // Nothing is sent the frame after a press: TouchPanel then ages the press into Moved
                // with Pressed as its previous state, as the phone reports the first frame of a drag.
                if (state != TouchLocationState.Moved || !m_JustPressed)
                    m_AddEvent.Invoke(null, new object[] { 1, state, new Vector2(mouse.X, mouse.Y), true });
                m_JustPressed = state == TouchLocationState.Pressed;
            }
            m_Down = down;
        }
    }
}
