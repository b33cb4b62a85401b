using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Renderer;

namespace Screens
{
    /// <summary>
    /// The stack of screens. The top screen gets input, updates and draws; screens under it do
    /// so only as their flags ask.
    /// </summary>
    public static class ScreenStorage
    {
        private static List<Screen> m_screens = new List<Screen>();
        private static Game m_game;

        public static void Initialize(Game game)
        {
            m_game = game;
            m_screens.Clear();
        }

        public static void PushScreen(Screen screen)
        {
            m_screens.Add(screen);
        }

        /// <summary>
        /// Removes the top screen and hands applicatorInfo to the screen that is then on top.
        /// </summary>
        public static void PopScreen(string applicatorInfo)
        {
            m_screens.RemoveAt(m_screens.Count - 1);
            if (m_screens.Count > 0)
            {
                PeekScreen().OnRegainFocus(applicatorInfo);
            }
        }

        /// <summary>
        /// The top screen, or null when there is none.
        /// </summary>
        public static Screen PeekScreen()
        {
            return m_screens.Count > 0 ? m_screens[m_screens.Count - 1] : null;
        }

        public static void ClearScreens()
        {
            m_screens.Clear();
        }

        public static void HandleInput(TimeTracker gameTime)
        {
            foreach (Screen screen in Covered(s => s.InputWhenCovered))
            {
                screen.HandleInput(gameTime);
            }
        }

        public static void Update(TimeTracker gameTime)
        {
            foreach (Screen screen in Covered(s => s.UpdateWhenCovered))
            {
                screen.Update(gameTime);
            }
        }

        /// <summary>
        /// Clears the 3D view to SceneRenderer.ClearColor, then draws.
        /// </summary>
        public static void Draw(TimeTracker gameTime)
        {
            m_game.GraphicsDevice.Clear(SceneRenderer.ClearColor);
            foreach (Screen screen in Covered(s => s.DrawWhenCovered))
            {
                screen.Draw(gameTime);
            }
        }

        /// <summary>
        /// The covered screens that whenCovered selects, bottom first, then the top screen. A copy,
        /// so screens may push and pop while it is walked.
        /// </summary>
        private static List<Screen> Covered(System.Predicate<Screen> whenCovered)
        {
            List<Screen> screens = m_screens.FindAll(s => s != PeekScreen() && whenCovered(s));
            if (m_screens.Count > 0)
            {
                screens.Add(PeekScreen());
            }
            return screens;
        }
    }
}
