/*
 * Drives the start, menu, credits, loading and load-prop screens through TestGame frames and key
 * presses, checking which screen ScreenStorage holds on top and the menu's private selection
 * fields, read by name through TestGame.Field.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The start screen and the rules the menus rest on, through the game's own screens.
    /// </summary>
    public class MenuTests
    {
        [Fact]
        public void StartScreenHandsOverToMenuOnInput()
        {
            Game1 game = TestGame.Start();
            new StartScreen(game.GraphicsDevice);
            TestGame.Frame();
            // A frame with no key keeps the start screen on top, so the later hand-over comes from
            // Enter alone.
            Assert.IsType<StartScreen>(ScreenStorage.PeekScreen());

            TestGame.Frame(Keys.Enter);

            Assert.IsType<MenuScreen>(ScreenStorage.PeekScreen());
            Assert.Equal(0, ControlManager.ActiveMenuIndex);
        }

        [Fact]
        public void HeldKeyMovesTheHighlightOnce()
        {
            Game1 game = TestGame.Start();
            MenuScreen menu = new MenuScreen(game.GraphicsDevice, new BackdropCubes(game.GraphicsDevice));

            // Ten frames with Down held move the selection by just one, from 0 to 1, so a held key
            // counts once rather than once per frame.
            for (int i = 0; i < 10; i++)
            {
                TestGame.Frame(Keys.Down);
            }
            Assert.Equal(1, TestGame.Field<int>(menu, "m_iSelected"));

            // A frame without Down lets the next Down count again, taking the selection to 2.
            TestGame.Frame();
            TestGame.Frame(Keys.Down);
            Assert.Equal(2, TestGame.Field<int>(menu, "m_iSelected"));
            Assert.True(TestGame.Field<List<BasicTextMenuItem>>(menu, "m_menuItems")[2].IsActivated);
        }

        [Fact]
        public void UpFromTheFirstItemWrapsToTheLast()
        {
            Game1 game = TestGame.Start();
            MenuScreen menu = new MenuScreen(game.GraphicsDevice, new BackdropCubes(game.GraphicsDevice));

            // Up from the first item lands on the last index, count minus 1.
            TestGame.Press(Keys.Up);

            int count = TestGame.Field<List<BasicTextMenuItem>>(menu, "m_menuItems").Count;
            Assert.Equal(count - 1, TestGame.Field<int>(menu, "m_iSelected"));
        }

        [Fact]
        public void CreditsCloseBackToTheMenu()
        {
            Game1 game = TestGame.Start();
            MenuScreen menu = new MenuScreen(game.GraphicsDevice, new BackdropCubes(game.GraphicsDevice));
            menu.Credits();
            Assert.IsType<CreditsScreen>(ScreenStorage.PeekScreen());

            // Escape closes the credits and the same menu instance is on top again.
            TestGame.Press(Keys.Escape);

            Assert.Same(menu, ScreenStorage.PeekScreen());
        }

        [Fact]
        public void LoadingScreenShowsPleaseWaitOverItsPanel()
        {
            Game1 game = TestGame.Start();
            bool loaded = false;
            new LoadingTextScreen(new BackdropCubes(game.GraphicsDevice), () => loaded = true, "Loading");

            TestGame.Frame();
            // Samples a 400 by 40 strip centred on the viewport and expects at least one dark
            // pixel, each channel under 60.
            Color[] pixels = new Color[400 * 40];
            Point centre = game.GraphicsDevice.Viewport.Bounds.Center;
            game.GraphicsDevice.GetBackBufferData(new Rectangle(centre.X - 200, centre.Y - 20, 400, 40), pixels, 0, pixels.Length);
            Assert.Contains(pixels, p => p.R < 60 && p.G < 60 && p.B < 60);

            // The load action has run by the second frame.
            TestGame.Frame();
            Assert.True(loaded);
        }
    
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PoppedScreenHandsItsInfoToTheScreenBelow(bool confirm)
        {
            Game1 game = TestGame.Start();
            SaveManager.NewFolder("Empty");
            int index = SaveManager.Folders.IndexOf("Empty");
            new LoadPropScreen(game.GraphicsDevice, true, true, 0, new BackdropCubes(game.GraphicsDevice));
            // Down presses equal to the folder's index move the highlight onto Empty, then X asks
            // to delete it.
            for (int i = 0; i < index; i++)
            {
                TestGame.Press(Keys.Down);
            }

            TestGame.Press(Keys.X);
            Assert.IsType<DeleteConfirm>(ScreenStorage.PeekScreen());
            // Enter alone picks the answer that keeps the folder; Down first moves to the answer
            // that deletes it.
            if (confirm)
            {
                TestGame.Press(Keys.Down);
            }
            TestGame.Press(Keys.Enter);

            Assert.IsType<LoadPropScreen>(ScreenStorage.PeekScreen());
            Assert.Equal(!confirm, SaveManager.Folders.Contains("Empty"));
            // A kept folder is deleted here, so no test leaves it behind.
            if (!confirm)
            {
                SaveManager.DeleteFolder("Empty");
            }
        }
    }
}
