using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The app options (ControlOptMenu) as the model editor's pause menu opens them: settings
    /// kept over a restart, and the ambient music switch.
    /// </summary>
    public class OptionsTests
    {
        /// <summary>
        /// Opens a new model editor, pauses it with Start and picks "App Options"; returns the
        /// pause menu, with the options menu open and its first item (Sensitivity) selected.
        /// </summary>
        private static PauseMenu OpenAppOptions()
        {
            Game1 game = TestGame.Start();
            ComponentEditor editor = new ComponentEditor(game.GraphicsDevice, "", 0);
            TestGame.Press(Keys.Tab);
            PauseMenu pause = TestGame.Field<PauseMenu>(editor, "m_pause");
            List<BasicTextMenuItem> items = TestGame.Field<List<BasicTextMenuItem>>(pause, "m_menuItems");
            for (int i = 0; i < items.FindIndex(item => item.Text == "App Options"); i++)
            {
                TestGame.Press(Keys.Down);
            }
            TestGame.Press(Keys.Enter);
            Assert.NotNull(TestGame.Field<ControlOptMenu>(pause, "m_appOptMenu"));
            return pause;
        }

        [Fact]
        public void OptionsChangedByKeysAreReadBackAfterARestart()
        {
            OpenAppOptions();
            float sensitivity = SaveManager.CamSensitivity;
            bool invert = SaveManager.InvertYAxis;
            bool music = SaveManager.BuildMusic;

            for (int i = 0; i < 10; i++)
            {
                TestGame.Frame(Keys.D);
            }
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Escape);
            TestGame.Press(Keys.Escape);
            SaveManager.InitLoad();

            // Ten 16 ms frames at full stick, at half a unit a second.
            Assert.Equal(sensitivity + 10 * 0.016f / 2, SaveManager.CamSensitivity, 0.0001f);
            Assert.Equal(!invert, SaveManager.InvertYAxis);
            Assert.Equal(!music, SaveManager.BuildMusic);
            SaveManager.CamSensitivity = sensitivity;
            SaveManager.InvertYAxis = invert;
            SaveManager.BuildMusic = music;
            SaveManager.SaveSetting();
            Game1.PlayAmbientTrack();
        }

        [Fact]
        public void AmbientMusicOffPausesTheTrackAndOnPlaysItAgain()
        {
            OpenAppOptions();
            Assert.True(SaveManager.BuildMusic);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            TestGame.Press(Keys.Down);
            TestGame.Press(Keys.Down);

            TestGame.Press(Keys.Enter);
            Assert.Equal(MediaState.Paused, MediaPlayer.State);

            TestGame.Press(Keys.Enter);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
        }
    }
}
