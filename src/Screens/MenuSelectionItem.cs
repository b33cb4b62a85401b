/*
 * Defines menu entries that a menu lays out with Size, moves along each frame with Update, and
 * draws with Draw at a position it chooses. The abstract base holds the action to run, an
 * activation flag and a size. BasicTextMenuItem is a text label that grows while activated.
 * ServerSelectionItem is a network session row showing the host, the player count, and a square
 * colored by latency. ImageDescriptionItem is a sprite with lines of text beside it. The classes
 * here only read IsActivated and never set it; it drives the scale animations in Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;

namespace Screens
{
    public abstract class MenuSelectionItem
    {
        public MenuAction ActivationAction { get; set; }
        public bool IsActivated { get; set; }
        public Vector2 Size { get; set; }

        public abstract void Draw(TimeTracker gameTime, Vector2 pos);
        public abstract void Update(TimeTracker gameTime);
    }

    public class BasicTextMenuItem : MenuSelectionItem
    {
        string m_text;
        float m_scale;

        public BasicTextMenuItem(string s, MenuAction a)
        {
            ActivationAction = a;
            m_text = s;
            m_scale = .6f;
            // The width returned by GetStringWidth is scaled, so Size always matches the text as
            // drawn at the current scale.
            Size = m_scale*SceneRenderer.GetStringWidth(fonts.menuFont,m_text);
        }

        /// <summary>
        /// Changing the text recalculates Size straight away, so the layout is correct even when
        /// the scale is not moving.
        /// </summary>
        public string Text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                Size = m_scale * SceneRenderer.GetStringWidth(fonts.menuFont, m_text);
            }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            SceneRenderer.DrawStringCentered(fonts.menuFont, m_text, pos, Color.Black, new Vector2(m_scale, m_scale),1000);
        }

        public override void Update(TimeTracker gameTime)
        {
            if (IsActivated && m_scale < 1.0f)
            {
                // The scale grows at 3 per second, so going from 0.6 to 1.0 takes about 0.13 s. It
                // is then clamped at 1.
                m_scale += gameTime.FractionOfSecond*3;
                if (m_scale > 1)
                {
                    m_scale = 1;
                }
                // Here Size is recomputed only while animating, which keeps the layout in step with
                // the drawn text.
                Size = m_scale * SceneRenderer.GetStringWidth(fonts.menuFont, m_text);
            }
            else if (!IsActivated && m_scale > .6f)
            {
                // When deactivated the scale shrinks at the same rate and stops at the resting
                // value of 0.6.
                m_scale -= gameTime.FractionOfSecond * 3;
                if (m_scale < .6f)
                {
                    m_scale = .6f;
                }
                Size = m_scale * SceneRenderer.GetStringWidth(fonts.menuFont, m_text);
            }
        }
    }

    public class ServerSelectionItem : MenuSelectionItem
    {
        Microsoft.Xna.Framework.Net.AvailableNetworkSession m_session;
        string hostName, playerCount;
        SpriteInstance m_spr;
        public ServerSelectionItem(Microsoft.Xna.Framework.Net.AvailableNetworkSession session, MenuAction a)
        {
            ActivationAction = a;
            m_session = session;
            hostName = m_session.HostGamertag;
            // This shows "current/capacity", where capacity is the current players plus the open
            // public slots. Three players with five open slots gives "3/8".
            playerCount = m_session.CurrentGamerCount+"/"+(m_session.CurrentGamerCount+m_session.OpenPublicGamerSlots);
            m_spr = TextureContainer.GetSprite("images/whitesquare", Vector2.Zero, 1000);
            // The white square is stretched by 50 in width to make a latency bar, and it stays
            // gray until quality-of-service data arrives.
            m_spr.WidthScale = 50;
            m_spr.Color = Color.Gray;
            Size = new Vector2(900, 60);
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            Color c = Color.Black;
            if (IsActivated)
            {
                c = Color.Lime;
            }
            SceneRenderer.DrawString(fonts.menuFont, hostName, pos - new Vector2(300, 0),c,1000);
            m_spr.Position = pos + new Vector2(200, 0);
            SceneRenderer.DrawString(fonts.menuFont, playerCount, pos + new Vector2(100, 0), c,1000);
            m_spr.Draw(gameTime);
        }

        public override void Update(TimeTracker gameTime)
        {
            if (m_session.QualityOfService.IsAvailable)
            {
                Vector3 badC = Color.Red.ToVector3();
                Vector3 goodC = Color.Lime.ToVector3();
                // The round trip in milliseconds is divided by 500 and capped at 1. A round trip
                // of 250 ms gives 0.5, a color halfway between lime and red, and 500 ms or more
                // gives pure red.
                float ratio = Math.Min(1,(m_session.QualityOfService.AverageRoundtripTime.Milliseconds
                    + m_session.QualityOfService.AverageRoundtripTime.Seconds * 1000) / 500.0f);
                if (ratio < 0)
                {
                    m_spr.Color = Color.Gray;
                }
                else
                {
                    m_spr.Color = new Color(badC * ratio + goodC * (1 - ratio));
                }
            }
        }
    }

    public class ImageDescriptionItem : MenuSelectionItem
    {
        SpriteInstance m_spr;
        List<string> m_text;
        float m_scale;
        float m_maxScale;

        public ImageDescriptionItem(SpriteInstance spr, List<string> text, MenuAction a)
        {
            ActivationAction = a;
            m_spr = spr;
            m_text = text;
            m_scale = .6f;
            // The height follows the sprite plus 40 pixels and the width is fixed at 900. The text
            // scale does not change Size, and Update recalculates it with this same formula.
            Size = new Vector2(900, m_spr.SurfaceScale.Y + 40);
            m_maxScale = .85f;
        }

        public List<string> Text
        {
            get { return m_text; }
        }

        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            m_spr.Position = pos + new Vector2(-340, 0);
            m_spr.Draw(gameTime);
            Color c = Color.Black;
            for (int i = 0; i < m_text.Count; i++)
            {
                Vector2 textPos = m_spr.Position + new Vector2(m_spr.SurfaceScale.X / 2 + 50, i * 5 - m_spr.SurfaceScale.Y / 2)
                    + m_scale * (new Vector2(0, i * ((m_spr.SurfaceScale.Y / m_text.Count) + 1)));
                SceneRenderer.DrawString(fonts.menuFont, m_text[i], textPos, c, new Vector2(m_scale,m_scale),1000);
            }
        }

        public override void Update(TimeTracker gameTime)
        {
            if (IsActivated && m_scale < 1.0f)
            {
                m_scale += gameTime.FractionOfSecond * 3;
                // Growth stops at m_maxScale (0.85), which is below the 1.0 in the condition, so
                // the text never reaches full size.
                if (m_scale > m_maxScale)
                {
                    m_scale = m_maxScale;
                }
                Size = new Vector2(900, m_spr.SurfaceScale.Y + 40);
            }
            else if (!IsActivated && m_scale > .6f)
            {
                m_scale -= gameTime.FractionOfSecond * 3;
                if (m_scale < .6f)
                {
                    m_scale = .6f;
                }
                Size = new Vector2(900, m_spr.SurfaceScale.Y + 40);
            }
        }
    }
}
