/*
 * Menu row like the pressed-button activator, but each callback runs on every input call while its
 * button is held, not once per press. Buttons, callbacks and icons are kept in parallel lists that
 * are filled together, and Draw places the icons left to right with the label after them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using PixelAnimator3d;


namespace Menu.Tools
{
    public class GenericHeldAcivator : MenuItem
    {
        List<Buttons> m_buttons;
        List<PressActivator> m_activators;
        List<SpriteInstance> m_spr;
        string m_text;

        public GenericHeldAcivator(Buttons button, PressActivator activate, string text, BUTTON_TYPES buttonType)
        {
            m_text = text;
            m_spr = new List<SpriteInstance>();
            m_activators = new List<PressActivator>();
            m_buttons = new List<Buttons>();
            m_spr.Add(ButtonManager.GetButton(buttonType));
            m_activators.Add(activate);
            m_buttons.Add(button);

            m_size = new Vector2(250, 30);
            if (m_spr == null)
                m_size = new Vector2();
        }

        public void AddButton(Buttons button, PressActivator activate, BUTTON_TYPES buttonType)
        {
            m_spr.Add(ButtonManager.GetButton(buttonType));
            m_activators.Add(activate);
            m_buttons.Add(button);
        }

        public delegate void PressActivator();

        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            // The loop is bounded by the icon count, which equals the button count because
            // AddButton appends to all three lists.
            for (int i = 0; i < m_spr.Count; i++)
            {
                if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, m_buttons[i]))
                {
                    m_activators[i]();
                }
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Vector2 pos, Renderer.TimeTracker gameTime)
        {
            for (int i = 0; i < m_spr.Count; i++)
            {
                if (m_spr != null && m_spr[i] != null)
                {
                    // Icons sit half the row height below pos and step right by their WidthScale.
                    m_spr[i].Position = pos + new Vector2(0, Size.Y / 2.0f);
                    m_spr[i].Draw(gameTime);
                    pos += new Vector2(m_spr[i].WidthScale, 0);
                }
            }

            // The label is drawn even when no icon was found, and then it lands at the starting
            // position.
            SceneRenderer.DrawString(fonts.Optimus20, m_text, pos, Color.Black, 1000);
        }
    }
}
