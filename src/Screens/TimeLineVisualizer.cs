/*
 * Draws a horizontal timeline that follows the camera: a bar, a cue at the current time, coloured
 * markers for key frames, a time label, a row of controller button icons and a translucent
 * background. Key times are kept in m_keyFrames in ascending order, with m_keyCues and m_keyCues2
 * as parallel lists of marker sprites and their black outline sprites, so AddKey and RemoveKey
 * change all three lists at the same index. Setting CurTime clamps it to MinTime..MaxTime,
 * refreshes the label and calls the Action delegate, if one is set, with the new time as an int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Renderer;
using PixelAnimator3d;

namespace Screens
{
    public class TimeLineVisualizer
    {
        public delegate void ChangeCurTimeAction(int timeSet);

        public int MinTime;
        public int MaxTime;
        private float m_curTime;
        private List<int> m_keyFrames;

        SpriteInstance m_bar;
        SpriteInstance m_cue;
        /// <summary>
        /// Parallel to m_keyFrames: entry i marks key time m_keyFrames[i].
        /// </summary>
        List<SpriteInstance> m_keyCues;

        SpriteInstance m_bar2;
        SpriteInstance m_cue2;
        List<SpriteInstance> m_keyCues2;

        string m_timeLabel;
        ChangeCurTimeAction m_action;

        List<SpriteInstance> m_imgs;
        SpriteInstance m_bg;

        public TimeLineVisualizer(int frameVal, int maxTime, int minTime, bool usesShouldersOnly)
        {
            MaxTime = maxTime;
            MinTime = minTime;
            // Depths used here are 1000 for the background, 97 for the bar, 98 for the cue and
            // just above 99 for key markers.
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 1000f);
            m_bg.SurfaceScale = new Vector2(270,70);
            m_bg.FlatColor = true;
            m_bg.Alpha = .7f;
            m_bar = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetCameraPosition(), 97f);
            // Bar width is 80% of the screen width minus 40, for example 984 on a 1280-wide
            // screen.
            m_bar.SurfaceScale = new Vector2(Renderer.SceneRenderer.GetScreenDim().X * .8f - 40f, 10f);

            m_cue = TextureContainer.GetSprite("images/whitesquare", SceneRenderer.GetCameraPosition(), 98f);
            m_cue.SurfaceScale = new Vector2(6f, 70f);


            m_bar.Color = Color.White;
            m_cue.Color = Color.LightSkyBlue;
            m_cue.FlatColor = true;
            m_bar.FlatColor = true;

            // Black copies 2 units larger and .001 lower in depth, moved onto the originals on
            // each Draw.
            m_cue2 = (SpriteInstance)m_cue.Clone();
            m_bar2 = (SpriteInstance)m_bar.Clone();
            m_cue2.SurfaceScale = m_cue.SurfaceScale + new Vector2(2, 2);
            m_bar2.SurfaceScale = m_bar.SurfaceScale + new Vector2(2, 2);
            m_cue2.Depth -= .001f;
            m_cue2.Color = Color.Black;
            m_bar2.Depth -= .001f;
            m_bar2.Color = Color.Black;

            m_curTime = frameVal;
            // Integer division by 10 then float division by 100, so a time of 12345 shows as
            // 12.34; the constructor sets the time directly, without clamping or calling the
            // delegate.
            m_timeLabel = "Time: " + (int)m_curTime/10/100f;

            m_keyFrames = new List<int>();
            m_keyCues = new List<SpriteInstance>();
            m_keyCues2 = new List<SpriteInstance>();

            m_action = null;

            m_imgs = new List<SpriteInstance>();
            //LT LB RB RT
            if (usesShouldersOnly)
            {
                // Shoulder-only mode has four icons; otherwise LS sits in the middle, giving five,
                // and Draw lays the icons out by that count.
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.LT));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.LB));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.RB));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.RT));
            }
            else
            {
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.LT));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.LB));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.LS));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.RB));
                m_imgs.Add(ButtonManager.GetButtonBig(BUTTON_TYPES.RT));
            }
            
        }
        public ChangeCurTimeAction Action
        {
            get { return m_action; }
            set { m_action = value; }
        }
        public void AddKey(int time, Color c, float depth)
        {
            // A new time is inserted before the first larger key so the list stays sorted, or
            // appended when it is the largest; keys 10, 30 plus time 20 give 10, 20, 30.
            if (!m_keyFrames.Contains(time))
            {
                for (int i = 0; i < m_keyFrames.Count; i++)
                {
                    if (m_keyFrames[i] > time)
                    {
                        m_keyFrames.Insert(i, time);

                        // Marker depth is 99 plus depth / 100, so depth 50 gives 99.5 and its
                        // outline 99.499.
                        m_keyCues.Insert(i, TextureContainer.GetSprite("images/whitesquare",
                            SceneRenderer.GetCameraPosition(), 99f + depth / 100f));
                        m_keyCues[i].SurfaceScale = new Vector2(6f, 50f);
                        m_keyCues[i].Color = c;
                        m_keyCues[i].FlatColor = true;

                        m_keyCues2.Insert(i, TextureContainer.GetSprite("images/whitesquare",
                            SceneRenderer.GetCameraPosition(), 99f + depth / 100f - .001f));
                        m_keyCues2[i].SurfaceScale = new Vector2(8, 52f);
                        m_keyCues2[i].Color = Color.Black;
                        return;
                    }
                }
                m_keyFrames.Add(time);

                m_keyCues.Add(TextureContainer.GetSprite("images/whitesquare",
                    SceneRenderer.GetCameraPosition(), 99f + depth / 100f));
                m_keyCues.Last().SurfaceScale = new Vector2(6f, 50f);
                m_keyCues.Last().Color = c;
                m_keyCues.Last().FlatColor = true;

                m_keyCues2.Add(TextureContainer.GetSprite("images/whitesquare",
                    SceneRenderer.GetCameraPosition(), 99f + depth / 100f - .001f));
                m_keyCues2.Last().SurfaceScale = new Vector2(8, 52f);
                m_keyCues2.Last().Color = Color.Black;
            }
            else
            {
                // An existing key keeps its place and gets only a new colour and depth; its
                // outline stays black.
                int frameSpot = m_keyFrames.IndexOf(time);
                m_keyCues[frameSpot].Color = c;
                m_keyCues[frameSpot].Depth = 99f + depth / 100f;
                m_keyCues2[frameSpot].Depth = 99f + depth / 100f - .001f;
            }
        }
        /// <summary>
        /// Does nothing when time is not a key frame.
        /// </summary>
        public void RemoveKey(int time)
        {
            int keyfInd = m_keyFrames.IndexOf(time);
            if (keyfInd >= 0)
            {
                m_keyCues.RemoveAt(keyfInd);
                m_keyCues2.RemoveAt(keyfInd);
                m_keyFrames.RemoveAt(keyfInd);
            }
        }
        public bool ContainsKey(int time)
        {
            return m_keyFrames.Contains(time);
        }
        public void Draw(TimeTracker gameTime)
        {
            m_bar.Position = SceneRenderer.GetCameraPosition() + new Vector2(0f, 200f);

            // m_curTime is a float, so this divides in floating point; the cue moves from the
            // bar's left edge at ratio 0 to its right edge at ratio 1, with m_bar.Position as the
            // bar's centre, so on a 984-wide bar a ratio of 0.25 puts the cue 246 left of centre.
            float ratio = (m_curTime - MinTime) / (MaxTime - MinTime);
            m_cue.Position = m_bar.Position - new Vector2(m_bar.SurfaceScale.X / 2f, 0f) +
                new Vector2(m_bar.SurfaceScale.X * ratio, 0f);

            SceneRenderer.DrawString(fonts.Hud,m_timeLabel,
                m_bar.Position + new Vector2(-100, 30), Color.Black, 100f);

            m_cue.Draw(gameTime);

            for (int i = 0; i < m_keyCues.Count; i++)
            {
                // Keys outside MinTime..MaxTime are skipped, and the explicit float casts stop
                // integer division from turning every ratio below 1 into 0.
                if (m_keyFrames[i] >= MinTime && m_keyFrames[i] <= MaxTime)
                {
                    ratio = (float)(m_keyFrames[i] - MinTime) / (float)(MaxTime - MinTime);
                    m_keyCues[i].Position = m_bar.Position - new Vector2(m_bar.SurfaceScale.X / 2f, 0f) +
                        new Vector2(m_bar.SurfaceScale.X * ratio, 0f);
                    m_keyCues[i].Draw(gameTime);

                    m_keyCues2[i].Position = m_keyCues[i].Position;
                    m_keyCues2[i].Draw(gameTime);
                }
            }

            m_bar.Draw(gameTime);
            m_bar2.Position = m_bar.Position;
            m_bar2.Draw(gameTime);
            

            m_cue2.Position = m_cue.Position;
            m_cue2.Draw(gameTime);


            for (int i = 0; i < m_imgs.Count; i++)
            {
                // The last two icons go right of the bar and the rest go left: with four icons the
                // X offsets are -200, -152, 180, 228, and with five they are -248, -200, -152,
                // 180, 228.
                if ((i >= 2 && m_imgs.Count == 4) || (i >= 3 && m_imgs.Count == 5))
                {
                    m_imgs[i].Position = m_bar.Position + new Vector2(180 + (i - (m_imgs.Count - 2)) * 48, 55);
                }
                else
                {
                    m_imgs[i].Position = m_bar.Position + new Vector2(-200 + (i - (m_imgs.Count - 4)) * 48, 55);
                }
                m_imgs[i].Draw(gameTime);
            }
            m_bg.Position = m_bar.Position + new Vector2(20, 55);
            m_bg.Draw(gameTime);
        }
        public float CurTime
        {
            get{return m_curTime;}
            set
            {
                m_curTime = value;
                // A value at or past either bound snaps to that bound, and the delegate then
                // receives the clamped time.
                if (m_curTime <= MinTime)
                {
                    m_curTime = MinTime;
                }
                if (m_curTime >= MaxTime)
                {
                    m_curTime = MaxTime;
                }

                m_timeLabel = "Time: " + (int)m_curTime / 10 / 100f;

                if (m_action != null)
                {
                    m_action((int)m_curTime);
                }
            }
        }
    }
}
