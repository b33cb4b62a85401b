/*
 * Menu row that binds one or more controller buttons to callbacks and draws each button's icon
 * followed by a text label. The three lists are filled together, so index i pairs a button, its
 * callback and its icon. HandleInput calls every callback whose button was pressed in this call,
 * and Draw lays the icons out left to right with the text after them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using PixelAnimator3d;

namespace Menu.Tools
{
    public class GenericAcivator : MenuItem
    {
        List<Buttons> m_buttons;
        List<PressActivator> m_activators;
        List<SpriteInstance> m_spr;
        string m_text;

        public GenericAcivator(Buttons button, PressActivator activate, string text, BUTTON_TYPES buttonType)
        {
            m_text = text;
            m_spr = new List<SpriteInstance>();
            m_spr.Add(ButtonManager.GetButton(buttonType));
            m_activators = new List<PressActivator>();
            m_activators.Add(activate);
            m_buttons = new List<Buttons>();
            m_buttons.Add(button);
            m_size = new Vector2(250, 30);
            // A single button with no icon takes no space, and in that case Draw skips the text as
            // well.
            if (m_spr[0] == null)
                m_size = new Vector2();
        }

        public void AddButton(Buttons button, PressActivator activate, BUTTON_TYPES buttonType)
        {
            m_spr.Add(ButtonManager.GetButton(buttonType));
            m_activators.Add(activate);
            m_buttons.Add(button);
            // With more than one button the text is drawn, so the row takes its space again.
            m_size = new Vector2(250, 30);
        }

        public delegate void PressActivator();

        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            for (int i = 0; i < m_buttons.Count; i++)
            {
                if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, m_buttons[i]))
                {
                    m_activators[i]();
                }
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Vector2 pos, Renderer.TimeTracker gameTime)
        {
            for (int i = 0; i < m_spr.Count; i++)
            {
                if (m_spr[i] != null)
                {
                    // Each icon sits half the row height below pos, and each one pushes the next
                    // icon and the text right by its WidthScale.
                    m_spr[i].Position = pos + new Vector2(0, Size.Y / 2.0f);
                    m_spr[i].Draw(gameTime);
                    pos += new Vector2(m_spr[i].WidthScale, 0);
                }
            }
            if (m_spr.Count > 1 || m_spr[0]!=null)
            {
                SceneRenderer.DrawString(fonts.Optimus20, m_text, pos, Color.Black, 1000);
            }
        }
    }
}
