using System;
using System.Linq;
using System.Reflection;
using IonBall.Engine;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IonBall.Tests
{
    /// <summary>
    /// Runs the real game frame by frame in a window (under Xvfb where there is no display).
    /// </summary>
    public sealed class GameRunner : IDisposable
    {
        public readonly IonBall Game = new IonBall();

        public SceneManager Manager
        {
            get { return Game.Components.OfType<SceneManager>().FirstOrDefault(); }
        }

        public T Top<T>() where T : Scene
        {
            return Manager == null ? null : Manager.Scenes.LastOrDefault() as T;
        }

        /// <summary>Runs frames until the condition holds; fails after maxFrames.</summary>
        public void RunUntil(Func<bool> condition, int maxFrames = 1500)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                Game.RunOneFrame();
                if (condition())
                    return;
            }
            Assert.Fail("condition not reached in " + maxFrames + " frames");
        }

        public const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        public static void SetField(object owner, string name, object value)
        {
            owner.GetType().GetField(name, Private).SetValue(owner, value);
        }

        /// <summary>Starts a new game the way the title menu does and runs until its level is playing.</summary>
        public IBEngine EnterPlay(out GameScene scene)
        {
            RunUntil(() => Top<TitleScene>() != null);
            TitleScene title = Top<TitleScene>();
            RunUntilLevelStarted(() => typeof(TitleScene).GetMethod("LoadGame", Private).Invoke(title, null));
            scene = Manager.Scenes.OfType<GameScene>().Single();
            return Field<IBEngine>(scene, "m_Engine");
        }

        /// <summary>Does what starts a level and runs frames until the engine raises LevelStarted.</summary>
        public void RunUntilLevelStarted(Action start)
        {
            bool started = false;
            EventHandler<EventArgs> onStarted = (s, e) => started = true;
            EventManager.LevelStarted += onStarted;
            try
            {
                start();
                RunUntil(() => started, 3000);
            }
            finally
            {
                EventManager.LevelStarted -= onStarted;
            }
        }

        /// <summary>Unloads the scenes as the game does on leaving them, so the engine's shared state is cleared.</summary>
        public void Dispose()
        {
            if (Manager != null)
            {
                foreach (Scene scene in Manager.Scenes.ToArray())
                    Manager.RemoveScene(scene);
            }
            Game.Dispose();
        }
    }
}
