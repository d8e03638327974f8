/*
 * Hands out loading-screen tips in rotation, one per call, wrapped into lines that fit a given
 * width. The position in the rotation is kept in Global.GameData.TipIndex, so the sequence carries
 * over between calls. Each call reads that index, advances it, then wraps the tip word by word
 * using the font's measured widths.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace IonBall
{
   /// <summary>
   /// Loading screen tips.
   /// </summary>
   public static class Tips
   {
      #region Private Fields

      private static string[] m_Tips = new string[]
      {
         "When releasing a ball, tap the screen to the left or right of the platform to set the initial direction.",
         "Learn the bosses patterns to defeat them.",
         "Pure red coloured mutators are negative in their effect, a mutator with any green colouring is positive.",
         "Mutators have a limited effect time which can be enhanced via an upgrade.",
         "Extra lives are gained at scoring intervals depending on the difficulty level.",
         "Death blossom bricks will explode into pieces which can destroy the platform.",
         "Use key bricks to destroy eternal bricks.",
         "Choose your upgrades carefully, sometimes it's wisest to save your XP.",
         "Setup your game to make it easier or harder via the menu options.",
         "Auto-Assist setting will slow balls down as they near the platform area, low or high setting affects the amount of deceleration.",
         "Some bosses will destroy the ball and fire their own, the green ones must be deflected back to defeat them.",
         "The explosive ball mutator allows the ball to smash through bricks but not mechanoids.",
         "Earn skill bonus by maximising the number of times the ball bounces directly from platform to brick without hitting a wall.",
         "The perfect round bonus is earned by not losing a life during a level.",
         "Continue game will start you at the level after the last boss you defeated, with your upgrade levels reset.",
         "The credit sequence can be viewed at any time once you have completed the game on any difficulty level."
      };

      #endregion


      #region Public Methods

      /// <summary>
      /// Gets the next tip from the tips list, wrapped to fit the given text box width.
      /// </summary>
      /// <param name="font">Font used to measure the words.</param>
      /// <param name="textBoxWidth">Width at which lines are wrapped.</param>
      public static string GetNextTip(SpriteFont font, float textBoxWidth)
      {
         // The index is read before it advances, so the stored index picks the tip returned; with
         // 16 tips, a stored 15 returns the last tip and resets the index to 0.
         string tip = m_Tips[Global.GameData.TipIndex];
         Global.GameData.TipIndex++;
         if (Global.GameData.TipIndex >= m_Tips.Length) Global.GameData.TipIndex = 0;

         // Running width of the current line; it adds up word widths only, and the spaces between
         // words are not measured.
         float xLen = 0;
         // Wrap the text now.
         string[] words = tip.Split(' ');
         string finalString = string.Empty;
         for (int i = 0; i < words.Length; i++)
         {
            float wLen = font.MeasureString(words[i]).X;
            xLen += wLen;
            // Example with a width of 100 and words 40, 50 and 30 wide: totals of 40 and 90 stay
            // on one line, while 120 breaks, so the third word starts a new line.
            if (xLen >= textBoxWidth)
            {
               finalString += Environment.NewLine;
               xLen = 0;
            }
            else if (xLen > wLen)
            {
               // Only later words on a line get a leading space, because for the first word the
               // running total equals its own width.
               finalString += " ";
            }
            finalString += words[i];

            // After a break the total was zeroed, so it restarts at the width of the word just
            // placed.
            if (xLen == 0) xLen = wLen;
         }

         return finalString;
      }

      #endregion
   }
}
