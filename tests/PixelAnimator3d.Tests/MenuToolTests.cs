using Menu;
using Menu.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The menu tools that keep their own selection: the material editor's surface grid and the
    /// nested item container.
    /// </summary>
    public class MenuToolTests
    {
        /// <summary>
        /// Presses and releases a key, with the tool handling input on each of the two frames.
        /// </summary>
        private static void Press(System.Action<TimeTracker> handleInput, Keys key)
        {
            TestGame.Frame(key);
            handleInput(new TimeTracker());
            TestGame.Frame();
            handleInput(new TimeTracker());
        }

        [Fact]
        public void MaterialEditorSurfaceIsTheActivatedCellNotTheHoveredOne()
        {
            TestGame.Start();
            MaterialEditor editor = new MaterialEditor();
            // Three slider rows, then column 0 of the second grid row.
            for (int i = 0; i < 4; i++)
            {
                Press(editor.HandleInput, Keys.Down);
            }
            Press(editor.HandleInput, Keys.Enter);
            Assert.Equal(4, editor.Surface);

            Press(editor.HandleInput, Keys.Right);

            Assert.Equal(4, editor.Surface);
        }

        [Fact]
        public void RemovingTheFocusedLastItemKeepsTheContainerUsable()
        {
            TestGame.Start();
            SelItemContainer container = new SelItemContainer();
            int pressed = 0;
            container.AddItem(new ButtonItem("First", () => pressed++));
            container.AddItem(new ButtonItem("Second", () => { }));
            Press(container.HandleInput, Keys.Enter);
            Press(container.HandleInput, Keys.Down);

            container.RemoveItem(1);
            Press(container.HandleInput, Keys.Enter);

            Assert.Equal(1, pressed);
        }
    }
}
