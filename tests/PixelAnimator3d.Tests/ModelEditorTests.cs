using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Renderer3D;
using SceneComponents;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The model editor (ComponentEditor) driven by keys: drawing and recolouring blocks, and
    /// loading and quick-saving a model.
    /// </summary>
    public class ModelEditorTests
    {
        /// <summary>
        /// Opens a colour picker with this key, holds a key in it for some frames (WASD moves the
        /// picker's cursor, Z darkens) and takes the colour with A.
        /// </summary>
        private static void PickColour(Keys open, Keys held, int frames)
        {
            TestGame.Press(open);
            for (int i = 0; i < frames; i++)
            {
                TestGame.Frame(held);
            }
            TestGame.Press(Keys.Enter);
        }

        /// <summary>
        /// Moves the pause menu's highlight down to the item with this text and activates it.
        /// </summary>
        private static void Choose(PauseMenu pause, string text)
        {
            while (TestGame.Field<List<BasicTextMenuItem>>(pause, "m_menuItems")[TestGame.Field<int>(pause, "m_iSelected")].Text != text)
            {
                TestGame.Press(Keys.Down);
            }
            TestGame.Press(Keys.Enter);
        }

        /// <summary>
        /// Names a save in the open keyboard, then runs frames until the editor has written it.
        /// </summary>
        private static void Name(string name)
        {
            foreach (char c in new string('\b', 20) + name + '\r')
            {
                Guide.TypeCharacter(c);
            }
            Guide.Update();
            TestGame.Frame();
            while (ScreenStorage.PeekScreen() is LoadingTextScreen)
            {
                TestGame.Frame();
            }
        }

        [Fact]
        public void ReplaceColourRecoloursEveryBlockOfThatColourAndKeepsTheirTypes()
        {
            Game1 game = TestGame.Start();
            ComponentEditor editor = new ComponentEditor(game.GraphicsDevice, "", 0);
            ShapeHoldingBigBox frame = editor.Controller.Frames[0];

            // A grey block, then a block of a picked colour beside it.
            Vector3 grey = editor.Controller.GetAimGridCenter();
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.D);
            Vector3 other = editor.Controller.GetAimGridCenter();
            PickColour(Keys.Escape, Keys.S, 20);
            TestGame.Press(Keys.Enter);
            Color otherColour = frame.GetBlockColor((int)other.X, (int)other.Y, (int)other.Z).Value;

            // Replace the grey block's colour (which becomes the drawing colour), draw a block in
            // it above, then replace that colour once more from the new block.
            TestGame.Press(Keys.A);
            PickColour(Keys.Y, Keys.Z, 30);
            TestGame.Press(Keys.W);
            Vector3 fresh = editor.Controller.GetAimGridCenter();
            TestGame.Press(Keys.Enter);
            PickColour(Keys.Y, Keys.D, 30);

            Color replaced = frame.GetBlockColor((int)fresh.X, (int)fresh.Y, (int)fresh.Z).Value;
            Assert.NotEqual(otherColour.ToVector3(), replaced.ToVector3());
            Assert.Equal(replaced, frame.GetBlockColor((int)grey.X, (int)grey.Y, (int)grey.Z));
            Assert.Equal(otherColour, frame.GetBlockColor((int)other.X, (int)other.Y, (int)other.Z));
            foreach (Vector3 block in new[] { grey, other, fresh })
            {
                // Drawn blocks are of type 1, and the stored colour carries the type in alpha.
                Assert.Equal((byte)1, frame.GetBlockType((int)block.X, (int)block.Y, (int)block.Z));
                Assert.Equal(1, frame.GetBlockColor((int)block.X, (int)block.Y, (int)block.Z).Value.A);
            }
        }

        [Fact]
        public void LoadedModelQuickSavesIntoItsOwnFolderAfterANewFolderIsMade()
        {
            Game1 game = TestGame.Start();
            // A new folder goes first, and so does each new model in it.
            SaveManager.NewFolder("Cars");
            ShapeHoldingBigBox model = new ShapeHoldingBigBox(2, 1, 1);
            model.SetBlock(0, 0, 0, 1, Color.Red);
            model.SetBlock(1, 0, 0, 2, Color.Blue);
            foreach (string name in new[] { "Jeep", "Van" })
            {
                SaveManager.NewProp(name, 0);
                BinaryWriter writer = SaveManager.GetPropWriter(name, 0);
                AnimComponent.SaveDefinition(writer, new List<ShapeHoldingBigBox> { model }, true, 0.3f);
                writer.Close();
            }

            // Load Model: the first folder, then its second model, Jeep.
            new LoadPropScreen(game.GraphicsDevice, true, true, 0, new BackdropCubes(game.GraphicsDevice));
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            TestGame.Frame();
            ComponentEditor editor = Assert.IsType<ComponentEditor>(ScreenStorage.PeekScreen());
            ShapeHoldingBigBox frame = Assert.Single(editor.Controller.Frames);
            Vector3 corner = frame.GetFilledRect().Min;
            Assert.Equal(new Color(Color.Red, 1), frame.GetBlockColor((int)corner.X, (int)corner.Y, (int)corner.Z));
            Assert.Equal(new Color(Color.Blue, 2), frame.GetBlockColor((int)corner.X + 1, (int)corner.Y, (int)corner.Z));

            // Save Model As, make the folder Trucks there and back out, then Save Model.
            TestGame.Press(Keys.Tab);
            PauseMenu pause = TestGame.Field<PauseMenu>(editor, "m_pause");
            Choose(pause, "Save Model As");
            TestGame.Press(Keys.Enter);
            Name("Trucks");
            TestGame.Press(Keys.Escape);
            TestGame.Press(Keys.Escape);
            Choose(pause, "Save Model");
            while (ScreenStorage.PeekScreen() is LoadingTextScreen)
            {
                TestGame.Frame();
            }

            int cars = SaveManager.Folders.IndexOf("Cars");
            Assert.Same(editor, ScreenStorage.PeekScreen());
            Assert.Equal(new List<string> { "Jeep", "Van" }, SaveManager.PropFiles[cars]);
            Assert.True(SaveManager.IsValidProp("Jeep", SaveManager.Folders.IndexOf("Trucks")));

            // Save Model As Jeep2 in Trucks: Save Model in the same pause menu then saves Jeep2.
            TestGame.Press(Keys.Tab);
            pause = TestGame.Field<PauseMenu>(editor, "m_pause");
            Choose(pause, "Save Model As");
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Enter);
            Name("Jeep2");
            Choose(pause, "Save Model");
            while (ScreenStorage.PeekScreen() is LoadingTextScreen)
            {
                TestGame.Frame();
            }

            Assert.Equal(new List<string> { "Jeep2" }, SaveManager.PropFiles[SaveManager.Folders.IndexOf("Trucks")]);
            Assert.True(SaveManager.IsValidProp("Jeep", SaveManager.Folders.IndexOf("Trucks")));
            SaveManager.DeleteProp("Jeep2", SaveManager.Folders.IndexOf("Trucks"));
            SaveManager.DeleteProp("Jeep", cars);
            SaveManager.DeleteProp("Van", cars);
            SaveManager.DeleteFolder("Cars");
            SaveManager.DeleteFolder("Trucks");
        }
    }
}
