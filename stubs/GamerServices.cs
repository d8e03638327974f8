// Stand-in for Microsoft.Xna.Framework.GamerServices of the phone's XNA, which MonoGame lacks.
// The store answers unpaid: the game is a trial, and ShowMarketplace buys nothing. Only a test's own
// call may set IsTrialMode. A message box is shown on the console and answered at once, as by a
// player who takes the focus button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Alert,
        Error,
        Warning
    }

    public static class Guide
    {
        private class MessageBoxResult : IAsyncResult
        {
            public int? Button;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        public static bool IsVisible { get; private set; }

        public static bool IsTrialMode { get; set; } = true;

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            string[] labels = buttons.ToArray();
            Console.WriteLine("[{0}] {1} ({2}) -> {3}", title, text, string.Join("/", labels), labels[focusButton]);
            MessageBoxResult result = new MessageBoxResult { Button = focusButton, AsyncState = state };
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((MessageBoxResult)result).Button;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Marketplace] this build cannot be bought: the game stays a trial.");
        }
    }
}
