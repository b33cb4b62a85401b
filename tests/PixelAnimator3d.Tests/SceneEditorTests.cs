using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Renderer;
using SceneComponents;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The scene editor as New Scene opens it: a sample prop placed, keyed and removed with the
    /// editor's keys, the scene options, and scenes saved, listed and opened by Load Scene.
    /// </summary>
    public class SceneEditorTests
    {
        /// <summary>
        /// Holds these keys for a number of frames (16 ms each).
        /// </summary>
        private static void Hold(int frames, params Keys[] keys)
        {
            for (int i = 0; i < frames; i++)
            {
                TestGame.Frame(keys);
            }
        }

        /// <summary>
        /// The lines of one entry of a list screen's items.
        /// </summary>
        private static List<string> Entry(Screen screen, string field, int index)
        {
            return ((ImageDescriptionItem)TestGame.Field<List<MenuSelectionItem>>(screen, field)[index]).Text;
        }

        [Fact]
        public void PropKeyedAtTwoPlacesIsBetweenThemAndRemoveModelTakesItOut()
        {
            Game1 game = TestGame.Start();
            SceneEditor editor = new SceneEditor(game.GraphicsDevice);
            TestGame.Press(Keys.X);
            TestGame.Press(Keys.Enter);
            // Load Pixel Model lists the folders; Up wraps to Cancel, then to Sample Models.
            TestGame.Press(Keys.Up);
            TestGame.Press(Keys.Up);
            TestGame.Press(Keys.Enter);
            List<MenuSelectionItem> props = TestGame.Field<List<MenuSelectionItem>>(ScreenStorage.PeekScreen(), "m_iconImageButtons");
            int tree = props.FindIndex(p => p is ImageDescriptionItem item && item.Text[0] == "Tree");
            for (int i = 0; i < tree; i++)
            {
                TestGame.Press(Keys.Down);
            }
            TestGame.Press(Keys.Enter);
            Assert.Same(editor, ScreenStorage.PeekScreen());
            List<AnimComponentInstance> instances = TestGame.Field<List<AnimComponentInstance>>(editor, "m_instances");
            AnimComponentInstance prop = Assert.Single(instances);

            // The prop opens in move mode: the stick keys it where the timeline stands, RT moves
            // the timeline 480 ms a frame and LT back.
            Hold(3, Keys.D);
            Vector3 first = prop.GetPosition();
            Hold(2, Keys.C);
            Hold(6, Keys.A);
            Vector3 second = prop.GetPosition();
            TestGame.Frame(Keys.Z);

            Assert.Equal(new List<int> { 0, 960 }, prop.KeyframeTimes.GetRange(1, 2));
            Assert.Equal(480, (int)editor.TimeLine.CurTime);
            Assert.True(Vector3.Distance(Vector3.Lerp(first, second, 0.5f), prop.GetPosition()) < 0.01f);
            Assert.True(Vector3.Distance(first, second) > 3);

            // Halfway the prop is back under the cursor, where Y opens Remove Model on it.
            TestGame.Press(Keys.Escape);
            TestGame.Press(Keys.Y);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);

            Assert.Empty(instances);
        }

        [Fact]
        public void CameraBeforeTheKeysHoldsTheFirstKeyLeftAfterAnErase()
        {
            Game1 game = TestGame.Start();
            SceneEditor editor = new SceneEditor(game.GraphicsDevice);
            editor.EditCamera();
            CameraController camera = TestGame.Field<CameraController>(editor, "m_cam");
            // RT moves the camera timeline 160 ms a frame and LT back; A keys the camera there.
            TestGame.Frame(Keys.C);
            TestGame.Press(Keys.Enter);
            Hold(3, Keys.C);
            Hold(10, Keys.W);
            TestGame.Press(Keys.Enter);
            Vector3 kept = camera.CamPos;

            // Back on the first key, Y erases it; before the key that is left the camera stays there.
            Hold(3, Keys.Z);
            TestGame.Press(Keys.Y);
            TestGame.Frame(Keys.Z);

            Assert.True(Vector3.Distance(kept, camera.CamPos) < 0.01f);
        }

        [Fact]
        public void SceneOptionsLengthAndSkyColourReachTheSceneAndItsSavedFile()
        {
            Game1 game = TestGame.Start();
            SceneEditor editor = new SceneEditor(game.GraphicsDevice);
            TestGame.Press(Keys.Tab);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            // Scene Length grows 20 s a second from 60 s; leaving the options rounds it to seconds.
            Hold(10, Keys.D);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            Hold(30, Keys.D);
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Escape);
            TestGame.Press(Keys.Escape);
            Color sky = SceneRenderer.ClearColor;

            Assert.Equal(63000, editor.EndTime);
            Assert.NotEqual(Color.SkyBlue, sky);

            SaveManager.NewScene("Options", editor.EndTime, true);
            editor.Save(SaveManager.GetSceneWriter("Options"));
            SceneEditor.SetDefaultParams();
            SceneEditor loaded = new SceneEditor(null, "Options", game.GraphicsDevice, null, null, null);
            SaveManager.DeleteScene("Options");

            Assert.Equal(63000, loaded.EndTime);
            Assert.Equal(sky, SceneRenderer.ClearColor);
        }

        [Fact]
        public void SavedSceneKeepsItsRunTimeInLoadSceneAfterSaveAsOverItAndOpensWithItsProp()
        {
            Game1 game = TestGame.Start();
            SceneEditor editor = new SceneEditor(game.GraphicsDevice);
            BackdropCubes cubes = new BackdropCubes(game.GraphicsDevice);
            new SaveMenu(false, null, editor, 0, cubes);
            TestGame.Press(Keys.Enter);
            foreach (char c in new string('\b', 20) + "Pond\r")
            {
                Guide.TypeCharacter(c);
            }
            Guide.Update();

            // A prop placed as Load Model places it, then Save Scene As over the scene just saved
            // (listed first), confirming with Yes.
            editor.AddPropInstance("Tree", SaveManager.Folders.Count, true);
            SaveMenu saveAs = new SaveMenu(false, null, editor, 0, cubes);
            List<string> saved = Entry(saveAs, "m_menuItems", 1);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);

            LoadPropScreen load = new LoadPropScreen(game.GraphicsDevice, false, false, 0, cubes);
            List<string> listed = Entry(load, "m_iconImageButtons", 0);
            TestGame.Press(Keys.Enter);
            SaveManager.DeleteScene("Pond");

            Assert.Equal("Pond", saved[0]);
            Assert.Equal("Run Time:60 sec", saved[2]);
            Assert.Equal("Pond", listed[0]);
            Assert.Equal("Run Time:60 sec", listed[2]);
            SceneEditor opened = Assert.IsType<SceneEditor>(ScreenStorage.PeekScreen());
            Assert.NotSame(editor, opened);
            Assert.Equal("Tree", Assert.Single(TestGame.Field<List<AnimComponentInstance>>(opened, "m_instances")).AnimFile);
        }
    }
}
