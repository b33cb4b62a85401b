using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Renderer;
using PixelAnimator3d;


namespace Menu.Tools
{
    /// <summary>
    /// Like GenericAcivator, but each action runs on every frame its button is held down.
    /// </summary>
    public class GenericHeldAcivator : MenuItem
    {
        /// <summary>
        /// Parallel lists: index i pairs a button, its action and its icon.
        /// </summary>
        List<Buttons> button;
        List<PressActivator> activator;
        List<SpriteInstance> m_spr;
        string m_text;

        public GenericHeldAcivator(Buttons b, PressActivator activate, string text, BUTTON_TYPES t)
        {
            m_text = text;
            m_spr = new List<SpriteInstance>();
            activator = new List<PressActivator>();
            button = new List<Buttons>();
            m_spr.Add(ButtonManager.GetButton(t));
            activator.Add(activate);
            button.Add(b);

            m_size = new Vector2(250, 30);
            if (m_spr == null)
                m_size = new Vector2();
        }

        public void AddButton(Buttons b, PressActivator activate, BUTTON_TYPES t)
        {
            m_spr.Add(ButtonManager.GetButton(t));
            activator.Add(activate);
            button.Add(b);
        }

        public delegate void PressActivator();

        public override void HandleInput(Renderer.TimeTracker gameTime)
        {
            // Loops over the icon list to index the buttons, relying on the three lists staying
            // the same length.
            for (int i = 0; i < m_spr.Count; i++)
            {
                if (ControlManager.HoldingButton(ControlManager.ActiveMenuIndex, button[i]))
                {
                    activator[i]();
                }
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Vector2 pos, Renderer.TimeTracker gameTime)
        {
            for (int i = 0; i < m_spr.Count; i++)
            {
                if (m_spr != null && m_spr[i] != null)
                {
                    m_spr[i].Position = pos + new Vector2(0, Size.Y / 2.0f);
                    m_spr[i].Draw(gameTime);
                    pos += new Vector2(m_spr[i].WidthScale, 0);
                }
            }

            // Unlike GenericAcivator, the text is drawn even when there is no icon.
            SceneRenderer.DrawString(fonts.Optimus20, m_text, pos, Color.Black, 1000);
        }
    }
}
