/*
 * Wraps the asynchronous Guide message box in a call that is polled each frame. The first call
 * opens the box and returns null. Later calls return null until the callback stores a result, then
 * return that button index once and reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace IonBall
{
    class MessageBox
    {
        static int? dialogResult = null;

        public static bool Showing
        {
            get; set;
        }

        public static int? ShowMessageBox(string title, string text,
            IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon)
        {
            if (Guide.IsVisible)
            {
                return null;
            }
            if (dialogResult != null)
            {
                int? result = dialogResult;
                dialogResult = null;
                Showing = false;
                return result;
            }
            if (!Showing)
            {
                Showing = true;
                Guide.BeginShowMessageBox(
                    title, text, buttons, focusButton, icon,
                    MessageBoxEnd, null);
            }
            return null;
        }

        static void MessageBoxEnd(IAsyncResult result)
        {
            dialogResult = Guide.EndShowMessageBox(result);

            // A dismissed box yields no button index, so -1 is stored to tell it apart from a box
            // that is still waiting.
            if (dialogResult == null)
                dialogResult = -1;
        }
    }
}
