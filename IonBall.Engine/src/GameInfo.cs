/*
 * Holds the running game's counters as static state: lives, score, level, XP and bounce tallies,
 * and Reset restores their starting values. AddScore can grant a life through AddLife. Changes to
 * level, lives, score and XP are announced through EventManager events. AddLevel uses IsBossLevel
 * to insert one boss round after certain levels before the level number advances.
 */
using System;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	static class GameInfo
	{
		static int m_Lives;
		static int m_Score;
		static int m_Level;
		static int m_XPPoints;
		static float m_XP;
		static float m_XPTarget;
		static int m_XPLevel;
		static bool m_BossLevel;
		static int m_BossIndex;
		static int m_PlatformBounces;
		static int m_WallBounces;
		static bool m_PerfectRound;
		
		/// <summary>
		/// Walks the boss levels in order. The first is BaseBossLevel-1 and each gap grows by one,
		/// so with BaseBossLevel B the levels are B-1, 2B-1, 3B, 4B+2 and so on, for up to Bosses
		/// entries. It returns the index of the match, or false with -1.
		/// </summary>
		static bool IsBossLevel(out int bossIndex)
		{
			bool isBossLevel = false;
			bossIndex = -1;
			int bossLevel = (IBEngine.BaseBossLevel-1);
			for (int i=0; i < IBGlobal.Bosses; i++)
			{
				if (m_Level == bossLevel)
				{
					isBossLevel = true;
					bossIndex = i;
					break;
				}
				
				bossLevel += (i + IBEngine.BaseBossLevel);
			}
			return isBossLevel;
		}

		internal static int Lives { get { return m_Lives; } }
		internal static int Score { get { return m_Score; } }
		internal static int Level { get { return m_Level; } set { m_Level = value; } }
		internal static int XPPoints {  get { return m_XPPoints; } set { m_XPPoints = value; } }
		internal static int XPLevel { get { return m_XPLevel; } }
		/// <summary>
		/// Progress toward the next XP level as a fraction of the current target, e.g. 7.5 of 15
		/// gives 0.5.
		/// </summary>
		internal static float XPUnit { get { return m_XP / m_XPTarget; } }
		internal static bool BossLevel { get { return m_BossLevel; } }
		internal static int BossIndex { get { return m_BossIndex; } }
		internal static int PlatformBounces { get { return m_PlatformBounces; } set { m_PlatformBounces = value; } }
		internal static int WallBounces { get { return m_WallBounces; } set { m_WallBounces = value; } }
		
		public static bool PerfectRound { get { return m_PerfectRound; } internal set { m_PerfectRound = value; } }

        internal static void Reset()
        {
            m_Lives = IBGlobal.BaseLives;
            m_Score = 0;
            m_BossLevel = false;
            GameInfo.Level = 1;

            m_XP = 0;
            m_XPLevel = 1;
            m_XPTarget = IBGlobal.BaseXPTarget; // 15 points for level 2
            m_XPPoints = 0;

            m_PlatformBounces = 0;
            m_WallBounces = 0;

            m_PerfectRound = true;
        }

		/// <summary>
		/// The boss check uses the level number before it is raised, so a boss round runs under the
		/// same number. The next call clears the flag and only then increments. In trial mode,
		/// reaching level 3 raises the demo-finished event in place of level-finished.
		/// </summary>
		internal static void AddLevel()
		{
			if (m_BossLevel)
				m_BossLevel = false;
			else
				m_BossLevel = IsBossLevel(out m_BossIndex);
			
			if (!m_BossLevel)
				m_Level++;
			
			if (m_Level == 3 && IBGlobal.TrialMode)
				EventManager.OnDemoFinished(EventArgs.Empty);
			else
				EventManager.OnLevelFinished(EventArgs.Empty);
		}

		internal static void AddLife(Vector2 platformPosition)
		{
			// Lives are capped at 9, and a call at the cap raises no event.
			if (m_Lives == 9)
				return;
				
			m_Lives++;
			EventManager.OnLifeStatusChange(new EventManager.LifeStatusChangeEventArgs(platformPosition, false));
		}

		internal static void RemoveLife(Vector2 platformPosition)
		{
			m_Lives--;
			
			m_PerfectRound = false;
			
			EventManager.OnLifeStatusChange(new EventManager.LifeStatusChangeEventArgs(platformPosition, true));
		}

		internal static void AddScore(int score)
		{
			int previousScore = m_Score;
			m_Score += score;
			
			// New life Scoring
			int newLifeScore = 0;
			switch (IBGlobal.GameDifficulty)
			{
				case Difficulty.beginner:
					newLifeScore = 5000;
					break;
					
				case Difficulty.experienced:
					newLifeScore = 10000;
					break;
					
				case Difficulty.veteran:
					newLifeScore = 15000;
					break;
			}
			
			// A life is granted when the score wraps past a multiple of the threshold: at 5000,
			// going from 4800 to 5100 leaves 100 < 4800. A single call grants at most one life.
			if ((m_Score % newLifeScore) < (previousScore % newLifeScore))
				AddLife(Vector2.Zero);
				
			EventManager.OnScoreAdded(new EventManager.ScoreAddedEventArgs(score));
		}

		internal static void AddXP(int xp)
		{
			m_XP += xp;
			m_XPPoints += xp;

			// Every XP level that one add crosses is counted, and the target grows 2.5 times each: 15, 37.5, 93.75.
			while (m_XP >= m_XPTarget)
			{
				m_XP -= m_XPTarget;
				m_XPLevel++;

				m_XPTarget *= 2.5f;
			}

			EventManager.OnXPGained(EventArgs.Empty);
		}
	}
}
