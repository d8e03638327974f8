using System;
using System.Linq;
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

        public void Dispose()
        {
            Game.Dispose();
        }
    }
}
