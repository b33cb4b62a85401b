/*
 * Checks the music editor's grid layout and how a track's timer wraps. One test drives a fresh
 * editor with Enter then Up and reads its private cell rows and cursor. The other sets a track's
 * timer, shortens the track, then runs a single 16 ms update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Renderer;
using Screens;
using SoundManagement;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The music editor's grid and the track it plays.
    /// </summary>
    public class MusicTests
    {
        [Fact]
        public void AddSoundRowIsBelowTheLastRowOfCells()
        {
            TestGame.Start();
            MusicEditor editor = new MusicEditor();
            TestGame.Press(Keys.Enter);
            TestGame.Press(Keys.Up);

            List<List<SpriteInstance>> rows = TestGame.Field<List<List<SpriteInstance>>>(editor, "m_sprsBg");
            // Five rows of cells, with the first cell of the first row at (-300, -200).
            Assert.Equal(5, rows.Count);
            Assert.Equal(new Vector2(-300, -200), rows[0][0].Position);
            // The cursor sits 50 units below the first cell of the last row, at index 4.
            Assert.Equal(rows[4][0].Position + new Vector2(0, 50), TestGame.Field<SpriteInstance>(editor, "m_cursor").Position);
        }

        [Fact]
        public void ShorterTrackWrapsATimerPastItsEnd()
        {
            TestGame.Start();
            MusicTrack track = new MusicTrack();
            track.AddSound(0);
            track.Timer = 4000;
            track.NumBars = 4;
            TimeTracker time = new TimeTracker();
            time.Update(new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(16)));

            track.Update(time);

            // The timer moves from 4000 to 4016 after the frame, and then wraps by TotalTime. For
            // example, a TotalTime of 3000 would give 4016 % 3000 = 1016.
            Assert.Equal(4016 % track.TotalTime, track.Timer);
        }
    }
}
