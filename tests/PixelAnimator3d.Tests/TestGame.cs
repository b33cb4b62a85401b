using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PixelAnimator3d;
using Renderer;
using Screens;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The one running game that the tests drive: started once (MonoGame allows one Game at a
    /// time), with saves in a folder of its own, then stepped a frame at a time with given keys.
    /// </summary>
    public static class TestGame
    {
        private static Game1 m_game;

        public static Game1 Start()
        {
            if (m_game == null)
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                m_game = new Game1();
                m_game.RunOneFrame();
            }
            ScreenStorage.ClearScreens();
            Frame();
            return m_game;
        }

        /// <summary>
        /// One frame of input, update and draw, as Game1 runs them, with these keys held.
        /// </summary>
        public static void Frame(params Keys[] keys)
        {
            TimeTracker time = new TimeTracker();
            time.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
            ControlManager.UpdateInput(new KeyboardState(keys));
            ScreenStorage.HandleInput(time);
            ScreenStorage.Update(time);
            ScreenStorage.Draw(time);
            SceneRenderer.RenderScene();
            SceneRenderer.EndRendering();
        }

        /// <summary>
        /// Presses and releases a key.
        /// </summary>
        public static void Press(Keys key)
        {
            Frame(key);
            Frame();
        }

        /// <summary>
        /// A private field of one of the game's objects.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
