using Microsoft.Xna.Framework.Input.Touch;

namespace IonBall
{
    /// <summary>
    /// Starts the game, as the phone's host did; the mouse stands in for the touch screen.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (IonBall game = new IonBall())
            {
                TouchPanel.EnableMouseTouchPoint = true;
                game.Run();
            }
        }
    }
}
