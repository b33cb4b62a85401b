using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The Guide stand-in as the game's screens use it: naming saves in the keyboard, and the
    /// trial's purchase path.
    /// </summary>
    public class GuideTests
    {
        /// <summary>
        /// Opens the keyboard on the menu's "New" entry, clears the default text, types the name and
        /// ends with Enter ('\r') or Escape ('\u001b'), as the window's text input would.
        /// </summary>
        private static void Name(string name, char end)
        {
            TestGame.Press(Keys.Enter);
            Assert.True(Guide.IsVisible);
            // The twenty backspaces come first so the typed name replaces the default text, as
            // long as that text is at most twenty characters.
            foreach (char c in new string('\b', 20) + name + end)
            {
                Guide.TypeCharacter(c);
            }
            Guide.Update();
        }

        [Fact]
        public void SaveMenuSavesTheNamesCompletedInTheKeyboard()
        {
            Game1 game = TestGame.Start();
            ComponentEditor editor = new ComponentEditor(game.GraphicsDevice, "", 0);
            new SaveMenu(true, editor, null, 0, new BackdropCubes(game.GraphicsDevice));

            // The first name makes the folder Trees and the second names the prop Oak inside it,
            // as the assertion on PropFiles shows.
            Name("Trees", '\r');
            Name("Oak", '\r');
            // Two frames pass before the checks; by then the editor must be back on top.
            TestGame.Frame();
            TestGame.Frame();

            Assert.Same(editor, ScreenStorage.PeekScreen());
            Assert.Equal("Oak", SaveManager.PropFiles[SaveManager.Folders.IndexOf("Trees")][0]);
            SaveManager.DeleteProp("Oak", SaveManager.Folders.IndexOf("Trees"));
            SaveManager.DeleteFolder("Trees");
        }

        [Fact]
        public void SaveMenuSavesNothingWhenTheKeyboardIsCancelled()
        {
            Game1 game = TestGame.Start();
            // The count is taken before the menu opens, so a cancelled keyboard must leave it
            // unchanged.
            int folders = SaveManager.Folders.Count;
            new SaveMenu(true, null, null, 0, new BackdropCubes(game.GraphicsDevice));

            Name("Trees", '\u001b');

            Assert.False(Guide.IsVisible);
            Assert.IsType<SaveErrorScreen>(ScreenStorage.PeekScreen());
            Assert.Equal(folders, SaveManager.Folders.Count);
        }

        [Fact]
        public void InTrialOnlineLeadsToThePurchasePath()
        {
            Game1 game = TestGame.Start();
            MenuScreen menu = new MenuScreen(game.GraphicsDevice, new BackdropCubes(game.GraphicsDevice));

            List<BasicTextMenuItem> items = TestGame.Field<List<BasicTextMenuItem>>(menu, "m_menuItems");

            Assert.Equal("Purchase", items[items.Count - 1].Text);
            Assert.Equal("Online", items[items.Count - 2].Text);
            // The test relies on two Up presses reaching Online, the item just before Purchase.
            TestGame.Press(Keys.Up);
            TestGame.Press(Keys.Up);
            TestGame.Press(Keys.Enter);

            Assert.IsType<GenericErrScreen>(ScreenStorage.PeekScreen());
            // The error screen's message is read from its private field to confirm it mentions
            // purchase.
            Assert.Contains("purchase", TestGame.Field<string>(ScreenStorage.PeekScreen(), "m_message"));
        }
    }
}
