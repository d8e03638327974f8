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
                game.Components.Add(new Microsoft.Phone.MouseTouchScreen(game));
                game.Run();
            }
        }
    }
}
