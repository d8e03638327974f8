/*
 * Drives the menus and scenes around play the way a player would, through the game's own scenes.
 * Each test starts a real game with GameRunner and fakes input by building InputState objects
 * whose private touch fields are set by reflection. Drags go through TouchPanel's non-public
 * AddEvent, one event per frame. Tests read private scene fields to find buttons, timers and menu
 * indexes, call HandleInput with touches at their centres, and use RunUntil to let frames pass
 * until the expected scene is active. Saved game data that a test changes, such as menu indexes,
 * last level, completion flag, high score and trial mode, is put back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace IonBall.Tests
{
    /// <summary>
    /// Issue 7: the menus and scenes around play, driven through the game's own scenes.
    /// </summary>
    public class SceneTests
    {
        /// <summary>
        /// Binds the non-public static TouchPanel.AddEvent overload taking an id, state, position
        /// and flag. Drag uses it to push touch events that the game reads on its next frames.
        /// </summary>
        private static readonly MethodInfo AddTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static,
            null, new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

        /// <summary>
        /// The declaring type is passed explicitly because reflection does not return a base
        /// class's private fields from a derived type. For example, m_SceneItems is read through
        /// typeof(Scene).
        /// </summary>
        private static T Get<T>(Type type, object owner, string name)
        {
            return (T)type.GetField(name, GameRunner.Private).GetValue(owner);
        }

        /// <summary>An InputState with the given flag raised at a touch position.</summary>
        private static InputState Input(string flag, Vector2 position)
        {
            // Builds a fresh InputState with one private flag field, such as m_ScreenTouched,
            // m_ScreenTapped or m_BackClicked, set to true at the given touch position. No real
            // input is needed.
            InputState input = new InputState();
            GameRunner.SetField(input, "m_TouchPosition", position);
            GameRunner.SetField(input, flag, true);
            return input;
        }

        private static Vector2 Centre(Rectangle bounds)
        {
            // Rectangle.Center is integer; the Vector2 keeps those whole-number coordinates for
            // HandleInput positions.
            return new Vector2(bounds.Center.X, bounds.Center.Y);
        }

        private static Vector2 Centre(SpriteText text)
        {
            return Centre(text.Bounds);
        }

        private static bool IsActive<T>(GameRunner runner) where T : Scene
        {
            // A scene counts as active only when it is the top scene of its type and has reached
            // the Active state, so a scene still in transition does not satisfy the wait.
            return runner.Top<T>() != null && runner.Top<T>().State == SceneState.Active;
        }

        /// <summary>Skips the intro: loads the title as the intro does and runs until it is active.</summary>
        private static TitleScene StartAtTitle(GameRunner runner)
        {
            // Waits for the scene manager to exist and hold its first scene, since
            // LoadingScene.Load needs a manager with scenes.
            runner.RunUntil(() => runner.Manager != null && runner.Manager.Scenes.Count > 0);
            // Loads the title directly instead of waiting through the intro. The false argument is
            // the one used for a non-slow load here; the tip test passes true.
            LoadingScene.Load(runner.Manager, false, new TitleScene(runner.Manager));
            runner.RunUntil(() => IsActive<TitleScene>(runner));
            return runner.Top<TitleScene>();
        }

        /// <summary>Runs a drag as the mouse-as-touch stand-in sends it: a press, a frame with no event, then one move a frame.</summary>
        private static void Drag(GameRunner runner, Vector2 from, Vector2 step, int moves)
        {
            // Turns on mouse-as-touch so the events pushed below are read as touch input.
            TouchPanel.EnableMouseTouchPoint = true;
            AddTouch.Invoke(null, new object[] { 1, TouchLocationState.Pressed, from, true });
            // The press is seen on one frame and a second frame passes with no event before any
            // move.
            runner.Game.RunOneFrame();
            runner.Game.RunOneFrame();
            for (int i = 1; i <= moves; i++)
            {
                // Each move is cumulative from the start. For example, from (600, 500) with step
                // (0, -40) and 3 moves, the touch goes to Y 460, 420 and 380, and is released at
                // (600, 380).
                AddTouch.Invoke(null, new object[] { 1, TouchLocationState.Moved, from + step * i, true });
                runner.Game.RunOneFrame();
            }
            AddTouch.Invoke(null, new object[] { 1, TouchLocationState.Released, from + step * moves, true });
            runner.Game.RunOneFrame();
        }

        /// <summary>Completes the level in play and runs until the stat screen has shown its total.</summary>
        private static XPStatScene FinishLevel(GameRunner runner, IBEngine engine)
        {
            // Destroying every brick ends the level, and the stat scene is waited for with a limit
            // of 3000.
            engine.DestroyAllBricks();
            runner.RunUntil(() => IsActive<XPStatScene>(runner), 3000);
            XPStatScene stats = runner.Top<XPStatScene>();
            // Waits until the stat scene's private total timer reaches 2.5, so the total row has
            // been shown before the caller reads it or touches on.
            runner.RunUntil(() => GameRunner.Field<double>(stats, "m_TotalXPTimer") >= 2.5);
            return stats;
        }

        [Fact]
        public void TitleWheelSpinsOnAVerticalDragAndAHorizontalDragChangesTheSettingTheBallApplies()
        {
            using (GameRunner runner = new GameRunner())
            {
                TitleScene title = StartAtTitle(runner);
                // The horizontal drag writes the new value into the live saved indexes, so a clone
                // is kept and put back in the finally block.
                int[] saved = (int[])Global.GameData.MenuSubIndexes.Clone();
                try
                {
                    // The title's items are held in the base Scene's private list, hence the
                    // explicit typeof(Scene).
                    List<SceneItem> items = Get<List<SceneItem>>(typeof(Scene), title, "m_SceneItems");
                    Assert.Contains(items.OfType<SpriteText>(), t => t.Text == "Trial Game");

                    // Two upward drags spin the wheel from New Game to Difficulty.
                    for (int i = 0; i < 2; i++)
                    {
                        // One upward drag moves the wheel one item. The wait below lets the spin
                        // finish, with its direction back at zero, before the next drag starts.
                        Drag(runner, new Vector2(600, 500), new Vector2(0, -40), 3);
                        runner.RunUntil(() => GameRunner.Field<int>(title, "m_RotateWheelDir") == 0);
                    }
                    Assert.Equal((int)TitleMenu.Difficulty, GameRunner.Field<int>(title, "m_MenuIndex"));

                    // A drag to the right moves Difficulty on to its next value, kept for saving.
                    int before = GameRunner.Field<MenuItem[]>(title, "m_Menus")[2].SubMenuIndex;
                    Drag(runner, new Vector2(500, 400), new Vector2(40, 0), 3);
                    int after = (before + 1) % 3;
                    Assert.Equal(after, GameRunner.Field<MenuItem[]>(title, "m_Menus")[2].SubMenuIndex);
                    // The change is written to the saved data at once, not only to the menu item.
                    Assert.Equal(after, Global.GameData.MenuSubIndexes[2]);

                    // Touching the centre ball applies the settings.
                    Sprite ball = GameRunner.Field<Sprite>(title, "m_MenuBall");
                    // Touching the ball's own position applies the settings. The sub-index is cast
                    // straight to the Difficulty enum in the assert below.
                    title.HandleInput(Input("m_ScreenTouched", ball.Position));
                    Assert.Equal((Difficulty)after, Global.GameDifficulty);
                }
                finally
                {
                    Global.GameData.MenuSubIndexes = saved;
                }
            }
        }

        [Fact]
        public void ContinueInTheTrialOpensTheShopBeforeLevelOneAndCancelKeepsTheLevelsHeld()
        {
            using (GameRunner runner = new GameRunner())
            {
                // The trial is in effect here, since no test leaves trial mode off, so Continue
                // opens the shop at level 1.
                ShopScene shop = ContinueToShop(runner);
                IBEngine engine = GameRunner.Field<IBEngine>(shop, "m_Engine");
                Assert.Equal(1, engine.Level);

                ShopWindow window = GameRunner.Field<ShopWindow>(shop, "m_ItemsWindow");
                IBUpgrade first = GameRunner.Field<List<ShopWindowItem>>(window, "m_WindowItems")[0].Upgrade;
                // One touch on the first row's add button raises that upgrade to level 1 before
                // any purchase.
                shop.HandleInput(Input("m_ScreenTouched", AddButton(window)));
                Assert.Equal(1, first.Level);

                // The cancel touch runs inside RunUntilLevelStarted. The upgrade must drop back to
                // 0 right away, and the level that then starts must still be level 1.
                runner.RunUntilLevelStarted(() =>
                {
                    shop.HandleInput(Input("m_ScreenTouched", Centre(GameRunner.Field<Rectangle[]>(shop, "m_Buttons")[0])));
                    Assert.Equal(0, first.Level);
                });
                Assert.Equal(1, engine.Level);
            }
        }

        [Fact]
        public void ContinueInTheFullGameResumesAtTheLastLevelWithItsXPAndPlaysOnPastItsBoss()
        {
            // Remembers the saved last level if data is already loaded, and falls back to 1 so the
            // finally block has a value if the runner never starts.
            int lastLevel = Global.GameData == null ? 1 : Global.GameData.LastLevel;
            // Trial mode is static and shared, so it is turned off only inside the try block and
            // set back to true in the finally block.
            Guide.IsTrialMode = false;
            try
            {
                using (GameRunner runner = new GameRunner())
                {
                    StartAtTitle(runner);
                    // Re-read after the title has loaded the saved data, so the finally block
                    // restores the value from disk and not the fallback.
                    lastLevel = Global.GameData.LastLevel;
                    Global.GameData.LastLevel = 5;
                    ShopScene shop = ContinueToShop(runner);
                    IBEngine engine = GameRunner.Field<IBEngine>(shop, "m_Engine");
                    Assert.Equal(5, engine.Level);
                    // Continuing at level 5 must bring 120 XP per level, which is 600.
                    Assert.Equal(5 * 120, engine.XP);

                    // Level 5 and the boss after it: each XP add lights at most the 15 bulbs of the row.
                    GameScene scene = runner.Manager.Scenes.OfType<GameScene>().Single();
                    // The row of bulbs has 15 places, and the private target index must never pass
                    // it.
                    Func<bool> bulbsInRow = () => GameRunner.Field<int>(scene, "m_TargetBulbIndex") <= 15;
                    // Looks up the top shop each time it runs, because a new ShopScene opens after
                    // every level.
                    Action leaveShop = () => runner.Top<ShopScene>().HandleInput(
                        Input("m_ScreenTouched", Centre(GameRunner.Field<Rectangle[]>(runner.Top<ShopScene>(), "m_Buttons")[0])));
                    runner.RunUntilLevelStarted(leaveShop);
                    // Finishing level 5 and touching the stat screen leads to the next shop. The
                    // bulb check is also waited on there, so the XP add has settled inside the
                    // row.
                    FinishLevel(runner, engine).HandleInput(Input("m_ScreenTouched", new Vector2(500, 400)));
                    runner.RunUntil(() => IsActive<ShopScene>(runner) && bulbsInRow(), 3000);
                    runner.RunUntilLevelStarted(leaveShop);
                    Assert.Equal("'Forsaker'", engine.BossName);
                    IBBoss boss = (IBBoss)engine.GameObjects[GameObjectType.Boss][GameInfo.BossIndex];
                    Assert.True(boss.Active);
                    // Each hit is a collision event with the boss as the struck object. More than
                    // 40 hits fails the test instead of looping forever.
                    for (int hits = 0; boss.Active; hits++)
                    {
                        Assert.True(hits < 40, "the boss outlasted 40 hits");
                        EventManager.OnBallCollided(new EventManager.BallCollisionEventArgs((IBBall)engine.Balls[0], false, true, boss, -1, 0));
                        // Waits, up to a limit of 30, for the boss's hit state to clear before the
                        // next collision, while the bulb rule is also checked.
                        runner.RunUntil(() => !boss.IsHit && bulbsInRow(), 30);
                    }
                    // Stops either when the bulb index passes 15 or when the stat screen opens.
                    // The assert that follows requires the stat screen to have come first.
                    runner.RunUntil(() => !bulbsInRow() || IsActive<XPStatScene>(runner), 3000);
                    Assert.True(bulbsInRow());
                }
            }
            finally
            {
                Guide.IsTrialMode = true;
                // Continuing is static too, and is cleared so later tests start a new game and do
                // not resume one.
                Global.Continuing = false;
                if (Global.GameData != null)
                    Global.GameData.LastLevel = lastLevel;
            }
        }

        [Fact]
        public void PauseResumesMutesAndAsksBeforeQuittingToTheTitle()
        {
            using (GameRunner runner = new GameRunner())
            {
                StartAtTitle(runner);
                GameScene scene;
                runner.EnterPlay(out scene);
                // Music set to low on the title.
                AudioManager.SetMasterVolumes(0.45f, AudioManager.MasterEffectsVolume);

                PauseScene pause = Pause(runner, scene);
                List<SceneItem> items = Get<List<SceneItem>>(typeof(Scene), pause, "m_SceneItems");
                // The high score is padded to six digits, so 1234 shows as "HiScore: 001234".
                Assert.Contains(items.OfType<SpriteText>(), t => t.Text == "HiScore: " + Global.GameData.HiScore.ToString("000000"));
                pause.HandleInput(Input("m_ScreenTapped", Centre(GameRunner.Field<SpriteText>(pause, "m_Resume"))));
                // Resuming pops the pause scene, so the game scene is waited for before pausing
                // again.
                runner.RunUntil(() => runner.Top<GameScene>() != null);

                pause = Pause(runner, scene);
                SpriteText music = GameRunner.Field<SpriteText>(pause, "m_MuteAmbient");
                bool muted = AudioManager.MasterAmbientMuted;
                pause.HandleInput(Input("m_ScreenTapped", Centre(music)));
                Assert.NotEqual(muted, AudioManager.MasterAmbientMuted);
                // The label is built from the old state: if music was not muted before the tap, it
                // now reads "Mute Music: (On)".
                Assert.Equal("Mute Music: (" + (muted ? "Off" : "On") + ")", music.Text);
                // A second tap sets muting back to where it began, so the ambience checks below
                // run unmuted.
                pause.HandleInput(Input("m_ScreenTapped", Centre(music)));

                // Unmuted, the level's ambience plays at the music volume again, and a fade ends there too.
                List<SoundEffectController> ambience = ((Dictionary<SoundLayerSetType, List<SoundLayer>>)typeof(AudioManager).GetField("m_LayerSets", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[SoundLayerSetType.LevelAmbient]
                    .SelectMany(layer => GameRunner.Field<List<SoundEffectController>>(layer, "m_Controllers")).ToList();
                // Reaches AudioManager's private static layer sets, takes the level-ambient layers
                // and flattens their controllers. Each must match the music volume to three
                // decimal places.
                Assert.All(ambience, sound => Assert.Equal(AudioManager.MasterAmbientVolume, sound.Volume, 3));
                // A fade in over zero time, updated once, must also end at the music volume.
                ambience[0].Fade(FadeDirection.In, 0);
                ambience[0].Update(0.1);
                Assert.Equal(AudioManager.MasterAmbientVolume, ambience[0].Volume, 3);

                // No keeps the pause menu; Yes loads the title.
                for (int button = 1; button >= 0; button--)
                {
                    pause.HandleInput(Input("m_ScreenTapped", Centre(GameRunner.Field<SpriteText>(pause, "m_Quit"))));
                    runner.RunUntil(() => IsActive<MessageBoxScene>(runner));
                    MessageBoxScene box = runner.Top<MessageBoxScene>();
                    box.HandleInput(Input("m_ScreenTouched", Centre(GameRunner.Field<SpriteText[]>(box, "m_ButtonTexts")[button])));
                    if (button == 1)
                        runner.RunUntil(() => IsActive<PauseScene>(runner));
                }
                runner.RunUntil(() => IsActive<TitleScene>(runner), 3000);
            }
        }

        private static PauseScene Pause(GameRunner runner, GameScene scene)
        {
            // Pause is reached through the back flag on the game scene's own input handler.
            scene.HandleInput(Input("m_BackClicked", Vector2.Zero));
            runner.RunUntil(() => IsActive<PauseScene>(runner));
            return runner.Top<PauseScene>();
        }

        [Fact]
        public void StatScreenTotalsTheLevelXPAndTheShopBuysOnlyWhatTheXPCoversForTheNextLevel()
        {
            using (GameRunner runner = new GameRunner())
            {
                StartAtTitle(runner);
                GameScene scene;
                IBEngine engine = runner.EnterPlay(out scene);
                int xp = engine.XP;
                XPStatScene stats = FinishLevel(runner, engine);
                // The XP the engine gained across the level is what the stat screen must show as
                // its total.
                int gained = engine.XP - xp;
                Assert.True(gained >= 100);
                Assert.Equal("Total Experience Gained: " + gained, GameRunner.Field<SpriteText>(stats, "m_TotalXP").Text);
                // The four stat rows are centred on the screen.
                List<SpriteText> rows = Get<List<SceneItem>>(typeof(Scene), stats, "m_SceneItems").OfType<SpriteText>().ToList();
                float first = rows.Single(t => t.Text == "Level Experience:").Position.Y;
                float second = rows.Single(t => t.Text == "Perfect Round Bonus:").Position.Y;
                // With rows spaced evenly by the gap between the first two, the third row's Y must
                // land on half the screen height, within 1.
                Assert.Equal(Global.Resolution.Y / 2f, first + 2 * (second - first), 1);

                stats.HandleInput(Input("m_ScreenTouched", new Vector2(500, 400)));
                runner.RunUntil(() => IsActive<ShopScene>(runner));
                ShopScene shop = runner.Top<ShopScene>();
                ShopWindow window = GameRunner.Field<ShopWindow>(shop, "m_ItemsWindow");
                IBUpgrade chain = IBEngine.ShopUpgrades[UpgradeType.ChainReaction];
                // Shop button 1 is the buy button; button 0 is the one the other tests use to
                // leave.
                Vector2 buy = Centre(GameRunner.Field<Rectangle[]>(shop, "m_Buttons")[1]);

                // A drag scrolls the rows.
                InputState sweep = Input("m_ScreenSweeping", new Vector2(500, 300));
                // A sweep from last Y 340 to Y 300 moves the rows up by 40, giving a scroll offset
                // of -40. The reverse sweep that follows moves them back.
                GameRunner.SetField(sweep, "m_LastTouchPosition", new Vector2(500, 340));
                shop.HandleInput(sweep);
                Assert.Equal(-40, window.ScrollOffsetY);
                sweep = Input("m_ScreenSweeping", new Vector2(500, 340));
                GameRunner.SetField(sweep, "m_LastTouchPosition", new Vector2(500, 300));
                shop.HandleInput(sweep);

                // Four levels of Chain Reaction cost 1000, more than the level gave: no sale.
                for (int i = 0; i < 4; i++)
                    shop.HandleInput(Input("m_ScreenTouched", AddButton(window)));
                // The four adds on the first row total 1000, which the assert below shows is more
                // than the XP held.
                Assert.Equal(1000, window.TotalCost);
                shop.HandleInput(Input("m_ScreenTouched", buy));
                // One frame lets any scene change happen. The shop must stay active and the XP
                // must stay untouched.
                runner.Game.RunOneFrame();
                Assert.Equal(SceneState.Active, shop.State);
                Assert.Equal(xp + gained, engine.XP);

                // Back down to one level, which the XP covers.
                for (int i = 0; i < 3; i++)
                    shop.HandleInput(Input("m_ScreenTouched", AddButton(window) + new Vector2(0, 67)));
                Assert.Equal(75, window.TotalCost);

                // A buy that the XP covers leaves the shop and starts the next level.
                runner.RunUntilLevelStarted(() => shop.HandleInput(Input("m_ScreenTouched", buy)));
                Assert.Equal(2, engine.Level);
                Assert.Equal(xp + gained - 75, engine.XP);
                Assert.Equal(1, IBEngine.ShopUpgrades[UpgradeType.ChainReaction].Level);
                // One level of Chain Reaction gives a modifier of 30.
                Assert.Equal(30, IBEngine.ShopUpgrades[UpgradeType.ChainReaction].Modifier);
            }
        }

        [Fact]
        public void TheTrialEndsAfterTheFirstBossAndItsBuyButtonLeavesATrialItsOtherGoesToTheTitle()
        {
            using (GameRunner runner = new GameRunner())
            {
                StartAtTitle(runner);
                GameScene scene;
                runner.EnterPlay(out scene);

                // The first boss is fought as level 2; passing it finishes the trial.
                Type gameInfo = typeof(IBEngine).Assembly.GetType("IonBall.Engine.GameInfo");
                // Sets GameInfo's private static level and boss flag by reflection, so the game
                // acts as if the boss fought as level 2 was just passed. AddLevel then moves on
                // from it.
                gameInfo.GetField("m_Level", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 2);
                gameInfo.GetField("m_BossLevel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
                gameInfo.GetMethod("AddLevel", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                runner.RunUntil(() => IsActive<EndDemoScene>(runner), 3000);

                EndDemoScene demo = runner.Top<EndDemoScene>();
                Rectangle[] buttons = GameRunner.Field<Rectangle[]>(demo, "m_Buttons");
                // Button 0 is the buy button. Ten frames later the game must still be a trial and
                // the same end scene must be on top.
                demo.HandleInput(Input("m_ScreenTouched", Centre(buttons[0])));
                for (int i = 0; i < 10; i++)
                    runner.Game.RunOneFrame();
                Assert.True(Guide.IsTrialMode);
                Assert.Same(demo, runner.Top<EndDemoScene>());

                // Button 1 leaves the trial end screen for the title.
                demo.HandleInput(Input("m_ScreenTouched", Centre(buttons[1])));
                runner.RunUntil(() => IsActive<TitleScene>(runner), 3000);
            }
        }

        [Fact]
        public void CreditsAreLockedUntilTheGameIsCompletedThenRollAndATapAtTheirEndReturnsToTheTitle()
        {
            using (GameRunner runner = new GameRunner())
            {
                TitleScene title = StartAtTitle(runner);
                // The completion flag is part of saved data, so it is kept and put back in the
                // finally block.
                bool completed = Global.GameData.GameHasBeenCompleted;
                try
                {
                    Global.GameData.GameHasBeenCompleted = false;
                    // Sets the wheel straight to the credits entry instead of spinning it there.
                    GameRunner.SetField(title, "m_MenuIndex", (int)TitleMenu.CreditSequence);
                    Vector2 ball = GameRunner.Field<Sprite>(title, "m_MenuBall").Position;
                    title.HandleInput(Input("m_ScreenTouched", ball));
                    runner.RunUntil(() => IsActive<MessageBoxScene>(runner));
                    MessageBoxScene box = runner.Top<MessageBoxScene>();
                    Assert.Equal("Complete game to unlock credit sequence", GameRunner.Field<SpriteText>(box, "m_Message").Text);
                    // Button 0 dismisses the locked message and returns to the title.
                    box.HandleInput(Input("m_ScreenTouched", Centre(GameRunner.Field<SpriteText[]>(box, "m_ButtonTexts")[0])));
                    runner.RunUntil(() => IsActive<TitleScene>(runner));

                    Global.GameData.GameHasBeenCompleted = true;
                    // The same ball position is reused. The title's menu index is still on the
                    // credits entry.
                    title.HandleInput(Input("m_ScreenTouched", ball));
                    runner.RunUntil(() => IsActive<EndSequenceScene>(runner), 3000);
                    EndSequenceScene end = runner.Top<EndSequenceScene>();

                    // A tap before the landscape has rolled to its end is ignored.
                    end.HandleInput(Input("m_ScreenTouched", new Vector2(500, 400)));
                    runner.Game.RunOneFrame();
                    Assert.Same(end, runner.Top<EndSequenceScene>());

                    // Updating the first landscape layer by 60 pushes it to the end of its roll,
                    // so the next tap is taken.
                    GameRunner.Field<BGLayer[]>(end, "m_Layers")[0].Update(60);
                    end.HandleInput(Input("m_ScreenTouched", new Vector2(500, 400)));
                    runner.RunUntil(() => IsActive<TitleScene>(runner), 3000);
                }
                finally
                {
                    Global.GameData.GameHasBeenCompleted = completed;
                }
            }
        }

        [Fact]
        public void LeavingTheForegroundSavesTheGame()
        {
            using (GameRunner runner = new GameRunner())
            {
                // Leaving in the first frames, before setup has loaded the saved data, does not end the game.
                MethodInfo deactivated = typeof(Game).GetMethod("OnDeactivated", GameRunner.Private);
                // One frame runs and the loaded data is cleared, so deactivation is tried with no
                // saved data in memory. The test only needs the call not to throw.
                runner.Game.RunOneFrame();
                Global.GameData = null;
                deactivated.Invoke(runner.Game, new object[] { runner.Game, EventArgs.Empty });

                StartAtTitle(runner);
                int hiScore = Global.GameData.HiScore;
                try
                {
                    // The high score is raised by 1234, and reading the save file afterwards must
                    // show that the deactivation wrote it.
                    Global.GameData.HiScore = hiScore + 1234;
                    deactivated.Invoke(runner.Game, new object[] { runner.Game, EventArgs.Empty });
                    Assert.Equal(hiScore + 1234, SystemData.FromFile().HiScore);
                }
                finally
                {
                    Global.GameData.HiScore = hiScore;
                    // Writes the restored score back to the file too, since the test changed the
                    // saved copy on disk.
                    Global.GameData.SaveToFile();
                }
            }
        }

        [Fact]
        public void EachSlowLoadShowsTheNextTip()
        {
            using (GameRunner runner = new GameRunner())
            {
                StartAtTitle(runner);
                int tip = Global.GameData.TipIndex;
                // A load with true is the slow kind, and it must move the tip index on by one.
                LoadingScene.Load(runner.Manager, true, new TitleScene(runner.Manager));
                runner.RunUntil(() => IsActive<TitleScene>(runner));
                // The tip index wraps over 16 values, so tip 15 is followed by tip 0.
                Assert.Equal((tip + 1) % 16, Global.GameData.TipIndex);
            }
        }

        [Fact]
        public void TheMusicPromptAnsweredYesLetsTheGamePlayItsSoundsAndGoesToTheTitle()
        {
            using (GameRunner runner = new GameRunner())
            {
                StartAtTitle(runner);
                // NoBGSounds is set before the prompt scene loads. Reaching the title must leave
                // it cleared.
                Global.NoBGSounds = true;
                LoadingScene.Load(runner.Manager, false, new UserMusicScene(runner.Manager));
                runner.RunUntil(() => IsActive<TitleScene>(runner));
                Assert.False(Global.NoBGSounds);
            }
        }

        /// <summary>Touches the title's ball on Continue Game and runs until the shop is open.</summary>
        private static ShopScene ContinueToShop(GameRunner runner)
        {
            // Reuses a title already on top, or starts at the title when none is there.
            TitleScene title = runner.Top<TitleScene>() ?? StartAtTitle(runner);
            // Setting the private menu index puts the wheel on Continue Game, so a touch on the
            // ball chooses it.
            GameRunner.SetField(title, "m_MenuIndex", (int)TitleMenu.ContinueGame);
            title.HandleInput(Input("m_ScreenTouched", GameRunner.Field<Sprite>(title, "m_MenuBall").Position));
            runner.RunUntil(() => IsActive<ShopScene>(runner), 3000);
            return runner.Top<ShopScene>();
        }

        /// <summary>The add button of the shop's first row.</summary>
        private static Vector2 AddButton(ShopWindow window)
        {
            // The point sits 64 units in from the window's left edge and 23 down from its top. The
            // scroll offset is added so the point follows the first row when the rows are
            // scrolled.
            return new Vector2(window.WindowBounds.Left + 64, window.WindowBounds.Top + window.ScrollOffsetY + 23);
        }
    }
}
