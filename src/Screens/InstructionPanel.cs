/*
 * Draws a modal panel of controller buttons with their labels, which ComponentEditor builds
 * through CreatePanel, and runs an escape action when the player dismisses it. AddData lays out
 * the rows as entries are added. Draw then places each label to the right of all the buttons on
 * its row.
 */
using System.Collections.Generic;
using System.Linq;
using Renderer;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Screens
{
    public class InstructionPanel
    {
        SpriteInstance m_bg;
        List<SpriteInstance> m_spr;
        List<string> m_text;
        MenuAction m_escapeAction;

        public InstructionPanel(MenuAction escapeAction)
        {
            Title = "";
            m_escapeAction = escapeAction;
            m_bg = TextureContainer.GetSprite("images/menuBg", Vector2.Zero, 4000f);
            m_bg.SurfaceScale = new Vector2(1024, 720) * .9f;
            m_bg.FlatColor = true;

            m_spr = new List<SpriteInstance>();
            m_text = new List<string>();
        }

        public string Title { get; set; }

        /// <summary>
        /// An entry with empty text shares the previous entry's row, 45 units to its right. Any
        /// other entry starts a new row 55 units lower, in the first column. The first entry sits
        /// at the panel position plus (-389.12, -223.6), that is (0, 50) minus 0.38 of (1024, 720).
        /// </summary>
        public void AddData(PixelAnimator3d.BUTTON_TYPES type, string text)
        {
            Vector2 vPos = m_bg.Position + new Vector2(0, 50) - new Vector2(1024, 720) * .38f;
            if (m_spr.Count > 0)
            {
                if (text == "")
                {
                    vPos = m_spr.Last().Position + new Vector2(45,0);
                }
                else
                {
                    vPos = new Vector2(vPos.X, m_spr.Last().Position.Y + 55);
                }
            }
            m_spr.Add(PixelAnimator3d.ButtonManager.GetButtonBig(type));
            m_spr.Last().Position = vPos;
            m_spr.Last().Depth = 6000f;
            m_text.Add(text);
        }

        public void Draw(TimeTracker gameTime)
        {
            m_bg.Draw(gameTime);
            SceneRenderer.DrawStringCentered(fonts.Large, Title, m_bg.Position - new Vector2(0, 720) * .38f, Color.Black, 5000f);
            for (int i = 0; i < m_spr.Count; i++)
            {
                // Labels start 30 right and 27 up from their button, then shift 45 right for each
                // following empty-text entry so they clear the buttons on the same row; with two
                // empty entries after it, a label lands 120 right.
                Vector2 vPos = m_spr[i].Position + new Vector2(30, -27);
                for (int j = 1; i + j < m_spr.Count && m_text[i+j].Length == 0; j++)
                {
                    vPos += new Vector2(45, 0);
                }

                m_spr[i].Draw(gameTime);
                SceneRenderer.DrawString(fonts.Normal, m_text[i], vPos, Color.Black, new Vector2(.75f,.75f), 4400f);
            }
        }

        public void HandleInput(TimeTracker gameTime)
        {
            // Activate, Back, Start or B all dismiss the panel through the same escape action.
            if (ControlManager.PressedActivate(ControlManager.ActiveMenuIndex) || ControlManager.PressedBackButton(ControlManager.ActiveMenuIndex) || ControlManager.PressedStart(ControlManager.ActiveMenuIndex) || ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Buttons.B))
            {
                m_escapeAction();
            }
        }
    }
}
