/*
 * Edits a step-sequenced music track on a grid of flat-coloured squares: each added sound gets
 * five rows, and each row has one cell per bar of the track. HandleInput moves a wrapping cursor
 * over the grid and toggles cells through MusicTrack.FlipSound, flipping each cell's colour
 * between gray and white. When the cursor sits on the extra row just below the grid, activating
 * adds a sound instead. Update advances the track only while playback is toggled on. Draw lays out
 * the grid, the cursor and a vertical playhead bar whose x follows the track's Timer over
 * TotalTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoundManagement;
using Renderer;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Screens
{
    public class MusicEditor : Screen
    {
        /// <summary>
        /// One inner list per grid row and one sprite per bar; rows come in groups of five per
        /// sound, so row r belongs to sound r / 5.
        /// </summary>
        List<List<SpriteInstance>> m_sprsBg;
        SpriteInstance m_highlight;
        SpriteInstance m_cursor;

        MusicTrack m_song;
        int m_cursorX;
        /// <summary>
        /// m_cursorY runs from 0 to m_sprsBg.Count inclusive; the value Count means the empty row
        /// under the grid that adds a sound.
        /// </summary>
        int m_cursorY;

        bool m_bPlaying;

        public MusicEditor()
            : base(false,false,false)
        {
            SoundPlayer.Init();
            m_sprsBg = new List<List<SpriteInstance>>();

          
            m_song = new MusicTrack();

            
           m_highlight =  TextureContainer.GetSprite("images/whitesquare", new Microsoft.Xna.Framework.Vector2(), 101);

           m_cursor = TextureContainer.GetSprite("images/whitesquare", new Microsoft.Xna.Framework.Vector2(), 102);
           m_cursor.FlatColor = true;
           m_cursor.Alpha = .5f;
            
            
            m_highlight.FlatColor=true;
            m_highlight.Alpha = .5f;

            m_cursor.WidthScale = 50;

            
            m_highlight.SurfaceScale = new Microsoft.Xna.Framework.Vector2(10, 900);


            m_cursorX = 0;
            m_cursorY = 0;
        }

        public override void Draw(Renderer.TimeTracker gameTime)
        {
            for (int i=0;i<m_sprsBg.Count;i++)
            {
                for (int j=0;j<m_sprsBg[i].Count;j++)
                {
                    m_sprsBg[i][j].Draw(gameTime);
                }
            }

            // On the add row there is no sprite to copy, so the cursor uses the grid's own
            // spacing: with 5 rows, y = -200 + 5 * 50 = 50.
            if (m_cursorY >= m_sprsBg.Count)
            {
                m_cursor.Position = new Microsoft.Xna.Framework.Vector2(-300f+(float)m_cursorX * 50, -200 + (float)m_cursorY * 50);
            }
            else
            {

                m_cursor.Position = m_sprsBg[m_cursorY][m_cursorX].Position;
            }
            
            
            m_cursor.Draw(gameTime);

            // Playhead x: with 8 bars and the timer halfway through TotalTime, -300 + 0.5 * 8 * 50
            // = -100, the left edge of bar 4.
            float location = ((float)m_song.Timer / (float)m_song.TotalTime);

            m_highlight.Position =  new Microsoft.Xna.Framework.Vector2(-300 + location * m_song.NumBars * 50, 0);

            m_highlight.Draw(gameTime);
        }

        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B))
            {
                m_bPlaying = !m_bPlaying;
            }

            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex))
            {

                if (m_cursorY >= m_sprsBg.Count)
                {
                   
                    
                    AddSound();
                }
                else
                {
                    // Row 7 maps to sound 1, row 2 of that sound; the sprite colour is then
                    // flipped to mirror the new state.
                    m_song.FlipSound(m_cursorY / 5, m_cursorY % 5, m_cursorX);


                    if (m_sprsBg[m_cursorY][m_cursorX].Color == Microsoft.Xna.Framework.Color.White)
                    {
                        m_sprsBg[m_cursorY][m_cursorX].Color = Microsoft.Xna.Framework.Color.Gray;
                    }
                    else
                    {
                        m_sprsBg[m_cursorY][m_cursorX].Color = Microsoft.Xna.Framework.Color.White;
                    }
                }
            }
            if (ControlManager.PressedLeft(ControlManager.ActiveMenuIndex))
            {
                m_cursorX--;
                if (m_cursorX <0)
                {
                    m_cursorX = m_song.NumBars-1;
                }
            }
            if (ControlManager.PressedRight(ControlManager.ActiveMenuIndex))
            {
                m_cursorX++;
                if (m_cursorX >= m_song.NumBars)
                {
                    m_cursorX = 0;
                }
            }
            if (ControlManager.PressedUp(ControlManager.ActiveMenuIndex))
            {
                m_cursorY--;
                if (m_cursorY <0)
                {
                    // Wrapping up from the top lands on the add row, not the last grid row.
                    m_cursorY = m_sprsBg.Count;
                }
            }
            if (ControlManager.PressedDown(ControlManager.ActiveMenuIndex))
            {
                m_cursorY++;
                if (m_cursorY > m_sprsBg.Count)
                {
                    m_cursorY = 0;
                }
            }
        }

        public void AddSound()
        {
            m_song.AddSound(0);

            // Adds five rows for the new sound. m_sprsBg.Count is read after each row is added, so
            // the row's own index is Count - 1.
            for (int i=0;i<5;i++)
            {
                m_sprsBg.Add(new List<SpriteInstance>());
                for (int j=0;j<m_song.NumBars;j++)
                {
                    // Cells sit 50 units apart from (-300, -200), the same spacing Draw uses for
                    // the cursor on the add row.
                    m_sprsBg.Last().Add(TextureContainer.GetSprite( "images/whitesquare",
                        new Microsoft.Xna.Framework.Vector2(-300 + (float)j * 50, -200 + (float)(m_sprsBg.Count - 1) * 50), 100));
                    m_sprsBg.Last().Last().Color = Microsoft.Xna.Framework.Color.Gray;
                    m_sprsBg.Last().Last().FlatColor = true;
                    m_sprsBg.Last().Last().WidthScale = 45;
                }
            }
        }
        public override void Update(Renderer.TimeTracker gameTime)
        {
            // B in HandleInput toggles this flag; while it is off the track's timer, and so the
            // playhead, stays where it is.
            if (m_bPlaying)
            {
                m_song.Update(gameTime);
            }
        }
    }
}
