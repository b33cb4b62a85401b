/*
 * Loops a step sequencer in which each added sound has five rows of on/off steps, one step per
 * bar, each lasting m_speed milliseconds. Update advances a millisecond timer and wraps it at
 * TotalTime. Whenever the timer enters a new step, Update plays every sound whose flag is set in
 * any row at that step. FlipSound edits the grid and NumBars resizes it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq;
using Renderer;

namespace SoundManagement
{
    public class MusicTrack
    {
        List<int> m_Sounds;
        List<List<List<bool>>> m_playPoints;
        int m_iTimer;
        int m_speed = 300;
        /// <summary>
        /// Only the NumBars setter resizes the rows; writing this field directly leaves row lengths
        /// as they are.
        /// </summary>
        public int m_numBars = 16;

        public MusicTrack()
        {
            m_Sounds = new List<int>();
            m_playPoints = new List<List<List<bool>>>();
        }

        /// <summary>
        /// i is the id passed to SoundPlayer, while the grid is indexed by the order sounds were
        /// added, which is what FlipSound's sound argument means.
        /// </summary>
        public void AddSound(int i)
        {
            m_Sounds.Add(i);
            m_playPoints.Add(new List<List<bool>>());
            for (int a = 0; a < 5; ++a)
            {
                m_playPoints.Last().Add(new List<bool>());
                for (int b = 0; b < m_numBars; ++b)
                {
                    m_playPoints.Last()[a].Add(false);
                }
            }
        }

        public void FlipSound(int sound, int pitch, int time)
        {
            m_playPoints[sound][pitch][time] = !m_playPoints[sound][pitch][time];
        }

        public int NumBars
        {
            get
            {
                return m_numBars;
            }
            // Shrinking trims steps from the end of every row and growing appends silent steps;
            // going from 16 to 12 drops steps 12 to 15. The timer is left for the next Update to
            // wrap.
            set
            {
                if (m_numBars != value)
                {
                    if (m_numBars > value)
                    {
                        int diff = m_numBars - value;
                        for (int a = 0; a < m_playPoints.Count; ++a)
                        {
                            for (int b = 0; b < m_playPoints[a].Count; ++b)
                            {
                                m_playPoints[a][b].RemoveRange(m_playPoints[a][b].Count - diff, diff);
                            }
                        }
                    }
                    else
                    {
                        int diff = value - m_numBars;
                        for (int a = 0; a < m_playPoints.Count; ++a)
                        {
                            for (int b = 0; b < m_playPoints[a].Count; ++b)
                            {
                                for (int c = 0; c < diff; ++c)
                                {
                                    m_playPoints[a][b].Add(false);
                                }
                            }
                        }
                    }
                    m_numBars = value;
                }
            }
        }

        public void Update(TimeTracker gameTime)
        {
            int oldTime = m_iTimer;
            m_iTimer += gameTime.ElapsedMilli;
            // Wraps the timer into one loop, also when NumBars has shrunk below it or a frame is
            // longer than a whole loop (16*300=4800 ms by default).
            if (m_iTimer >= m_numBars * m_speed)
            {
                m_iTimer %= m_numBars * m_speed;
            }
            // A step plays only when the timer crosses into it, and only the step landed on. For
            // example, 590 plus 20 ms moves from step 1 to step 2 and plays step 2, while 4790
            // plus 20 wraps to 10 and plays step 0. From a start of 0, step 0 first plays on the
            // first wrap.
            if (Math.Floor((float)oldTime / (float)m_speed) != Math.Floor((float)m_iTimer / (float)m_speed))
            {
                int step = (int)Math.Floor((float)m_iTimer / (float)m_speed);
                for (int a = 0; a < m_playPoints.Count; ++a)
                {
                    for (int b = 0; b < m_playPoints[a].Count; ++b)
                    {
                        if (m_playPoints[a][b][step])
                        {
                            // The third argument is -1 + 2b/(rows+1), so with five rows b = 0
                            // gives -1 and b = 4 gives about 0.33.
                            SoundPlayer.PlaySound(m_Sounds[a], 1f, (2 * b) / (float)(m_playPoints[a].Count + 1) - 1);
                        }
                    }
                }
            }
        }

        public int Timer
        {
            get
            {
                return m_iTimer;
            }
            set
            {
                // Wraps into one loop; 5000 with 16 bars of 300 ms gives 200.
                m_iTimer = value % (m_numBars * m_speed);
            }
        }

        public int TotalTime
        {
            get
            {
                return m_speed * m_numBars;
            }
        }
    }
}
